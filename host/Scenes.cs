// The host's part of Unity: builds each level's objects in code, with the components and values a scene
// holds. Missing art is a blank placeholder: a white quad.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each level's method starts with BuildGlobal, which also builds the cameras, then finds the HUD
/// camera by name to hang its parts under it.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// The start accepts only names in this array, and Build's switch needs a case for each, or
	/// Build throws ArgumentException for that name.
	/// </summary>
	public static readonly string[] levels = { "startup", "menu", "game", "recorder" };

	// options the start was given: the Config a scene would hold, the track the recorder opens
	public static Action<Config> configure = _config => { };
	public static int recorderTrack = 1;

	/// <summary>
	/// One Material shared by every quad's renderer.
	/// </summary>
	static readonly Material spriteMaterial = new Material(Shader.Find("Sprites"));

	#region Parts
	/// <summary>
	/// A fresh mesh per call, so no two quads share vertex data; corners at ±0.5 in the XY plane
	/// around the origin make a quad's localScale its size, so (2, 0.6, 1) gives a 2 by 0.6 quad.
	/// </summary>
	static Mesh QuadMesh()
	{
		Mesh mesh = new Mesh();
		mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, -0.5f, 0) };
		mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
		mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
		mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	static GameObject Node(string _name, Transform _parent, Vector3 _position)
	{
		GameObject go = new GameObject(_name);
		// The parent is set before localPosition so that the position is taken relative to that
		// parent; a null parent leaves the object at the root.
		if (_parent != null) go.transform.parent = _parent;
		go.transform.localPosition = _position;
		return go;
	}

	static GameObject Quad(string _name, Transform _parent, Vector3 _position, Vector3 _scale, bool _atlas)
	{
		GameObject go = Node(_name, _parent, _position);
		go.transform.localScale = _scale;
		go.AddComponent<MeshFilter>().mesh = QuadMesh();
		go.AddComponent<MeshRenderer>().material = spriteMaterial;
		// Only quads asked for with _atlas get an AtlasPlane; Button relies on it being there when
		// it calls Process.
		if (_atlas) go.AddComponent<AtlasPlane>();
		return go;
	}

	/// <summary>
	/// A unit quad at the root with an AtlasPlane: the template for parts that need only a sprite.
	/// </summary>
	static GameObject Prefab(string _name)
	{
		return Quad(_name, null, Vector3.zero, Vector3.one, true);
	}

	static void Button(Transform _hud, ButtonType _type, int _key, MenuType _menu, ButtonStatus _status, float _x, float _y, int _sprite)
	{
		// With the HUD camera's 90° field of view, the visible height at z 0.3 spans y -0.3 to
		// 0.3, so buttons placed at y ±0.25 sit near the top and bottom edges.
		GameObject go = Quad("button_" + _type + "_" + _key, _hud, new Vector3(_x, _y, 0.3f), new Vector3(0.05f, 0.05f, 0.05f), true);
		go.GetComponent<AtlasPlane>().Process(_sprite);
		go.AddComponent<BoxCollider>();
		GuiButton button = go.AddComponent<GuiButton>();
		button.type = _type;
		button.key = _key;
		button.menu = _menu;
		button.status = _status;
		// Goal equals status, so each button starts settled in its first state.
		button.statusGoal = _status;
		// Staggered by key: key 3 starts at 0.15, key -1 at -0.05.
		button.startTime = 0.05f * _key;
		button.aspectCorrect = AspectCorrectType.Position;
	}

	// every scene's _global; the recorder's holds only what the recorder reads: Global with its Config, and Data
	static void BuildGlobal(bool _game)
	{
		GameObject go = new GameObject("_global");

		Global global = go.AddComponent<Global>();
		// Defaults come first and configure runs after, so a --config pair from the start
		// overrides them; for example platform=Desktop replaces Android.
		global.config = new Config { platform = PlatformType.Android, version = "1.0", online = OnlineStatus.Real, markFirstAnchor = true };
		configure(global.config);
		global.flyingTextPrefab = Engine.MakePrefab(new GameObject("flyingText"));
		go.AddComponent<Data>();
		BuildCameras();
		// The recorder level stops here, with Global, Config, Data and the cameras only.
		if (!_game) return;

		go.AddComponent<Messager>();
		go.AddComponent<Tool>();
		go.AddComponent<Tesla>().trapTrail = new Material(Shader.Find("Trail"));
		go.AddComponent<Effector>();
		go.AddComponent<HUD>();
		go.AddComponent<InputController>();
		go.AddComponent<AudioSource>().playOnAwake = false;

		Sound sound = go.AddComponent<Sound>();
		sound.volume = 1f;
		sound.spectrumBarPrefab = Engine.MakePrefab(Prefab("spectrumBar")).transform;

		TunnelManager tunnel = go.AddComponent<TunnelManager>();
		tunnel.tunnelPlanePrefab = Engine.MakePrefab(Prefab("tunnelPlane")).transform;
		tunnel.config = new TunnelConfig
		{
			radius = 1.5f, sectorsCount = 12, segmentWidth = 1f, segmentsPerU = 4, tilesPerV = 2,
			colorStart = new Color(0.1f, 0.3f, 0.5f), colorEnd = new Color(0f, 0.02f, 0.05f),
			colorMain = new Color(0.2f, 0.5f, 0.8f), colorSpectrum = new Color(0.9f, 0.4f, 0.8f),
			colorPlayer = new Color(0.3f, 0.9f, 1f), colorPlayerAnchor = new Color(0.8f, 1f, 1f), colorMissed = new Color(1f, 0.3f, 0.2f)
		};

		go.AddComponent<EventManager>();
	}

	static void BuildCameras()
	{
		// the main camera, moved by the tunnel
		Transform cam = Node("_camera", null, Vector3.zero).transform;
		// The camera that renders the tunnel is a child of _camera, so moving _camera carries it
		// along.
		Node("_cameraTunnel", cam, Vector3.zero).AddComponent<Camera>();

		// the HUD camera at the origin; its planes and buttons before it
		GameObject hud = Node("_cameraHud", null, Vector3.zero);
		hud.AddComponent<Camera>().fieldOfView = 90;
		Quad("_screenOverlay", hud.transform, new Vector3(0, 0, 0.5f), Vector3.one, false);
		// At z 0.15 it is nearer the HUD camera than any other part built here.
		Quad("_screenBlack", hud.transform, new Vector3(0, 0, 0.15f), Vector3.one, false).AddComponent<BoxCollider>();
		// With the 90° view at z 0.9, y spans -0.9 to 0.9; these planes, 0.6 high and centred at y
		// ±0.6, cover the lower and upper thirds of the view.
		Quad("_planeLower", hud.transform, new Vector3(0, -0.6f, 0.9f), new Vector3(2f, 0.6f, 1f), true);
		Quad("_planeUpper", hud.transform, new Vector3(0, 0.6f, 0.9f), new Vector3(2f, 0.6f, 1f), true);
	}

	static Transform Hud()
	{
		// Found by name, so it works only after BuildGlobal has built _cameraHud; before that Find
		// gives null and .transform throws.
		return GameObject.Find("_cameraHud").transform;
	}
	#endregion

	#region Levels
	public static void Build(string _level)
	{
		// Resources.prefabs is static, so the sprite template is made once per run and reused by
		// later Builds, under the path Resources.Load looks up.
		if (!Resources.prefabs.ContainsKey("objects/sprite"))
			Resources.prefabs["objects/sprite"] = Engine.MakePrefab(Prefab("sprite"));

		switch (_level)
		{
			case "startup": BuildStartup(); break;
			case "menu": BuildMenu(); break;
			case "game": BuildGame(); break;
			case "recorder": BuildRecorder(); break;
			default: throw new ArgumentException("no level " + _level);
		}
	}

	static void BuildStartup()
	{
		BuildGlobal(true);
		Transform hud = Hud();
		// Keys 0 to 3 at x -0.3, -0.1, 0.1 and 0.3, with sprites 20 to 23, all hidden at first.
		for (int i = 0; i < 4; i++)
			Button(hud, ButtonType.Skip, i, MenuType.Startup, ButtonStatus.Hidden, -0.3f + 0.2f * i, -0.2f, 20 + i);
		Button(hud, ButtonType.BackToMenu, 0, MenuType.Startup, ButtonStatus.Hidden, 0.4f, 0.25f, 24);
		new GameObject("_startup").AddComponent<Startup>();
	}

	static void BuildMenu()
	{
		BuildGlobal(true);
		Transform hud = Hud();
		// Only main-menu buttons start Active; every other button in this level is built Hidden.
		Button(hud, ButtonType.SelectTrack, -1, MenuType.Main, ButtonStatus.Active, -0.35f, 0f, 1);
		Button(hud, ButtonType.SelectTrack, 1, MenuType.Main, ButtonStatus.Active, 0.35f, 0f, 2);
		Button(hud, ButtonType.Play, 0, MenuType.Main, ButtonStatus.Active, 0f, -0.2f, 3);
		Button(hud, ButtonType.AuthorInfo, 0, MenuType.Main, ButtonStatus.Active, -0.4f, -0.25f, 4);
		Button(hud, ButtonType.Options, 0, MenuType.Main, ButtonStatus.Active, 0.4f, 0.25f, 5);
		Button(hud, ButtonType.Support, 0, MenuType.Main, ButtonStatus.Active, 0.4f, -0.25f, 6);
		Button(hud, ButtonType.Exit, 1, MenuType.Main, ButtonStatus.Active, -0.4f, 0.25f, 7);
		Button(hud, ButtonType.Confirm, 0, MenuType.None, ButtonStatus.Hidden, -0.2f, -0.25f, 8);
		Button(hud, ButtonType.Confirm, 1, MenuType.None, ButtonStatus.Hidden, 0.2f, -0.25f, 9);
		Button(hud, ButtonType.Back, 0, MenuType.None, ButtonStatus.Hidden, -0.2f, 0.25f, 8);
		Button(hud, ButtonType.Erase, 0, MenuType.Options, ButtonStatus.Hidden, 0.2f, -0.15f, 10);
		// Keys 1 and 2 at x 0.3 and 0.4, with sprites 11 and 12.
		for (int i = 1; i < 3; i++)
			Button(hud, ButtonType.Erase, i, MenuType.None, ButtonStatus.Hidden, 0.2f + 0.1f * i, -0.15f, 10 + i);
		for (int i = 0; i < 2; i++)
		{
			Button(hud, ButtonType.Controls, i, MenuType.None, ButtonStatus.Hidden, -0.3f + 0.1f * i, -0.15f, 13 + i);
			Button(hud, ButtonType.Link, i, MenuType.None, ButtonStatus.Hidden, -0.1f + 0.2f * i, -0.1f, (int)LinkType.VKontakte);
			Button(hud, ButtonType.RateThisApp, i, MenuType.None, ButtonStatus.Hidden, -0.3f + 0.1f * i, 0.15f, 28 + i);
			Button(hud, ButtonType.Games, i, MenuType.None, ButtonStatus.Hidden, -0.05f + 0.1f * i, 0.15f, 30 + i);
		}
		// Keys 0 to 2 at x -0.1, 0 and 0.1, with sprites 15 to 17.
		for (int i = 0; i < 3; i++)
			Button(hud, ButtonType.Overlay, i, MenuType.None, ButtonStatus.Hidden, -0.1f + 0.1f * i, -0.15f, 15 + i);
		Button(hud, ButtonType.Mail, 0, MenuType.None, ButtonStatus.Hidden, 0.2f, 0.15f, 32);
		new GameObject("_menu").AddComponent<Menu>();
	}

	static void BuildGame()
	{
		BuildGlobal(true);
		Transform hud = Hud();
		// Keys 1 to 4, the range of Profile's values; key 1 starts Disabled and the rest Active,
		// and y runs from 0.15 down to -0.15.
		for (int i = 1; i <= 4; i++)
			Button(hud, ButtonType.SwitchProfile, i, MenuType.Game, i == 1 ? ButtonStatus.Disabled : ButtonStatus.Active, 0.4f, 0.25f - 0.1f * i, 40 + i);
		Button(hud, ButtonType.Pause, 0, MenuType.Game, ButtonStatus.Active, -0.1f, 0.25f, 33);
		Button(hud, ButtonType.Pause, 1, MenuType.Pause, ButtonStatus.Hidden, 0.1f, 0.25f, 34);
		Button(hud, ButtonType.BackToMenu, 0, MenuType.Pause, ButtonStatus.Hidden, -0.2f, -0.2f, 24);
		Button(hud, ButtonType.Replay, 0, MenuType.Pause, ButtonStatus.Hidden, 0.2f, -0.2f, 35);
		// Five buttons, keys 1 to 5, at x -0.2 to 0.2 in steps of 0.1, all on sprite 36.
		for (int i = 1; i <= 5; i++)
			Button(hud, ButtonType.Sensitivity, i, MenuType.Pause, ButtonStatus.Hidden, -0.3f + 0.1f * i, 0.05f, 36);

		Quad("bar_combo", hud, new Vector3(0, 0.2f, 0.3f), new Vector3(0.3f, 0.01f, 1f), true).AddComponent<GuiBar>().type = BarType.Combo;
		Quad("bar_track", hud, new Vector3(0, -0.28f, 0.3f), new Vector3(0.8f, 0.005f, 1f), true).AddComponent<GuiBar>().type = BarType.Track;
		Quad("_pointer", hud, new Vector3(0, 0, 0.5f), new Vector3(0.02f, 0.02f, 1f), true);
		Quad("_line", hud, new Vector3(0, 0, 0.5f), new Vector3(0.005f, 1f, 1f), true);

		// The anchor template is built at the root with its joint, fx and marker children before
		// MakePrefab takes it, so the prefab carries all three.
		GameObject anchor = Quad("anchor", null, Vector3.zero, new Vector3(0.2f, 0.2f, 1f), false);
		anchor.AddComponent<Anchor>();
		Quad("joint", anchor.transform, Vector3.zero, Vector3.one, false);
		Quad("fx", anchor.transform, Vector3.zero, Vector3.one, true);
		Quad("marker", anchor.transform, Vector3.zero, Vector3.one, true);

		Player player = new GameObject("_player").AddComponent<Player>();
		player.anchorPrefab = Engine.MakePrefab(anchor);
		player.playerMaterial = new Material(Shader.Find("Player"));

		GameObject orb = Quad("orb", null, Vector3.zero, new Vector3(0.2f, 0.2f, 1f), true);
		orb.AddComponent<RhythmOrb>();

		GameObject game = new GameObject("_game");
		game.AddComponent<Game>();
		// Spawner gets the orb template, a quad with RhythmOrb, as its prefab.
		game.AddComponent<Spawner>().orbPrefab = Engine.MakePrefab(orb).transform;
	}

	static void BuildRecorder()
	{
		BuildGlobal(false);

		GameObject beatMarker = Prefab("beatMarker");
		// Each marker template carries an empty BeatPoint or EventPoint from the start.
		beatMarker.AddComponent<BeatMarker>().beatPoint = new BeatPoint();
		GameObject eventMarker = Prefab("eventMarker");
		eventMarker.AddComponent<EventMarker>().eventPoint = new EventPoint();

		GameObject go = new GameObject("_recorder");
		go.AddComponent<AudioSource>().playOnAwake = false;
		go.AddComponent<Data>();
		BeatManager manager = go.AddComponent<BeatManager>();
		manager.trackIndex = recorderTrack;
		manager.record = true;
		manager.metronome = true;
		manager.beatMarkerPrefab = Engine.MakePrefab(beatMarker).transform;
		manager.eventMarkerPrefab = Engine.MakePrefab(eventMarker).transform;
		manager.beatBlockPrefab = Engine.MakePrefab(Prefab("beatBlock")).transform;

		// The visualizer camera sits at z -2 and its child at local z 2, which puts
		// _circleForSprites at the world origin, 2 units in front of the camera.
		GameObject visualizer = Node("_cameraVisualizer", null, new Vector3(0, 0, -2f));
		visualizer.AddComponent<Camera>();
		visualizer.AddComponent<BeatVisualizer>();
		Node("_circleForSprites", visualizer.transform, new Vector3(0, 0, 2f));

		// Four plain quads at the root origin without an AtlasPlane; the pointer and start lines
		// are 0.01 high.
		Quad("_soundPlane", null, Vector3.zero, Vector3.one, false);
		Quad("_soundPointer", null, Vector3.zero, new Vector3(1f, 0.01f, 1f), false);
		Quad("_soundStart", null, Vector3.zero, new Vector3(1f, 0.01f, 1f), false);
		Quad("_loopPlane", null, Vector3.zero, Vector3.one, false);
	}
	#endregion
}
