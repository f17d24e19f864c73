// Stands in for the game's static file host, beside its server: the asset manifest and the asset bundles
// (GameConstants.BASE_STATIC_URL + "assets/versioned/...", read by ManifestLoadDependencyAction and ResourceCache).
// The bundles it hosts are listed in manifest.txt beside the program, one "size/Name.ext,version" a line, which
// is the manifest it serves. It holds no bundle content: a bundle file is blank (the engine stand-in's AssetBundle
// brings each asset the game asks of it).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GameServer
{
	public class StaticFiles
	{
		readonly string m_Manifest;
		readonly HashSet<string> m_Bundles = new HashSet<string>();

		public StaticFiles(string manifestFile)
		{
			m_Manifest = File.Exists(manifestFile) ? File.ReadAllText(manifestFile).Replace("\r\n", "\n") : "";
			foreach (string line in m_Manifest.Split('\n'))
			{
				string[] parts = line.Trim().Split(',');
				if (parts.Length == 2)
					m_Bundles.Add(parts[0] + "/v" + parts[1].Trim());
			}
		}

		/// <summary>
		/// The file at a path under the static root, or null when there is none:
		/// assets/versioned/manifest/VERSION/PLATFORM_manifest_shared[-VARIANT]-ENV.txtgz, the manifest (gzip) of the
		/// content version the version call hands out;
		/// assets/versioned/ENV/[...]/SIZE/NAME.EXT/vN/NAME.EXT.SIZE.bundle, a bundle the manifest lists at that version.
		/// </summary>
		public byte[] Get(string path, string manifestVersion)
		{
			const string versioned = "assets/versioned/";
			if (!path.StartsWith(versioned))
				return null;
			string[] parts = path.Substring(versioned.Length).Split('/');
			if (parts.Length == 3 && parts[0] == "manifest" && parts[1] == manifestVersion && parts[2].Contains("_manifest_shared") && parts[2].EndsWith(".txtgz"))
				return Gzip(Encoding.UTF8.GetBytes(m_Manifest));
			if (parts.Length >= 4 && parts[parts.Length - 1].EndsWith(".bundle"))
			{
				string bundle = parts[parts.Length - 4] + "/" + parts[parts.Length - 3] + "/" + parts[parts.Length - 2];
				if (m_Bundles.Contains(bundle))
					return Encoding.UTF8.GetBytes(bundle);
			}
			return null;
		}

		static byte[] Gzip(byte[] data)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				using (GZipStream zip = new GZipStream(memory, CompressionMode.Compress))
					zip.Write(data, 0, data.Length);
				return memory.ToArray();
			}
		}
	}
}
