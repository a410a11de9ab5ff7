/*
 * Tests for the recorder level: key presses add beats that are written to the track's data file,
 * marker commands move, clone and remove beats and events and save them, and the loop region
 * rewinds playback. Each test starts through a helper that selects recorder track 1, starts the
 * level on the given asset folder, checks the "show" output and waits half a second. Tests that
 * write use a copied asset folder, so restarting on the same copy reloads what was saved.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RecorderTests
{
	static BeatManager Start(string _assets)
	{
		// Set before Play.Start, which starts the level.
		Scenes.recorderTrack = 1;
		Play.Start("recorder", null, null, false, _assets);
		Assert.StartsWith("level recorder", Play.Do("show"));
		Play.Do("wait 0.5");
		return BeatManager.mgr;
	}

	[Fact]
	public void Recorder_RecordsBeatsAndEventsAndLoadsThemAgain()
	{
		string assets = Play.CopyAssets();
		BeatManager manager = Start(assets);
		// Each loaded beat gets one beat marker in the scene.
		Assert.Equal(36, manager.beatData.beatPoints.Count);
		Assert.Equal(36, Markers.Count<BeatMarker>());

		// Three "w" presses raise the beats from 36 to 39; after the restart, the saved file holds
		// six events.
		Play.Do("key w", "wait 0.5", "key w", "wait 0.5", "key w", "key e");
		Assert.Equal(39, manager.beatData.beatPoints.Count);
		string[] lines = File.ReadAllLines(Path.Combine(assets, "Resources/data/1_ArtistB_PickTheBass.txt"));
		// Each saved line reads "index sample Single Circle 0", matching the in-memory sample.
		Assert.Equal("0 " + manager.beatData.beatPoints[0].sample + " Single Circle 0", lines[0]);
		Assert.Equal(39, lines.Count(_l => _l != ""));

		manager = Start(assets);
		Assert.Equal(39, manager.beatData.beatPoints.Count);
		Assert.Equal(6, manager.eventData.eventPoints.Count);
		Assert.Contains(manager.eventData.eventPoints, _e => _e.type == GameEventType.None && _e.sample > 0);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Marker_OffsetSnapsToTheSubStepAndUpdateSaves()
	{
		string assets = Play.CopyAssets();
		BeatManager manager = Start(assets);
		int sample = manager.beatData.beatPoints[3].sample;
		Play.Do("marker beat 3 offset 1", "marker beat 3 update");

		int moved = manager.beatData.beatPoints[3].sample;
		// The offset lands on a sub-step boundary within 1.5 sub-steps above the old sample: with
		// a 1000-sample sub-step, 3200 may become 4000.
		Assert.Equal(0, moved % manager.samplesInSubStep);
		Assert.InRange(moved, sample, sample + manager.samplesInSubStep * 3 / 2);
		// Updating keeps the marker count, so it adds no marker.
		Assert.Equal(36, Markers.Count<BeatMarker>());

		Play.Do("marker event 2 offset -1", "marker event 2 update");
		Assert.Equal(5, Markers.Count<EventMarker>());
		manager = Start(assets);
		Assert.Equal(moved, manager.beatData.beatPoints[3].sample);
		Assert.Equal(0, manager.eventData.eventPoints[2].sample % manager.samplesInSubStep);

		// Clone and remove are checked only after a restart.
		Play.Do("marker beat 0 clone");
		Assert.Equal(37, Start(assets).beatData.beatPoints.Count);
		Play.Do("marker beat 0 remove");
		Assert.Equal(36, Start(assets).beatData.beatPoints.Count);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Recorder_LoopRegionRewindsAndBeatsPlayOnTheVisualizer()
	{
		BeatManager manager = Start(null);
		manager.loopRegion = LoopRegion.Beats4;
		Play.Do("wait 2.5");
		// With a four-beat loop, 2.5 s of play still leaves the playhead inside the first five
		// steps.
		Assert.InRange(manager.srcMain.timeSamples, 0, 5 * manager.samplesInStep);

		manager.loopRegion = LoopRegion.Off;
		Play.Do("wait 6");
		Transform sprites = GameObject.Find("_sprites").transform;
		Assert.Contains(Enumerable.Range(0, sprites.childCount), _i => sprites.GetChild(_i).renderer.enabled);
		Assert.Empty(Engine.errors);

		// a start block past the last beat plays nothing; a data file without beats plays nothing either
		manager = Start(null);
		// Block 11 lies past the last beat; RewindTimeSample moves playback there.
		manager.startBlock = 11;
		manager.RewindTimeSample();
		Play.Do("wait 1");
		sprites = GameObject.Find("_sprites").transform;
		Assert.DoesNotContain(Enumerable.Range(0, sprites.childCount), _i => sprites.GetChild(_i).renderer.enabled);

		string assets = Play.CopyAssets();
		// A file holding only a newline has no beats; loading it must log no errors.
		File.WriteAllText(Path.Combine(assets, "Resources/data/1_ArtistB_PickTheBass.txt"), "\n");
		Start(assets);
		Play.Do("wait 0.5");
		Assert.Empty(Engine.errors);
	}
}

static class Markers
{
	/// <summary>
	/// Counts the scene objects that carry a T component, such as beat or event markers.
	/// </summary>
	public static int Count<T>() where T : MonoBehaviour
	{
		return Engine.sceneObjects.Count(_o => _o.GetComponent<T>() != null);
	}
}
