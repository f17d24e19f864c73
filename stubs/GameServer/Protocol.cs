// Stands in for the game's server: the wire format the client's HTTPRequest, TransactionManager and
// ReadOnlyTransactionManager read and write.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static class Protocol
	{
		private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>
		/// The request body as a JSON object: the client gzips its bodies (StringExtensions2.Zip); a plain body is read as is.
		/// Null when there is no body.
		/// </summary>
		public static JsonObject ReadJson(HttpListenerRequest request)
		{
			if (!request.HasEntityBody)
			{
				return null;
			}
			MemoryStream raw = new MemoryStream();
			request.InputStream.CopyTo(raw);
			byte[] bytes = raw.ToArray();
			if (bytes.Length >= 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
			{
				MemoryStream plain = new MemoryStream();
				using (GZipStream gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
				{
					gzip.CopyTo(plain);
				}
				bytes = plain.ToArray();
			}
			string text = Encoding.UTF8.GetString(bytes).Trim();
			return text.Length == 0 ? null : JsonNode.Parse(text) as JsonObject;
		}

		public static string Serialize(JsonNode node)
		{
			return node.ToJsonString(Options);
		}

		/// <summary>
		/// The plain answer of version, createAccount, login and accountCheck: the client reads the object under "Data".
		/// </summary>
		public static string Plain(JsonObject data)
		{
			return Serialize(new JsonObject { ["Data"] = data });
		}

		/// <summary>
		/// A batch answer as the transaction managers cut it: 5 characters, the body, 6 characters, the 32-character hash,
		/// 2 characters. The frame {"b":BODY,"h":"HASH"} has exactly those lengths, so the whole answer is JSON too.
		/// The hash is MD5 of the user id, app version and manifest version the client sent, the shared key and the body.
		/// </summary>
		public static string Framed(JsonObject body, JsonObject top, string key)
		{
			LiftMessages(body);
			string text = Serialize(body);
			string hash = Hash(Text(top, "Userid") + Text(top, "AppVersion") + Text(top, "ManifestVersion") + key + text);
			return "{\"b\":" + text + ",\"h\":\"" + hash + "\"}";
		}

		/// <summary>
		/// The inbox messages a call hands out (its answer's "NewMessages" and "PrunedMessages") travel beside the call's
		/// Data, where BaseTransaction.processNewMessages reads them.
		/// </summary>
		private static void LiftMessages(JsonObject body)
		{
			foreach (JsonNode node in body["CallResponses"] as JsonArray ?? new JsonArray())
			{
				JsonObject response = node as JsonObject;
				JsonObject data = response?["Data"] as JsonObject;
				foreach (string name in new[] { "NewMessages", "PrunedMessages" })
				{
					if (data != null && data[name] != null)
					{
						JsonNode messages = data[name];
						data.Remove(name);
						response[name] = messages;
					}
				}
			}
		}

		public static string Hash(string input)
		{
			byte[] digest = MD5.HashData(Encoding.UTF8.GetBytes(input));
			StringBuilder sb = new StringBuilder();
			foreach (byte b in digest)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// A value of the request as text ("" when absent or null), as the client's string concatenation reads it.
		/// </summary>
		public static string Text(JsonObject obj, string name)
		{
			JsonNode node = obj == null ? null : obj[name];
			if (node == null)
			{
				return "";
			}
			return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
		}
	}
}
