using System;
using System.Collections.Generic;

namespace JsonFx.Json
{
	/// <summary>
	/// Default IDataReaderProvider which contains a set of IDataReader obtained from ContentType.
	/// </summary>
	public class DataReaderProvider : IDataReaderProvider
	{
		#region Fields

		/// <summary>
		/// Lookups ignore case, so "Application/JSON" and "application/json" find the same reader.
		/// </summary>
		private readonly IDictionary<string, IDataReader> ReadersByMime = new Dictionary<string, IDataReader>(StringComparer.OrdinalIgnoreCase);

		#endregion Fields

		#region Constructors

		public DataReaderProvider(IEnumerable<IDataReader> readers)
		{
			// validate arguments
			if (readers != null)
			{
				// A later reader with the same content type replaces the earlier one, so the last
				// one listed wins.
				foreach (IDataReader reader in readers)
				{
					// Don't map a default MIME type to anything that doesn't have one
					if (!String.IsNullOrEmpty(reader.ContentType))
					{
						// map MIME types
						this.ReadersByMime[reader.ContentType] = reader;
					}
				}
			}
		}

		#endregion Constructors

		#region IDataReaderProvider Members

		/// <summary>
		/// Finds a IDataReader based on the MIME type of the input.
		/// </summary>
		public IDataReader Find(string contentTypeHeader)
		{
			// Parameters such as a charset are removed first, so only the media type is matched.
			string mimeType = DataWriterProvider.ParseMediaType(contentTypeHeader);

			if (this.ReadersByMime.ContainsKey(mimeType))
			{
				return this.ReadersByMime[mimeType];
			}

			// Returns null when no reader matches the content type; callers must handle this.
			return null;
		}

		#endregion IDataReaderProvider Members
	}
}
