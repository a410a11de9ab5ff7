/*
 * Drives the startup and menu levels and the game's pause screen with scripted commands (waits,
 * button taps and Escape presses), then checks which buttons can be pressed, the texts shown, the
 * loaded level, saved PlayerPrefs keys and the OpenURL lines in Play.log. Play.Start gets
 * key=value presets and optionally a callback that sets fields such as online, debugOnlineStatus
 * or debugExitButton. Some tests also pass a fourth argument, true, to get the handheld and
 * Android behaviour. Serve and OnlineWith run a local HTTP server so that the online check sees
 * images of chosen sizes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// These presets are shared by the tests that need track selection unlocked and the startup
	/// skippable.
	/// </summary>
	static readonly string[] tutorialPassed = { "tutorialIsFinished=1", "startupCanBePassed=1" };

	[Fact]
	public void Startup_FourSkipPhasesThenTheMenu()
	{
		Play.Start("startup", new[] { "startupCanBePassed=1" });
		Play.Do("wait 2");
		Assert.True(Play.Pressable(ButtonType.Skip, 0));
		Assert.True(Play.Pressable(ButtonType.BackToMenu, 0));

		Play.Do("wait 4.5");    // the first phase ends by itself
		// After phase 0 ends, its Skip button is gone; each later phase offers its own Skip key.
		Assert.False(Play.Pressable(ButtonType.Skip, 0));
		// Keys 1 to 3 each become pressable within a second and are tapped, which together with
		// phase 0 makes four phases.
		for (int key = 1; key < 4; key++)
		{
			Play.Do("wait 1");
			Assert.True(Play.Pressable(ButtonType.Skip, key));
			Play.Do("tap Skip " + key);
		}
		Play.Do("wait 1.5");

		Assert.Equal("menu", Engine.loadedLevel);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Startup_BackToMenuOnlyOnceItCanBePassed()
	{
		Play.Start("startup");
		// Without the startupCanBePassed preset, the BackToMenu tap leaves the level unchanged.
		Play.Do("wait 2", "tap BackToMenu", "wait 2");
		Assert.Equal("startup", Engine.loadedLevel);

		Play.Start("startup", new[] { "startupCanBePassed=1" });
		Play.Do("wait 2", "tap BackToMenu", "wait 2");
		Assert.Equal("menu", Engine.loadedLevel);
	}

	[Fact]
	public void Menu_TitleClockTrackTextsLoopingMusicAndTunnel()
	{
		Play.Start("menu");
		string shown = Play.Do("wait 2", "show");

		Assert.Contains("GameTitle: DubSlider v1.0", shown);
		// The clock text must be two digits, a spaced colon, then two digits, for example "09 :
		// 41".
		Assert.Matches(new Regex(@"SystemTime: \d\d : \d\d"), shown);
		Assert.Equal("Artist.A", Play.Text(MessageType.TrackAuthor));
		Assert.Equal("Sound Of Silence", Play.Text(MessageType.TrackName));
		Assert.Equal("tutorial", Play.Text(MessageType.TrackRecordTitle));
		Assert.Contains("buttons: Play 0", shown);

		AudioSource music = Global.snd.src[0];
		Assert.Equal("0_ArtistA_SoundOfSilence", music.clip.name);
		// Playback is placed 100 samples before the clip end. After one second the source must
		// still play and sit within the first two seconds' worth of samples, which proves that it
		// looped.
		music.timeSamples = music.clip.samples - 100;
		Play.Do("wait 1");
		Assert.True(music.isPlaying && music.timeSamples < music.clip.frequency * 2);

		Assert.Equal(1, Global.tunnel.seg[12].t.childCount);   // the cap
		Assert.Equal(1, Global.tunnel.seg[6].t.childCount);    // the ring
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SelectTrack_CrossFadesToTheOtherSourceAndResetsEvents()
	{
		// The stored accuracy of 80.5 is expected to show as "80%", so the shown value is floored.
		Play.Start("menu", tutorialPassed.Concat(new[] { "trackScore_1=500", "trackAccuracy_1=80.5" }).ToArray());
		Play.Do("wait 2", "tap SelectTrack 1", "wait 2");

		// After the cross-fade, source 1 carries the new clip at full volume and source 0 is
		// silenced.
		Assert.Equal(1, Global.snd.mainSrcIndex);
		Assert.Equal("1_ArtistB_PickTheBass", Global.snd.src[1].clip.name);
		Assert.Equal(0f, Global.snd.src[0].volume);
		Assert.Equal(Global.snd.volume, Global.snd.src[1].volume);
		Assert.Equal("track 1/6", Play.Text(MessageType.TrackRecordTitle));
		Assert.Equal("500", Play.Text(MessageType.TrackRecord));
		Assert.Equal("80%", Play.Text(MessageType.Accuracy));
		Assert.True(Global.ev.previousSample > 0);

		Play.Do("tap SelectTrack -1", "wait 2");
		Assert.Equal("tutorial", Play.Text(MessageType.TrackRecordTitle));
		// A second step back from the tutorial wraps round to the last track, 6 of 6, which has no
		// record and shows "- - -".
		Play.Do("tap SelectTrack -1", "wait 2");
		Assert.Equal("track 6/6", Play.Text(MessageType.TrackRecordTitle));
		Assert.Equal("- - -", Play.Text(MessageType.TrackRecord));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PlayReplayAndBackToMenu_FadeSaveTheTrackAndLoad()
	{
		Play.Start("menu", tutorialPassed);
		Play.Do("wait 2", "tap SelectTrack 1", "wait 2", "tap Play", "wait 2");
		Assert.Equal("game", Engine.loadedLevel);
		// Pressing Play saves the selected track under "track", which the game level then loads as
		// track 1.
		Assert.Equal(1, PlayerPrefs.GetInt("track"));
		Assert.Equal(1, Global.snd.track.index);

		// Replay from the pause menu reloads the same track and restores the time scale to 1.
		Play.Do("wait 2", "tap Pause 0", "wait 1", "tap Replay", "wait 2");
		Assert.Equal("game", Engine.loadedLevel);
		Assert.Equal(1, Global.snd.track.index);
		Assert.Equal(1f, Global.use.gameTimeScale);

		Play.Do("wait 2", "tap Pause 0", "wait 1", "tap BackToMenu", "wait 2");
		Assert.Equal("menu", Engine.loadedLevel);
		// Going back to the menu keeps track 1 selected.
		Assert.Equal(1, Global.use.trackSelected);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Pause_StopsTimeAndMusicAndSetsSensitivity()
	{
		Play.Start("game", new[] { "track=1" });
		Play.Do("wait 3", "tap Pause 0", "wait 1");
		Assert.Equal(0f, Global.use.gameTimeScale);
		// With the time scale at 0, the music sample must not move during a further second of
		// frames.
		int sample = Global.snd.src[0].timeSamples;
		Play.Do("wait 1");
		Assert.Equal(sample, Global.snd.src[0].timeSamples);
		Assert.True(Play.Pressable(ButtonType.Replay, 0) && Play.Pressable(ButtonType.BackToMenu, 0));
		// Profile switching is blocked while the game is paused.
		Assert.False(Play.Pressable(ButtonType.SwitchProfile, 2));

		// Tapping the already chosen sensitivity again keeps it at 4, so the tap selects and does
		// not toggle.
		Play.Do("tap Sensitivity 4", "wait 1", "tap Sensitivity 4", "wait 1");
		Assert.Equal(4, Global.use.swipeSensitivity);
		Assert.Equal(4, PlayerPrefs.GetInt("swipeSensitivity"));
		Assert.Equal("Sensitivity 4", Play.Text(MessageType.Note));
		// The chosen button is expected to show sprite 37 and the others sprite 36.
		Assert.Equal(37, Play.Button(ButtonType.Sensitivity, 4).atlas.spriteIndex);
		Assert.Equal(36, Play.Button(ButtonType.Sensitivity, 1).atlas.spriteIndex);

		Play.Do("tap Pause 1", "wait 1.5");
		Assert.Equal(1f, Global.use.gameTimeScale);
		Assert.True(Global.snd.src[0].timeSamples > sample);
		Assert.True(Play.Pressable(ButtonType.SwitchProfile, 2));

		// Escape both pauses and resumes; the half second between the presses lets the pause
		// transition finish.
		Play.Do("key Escape", "wait 1");
		Assert.Equal(0f, Global.use.gameTimeScale);
		Play.Do("wait 0.5", "key Escape", "wait 1");
		Assert.Equal(1f, Global.use.gameTimeScale);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void Options_ControlsOverlayAndEraseInThreeSteps()
	{
		Play.Start("menu", tutorialPassed.Concat(new[] { "trackScore_1=500" }).ToArray());
		Play.Do("wait 2", "tap Options", "wait 1", "tap Controls 0", "wait 1");
		// Controls 0 stores 1 under controlsIsOnLeft and reports it in the TrackName text.
		Assert.Equal(1, PlayerPrefs.GetInt("controlsIsOnLeft"));
		Assert.Equal("are on the left", Play.Text(MessageType.TrackName));

		Transform overlay = GameObject.Find("_screenOverlay").transform;
		Play.Do("tap Overlay 0", "wait 1");
		Assert.Equal(1, PlayerPrefs.GetInt("overlayType"));
		// With overlay type 1, the largest u coordinate of the overlay mesh must equal half the
		// screen width to 3 decimal places; Overlay 1 then hides the renderer.
		Assert.Equal(Screen.width / 2f, overlay.GetComponent<MeshFilter>().mesh.uv.Max(_uv => _uv.x), 3);
		Play.Do("tap Overlay 1", "wait 1");
		Assert.False(overlay.renderer.enabled);

		// Erasing takes three taps in order, one second apart. It removes the stored score and the
		// tutorial flag, resets the selection to 0 and removes SelectTrack 1.
		Play.Do("tap Erase 0", "wait 1", "tap Erase 1", "wait 1", "tap Erase 2", "wait 2");
		Assert.False(PlayerPrefs.HasKey("trackScore_1") || PlayerPrefs.HasKey("tutorialIsFinished"));
		Assert.Equal(0, Global.use.trackSelected);
		Assert.Null(Play.Button(ButtonType.SelectTrack, 1));

		Play.Start("game", new[] { "controlsIsOnLeft=1", "track=1" });
		Play.Do("wait 2");
		// With controls on the left, the SwitchProfile 2 button sits at a negative world x.
		Assert.True(Play.Button(ButtonType.SwitchProfile, 2).t.position.x < 0);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void AuthorInfo_LinksAsButtonsWhenOnline()
	{
		Play.Start("menu", null, _c => _c.online = OnlineStatus.ForceOnline);
		Play.Do("wait 2", "tap AuthorInfo", "wait 1");
		// Only the first link button is pressable, and its sprite index is the integer value of
		// LinkType.VKontakte.
		Assert.True(Play.Pressable(ButtonType.Link, 0));
		Assert.False(Play.Pressable(ButtonType.Link, 1));
		Assert.Equal((int)LinkType.VKontakte, Play.Button(ButtonType.Link, 0).atlas.spriteIndex);

		// The URL opens with a delay: it is absent from the log after 0.5 seconds and present
		// after 1.1.
		Play.Do("tap Link 0", "wait 0.5");
		Assert.DoesNotContain("OpenURL http://vk.com/artist_a", Play.log);
		Play.Do("wait 0.6");
		Assert.Contains("OpenURL http://vk.com/artist_a", Play.log);

		Play.Start("menu", null, _c => _c.online = OnlineStatus.ForceOffline);
		Play.Do("wait 2", "tap AuthorInfo", "wait 1");
		// Offline, the link button is disabled and a note explains why.
		Assert.Equal(ButtonStatus.Disabled, Play.Button(ButtonType.Link, 0).status);
		Assert.Equal("no internet connection", Play.Text(MessageType.Note));
	}

	[Fact]
	public void Support_OpensTheStoreOnAndroidAndNotesElsewhere()
	{
		// With the fourth argument true, the store links open and the mail subject is tagged
		// [Android].
		Play.Start("menu", null, _c => _c.online = OnlineStatus.ForceOnline, true);
		Play.Do("wait 2", "tap Support", "wait 1");
		Assert.Equal(Data21(), Play.Text(MessageType.Note));
		// RateThisApp and Games each need tap 0 and then tap 1 before a URL opens.
		Play.Do("tap RateThisApp 0", "wait 1", "tap RateThisApp 1", "wait 1.5", "tap Games 0", "wait 1", "tap Games 1", "wait 1.5", "tap Mail", "wait 0.5");
		Assert.Contains("OpenURL http://play.google.com/store/apps/details?id=com.tormelor.DubSlider", Play.log);
		Assert.Contains("OpenURL http://play.google.com/store/search?q=idatank", Play.log);
		Assert.Contains(Play.log, _l => _l.StartsWith("OpenURL mailto:support@tormelor.com?subject=dubSlider 1.0 [Android]"));

		Play.Start("menu", null, _c => _c.online = OnlineStatus.ForceOnline);
		Play.Do("wait 2", "tap Support", "wait 1", "tap RateThisApp 0", "wait 1", "tap RateThisApp 1", "wait 1");
		// Without the flag, the rate step only shows a note and no OpenURL line is logged.
		Assert.Equal("[AppStore rate link is not implemented yet]", Play.Text(MessageType.Note));
		Assert.DoesNotContain(Play.log, _l => _l.StartsWith("OpenURL"));

		Play.Start("menu", null, _c => _c.online = OnlineStatus.ForceOffline);
		Play.Do("wait 2", "tap Support", "wait 1");
		Assert.Equal("no internet connection", Play.Text(MessageType.Note));
		// Offline, the Support screen shows the no-connection note and RateThisApp 0 can't be
		// pressed.
		Assert.False(Play.Pressable(ButtonType.RateThisApp, 0));
	}

	static string Data21() { return Global.dat.notes[21]; }

	[Fact]
	public void Exit_WithConfirmationOnHandheldsOrDebugButton()
	{
		Play.Start("menu", null, null, true);
		// On a handheld, Exit 1 leads to a Quit prompt; Confirm 0 declines, and quitting follows
		// only after two Escape presses a second apart.
		Play.Do("wait 2", "tap Exit 1", "wait 1");
		Assert.Equal("Quit", Play.Text(MessageType.TrackAuthor));
		Play.Do("tap Confirm 0", "wait 1");
		Assert.False(Engine.quit);
		Play.Do("key Escape", "wait 1", "key Escape");
		Assert.True(Engine.quit);

		Play.Start("menu");
		Play.Do("wait 2");
		// On the default platform, no Exit 1 button exists unless debugExitButton is set, as in
		// the next start.
		Assert.Null(Play.Button(ButtonType.Exit, 1));

		Play.Start("menu", null, _c => _c.debugExitButton = true);
		Play.Do("wait 2", "tap Exit 1", "wait 1", "tap Confirm 1");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void EscapeInEveryMenu_GoesBackToTheMain()
	{
		Play.Start("menu");
		foreach (string menu in new[] { "Options", "AuthorInfo", "Support" })
		{
			// Each menu is entered, left with Escape, and must return to Main with Play pressable
			// again.
			Play.Do("wait 1.5", "tap " + menu, "wait 1.5", "key Escape", "wait 1");
			Assert.Equal(MenuType.Main, Global.hud.menuType);
			Assert.True(Play.Pressable(ButtonType.Play, 0));
		}
	}

	// a server on this machine that answers the online check with a PNG of the given size
	static HttpListener Serve(int _size)
	{
		// Handles requests for the online check; the listener is returned so that the caller can
		// stop it.
		HttpListener listener = new HttpListener();
		// Random.Next(2000) yields 0 to 1999, so the port lies between 18000 and 19999.
		int port = 18000 + new System.Random().Next(2000);
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		// The buffer is 33 bytes: a fixed 16-byte header, then zeros except bytes 19 and 23. Both
		// get the size cast to byte, so 32 writes 32 into each, and sizes above 255 wrap.
		byte[] png = new byte[33];
		new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(png, 0);
		png[19] = png[23] = (byte)_size;
		new Thread(() =>
		{
			try
			{
				// The loop serves requests until the listener stops. GetContext then throws an
				// HttpListenerException, which the catch turns into a quiet end of the thread.
				while (listener.IsListening)
				{
					HttpListenerContext context = listener.GetContext();
					// Every path other than the one the check requests gets a 404 with an empty
					// body.
					if (context.Request.Url.AbsolutePath != "/undelete/netTest.png") context.Response.StatusCode = 404;
					else context.Response.OutputStream.Write(png, 0, png.Length);
					context.Response.Close();
				}
			}
			catch (HttpListenerException) { }
		}) { IsBackground = true }.Start();
		// WWW requests are pointed at the local server, so the check reaches it instead of the
		// network.
		WWW.baseAddress = "http://127.0.0.1:" + port;
		return listener;
	}

	/// <summary>
	/// Reports whether a fresh menu level considers itself online after one second against a server
	/// of the given size. Both the isOnline flag and the logged "Online is True" line are required.
	/// </summary>
	static bool OnlineWith(int _size)
	{
		Play.Start("menu", null, _c => _c.debugOnlineStatus = true);
		// A size of 0 starts no server; using accepts null, so nothing is disposed. Otherwise
		// disposing the listener stops it and ends the serving thread.
		using (HttpListener server = _size > 0 ? Serve(_size) : null)
		{
			Play.Do("wait 1");
			return Global.use.isOnline && Play.log.Contains("Online is True");
		}
	}

	[Fact]
	public void OnlineCheck_RealForcedAndLogged()
	{
		// A 32-size image passes the check, a 16-size image fails it, and no server at all also
		// counts as offline.
		Assert.True(OnlineWith(32));
		Assert.False(OnlineWith(16));
		Assert.False(OnlineWith(0));

		Play.Start("menu", null, _c => { _c.online = OnlineStatus.ForceOnline; _c.debugOnlineStatus = true; });
		Play.Do("wait 1");
		Assert.True(Global.use.isOnline);
		// A forced status is logged with a [FORCED] suffix.
		Assert.Contains("Online is True [FORCED]", Play.log);

		Play.Start("menu", null, _c => _c.online = OnlineStatus.ForceOffline);
		// Setting isOnline by hand and then regaining focus must reapply the forced offline
		// status.
		Global.use.isOnline = true;
		Engine.Focus(true);
		Assert.False(Global.use.isOnline);
	}

	[Fact]
	public void DebugFps_ShowsTheFrameRate()
	{
		Play.Start("game", new[] { "track=1" }, _c => _c.debugFPS = true);
		Play.Do("wait 2");
		// The FPS text is parsed with the current culture and must lie between 60 and 61
		// inclusive.
		Assert.InRange(float.Parse(Play.Text(MessageType.DebugFPS)), 60, 61);
	}
}
