// Stand-in for the Unity engine: Resources (text, ogg clips, prefabs the host registers), PlayerPrefs kept in
// a file between runs, and WWW, which only reaches the base address that a setting names (this machine).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
	public sealed class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
		public static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		// _path is under Application.dataPath/Resources, without its extension
		public static Object Load(string _path, Type _type)
		{
			GameObject prefab;
			if (prefabs.TryGetValue(_path, out prefab))
				return _type == typeof(GameObject) ? prefab : prefab.GetComponent(_type);

			string file = Path.Combine(Application.dataPath, "Resources", _path);
			// Only a .txt file loads as a TextAsset here; Unity also reads .bytes, .json and other
			// text files.
			if (_type == typeof(TextAsset) && File.Exists(file + ".txt"))
				return new TextAsset { name = Path.GetFileName(_path), text = File.ReadAllText(file + ".txt") };

			// Only .ogg becomes an AudioClip here, where Unity also takes .wav and .mp3.
			if (_type == typeof(AudioClip) && File.Exists(file + ".ogg"))
			{
				string key = Path.GetFullPath(file) + File.GetLastWriteTimeUtc(file + ".ogg").Ticks;
				AudioClip clip;
				if (!clips.TryGetValue(key, out clip)) clips[key] = clip = AudioClip.FromOgg(file + ".ogg", Path.GetFileName(_path));
				return clip;
			}
			return null;
		}
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, string> values = new Dictionary<string, string>();
		static string file;

		// host side: the file the prefs live in
		public static void Open(string _file)
		{
			file = _file;
			values.Clear();
			if (!File.Exists(file)) return;
			foreach (string line in File.ReadAllLines(file))
			{
				int tab = line.IndexOf('\t');
				if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
			}
		}

		static void Save()
		{
			if (file != null) File.WriteAllLines(file, values.Select(_v => _v.Key + "\t" + _v.Value));
		}

		/// <summary>
		/// Each set rewrites the whole file at once; Unity holds changes until PlayerPrefs.Save or
		/// quit.
		/// </summary>
		static void Set(string _key, string _value) { values[_key] = _value; Save(); }

		public static bool HasKey(string _key) { return values.ContainsKey(_key); }
		public static void SetInt(string _key, int _value) { Set(_key, _value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string _key, float _value) { Set(_key, _value.ToString("R", CultureInfo.InvariantCulture)); }

		public static int GetInt(string _key)
		{
			string s;
			int i;
			return values.TryGetValue(_key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
		}

		public static float GetFloat(string _key)
		{
			string s;
			float f;
			return values.TryGetValue(_key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0;
		}

		public static void DeleteAll() { values.Clear(); Save(); }
	}

	public sealed class Texture2D : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public sealed class WWW : IDisposable
	{
		// the setting: the base address (this machine) that stands for every host the game asks
		public static string baseAddress = Environment.GetEnvironmentVariable("DUBSLIDER_WWW_BASE");

		byte[] bytes;

		public string error { get; private set; }
		/// <summary>
		/// Always true here, as the constructor finishes the request; Unity's WWW loads
		/// asynchronously.
		/// </summary>
		public bool isDone { get { return true; } }

		public WWW(string _url)
		{
			if (string.IsNullOrEmpty(baseAddress)) { error = "Could not resolve host: no network"; return; }
			try
			{
				using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
				using (HttpResponseMessage response = client.GetAsync(baseAddress.TrimEnd('/') + new Uri(_url).PathAndQuery).Result)
				{
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
					else bytes = response.Content.ReadAsByteArrayAsync().Result;
				}
			}
			catch (Exception e) { error = e.GetBaseException().Message; }
		}

		// a PNG's size from its header; anything else is no texture
		public Texture2D texture
		{
			get
			{
				byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
				if (bytes == null || bytes.Length < 24 || !bytes.Take(8).SequenceEqual(signature)) return null;
				return new Texture2D { width = BigEndian(16), height = BigEndian(20) };
			}
		}

		int BigEndian(int _at) { return bytes[_at] << 24 | bytes[_at + 1] << 16 | bytes[_at + 2] << 8 | bytes[_at + 3]; }

		public void Dispose() { bytes = null; }
	}
}
