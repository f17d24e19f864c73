using System.Collections.Generic;

/// <summary>
/// Receives the "data" part of the credentials check reply, or null when the server answered
/// with an error.
/// </summary>
public delegate void CheckCredentialsCompleteDelegate(Dictionary<string, object> data);
