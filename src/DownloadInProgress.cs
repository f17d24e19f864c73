using System;
using System.Collections.Generic;

/// <summary>
/// One bundle download DownloadStatus follows: the request that does the loading for its URL and
/// the size of the file once the server has told it.
/// </summary>
public class DownloadInProgress
{
	public string URL;

	/// <summary>
	/// The request that performs the download (the other requests for the URL wait on it).
	/// </summary>
	public HTTPRequest Chosen;

	/// <summary>
	/// The size of the download in bytes; 0 until known.
	/// </summary>
	public int TotalBytes;

	/// <summary>
	/// Reads the size from the response's Content-Length header, or from the bytes received once
	/// the download is done. A size already known is kept.
	/// </summary>
	public void CheckTotalBytes()
	{
		if (TotalBytes > 0 || Chosen == null || Chosen.m_WWW == null)
		{
			return;
		}

		foreach (KeyValuePair<string, string> header in Chosen.m_WWW.responseHeaders)
		{
			int length;
			if (string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase) && int.TryParse(header.Value, out length))
			{
				TotalBytes = length;
				return;
			}
		}

		if (Chosen.m_WWW.isDone && Chosen.m_WWW.error == null && Chosen.m_WWW.bytes != null)
		{
			TotalBytes = Chosen.m_WWW.bytes.Length;
		}
	}
}
