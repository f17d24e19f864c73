/// <summary>
/// Raised by an HTTPRequest that failed; the request holds the error.
/// </summary>
public delegate void ErrorHandler(HTTPRequest request);
