/*
 * Holds shared state and service references for every scene: Awake fills static fields with the
 * controller components on the same object and loads saved settings from PlayerPrefs, and Init,
 * called on each scene load, initialises data, tunnel, sound, effects and HUD. It also runs the
 * pause fade of time scale and pitch, the menu's track info texts, an online check and an optional
 * FPS display.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Inspector-set options; Awake overrides platform to Desktop on desktop devices.
/// </summary>
[System.Serializable]
public class Config {
	public PlatformType platform;
	public string version;

	public bool skipFlyingText;
	public bool randomTwistAngle;

	public bool debugFPS;
	public bool debugExitButton;
	public bool markFirstAnchor;
    public bool debugOnlineStatus;
    public OnlineStatus online;
}

public class Global : MonoBehaviour {
    [NonSerialized] public bool isOnline;
    [NonSerialized] public bool menuIsOn;
    [NonSerialized] public bool skipButtonHasPressed;

    public Config config;
    public GameObject flyingTextPrefab;
    private GameObject flyingText;

    //links to controllers
    public static Global use;
	public static Messager msg;
	public static Tool tool;
	public static Tesla tesla;
	public static Effector fx;
	public static HUD hud;
	public static InputController input;
	public static Sound snd;
	public static TunnelManager tunnel;
	public static EventManager ev;
	public static Data dat;


	/// <summary>
	/// Matches the seven entries in Data's track table.
	/// </summary>
	[NonSerialized] public int tracksCount = 7;

	[NonSerialized] public int trackSelected;

	[NonSerialized] public int overlayType;
    [NonSerialized] public bool controlsIsOnLeft;
	[NonSerialized] public bool startupCanBePassed;
	[NonSerialized] public SceneType sceneType;

    [NonSerialized] public int swipeSensitivity;
    [NonSerialized] public bool sensitivityIsChanged;

	[NonSerialized] public bool pauseIsOn;
	[NonSerialized] public float gameTimeScale = 1.0F;
	[NonSerialized] public float gameFadeTimeDefault = 0.2F;

	[NonSerialized] public float velocity = 1.0F;

	[NonSerialized] public float aspect;
	[NonSerialized] public Transform mainCam;
	private Camera tunnelCamera;

	/// <summary>
	/// Flips pauseIsOn before fading, so each call toggles pause. Unpausing restores volume first;
	/// pausing mutes only after the fade. The step deltaTime/_time makes the fade last about _time
	/// seconds, and the end snaps scale and pitch to exactly 0 or 1.
	/// </summary>
	public IEnumerator GameTimeFade (float _from, float _to, float _time, EaseType _easeType) {
		float t = 0.0F;

		if(pauseIsOn) snd.src[snd.mainSrcIndex].volume = snd.volume;
		pauseIsOn = !pauseIsOn;
		
		while (t < 1.0F) {
			t += Time.deltaTime * (1.0F/_time);

            gameTimeScale = Mathf.Lerp(_from, _to, tool.FadeEase(t, _easeType));
            snd.src[snd.mainSrcIndex].pitch = gameTimeScale;

            yield return 0; 
        } 

		if(pauseIsOn) snd.src[snd.mainSrcIndex].volume = 0;
		gameTimeScale = pauseIsOn ? 0 : 1;
		snd.src[snd.mainSrcIndex].pitch = gameTimeScale;
	}

	public void TrackTextUpdate () {
		TrackTextUpdate(1);
	}

	/// <summary>
	/// A negative direction uses the Bounce effect, anything else Move; delays of 0 to 0.5 s
	/// stagger the five texts. With seven tracks the title reads e.g. "track 3/6".
	/// </summary>
	public void TrackTextUpdate (int _direction) {
		TextEffect textEffect = _direction < 0 ? TextEffect.Bounce : TextEffect.Move;
		
		StartCoroutine(msg.UpdateText(MessageType.TrackAuthor, snd.track.data.alias, textEffect, 0, 0.2F, 0.33F, snd.track.nameScale));
		StartCoroutine(msg.UpdateText(MessageType.TrackName, snd.track.data.name, textEffect, 0.1F, 0.2F, 0.33F, snd.track.nameScale));

		StartCoroutine(msg.UpdateText(MessageType.TrackRecordTitle, trackSelected == 0 ? "tutorial" : "track " + snd.track.index + "/" + (tracksCount - 1), TextEffect.Zoom, 0.3F, 0.2F, 0.33F, snd.track.nameScale));
		StartCoroutine(msg.UpdateText(MessageType.TrackRecord, GetTrackRecord(), TextEffect.Zoom, 0.4F, 0.2F, 0.33F, snd.track.nameScale));
		StartCoroutine(msg.UpdateText(MessageType.Accuracy, GetAccuracy(), TextEffect.Zoom, 0.5F, 0.2F, 0.33F, snd.track.nameScale));
	}

	/// <summary>
	/// The tutorial shows nothing; a track never scored shows "- - -".
	/// </summary>
	string GetTrackRecord () {
		if(trackSelected == 0) return string.Empty;
		return PlayerPrefs.HasKey("trackScore_" + trackSelected) ? "" + PlayerPrefs.GetInt("trackScore_" + trackSelected) : "- - -";
	}

	/// <summary>
	/// An unsaved accuracy reads as 0 and shows "0%".
	/// </summary>
	string GetAccuracy () {
		if(trackSelected == 0) return string.Empty;
		float acc = PlayerPrefs.GetFloat("trackAccuracy_" + trackSelected);
		return Mathf.FloorToInt(acc) + "%";
	}

    [NonSerialized] public float random;
    [NonSerialized] public float noiseValue;
    [NonSerialized] public bool tutorialIsFinished;

    public void OnlineCheck () {
    	StartCoroutine(OnlineCheckProcess());
    }

    /// <summary>
    /// Forced modes set the flag directly. Real mode starts offline and turns online only when the
    /// request returns without error and yields a texture 32 pixels wide.
    /// </summary>
    private IEnumerator OnlineCheckProcess () {
        switch (config.online) {
            case OnlineStatus.ForceOffline: { 
                isOnline = false; 
            } break;

            case OnlineStatus.ForceOnline: { 
                isOnline = true; 
            } break;

            case OnlineStatus.Real: {
                isOnline = false;

                WWW testPing = new WWW("http://tormelor.com/undelete/netTest.png");
                yield return testPing;
                if (string.IsNullOrEmpty(testPing.error) && testPing.texture != null && testPing.texture.width == 32) isOnline = true;
                testPing.Dispose();
            } break;
        }

        if(config.debugOnlineStatus) Debug.Log("Online is " + isOnline + (config.online == OnlineStatus.Real ? string.Empty : " [FORCED]"));
    }

	/// <summary>
	/// Awake runs before any Start in the same scene load, so the static references are ready when
	/// Game.Start uses them.
	/// </summary>
	private void Awake () {
		use = this;

		msg = GetComponent<Messager>();
		tool = GetComponent<Tool>();
		tesla = GetComponent<Tesla>();
		fx = GetComponent<Effector>();
		hud = GetComponent<HUD>();
		input = GetComponent<InputController>();
		snd = GetComponent<Sound>();
		tunnel = GetComponent<TunnelManager>();
		ev = GetComponent<EventManager>();
		dat = GetComponent<Data>();

        random = UnityEngine.Random.value * 10;
        if(SystemInfo.deviceType == DeviceType.Desktop) config.platform = PlatformType.Desktop;

		mainCam = GameObject.Find("_camera").transform;
		tunnelCamera = mainCam.Find("_cameraTunnel").camera;
		aspect = tunnelCamera.aspect;

		trackSelected = PlayerPrefs.GetInt("track");
        controlsIsOnLeft = PlayerPrefs.GetInt("controlsIsOnLeft") > 0;
        startupCanBePassed = PlayerPrefs.GetInt("startupCanBePassed") > 0;
		overlayType = PlayerPrefs.GetInt("overlayType");
        
        // First launch stores the default sensitivity of 2.
        if(PlayerPrefs.HasKey("swipeSensitivity")) {
            swipeSensitivity = PlayerPrefs.GetInt("swipeSensitivity");
        }else{
            swipeSensitivity = 2;
            PlayerPrefs.SetInt("swipeSensitivity", swipeSensitivity);
        }

        // Reuses an existing "_flyingText" object by name instead of creating another.
        flyingText = GameObject.Find("_flyingText");
        if(flyingText == null) {
            flyingText = (GameObject)Instantiate(flyingTextPrefab, Vector3.zero, Quaternion.identity);
            flyingText.name = "_flyingText";
        }

        // Any stored value counts, since only the key's presence is checked.
        tutorialIsFinished = PlayerPrefs.HasKey("tutorialIsFinished");
    }

	/// <summary>
	/// Call every time new scene loaded
	/// </summary>
	public void Init () {
		dat.Init();

		// The startup scene skips tunnel and sound setup.
		if(sceneType != SceneType.Startup) {
			tunnel.Init(sceneType);
			snd.Init(sceneType);
		}
		
		fx.Init();
		hud.Init();

		tunnelCamera.backgroundColor = tunnel.config.colorEnd;
	}

	/// <summary>
	/// Keeps a running average where each new frame counts for half: steady 0.02 s frames give 50
	/// fps. The text refreshes about once a second.
	/// </summary>
	public IEnumerator DisplayFPS () {
		msg.CreateTextObject(MessageType.DebugFPS, new Vector3(0, -0.055F, 0.2F), 0.55F, TextAnchor.UpperCenter);

		float average = 0.0F;
		float counter = 0.0F;

		while(true){
			average = (average + Time.deltaTime) * 0.5F;
			counter += Time.deltaTime;

			float fps = Mathf.Ceil(1/average);

			if(counter > 1) {
				counter = 0.0F;
				msg.UpdateText(MessageType.DebugFPS, "" + fps + string.Empty);
			}

			yield return 0;
		}
	}
}
