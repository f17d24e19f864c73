/// <summary>
/// Raised when account identification failed; errorCode is the server's error code.
/// </summary>
public delegate void UserFailedIdentifyHandler(int errorCode);
