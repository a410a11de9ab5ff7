// The host's commands: a player's input fed through the engine stand-in, and what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class Commands
{
	/// <summary>
	/// parse with the invariant culture, so "0.5" reads the same whatever the machine's locale
	/// </summary>
	static readonly CultureInfo invariant = CultureInfo.InvariantCulture;

	/// <summary>
	/// the level table and builder are set before LoadLevel; quit is cleared so an earlier "quit"
	/// does not end this run
	/// </summary>
	public static void Start(string _level)
	{
		Engine.levels = Scenes.levels;
		Engine.buildLevel = Scenes.Build;
		Engine.quit = false;
		Engine.LoadLevel(_level);
		Engine.Focus(true);
	}

	static float Number(string _s) { return float.Parse(_s, invariant); }

	// one command line; returns what it prints
	public static string Run(string _line)
	{
		// split on spaces and tabs with empty entries dropped, so a blank line prints nothing
		string[] w = _line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return "";
		try
		{
			switch (w[0])
			{
				case "wait": Engine.Run(Number(w[1])); return "";
				// button names match case-insensitively; the key is 0 when left out
				case "tap": return Tap((ButtonType)Enum.Parse(typeof(ButtonType), w[1], true), w.Length > 2 ? int.Parse(w[2], invariant) : 0);
				case "swipe": Swipe(Number(w[1]), Number(w[2]), Number(w[3]), Number(w[4]), Number(w[5])); return "";
				case "key": Key(w[1]); return "";
				case "show": return Show();
				case "marker": return Marker(w[1], int.Parse(w[2], invariant), w[3], w.Length > 4 ? int.Parse(w[4], invariant) : 0);
				case "quit": Engine.quit = true; return "";
			}
		}
		catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException || e is ArgumentException)
		{
			return "bad command: " + _line + "\n";
		}
		return "unknown command: " + w[0] + "\n";
	}

	#region Input
	/// <summary>
	/// one engine frame after each pointer change, so each state is seen before the next
	/// </summary>
	static void Press(Vector3 _position, bool _down)
	{
		Input.SetPointer(_position, _down);
		Engine.Frame();
	}

	// a press and release at the button's place on screen
	public static string Tap(ButtonType _type, int _key)
	{
		// the first scene object, in engine order, whose button has this type and key
		GuiButton button = Engine.sceneObjects.Select(_o => _o.GetComponent<GuiButton>()).FirstOrDefault(_b => _b != null && _b.type == _type && _b.key == _key);
		if (button == null) return "no button " + _type + " " + _key + "\n";
		Vector3 position = Global.hud.cam.WorldToScreenPoint(button.t.position);
		Press(position, true);
		Press(position, false);
		return "";
	}

	public static void Swipe(float _x0, float _y0, float _x1, float _y1, float _seconds)
	{
		// e.g. 0.5 s at a 0.02 s step is 25 frames: 26 held positions from start to end inclusive,
		// then a release; at least one frame, so 0 s still presses both ends
		int frames = Math.Max(1, Mathf.RoundToInt(_seconds / Engine.step));
		for (int i = 0; i <= frames; i++)
			Press(Vector3.Lerp(new Vector3(_x0, _y0, 0), new Vector3(_x1, _y1, 0), (float)i / frames), true);
		Press(new Vector3(_x1, _y1, 0), false);
	}

	// held for a frame, then let go
	public static void Key(string _name)
	{
		Input.SetKey(_name, true);
		Engine.Frame();
		Input.SetKey(_name, false);
		Engine.Frame();
	}
	#endregion

	#region Recorder
	// what the editor's inspector did: a marker's public methods
	static string Marker(string _kind, int _index, string _action, int _offset)
	{
		// any kind but "beat" means event markers; the index counts markers in z order, and an
		// index past the end gives null
		MonoBehaviour marker = _kind == "beat"
			? (MonoBehaviour)Markers<BeatMarker>().ElementAtOrDefault(_index)
			: Markers<EventMarker>().ElementAtOrDefault(_index);
		if (marker == null) return "no " + _kind + " marker " + _index + "\n";

		BeatMarker beat = marker as BeatMarker;
		EventMarker ev = marker as EventMarker;
		switch (_action)
		{
			case "offset": if (beat != null) beat.OffsetPoint(_offset); else ev.OffsetPoint(_offset); break;
			case "update": if (beat != null) beat.UpdateBeatPoint(); else ev.UpdateEventPoint(); break;
			case "clone": if (beat != null) beat.CloneBeatPoint(); else ev.CloneEventPoint(); break;
			case "remove": if (beat != null) beat.RemoveBeatPoint(); else ev.RemoveEventPoint(); break;
			default: return "unknown marker action: " + _action + "\n";
		}
		Engine.Frame();
		return "";
	}

	static IEnumerable<T> Markers<T>() where T : MonoBehaviour
	{
		// z is sample times a fixed scale, so this order is time order along the track
		return Engine.sceneObjects.Select(_o => _o.GetComponent<T>()).Where(_m => _m != null).OrderBy(_m => _m.transform.position.z);
	}
	#endregion

	#region Show
	public static string Show()
	{
		StringBuilder s = new StringBuilder();
		s.AppendFormat(invariant, "level {0}, time {1:F1} s\n", Engine.loadedLevel, Time.time);

		// while a recorder is loaded, only its state is printed and the game lines below are
		// skipped
		if (BeatManager.mgr != null)
		{
			BeatManager m = BeatManager.mgr;
			if (m.srcMain == null) return s.ToString(); // before the level's first frame: no track yet
			s.AppendFormat(invariant, "track {0}: {1} beats, {2} events, at sample {3} of {4}\n", m.trackIndex, m.beatData.beatPoints.Count, m.eventData.eventPoints.Count, m.srcMain.timeSamples, m.srcMain.clip.samples);
			foreach (BeatPoint p in m.beatData.beatPoints) s.AppendFormat(invariant, "beat {0} {1} {2} {3} {4}\n", p.index, p.sample, p.profile, p.shape, p.angleIndex);
			foreach (EventPoint p in m.eventData.eventPoints) s.AppendFormat(invariant, "event {0} {1} {2} {3} {4}\n", p.index, p.sample, p.type, p.keyFirst, p.keySecond);
			return s.ToString();
		}

		foreach (KeyValuePair<MessageType, Message> m in Global.msg.messages.OrderBy(_m => _m.Key))
			if (!string.IsNullOrEmpty(m.Value.text))
				s.AppendFormat("{0}: {1}\n", m.Key, m.Value.text.Replace("\n", " "));

		if (Global.hud.buttons != null)
		{
			IEnumerable<GuiButton> active = Global.hud.buttons.Values.Where(_b => _b.status == ButtonStatus.Active && _b.c.enabled);
			s.Append("buttons:").Append(string.Concat(active.OrderBy(_b => _b.type).ThenBy(_b => _b.key).Select(_b => " " + _b.type + " " + _b.key))).Append('\n');
		}

		GameObject anchorRoot = GameObject.Find("_anchorRoot"); // the trap, made in the game's first frame
		if (Game.my != null && anchorRoot != null)
		{
			Game g = Game.my;
			// score is non-public and read by name through reflection; renaming that field breaks
			// show only when it runs
			int score = (int)typeof(Game).GetField("score", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(g);
			s.AppendFormat(invariant, "score {0}, combo x{1}, accuracy {2}/{3}, profile {4}, trap angle {5:F0}\n",
				score, g.comboModifier, g.accuracyCurrent, g.accuracyComplete, Game.player.profile, anchorRoot.transform.localRotation.eulerAngles.z);
			foreach (Row row in Game.spawner.rows.Where(_r => _r.status == Status.Active))
				s.Append("orbs:").Append(string.Concat(row.rhythmOrbs.Where(_o => _o.status == Status.Active).Select(_o => string.Format(invariant, " {0:F0}", _o.angle))))
					.AppendFormat(invariant, " ({0:F0}% of the way)\n", 100 * row.rhythmOrbs[0].counter);
		}
		return s.ToString();
	}

	#endregion
}
