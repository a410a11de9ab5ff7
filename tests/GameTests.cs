/*
 * Plays tracks through the Play and Engine helpers and checks how caught and missed orbs change
 * the score, the accuracy, the combo multiplier, the texts shown and the records saved in
 * PlayerPrefs. Each test starts a level with key=value presets and advances frames by waiting,
 * steering or catching, then reads the game state. Score pulls the private score field by
 * reflection, and RunUntilJudged steps frames until the music passes a given beat. Every test also
 * asserts that Engine.errors stayed empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GameTests
{
	/// <summary>
	/// Reflection reaches the private instance field "score" of Game.my; if the field is renamed,
	/// GetField returns null and GetValue then throws a NullReferenceException.
	/// </summary>
	static int Score() { return (int)typeof(Game).GetField("score", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game.my); }

	static BeatPoint Beat(int _index) { return Global.snd.track.beatData.beatPoints[_index]; }

	// runs until the beat has been judged at the player's ring
	static void RunUntilJudged(int _index, Action _everyFrame)
	{
		// One extra frame is run after each callback while source 0 is at or before the beat's
		// sample plus 1000. With a beat at sample 44100, the loop stops on the first frame past
		// 45100. If the music is already past that point, not even the callback runs.
		while (Global.snd.src[0].timeSamples <= Beat(_index).sample + 1000)
		{
			_everyFrame();
			Engine.Frame();
		}
	}

	static void StartTrack(int _track)
	{
		// The presets use the same keys that later tests read back through PlayerPrefs; track
		// picks the track to play.
		Play.Start("game", new[] { "tutorialIsFinished=1", "track=" + _track });
		// The "show" dump confirms that the game level is loaded before the two seconds of warm-up
		// frames.
		Assert.StartsWith("level game", Play.Do("show"));
		Play.Do("wait 2");
	}

	[Fact]
	public void Game_CatchingOrbsScoresCombosAndRecords()
	{
		StartTrack(1);
		// Every orb is caught for 45 seconds of play, long enough to reach the track's end screen.
		Play.CatchAll(45);

		Assert.Equal("new record", Play.Text(MessageType.TrackRecordTitle));
		int score = Score();
		Assert.True(score > 0);
		Assert.Equal("" + score, Play.Text(MessageType.TrackRecord));
		Assert.Equal(score, PlayerPrefs.GetInt("trackScore_1"));
		// The percentage is recomputed here the same way it is stored; the shown text floors it,
		// so 87.6 appears as "87%".
		float accuracy = Game.my.accuracyCurrent * 100f / Game.my.accuracyComplete;
		Assert.True(accuracy > 80);
		Assert.Equal(accuracy, PlayerPrefs.GetFloat("trackAccuracy_1"));
		Assert.Equal(Mathf.FloorToInt(accuracy) + "%", Play.Text(MessageType.Accuracy));
		Assert.True(Play.Pressable(ButtonType.Replay, 0) && Play.Pressable(ButtonType.BackToMenu, 0));
		Assert.Empty(Engine.errors);

		// again, idle: nothing caught, the record stays
		Play.Do("tap Replay", "wait 45");
		// With nothing caught on the replay, the title falls back to "your score" and
		// accuracyCurrent ends at zero, so the shown accuracy is "0%".
		Assert.Equal("your score", Play.Text(MessageType.TrackRecordTitle));
		Assert.Equal("0%", Play.Text(MessageType.Accuracy));
		Assert.Equal(score, PlayerPrefs.GetInt("trackScore_1"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Combo_RisesEveryTenCaughtRowsAndFallsOnAMiss()
	{
		StartTrack(1);
		// The span evaluates to 4 + 8.57 + 1 ≈ 13.57 seconds; the combo must be x2 after it, as
		// the test name describes.
		Play.CatchAll(4 + 10 * 60f * 2 / 140 + 1);
		Assert.Equal(2, Game.my.comboModifier);
		Assert.Equal("x2", Play.Text(MessageType.Combo));

		// Picks the first beat still ahead of the playback position. FindIndex gives -1 when none
		// is left, and Beat would then throw.
		int next = Global.snd.track.beatData.beatPoints.FindIndex(_b => _b.sample > Global.snd.src[0].timeSamples);
		RunUntilJudged(next, () => Game.player.SetProfile(1));    // trap closed: a miss
		// The following beat is steered onto and caught, so the drop to x1 comes from the miss
		// alone.
		RunUntilJudged(next + 1, Play.Steer);
		Play.CatchAll(1);
		Assert.Equal(1, Game.my.comboModifier);
		Assert.Equal("x1", Play.Text(MessageType.Combo));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Spawner_SendsRowsOnTheBeatMapAndJudgesThem()
	{
		StartTrack(1);
		BeatPoint first = Beat(0);
		List<float> angles = null;
		Play.Do("tap SwitchProfile 2");
		Play.Frames(2.5f, () =>
		{
			Row row = Game.spawner.rows.FirstOrDefault(_r => _r.status == Status.Active);
			// The angles are captured only once, from the first frame that has an active row, so
			// later rows can't overwrite them.
			if (angles == null && row != null) angles = row.rhythmOrbs.Where(_o => _o.status == Status.Active).Select(_o => _o.angle).ToList();
		});
		// Angle indices step by 30 degrees; an angleIndex of 3 is expected to spawn its single orb
		// at 90.
		Assert.Equal(new[] { first.angleIndex * 30f }, angles);

		// caught: a dual trap on the single orb
		RunUntilJudged(0, () => { });
		// A full catch at combo x1 scores 10 × share 1 × 15 × 1 = 150, the same formula the partly
		// caught test uses with a third.
		Assert.Equal(10 * 15, Score());
		Assert.Equal(Game.my.accuracyComplete, Game.my.accuracyCurrent);

		// missed: the trap turned away
		Transform root = GameObject.Find("_anchorRoot").transform;
		// The rotation is reapplied every frame, keeping the trap 90 degrees off the beat's angle
		// until the beat is judged.
		RunUntilJudged(1, () => root.localRotation = Quaternion.Euler(0, 0, Beat(1).angleIndex * 30 + 90));
		Assert.Equal(10 * 15, Score());
		// The missed orb costs exactly one accuracy point and turns the combo bonus off, while the
		// score stays where it was.
		Assert.Equal(Game.my.accuracyComplete - 1, Game.my.accuracyCurrent);
		Assert.False(Game.my.comboBonusEnabled);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Spawner_PartlyCaughtRowScoresItsShare()
	{
		StartTrack(1);
		int triple = Global.snd.track.beatData.beatPoints.FindIndex(_b => _b.profile == Profile.Triple);
		// Everything before the triple row is caught, so the baseline below reflects no misses of
		// its own.
		RunUntilJudged(triple - 1, Play.Steer);
		int score = Score(), accuracy = Game.my.accuracyCurrent;

		// a dual trap on a triple row: one orb of three
		Transform root = GameObject.Find("_anchorRoot").transform;
		// The profile is set only while it differs, and the anchor is aimed straight at the row's
		// angle so that one orb lands in the dual trap.
		RunUntilJudged(triple, () =>
		{
			if (Game.player.profile != 2) Game.player.SetProfile(2);
			root.localRotation = Quaternion.Euler(0, 0, Beat(triple).angleIndex * 30);
		});

		// Two of the three orbs are missed, and each miss removes one accuracy point.
		Assert.Equal(accuracy - 2, Game.my.accuracyCurrent);
		// A third of the 150 that a full row earns; the float product is truncated by the int
		// cast, so a result just under 50 would give 49.
		Assert.Equal(score + (int)(10 * (1 / 3f) * 15 * 1), Score());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Tutorial_NotesLoopsAndPassesAtSeventyPercent()
	{
		Play.Start("game", new[] { "track=0" });
		List<string> notes = new List<string>();
		// Only changes of the Note text are recorded, so a note held over many frames counts once.
		Play.Frames(41, () =>
		{
			Play.Steer();
			string note = Play.Text(MessageType.Note);
			if (note != notes.LastOrDefault()) notes.Add(note);
		});
		// The tutorial shows no score or combo text at all, so both lookups give null.
		Assert.Null(Play.Text(MessageType.Score));
		Assert.Null(Play.Text(MessageType.Combo));
		// The empty note between messages is filtered out, and notes 1 to 6 must appear in that
		// order.
		Assert.Equal(Global.dat.notes.Skip(1).Take(6), notes.Where(_n => _n != "").Take(6));
		Assert.True(Game.my.endTrackIsReached);
		Assert.True(PlayerPrefs.HasKey("tutorialIsFinished"));
		Assert.Equal("Passed", Play.Text(MessageType.TrackAuthor));

		// the music loops and the rows come again, unjudged
		int accuracy = Game.my.accuracyCurrent;
		// After ten more seconds the playback position is back in the first half of the track,
		// which shows that the music has looped.
		Play.Do("wait 10");
		Assert.True(Global.snd.src[0].timeSamples < Global.snd.track.samples / 2);
		Assert.Contains(Game.spawner.rows, _r => _r.status == Status.Active);
		Assert.Equal(accuracy, Game.my.accuracyCurrent);
		Assert.Empty(Engine.errors);

		// Restarting the menu with the tutorialIsFinished preset is what unlocks SelectTrack 1.
		Play.Start("menu", new[] { "tutorialIsFinished=1" });
		Play.Do("wait 2");
		Assert.True(Play.Pressable(ButtonType.SelectTrack, 1));
	}

	[Fact]
	public void Tutorial_FailedBelowSeventyPercent()
	{
		Play.Start("game", new[] { "track=0" });
		// Nothing steers during the 42 seconds, so accuracy stays under the threshold and note 12
		// is shown instead of a pass.
		Play.Do("wait 42");
		Assert.True(Game.my.endTrackIsReached);
		Assert.False(PlayerPrefs.HasKey("tutorialIsFinished"));
		Assert.Equal(Global.dat.notes[12], Play.Text(MessageType.Note));
		Assert.Empty(Engine.errors);
	}
}
