/*
 * Runs one play session of a track: Start wires up HUD bars, text slots and the player and
 * computes the accuracy total; during play ScoreUpdate, ComboUp and ComboReset change score and
 * combo multiplier; FinishTrack saves best results and switches the HUD to its end state. Track
 * index 0 is run as a tutorial, which skips score, combo and track-bar displays. Static fields
 * expose the instance, its Spawner and the Player.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Game : MonoBehaviour {
    //links
	[NonSerialized] public Transform t;
	public static Game my;
	public static Spawner spawner;
	public static Player player;
    private Transform tunnelCap, tunnelRing;

    //static
	#region quota
	public int accuracyComplete;
	public int accuracyCurrent;

	/// <summary>
	/// Combo tuning: with 10 points per catch and 100 per level, every ten scoring catches raise
	/// the multiplier by one, up to x9.
	/// </summary>
	[NonSerialized] public int comboModifierMax = 9;
	[NonSerialized] public int comboPointsMax = 100;
	[NonSerialized] public int comboPointsInStep = 10;
	[NonSerialized] public int scoreStep = 10;
	#endregion

    //dynamic
    #region quota
	[NonSerialized] public bool comboBonusEnabled;
	[NonSerialized] public int comboModifier;

	[NonSerialized] public int comboPointsCur;

	private int score;
    #endregion

    #region quota
	[NonSerialized] public GuiBar comboBar;
	[NonSerialized] public GuiBar trackBar;

	private GameObject scoreObject, comboObject;
	private bool comboIsOnTransition;

    [NonSerialized] public int scoreModifier;

    [NonSerialized] public float random;
    [NonSerialized] public float noiseValue;

	[NonSerialized] public bool endTrackIsReached;
	[NonSerialized] public bool tutorialIsOn;
    #endregion


    /// <summary>
    /// Creates text slots before any UpdateText call uses them; in the tutorial only the author,
    /// track name and note slots exist.
    /// </summary>
    void MessagesInit () {
		Global.msg.CreateTextObject(MessageType.TrackAuthor, new Vector3(0, 0.05F, 0.19F), Global.snd.track.nameScale, TextAnchor.LowerCenter);
		Global.msg.CreateTextObject(MessageType.TrackName, new Vector3(0, 0.055F, 0.2F), 0.7F, TextAnchor.UpperCenter);
		Global.msg.CreateTextObject(MessageType.Note, new Vector3(0, -0.135F, 0.2F), 0.6F, TextAnchor.MiddleCenter);

		if(tutorialIsOn) return;
		Global.msg.CreateTextObject(MessageType.Combo, Global.tool.AspectCorrect(new Vector3(0, 0.14F, 0.2F)), TextAnchor.MiddleCenter);
		Global.msg.CreateTextObject(MessageType.Score, Global.tool.AspectCorrect(new Vector3(-0.24F, 0.14F, 0.2F)), TextAnchor.MiddleLeft);

		Global.msg.CreateTextObject(MessageType.TrackRecordTitle, new Vector3(0, -0.04F, 0.2F), 0.7F, TextAnchor.UpperCenter);
        Global.msg.CreateTextObject(MessageType.TrackRecord, new Vector3(0, -0.055F, 0.2F), 1.0F, TextAnchor.UpperCenter);
		Global.msg.CreateTextObject(MessageType.Accuracy, new Vector3(0, -0.08F, 0.2F), 0.55F, TextAnchor.UpperCenter);
	}

	private void Awake () {
		t = transform;

		comboBonusEnabled = true;
        my = this;

        comboModifier = 1;

		spawner = GetComponent<Spawner>();
		player = GameObject.Find("_player").GetComponent<Player>();
        random = UnityEngine.Random.value * 10;
    }

    /// <summary>
    /// Thresholds, checked in order: above 99 gives note 7, 90 to 99 note 8, 70 to under 90 note 9,
    /// zero or less note 12, under 40 note 11, otherwise note 10; so 99.5 picks note 7 but exactly
    /// 99 picks note 8. Only 70 or more marks the tutorial finished and saves it.
    /// </summary>
    private void FinishTutorialNote(float _accuracy){
        Debug.Log(_accuracy);

        if (_accuracy > 99) {
			StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[7], TextEffect.Fade, 0, 0.3F, 0.3F, 1.0F));
		} else if (_accuracy >= 90) {
			StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[8], TextEffect.Fade, 0, 0.3F, 0.3F, 1.0F));
		} else if (_accuracy >= 70) {
			StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[9], TextEffect.Fade, 0, 0.3F, 0.3F, 1.0F));
		} else if (_accuracy <= 0) {
			StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[12], TextEffect.Fade, 0, 0.3F, 0.3F, 1.0F));
		} else if (_accuracy < 40) {
			StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[11], TextEffect.Fade, 0, 0.3F, 0.3F, 1.0F));
		} else if (_accuracy >= 40) {
			StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[10], TextEffect.Fade, 0, 0.3F, 0.3F, 1.0F));
		}

        if (_accuracy >= 70) {
            Global.use.tutorialIsFinished = true;
            PlayerPrefs.SetInt("tutorialIsFinished", 1);
        }
    }

	/// <summary>
	/// Call at finish track
	/// </summary>
     public IEnumerator FinishTrack () {
		endTrackIsReached = true;
		// Results are keyed by track index, e.g. "trackScore_3"; missing keys read as 0.
		int scorePrevious = PlayerPrefs.GetInt("trackScore_" + Global.snd.track.index);
		float accuracyPrevious = PlayerPrefs.GetFloat("trackAccuracy_" + Global.snd.track.index);

		// Percentage of the profile total still held; 45 of 50 gives 90. Start sets both values
		// equal, so the result is 100 unless accuracyCurrent is lowered.
		float accuracy = accuracyCurrent * 100F / accuracyComplete;

        if(tutorialIsOn && !Global.use.tutorialIsFinished){
            FinishTutorialNote(accuracy);
        }

        string scoreTitle;

        // Score and accuracy are saved separately, each only when it beats the stored value, so
        // the best score and best accuracy may come from different runs.
        if(score > scorePrevious){
            scoreTitle = "new record";
            PlayerPrefs.SetInt("trackScore_" + Global.snd.track.index, score);
        }else{
            scoreTitle = "your score";
        }

        if(accuracy > accuracyPrevious){
            PlayerPrefs.SetFloat("trackAccuracy_" + Global.snd.track.index, accuracy);
        }

		Global.use.velocity = 0.25F;

		if (!tutorialIsOn) {
			StartCoroutine(Global.msg.UpdateText(MessageType.Score, string.Empty, TextEffect.Fade, 0, 0.2F, 0.33F, Global.snd.track.nameScale));
			StartCoroutine(Global.msg.UpdateText(MessageType.TrackRecord, "" + score, TextEffect.Zoom, 0.4F, 0.2F, 0.33F, Global.snd.track.nameScale));
			StartCoroutine(Global.msg.UpdateText(MessageType.TrackRecordTitle, scoreTitle, TextEffect.Zoom, 0.3F, 0.2F, 0.33F, Global.snd.track.nameScale));
			StartCoroutine(Global.msg.UpdateText(MessageType.Accuracy, Mathf.FloorToInt(accuracy) + "%", TextEffect.Zoom, 0.4F, 0.2F, 0.33F, Global.snd.track.nameScale));
		}

		StartCoroutine(Global.msg.UpdateText(MessageType.Combo, string.Empty, TextEffect.Fade, 0, 0.2F, 0.33F, Global.snd.track.nameScale));
		StartCoroutine(Global.msg.UpdateText(MessageType.TrackAuthor, Global.use.tutorialIsFinished ? "Passed" : "Failed", TextEffect.Zoom, 0.3F, 0.2F, 0.33F, Global.snd.track.nameScale));

		Global.hud.SetStatus(ButtonType.Pause, ButtonStatus.Disabled);
		Global.hud.SetStatus(ButtonType.SwitchProfile, ButtonStatus.Disabled);
		Global.hud.SetStatus(ButtonType.BackToMenu, ButtonStatus.Active);
		Global.hud.SetStatus(ButtonType.Replay, ButtonStatus.Active);

		comboBar.SetVisible(false);
		trackBar.SetVisible(false);

        player.SetProfile(1);

        yield return 0;
      }

	/// <summary>
	/// Returns the sample of the first FinishTrack event, or the full track length in samples when
	/// no such event exists.
	/// </summary>
	private int GetFinishTrackEventSample () {
		foreach (EventPoint point in Global.snd.track.eventData.eventPoints) {
			if (point.type == GameEventType.FinishTrack) return point.sample;
		}
		return Global.snd.track.samples;
	}

	/// <summary>
	/// Refreshes once per beat, every 60/bpm seconds, e.g. 0.5 s at 120 bpm. The ratio is the main
	/// source's play position over the finish sample; once it exceeds 1 the loop ends and the bar
	/// is pinned to full.
	/// </summary>
	private IEnumerator TrackBarUpdate () {
		float trackSamples = GetFinishTrackEventSample();
		float waitTime = 60F / Global.snd.track.bpm;

		float trackBarScale = 0F;

		while (trackBarScale <= 1F) {
			trackBarScale = Global.snd.src[0].timeSamples / trackSamples;
			trackBar.SetBar(trackBarScale);
			yield return new WaitForSeconds(waitTime);
		}

		trackBar.SetBar(1.0F);
	}

	/// <summary>
	/// Waits for any running transition, flashes the combo text up when the multiplier is above 1
	/// and down otherwise, then animates the new text before redrawing the bar.
	/// </summary>
	private IEnumerator ProgressBarTransition(string _text, TextEffect _fx){
		while (comboIsOnTransition) yield return 0;

		comboIsOnTransition = true;
        Global.fx.CreateFx(Global.msg.messages[MessageType.Combo].t, SpriteOrienation.None, comboModifier > 1 ? EffectFamily.ComboFlashUp : EffectFamily.ComboFlashDown);
		yield return StartCoroutine(Global.msg.UpdateText(MessageType.Combo, _text, _fx, 0.3F, 0.2F, 0.33F));
		comboIsOnTransition = false;

		comboBar.SetBar((float)comboPointsCur / (float)comboPointsMax);
	}

	/// <summary>
	/// At the top multiplier points stop building. Overflow wraps with modulo: 95 points plus 10
	/// leaves 5 and raises the multiplier by one.
	/// </summary>
	public void ComboUp () {
		if(comboModifier == comboModifierMax) return;

		comboPointsCur += comboPointsInStep;
		comboBar.SetBar((float)comboPointsCur / (float)comboPointsMax);

		if(comboPointsCur >= comboPointsMax){
			comboPointsCur %= comboPointsMax;
            comboModifier = Mathf.Min(comboModifier += 1, comboModifierMax);
			StartCoroutine(ProgressBarTransition("x" + comboModifier, TextEffect.TwistLeft));
		}
	}

	/// <summary>
	/// Clears points and multiplier only when they are above their base values, so the bar reset
	/// and twist animation run just when something changes.
	/// </summary>
	public void ComboReset () {
		if(comboPointsCur > 0){
			comboPointsCur = 0;
			comboBar.BarReset();
		}

		if(comboModifier > 1){
			comboModifier = 1;
			StartCoroutine(ProgressBarTransition("x" + 1, TextEffect.TwistRight));
		}

		comboBonusEnabled = true;
	}

	/// <summary>
	/// Points use the multiplier in force before this catch, since ComboUp runs afterwards; quota
	/// 0.5, scoreModifier 2 and combo x3 add (int)(10*0.5*2*3) = 30. In the tutorial the score
	/// grows but neither its text nor the combo changes.
	/// </summary>
	public void ScoreUpdate (float _collectedQuota) {
		if(!comboBonusEnabled) ComboReset();

		score += (int)(scoreStep * _collectedQuota * scoreModifier * comboModifier);

        if(tutorialIsOn) return;
		Global.msg.UpdateText(MessageType.Score, string.Empty + score);
		ComboUp();
	}

    /// <summary>
    /// Tutorial-only tunnel decorations: a cap plane parented to segment 12 and a larger ring plane
    /// parented to segment 6, each with its own atlas index and grey tint.
    /// </summary>
    private void SetTunnelCap () {
        tunnelCap = (Transform)Instantiate(Global.tunnel.tunnelPlanePrefab, Vector3.zero, Quaternion.identity);
        tunnelCap.GetComponent<AtlasPlane>().Process(58, new Color(0.7F, 0.7F, 0.7F));
        tunnelCap.localScale = new Vector3(2.5F, 2.5F, 1F);
        Global.tool.ToParent(tunnelCap, Global.tunnel.seg[12].t);

        tunnelRing = (Transform)Instantiate(Global.tunnel.tunnelPlanePrefab, Vector3.zero, Quaternion.identity);
        tunnelRing.GetComponent<AtlasPlane>().Process(59, new Color(0.33F, 0.33F, 0.33F));
        tunnelRing.localScale = new Vector3(5F, 5F, 1F);
        Global.tool.ToParent(tunnelRing, Global.tunnel.seg[6].t);
    }

	/// <summary>
	/// Order matters: Global.use.Init must run before tunnel, sound and HUD data are read, and text
	/// slots must exist before the initial score and combo texts are written.
	/// </summary>
	private void Start () {
		Global.use.menuIsOn = false;
		Global.hud.menuType = MenuType.Game;
		Global.use.sceneType = SceneType.Game;

		Global.use.Init();
        // Track index 0 is the tutorial; its audio loops instead of ending.
        if(Global.snd.track.index == 0) {
            SetTunnelCap();
            tutorialIsOn = true;
            Global.snd.src[0].loop = true;
        }

        if(Global.use.config.debugFPS) StartCoroutine(Global.use.DisplayFPS());
		MessagesInit();

		Global.ev.Init();

		comboBar = Global.hud.t.Find("bar_combo").GetComponent<GuiBar>();
		comboBar.atlas.Process(Global.tunnel.config.colorPlayer * 0.75F);

		trackBar = Global.hud.t.Find("bar_track").GetComponent<GuiBar>();
		trackBar.atlas.Process(Global.tunnel.config.colorPlayer * 0.75F);

		player.anchorOffset = Global.tunnel.config.radius - 0.2F;
		player.Init();

		StartCoroutine(Global.hud.ScreenFadeAndLoad(EaseType.Out, 0.5F, null));

		Global.msg.UpdateText(MessageType.Score, string.Empty + score);
		Global.msg.UpdateText(MessageType.Combo, "x" + comboModifier);

		// The total is the sum of every beat point's profile value as an integer.
		accuracyComplete = Global.snd.track.beatData.beatPoints.Sum(_beatPoint => (int)_beatPoint.profile);
		accuracyCurrent = accuracyComplete;

        if(tutorialIsOn) return;
		StartCoroutine(TrackBarUpdate());
	}
}
