// Stand-in for the Unity engine: WWW, a real HTTP request (System.Net.Http) a coroutine can wait on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly Task request;
		byte[] body = new byte[0];
		string failure;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		volatile bool finished;
		bool wantsBundle;
		AssetBundle bundle;

		public WWW(string url)
		{
			this.url = url;
			request = Run(new HttpRequestMessage(HttpMethod.Get, url));
		}

		/// <summary>A bundle download (LoadFromCacheOrDownload).</summary>
		WWW(string url, bool wantsBundle)
		{
			this.url = url;
			this.wantsBundle = wantsBundle;
			request = Run(new HttpRequestMessage(HttpMethod.Get, url));
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			request = Run(Post(url, form.data, form.headers));
		}

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			request = Run(Post(url, postData, null));
		}

		static HttpRequestMessage Post(string url, byte[] data, Dictionary<string, string> headers)
		{
			HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, url);
			ByteArrayContent content = new ByteArrayContent(data ?? new byte[0]);
			content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			if (headers != null)
				foreach (KeyValuePair<string, string> header in headers)
				{
					if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						content.Headers.Remove("Content-Type");
						content.Headers.TryAddWithoutValidation("Content-Type", header.Value);
					}
					else if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
						content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			message.Content = content;
			return message;
		}

		async Task Run(HttpRequestMessage message)
		{
			try
			{
				if (message.RequestUri.IsFile && wantsBundle && !File.Exists(message.RequestUri.LocalPath))
					body = new byte[0]; // bundle files are not written: a local bundle opens blank (AssetBundle)
				else if (message.RequestUri.IsFile)
					body = await File.ReadAllBytesAsync(message.RequestUri.LocalPath).ConfigureAwait(false);
				else
				{
					using (HttpResponseMessage response = await client.SendAsync(message).ConfigureAwait(false))
					{
						body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						received["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
						foreach (var header in response.Headers)
							received[header.Key] = string.Join(", ", header.Value);
						foreach (var header in response.Content.Headers)
							received[header.Key] = string.Join(", ", header.Value);
						headers = received;
						if (!response.IsSuccessStatusCode)
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				failure = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally
			{
				message.Dispose();
				finished = true;
			}
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return finished; }
		}

		/// <summary>
		/// progress jumps from 0 to 1 when the request ends; Unity reports the downloaded fraction
		/// in between.
		/// </summary>
		public float progress
		{
			get { return finished ? 1f : 0f; }
		}

		/// <summary>Null while running or on success; the failure text otherwise.</summary>
		public string error
		{
			get { return finished ? failure : null; }
		}

		public byte[] bytes
		{
			get { return finished ? body : new byte[0]; }
		}

		public string text
		{
			get { return finished ? Encoding.UTF8.GetString(body) : ""; }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return finished ? headers : new Dictionary<string, string>(); }
		}

		/// <summary>The downloaded image as a texture (its size read from the PNG/JPEG data).</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D image = new Texture2D(2, 2);
				if (finished && failure == null)
					image.LoadImage(body);
				return image;
			}
		}

		/// <summary>Bundles hold no art here: a downloaded one, or a local one not written, is a blank bundle (AssetBundle).</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && finished && failure == null && (wantsBundle || body.Length > 0))
					bundle = new AssetBundle(url);
				return bundle;
			}
		}

		/// <summary>
		/// Dispose here only empties the body and leaves the request running, so a request that
		/// finishes later sets the body again; Unity's Dispose aborts the download.
		/// </summary>
		public void Dispose()
		{
			body = new byte[0];
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return LoadFromCacheOrDownload(url, version, 0u);
		}

		/// <summary>
		/// crc is ignored here; Unity checks a downloaded bundle against a nonzero CRC and fails it
		/// on a mismatch.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			Caching.Remember(url, version);
			return new WWW(url, true);
		}
	}
}
