using System;
using System.Collections.Generic;

/// <summary>
/// An HTTPRequest whose answer is a JSON object: on success the response body is parsed into
/// JSONData before the OnSuccess handlers run. Setting Bytes sends them as a POST body.
/// </summary>
public class JSONHTTPRequest : HTTPRequest
{
	private Dictionary<string, object> m_JSONData;

	public JSONHTTPRequest(string url) : base(url)
	{
	}

	/// <summary>
	/// The parsed response; null until the request succeeds or when the body is not a JSON object.
	/// </summary>
	public Dictionary<string, object> JSONData
	{
		get { return m_JSONData; }
	}

	/// <summary>
	/// A raw body (e.g. zipped JSON) makes the request a POST, since a GET carries no body.
	/// </summary>
	public new ByteArray Bytes
	{
		get { return base.Bytes; }
		set
		{
			base.Bytes = value;
			if (value != null)
			{
				IsPost = true;
			}
		}
	}

	public override void HandleSuccess()
	{
		m_JSONData = null;
		if (string.IsNullOrEmpty(ResponseBody))
		{
			GameLog.warn("JSONHTTPRequest: empty response from " + URL);
			return;
		}

		try
		{
			m_JSONData = Json.Deserialize(ResponseBody) as Dictionary<string, object>;
		}
		catch (Exception e)
		{
			GameLog.error("JSONHTTPRequest: could not parse the response from " + URL + ": " + e.Message);
		}

		if (m_JSONData == null)
		{
			GameLog.warn("JSONHTTPRequest: response from " + URL + " is not a JSON object");
		}
	}
}
