// Stand-in for the Unity engine's WWW and WWWForm (UnityEngine.dll): a real HTTP request (HttpClient, which honours http_proxy), or a file:// read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null)
		{
			files.Add(Tuple.Create(fieldName, contents, fileName, mimeType));
		}

		// Fields alone go url-encoded; with files the form goes as multipart/form-data.
		internal HttpContent Content()
		{
			if (files.Count == 0)
			{
				return new FormUrlEncodedContent(fields);
			}
			MultipartFormDataContent content = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> field in fields)
			{
				content.Add(new StringContent(field.Value), field.Key);
			}
			foreach (Tuple<string, byte[], string, string> file in files)
			{
				ByteArrayContent data = new ByteArrayContent(file.Item2);
				if (file.Item4 != null)
				{
					data.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.Item4);
				}
				content.Add(data, file.Item1, file.Item3);
			}
			return content;
		}
	}

	public class WWW : IDisposable, IAsync
	{
		readonly Task request;
		byte[] data = new byte[0];
		string failure;

		public WWW(string url) : this(url, (WWWForm)null)
		{
		}

		// With a form the request is a POST.
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			request = Load(form == null ? null : form.Content());
		}

		// Raw bytes are a POST with the given headers, the body's Content-Type among them.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			ByteArrayContent content = new ByteArrayContent(postData);
			foreach (KeyValuePair<string, string> header in headers)
			{
				content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			request = Load(content);
		}

		async Task Load(HttpContent content)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					data = File.ReadAllBytes(url.Substring("file://".Length));
					return;
				}
				// Each request takes the proxy in force when it starts, as each WWW is its own request.
				using (HttpClient client = new HttpClient())
				using (HttpResponseMessage response = content == null ? await client.GetAsync(url) : await client.PostAsync(url, content))
				{
					data = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
					{
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				failure = e.GetBaseException().Message;
			}
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return request.IsCompleted; }
		}

		// Null while loading and on success.
		public string error
		{
			get { return isDone ? failure : null; }
		}

		public byte[] bytes
		{
			get { return isDone ? data : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				LoadImageIntoTexture(t);
				return t;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.LoadImage(bytes);
		}

		public AudioClip GetAudioClip(bool threeD, bool stream = false, AudioType audioType = AudioType.UNKNOWN)
		{
			return new AudioClip { name = url, source = this };
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s)
		{
			return WebUtility.UrlDecode(s);
		}

		// A Unity asset bundle cannot be read without the engine: a loaded one holds a placeholder prefab that
		// stands for its main asset.
		public AssetBundle assetBundle
		{
			get { return isDone && failure == null ? new AssetBundle { mainAsset = EngineLoop.CreatePlaceholder(url.Substring(url.LastIndexOf('/') + 1), true) } : null; }
		}

		public void Dispose()
		{
		}
	}

	public class AssetBundle : Object
	{
		public Object mainAsset { get; internal set; }

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
