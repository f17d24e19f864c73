/// <summary>
/// Raised by an HTTPRequest whose response arrived without an error.
/// </summary>
public delegate void SuccessHandler(HTTPRequest request);
