// Stand-in for the JsonFx plug-in (namespace JsonFx.Json; DataReaderProvider is in src): the JSON writer over a StringBuilder, the reader/provider interfaces and media-type parsing. Writing uses the MiniJSON stand-in's writer; other objects are written by their public fields and properties.
using System;
using System.Text;

namespace JsonFx.Json
{
	public class JsonWriter
	{
		readonly StringBuilder m_Output;

		public JsonWriter(StringBuilder output)
		{
			m_Output = output;
		}

		public void Write(object value)
		{
			MiniJSON.Json.Write(m_Output, value, true);
		}
	}

	public interface IDataReader
	{
		string ContentType { get; }
	}

	public interface IDataReaderProvider
	{
		IDataReader Find(string contentTypeHeader);
	}

	public static class DataWriterProvider
	{
		/// <summary>The media type of a Content-Type header, without its parameters: "application/json; charset=utf-8" gives "application/json".</summary>
		public static string ParseMediaType(string contentTypeHeader)
		{
			if (string.IsNullOrEmpty(contentTypeHeader))
			{
				return string.Empty;
			}
			int semicolon = contentTypeHeader.IndexOf(';');
			return (semicolon < 0 ? contentTypeHeader : contentTypeHeader.Substring(0, semicolon)).Trim();
		}
	}
}
