// The start: builds the level asked for and runs it, one command a line from standard input.
//   dotnet run --project host [startup|recorder [track]] [--handheld] [--prefs FILE] [--config field=value]...
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
	// Application.dataPath: the project's src/assets, above the running program
	static string FindDataPath()
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (Directory.Exists(Path.Combine(dir.FullName, "src", "assets", "Resources")))
				return Path.Combine(dir.FullName, "src", "assets");
		return Path.Combine(Directory.GetCurrentDirectory(), "src", "assets");
	}

	public static int Main(string[] _args)
	{
		string level = "startup", prefs = "dubslider.prefs";
		for (int i = 0; i < _args.Length; i++)
		{
			string arg = _args[i];
			if (arg == "--handheld") SystemInfo.deviceType = DeviceType.Handheld;
			else if (arg == "--prefs") prefs = _args[++i];
			else if (arg == "--config")
			{
				string[] pair = _args[++i].Split('=');
				FieldInfo field = typeof(Config).GetField(pair[0]);
				if (field == null) { Console.Error.WriteLine("no Config field " + pair[0]); return 2; }
				object value = field.FieldType.IsEnum ? Enum.Parse(field.FieldType, pair[1], true) : Convert.ChangeType(pair[1], field.FieldType);
				Action<Config> before = Scenes.configure;
				Scenes.configure = _config => { before(_config); field.SetValue(_config, value); };
			}
			else if (Array.IndexOf(Scenes.levels, arg) >= 0) level = arg;
			else if (level == "recorder" && int.TryParse(arg, out Scenes.recorderTrack)) { }
			else { Console.Error.WriteLine("unknown option " + arg); return 2; }
		}

		Application.dataPath = FindDataPath();
		PlayerPrefs.Open(prefs);
		Commands.Start(level);

		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null)
			Console.Write(Commands.Run(line));
		return 0;
	}
}
