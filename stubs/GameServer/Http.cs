// Stand-in for the web hosts the game loads from (CDN, resource and upload servers): plain HTTP/1.1, also as the http_proxy, so any host's URL is served by its path.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace TunerLifeServer
{
	public class Http
	{
		private readonly Game mGame;
		private readonly string mRoot;
		private readonly Dictionary<string, byte[]> mUploads = new Dictionary<string, byte[]>();
		private int mFiles; // the files kept from forms, each under the path and its number

		public Http(Game game, string root)
		{
			mGame = game;
			mRoot = root;
		}

		/// <summary>Answers the requests of one connection until the peer closes it.</summary>
		public void Serve(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			string head;
			while ((head = ReadHead(stream)) != null)
			{
				string[] lines = head.Split("\r\n");
				string[] start = lines[0].Split(' ');
				int length = 0;
				string content_type = string.Empty;
				foreach (string line in lines)
				{
					int colon = line.IndexOf(':');
					string name = colon > 0 ? line.Substring(0, colon).Trim().ToLowerInvariant() : string.Empty;
					if (name == "content-length")
						length = int.Parse(line.Substring(colon + 1).Trim());
					else if (name == "content-type")
						content_type = line.Substring(colon + 1).Trim();
				}
				byte[] body = new byte[length];
				stream.ReadExactly(body, 0, length);

				// Proxy form ("GET http://cdn.example/tl2/x.txt?v=1") and origin form ("GET /tl2/x.txt") give the same path.
				Uri uri = new Uri(new Uri("http://localhost"), start[1]);
				string path = Uri.UnescapeDataString(uri.AbsolutePath);
				int status = 200;
				byte[] content;
				// A graffiti upload or delete (upload.php, delete.php beside the upload folder) carries its player's key from customize.getKey.
				if (path.EndsWith("/upload.php") || path.EndsWith("/delete.php"))
				{
					NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
					string graffiti = path.Substring(0, path.LastIndexOf('/') + 1) + "upload/custom/" + int.Parse(query["target"]) / 10000 + "/" + query["target"] + "_" + query["slot"] + ".png";
					status = mGame.KeyValid(query["uid"], query["key"]) ? 200 : 403;
					content = Encoding.UTF8.GetBytes(status == 200 ? "ok" : "wrong key");
					lock (mUploads)
					{
						if (status == 200 && path.EndsWith("/upload.php"))
							mUploads[graffiti] = FileParts(body, content_type)[0];
						else if (status == 200)
							mUploads.Remove(graffiti);
					}
				}
				else if (start[0] == "POST")
				{
					JsonArray photos = new JsonArray();
					lock (mUploads)
						foreach (byte[] file in FileParts(body, content_type))
						{
							string kept = path + "/" + ++mFiles;
							mUploads[kept] = file;
							photos.Add(new JsonObject { ["photo"] = kept });
						}
					// A VK album's upload server (photos.getUploadServer's upload_url) answers what photos.save takes: a photo a file.
					string aid = HttpUtility.ParseQueryString(uri.Query)["aid"];
					content = Encoding.UTF8.GetBytes(aid == null ? "ok" : new JsonObject { ["server"] = 1, ["aid"] = int.Parse(aid), ["hash"] = Convert.ToHexString(MD5.HashData(body)), ["photos_list"] = photos.ToJsonString() }.ToJsonString());
				}
				else
				{
					content = Get(path);
					if (content == null)
					{
						status = 404;
						content = Encoding.UTF8.GetBytes("not found: " + path);
					}
				}
				Console.WriteLine("http " + start[0] + " " + start[1] + " -> " + status);

				string reply = "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 403 ? " Forbidden" : " Not Found") + "\r\nContent-Type: " + ContentType(path) +
					"\r\nContent-Length: " + content.Length + "\r\n\r\n";
				stream.Write(Encoding.ASCII.GetBytes(reply));
				stream.Write(content);
			}
		}

		/// <summary>An upload made here, else the data folder's file (ports filled into text), else the blank image for an image path, the silent sound for a sound path.</summary>
		private byte[] Get(string path)
		{
			lock (mUploads)
			{
				if (mUploads.ContainsKey(path))
					return mUploads[path];
			}

			string file = Path.Combine(mRoot, path.TrimStart('/'));
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (File.Exists(file))
			{
				if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".mp3")
					return File.ReadAllBytes(file);
				string text = File.ReadAllText(file).Replace("%HTTP_PORT%", mGame.HttpPort.ToString()).Replace("%TCP_PORT%", mGame.TcpPort.ToString());
				return Encoding.UTF8.GetBytes(text);
			}
			if (ext == ".png" || ext == ".jpg" || ext == ".jpeg")
				return File.ReadAllBytes(Path.Combine(mRoot, "blank.png"));
			if (ext == ".mp3")
				return File.ReadAllBytes(Path.Combine(mRoot, "silent.mp3"));
			return null;
		}

		private static string ContentType(string path)
		{
			string ext = Path.GetExtension(path).ToLowerInvariant();
			if (ext == ".png")
				return "image/png";
			if (ext == ".jpg" || ext == ".jpeg")
				return "image/jpeg";
			if (ext == ".mp3")
				return "audio/mpeg";
			return "text/plain; charset=utf-8";
		}

		/// <summary>The files of a multipart form (what WWWForm.AddBinaryData posts), or the whole body as one.</summary>
		private static List<byte[]> FileParts(byte[] body, string content_type)
		{
			int at = content_type.IndexOf("boundary=");
			if (at < 0)
				return new List<byte[]> { body };
			byte[] boundary = Encoding.ASCII.GetBytes("\r\n--" + content_type.Substring(at + 9).Trim('"'));
			List<byte[]> files = new List<byte[]>();
			ReadOnlySpan<byte> rest = body;
			while ((at = rest.IndexOf("filename="u8)) >= 0)
			{
				rest = rest.Slice(at);
				rest = rest.Slice(rest.IndexOf("\r\n\r\n"u8) + 4);
				int end = rest.IndexOf(boundary);
				files.Add(rest.Slice(0, end < 0 ? rest.Length : end).ToArray());
				rest = rest.Slice(end < 0 ? rest.Length : end);
			}
			return files;
		}

		/// <summary>Reads the request line and headers up to the blank line; null when the peer has closed.</summary>
		public static string ReadHead(Stream stream)
		{
			StringBuilder head = new StringBuilder();
			while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
			{
				int b = stream.ReadByte();
				if (b < 0)
					return null;
				head.Append((char)b);
			}
			return head.ToString(0, head.Length - 4);
		}
	}
}
