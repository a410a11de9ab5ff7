/*
 * Boots a named level with every piece of shared static state reset, then drives it through text
 * commands and fixed-step engine frames. Start clears the log and engine errors, points the data
 * path at the shipped or a copied asset folder, and sets the device type. It then writes the given
 * preferences to a fresh temp file before handing the level to Commands.Start. Do runs commands in
 * order and joins their outputs. Frames advances the engine a rounded number of steps and calls a
 * callback before each step. Steer uses the host's tap command to keep the player's profile
 * matched to the nearest active row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts a level as the host does and plays it through the host's commands
public static class Play
{
	/// <summary>
	/// Receives every line the engine logs, because Start points Engine.log at Add; it is cleared
	/// on each Start, so it only ever holds the current level's lines.
	/// </summary>
	public static readonly List<string> log = new List<string>();
	public static readonly string assets = FindAssets();

	static string FindAssets()
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!Directory.Exists(Path.Combine(dir.FullName, "src", "assets"))) dir = dir.Parent;
		return Path.Combine(dir.FullName, "src", "assets");
	}

	// a writable copy of the shipped assets
	public static string CopyAssets()
	{
		// A fresh directory name per call, so tests that rewrite data files never share or alter
		// the shipped folder.
		string copy = Path.Combine(Path.GetTempPath(), "dubslider-" + Guid.NewGuid().ToString("N"));
		foreach (string file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories))
		{
			// Keeps each file's path relative to the asset root, so Resources/data/x.txt lands at
			// Resources/data/x.txt under the copy.
			string target = Path.Combine(copy, Path.GetRelativePath(assets, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		return copy;
	}

	// _prefs: "key=value" pairs already saved
	public static void Start(string _level, string[] _prefs = null, Action<Config> _config = null, bool _handheld = false, string _assets = null)
	{
		// Every static the level reads is reset here because tests share one process and run one
		// at a time.
		log.Clear();
		Engine.errors.Clear();
		Engine.log = log.Add;
		Application.dataPath = _assets ?? assets;
		SystemInfo.deviceType = _handheld ? DeviceType.Handheld : DeviceType.Desktop;
		WWW.baseAddress = null;
		Scenes.configure = _config ?? (_c => { });
		Input.SetPointer(Vector3.zero, false);

		string file = Path.GetTempFileName();
		// Stored as tab-separated lines: "track=1" becomes "track\t1"; every '=' in a pair is
		// replaced.
		File.WriteAllLines(file, (_prefs ?? new string[0]).Select(_p => _p.Replace('=', '\t')));
		PlayerPrefs.Open(file);

		Commands.Start(_level);
	}

	public static string Do(params string[] _commands)
	{
		return string.Concat(_commands.Select(Commands.Run));
	}

	public static string Text(MessageType _type)
	{
		Message message;
		return Global.msg.messages.TryGetValue(_type, out message) ? message.text : null;
	}

	public static GuiButton Button(ButtonType _type, int _key)
	{
		return Global.hud.buttons.Values.FirstOrDefault(_b => _b.type == _type && _b.key == _key);
	}

	public static bool Pressable(ButtonType _type, int _key)
	{
		GuiButton b = Button(_type, _key);
		return b != null && b.status == ButtonStatus.Active && b.c.enabled;
	}

	public static void Frames(float _seconds, Action _everyFrame)
	{
		// Runs seconds / Engine.step frames, rounded; a step of 0.02 would turn 0.5 s into 25
		// frames, and zero or negative seconds run none.
		for (int i = Mathf.RoundToInt(_seconds / Engine.step); i > 0; i--)
		{
			// The callback runs before each frame, so its changes count in that same frame.
			_everyFrame();
			Engine.Frame();
		}
	}

	// a perfect player: the trap takes the profile of the nearest row and turns onto its first orb
	public static void Steer()
	{
		// The nearest row is the active one whose first orb has the highest counter.
		Row row = Game.spawner.rows.Where(_r => _r.status == Status.Active).OrderByDescending(_r => _r.rhythmOrbs[0].counter).FirstOrDefault();
		if (row == null) return;
		// One profile step per active orb, but never below 2: a row with one active orb asks for
		// profile 2.
		int profile = Math.Max(row.rhythmOrbs.Count(_o => _o.status == Status.Active), 2);
		GameObject.Find("_anchorRoot").transform.localRotation = Quaternion.Euler(0, 0, row.rhythmOrbs[0].angle);
		// Taps only while no rebuild is running and the button is pressable, so later frames of
		// the same row do not tap again.
		if (Game.player.profile != profile && !Game.player.onProfileRebuild && Pressable(ButtonType.SwitchProfile, profile))
			Commands.Tap(ButtonType.SwitchProfile, profile);
	}

	public static void CatchAll(float _seconds)
	{
		Frames(_seconds, Steer);
	}
}
