/*
 * Runs the interface for both the menu and the game scene. It gathers every GuiButton under the
 * HUD camera into a dictionary keyed by collider. Presses arrive from colliders, from type and key
 * lookups, or from the Escape key, and all of them go into one large switch that changes menu
 * state, saves settings to PlayerPrefs, swaps audio tracks and loads scenes. Callers never toggle
 * button visibility directly: the SetStatus overloads filter the dictionary and start one
 * coroutine per button, which fades its mesh colour and only then applies the renderer and
 * collider state for the new status. menuType is the shared state that decides what Escape and
 * Confirm do. Awake must run before ButtonsInit, which is normally reached through the fade-out
 * branch of ScreenFadeAndLoad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HUD : MonoBehaviour
{
	private const bool WaitAtStart = true;
	/// <summary>
	/// Seconds that must pass after an Escape press before Escape is read again; Update counts
	/// toward this value with Time.deltaTime.
	/// </summary>
	private float hardwareEscapeCooldown = 1.0f;
    #region Public variables
    [NonSerialized]
    public Transform t;							//!< Cached HUD Transform reference                
    [NonSerialized]											
    public Camera cam;							//!< Cached HUD camera reference
    [NonSerialized]
    public bool buttonsIsOnRight;
    #endregion
    #region Private variables    
    private Transform screenOverlay;            //!< Screen overlay that is resized to the screen
    private Transform screenBlack;              //!< Screen faiding instrument
    private Transform planeLower;               //!< Bottom background
    private Transform planeUpper;               //!< Top background
    /// <summary>
    /// Overlay tile size chosen by UpdateOverlay from Global.use.overlayType; its numeric value is
    /// used as a pixel divisor when the overlay UVs are scaled.
    /// </summary>
    private OverlaySize overlaySize;
    #endregion
    #region Public state
    /// <summary>
    /// Keyed by collider so that a hit collider maps straight to its button. ButtonsInit fills the
    /// map, and every SetStatus, ChangeSprite and DestroyButton helper walks it.
    /// </summary>
    public Dictionary<Collider, GuiButton> buttons; //!< Pointers are Gui buttons' colliders
    /// <summary>
    /// Which screen is showing. Update uses it to pick the button that Escape presses, and a
    /// Confirm press with a nonzero key acts on it.
    /// </summary>
    public MenuType menuType;
    /// <summary>
    /// Cleared by each Escape press and set again by Update once hardwareEscapeTimer passes the
    /// cooldown, so one held or repeated key cannot step through two menus at once.
    /// </summary>
    public bool hardwareEscapeEnabled;
    #endregion
    #region Private state
    /// <summary>
    /// Seconds accumulated while Escape is locked; reset to zero when Escape unlocks.
    /// </summary>
    private float hardwareEscapeTimer;
    /// <summary>
    /// Scratch value shared by the AuthorInfo and Support cases: Active when online and Disabled
    /// otherwise, applied to the buttons that need the network.
    /// </summary>
    private ButtonStatus buttonOnlineStatus;
    #endregion

    #region Menu control
    //! Updates the menu text lines
    private void UpdateMenuText(string _author, string _name, string _title, string _record, string _accuracy)
    {
        // Starts one text coroutine per line, and all five run at the same time. They differ only
        // in effect (twist for the first two lines, zoom for the rest) and in the fourth argument,
        // which rises from 0.0 to 0.5 down the lines.
        StartCoroutine(Global.msg.UpdateText(MessageType.TrackAuthor, _author, TextEffect.TwistLeft, 0.0f, 0.2f, 0.33f, Global.snd.track.nameScale));
        StartCoroutine(Global.msg.UpdateText(MessageType.TrackName, _name, TextEffect.TwistLeft, 0.1f, 0.2f, 0.33f, Global.snd.track.nameScale));
        StartCoroutine(Global.msg.UpdateText(MessageType.TrackRecordTitle, _title, TextEffect.Zoom, 0.3f, 0.2f, 0.33f, Global.snd.track.nameScale));
        StartCoroutine(Global.msg.UpdateText(MessageType.TrackRecord, _record, TextEffect.Zoom, 0.4f, 0.2f, 0.33f, Global.snd.track.nameScale));
        StartCoroutine(Global.msg.UpdateText(MessageType.Accuracy, _accuracy, TextEffect.Zoom, 0.5f, 0.2f, 0.33f, Global.snd.track.nameScale));
    }

    //! Runs the action of a clicked button
    private void ProcessButton(GuiButton _b)
    {
        // Only Active buttons react. Hidden, Disabled and mid-fade Transition buttons are ignored,
        // which also stops repeat presses during a fade. clicked is true while the switch runs and
        // is cleared at the end.
        if (_b.status != ButtonStatus.Active) return;
        _b.clicked = true;
        
        switch(_b.type)
        {
            case ButtonType.SwitchProfile:
                {
					// Choosing a profile disables that profile's button so it cannot be picked
					// again while current; SetPause later activates the other profile keys and
					// disables the current one.
					if (Game.player != null)
					{
						_b.clicked = false;
						Game.player.SetProfile(_b.key);
						SetStatusWithKey(ButtonType.SwitchProfile, ButtonStatus.Disabled, _b.key);
					}
					else
						Debug.LogWarning("[ProcessButton: " + _b.type + " key " + _b.key + "] There is no player in scene!");
                }
                break;
        	case ButtonType.Pause:
				{
					_b.clicked = false;
					// Pausing and resuming run as a coroutine because they wait on fades; SetPause
					// hides this Pause key and brings up the other one.
					StartCoroutine(SetPause(_b));
				}
				break;
			case ButtonType.SelectTrack:
                {
					// All Main-menu buttons stay disabled for the whole switch; TrackSwitch
					// re-activates them only after its fade-in and extra wait.
					SetStatus(MenuType.Main, ButtonStatus.Disabled, false);
					// Wraps the index in both directions. With 5 tracks, index 0 and key -1 gives
					// (0 - 1 + 5) % 5 = 4, and index 4 and key 1 gives 10 % 5 = 0. Adding
					// tracksCount keeps the sum non-negative as long as the key is not below minus
					// tracksCount.
					Global.use.trackSelected = (Global.use.trackSelected + _b.key + Global.use.tracksCount) % Global.use.tracksCount;
					StartCoroutine(TrackSwitch(_b.key));
					_b.clicked = false;
				}
				break;
        	case ButtonType.Play:
                {
					// Saved before the scene load so that the game scene can read which track to
					// play.
					PlayerPrefs.SetInt("track", Global.use.trackSelected);
                    StartCoroutine(ScreenFadeAndLoad(EaseType.In, 0.2f, "game"));
				}
				break;
			case ButtonType.BackToMenu:
				{
                    SetStatus(_b, ButtonStatus.Hidden);
					StartCoroutine(ScreenFadeAndLoad(EaseType.In, 0.2f, "menu"));
				}
                break;
			case ButtonType.Exit:
				{
					// Enters confirm mode. From here Escape maps to Confirm key 1, and any Confirm
					// press with a nonzero key quits because menuType is Exit.
					menuType = MenuType.Exit;
					SetStatus(MenuType.Main, ButtonStatus.Hidden, false);
					SetStatus(ButtonType.Confirm, ButtonStatus.Active, true);
                    UpdateMenuText("Quit", "the App?", string.Empty, string.Empty, string.Empty); 
				}
				break;
			case ButtonType.AuthorInfo:
				{
					menuType = MenuType.AuthorInfo;
					SetStatus(MenuType.Main, ButtonStatus.Hidden, false);
					SetStatusWithKey(ButtonType.Confirm, ButtonStatus.Active, 0, true);
					// Each link index i is matched to the Link buttons with key i. Only those
					// whose status differs from the online status get the link's type as their
					// sprite and a transition. Link buttons with keys at or beyond the link count
					// are not touched here.
					for (int i=0, j = Global.snd.track.data.links.Count; i<j; i++)
					{
						// просмотр списка и разделение ссылок по онлайн/оффлайн
						buttonOnlineStatus = Global.use.isOnline ? ButtonStatus.Active : ButtonStatus.Disabled;
						
						foreach(KeyValuePair<Collider, GuiButton> it in buttons)
						if (it.Value.type == ButtonType.Link && it.Value.status != buttonOnlineStatus && it.Value.key == i)
						{
							it.Value.atlas.Process((int)Global.snd.track.data.links[i].type);
							StartButtonTransition(it.Value, buttonOnlineStatus, true);
						}
					}
					if (!Global.use.isOnline)
						StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[13], TextEffect.Fade, 0.0f, 0.3f, 0.3f, -100.0f));
					UpdateMenuText(Global.snd.track.data.alias, Global.snd.track.showName ? Global.snd.track.data.name : string.Empty, string.Empty, string.Empty, string.Empty);
				}
				break;
			case ButtonType.Options:
				{
					menuType = MenuType.Options;
					SetStatus(MenuType.Main, ButtonStatus.Hidden, false);
					SetStatus(MenuType.Options, ButtonStatus.Active, true);
					SetStatusWithKey(ButtonType.Confirm, ButtonStatus.Active, 0, true);
					// Controls and Overlay each have one button per value, keyed by that value,
					// and only the button for the current setting is shown: Controls key 1 for
					// left and 0 for right, and the Overlay key equal to overlayType.
					SetStatusWithKey(ButtonType.Controls, ButtonStatus.Active, Global.use.controlsIsOnLeft ? 1 : 0, true);
					SetStatusWithKey(ButtonType.Overlay, ButtonStatus.Active, Global.use.overlayType, true);
                    UpdateMenuText("Options", string.Empty, string.Empty, string.Empty, string.Empty); 
				}
				break;
			case ButtonType.Support:
				{
					menuType = MenuType.Support;
					SetStatus(MenuType.Main, ButtonStatus.Hidden, false);
					// Network buttons stay visible but cannot be pressed when offline, because
					// Disabled keeps the renderer on and the collider off.
					buttonOnlineStatus = Global.use.isOnline ? ButtonStatus.Active : ButtonStatus.Disabled;
					SetStatusWithKey(ButtonType.RateThisApp, buttonOnlineStatus, 0, true);
					SetStatusWithKey(ButtonType.Games, buttonOnlineStatus, 0, true);
					SetStatus(ButtonType.Mail, buttonOnlineStatus, true);
					SetStatusWithKey(ButtonType.Confirm, ButtonStatus.Active, 0, true);
                    UpdateMenuText("We need", "your support", string.Empty, string.Empty, string.Empty); 
					if (!Global.use.isOnline)
						StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[13], TextEffect.Fade, 0.0f, 0.3f, 0.3f, -100.0f));
					else
						StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[21], TextEffect.Fade, 0.0f, 0.3f, 0.3f, -100.0f));
				}
				break;
			case ButtonType.Replay:
				{
                    StartCoroutine(ScreenFadeAndLoad(EaseType.In, 0.2f, "game"));
				}
				break;
			case ButtonType.Confirm:
				{
					// Key 0 is a plain return to the main menu; any other key performs the action
					// of the current menuType.
					if (_b.key == 0)
					{
						menuType = MenuType.Main;
						SetStatus(MenuType.Main, ButtonStatus.Active, true);
						// Hides every button that is not in the Main menu, closing whichever
						// screen was open. TrackTextUpdate then restores the track lines that
						// UpdateMenuText had overwritten.
						SetStatusExcept(MenuType.Main, ButtonStatus.Hidden);
                        StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[0], TextEffect.Fade, 0.0f, 0.3f, 0.3f, -100.0f));
						Global.use.TrackTextUpdate();
						break;
					}
					switch(menuType)
					{
						case MenuType.Exit:
							{
								// Reached from the Exit screen by a Confirm key other than 0,
								// including Escape, which maps the Exit menu to Confirm key 1.
								Application.Quit();
							}
							break;
						default:
							{
								Debug.Log("undefined action");
							}
							break;
					}
				}
				break;
			case ButtonType.Back:
				{
					// The same return to main as Confirm key 0, but without the note message.
					menuType = MenuType.Main;
					SetStatus(MenuType.Main, ButtonStatus.Active, true);
					SetStatusExcept(MenuType.Main, ButtonStatus.Hidden);
					Global.use.TrackTextUpdate();
				}
				break;
			case ButtonType.Link:
				{
					if (Global.snd.track.data.links.Count > _b.key)
						StartCoroutine(OpenUrlDelay("http://" + Global.snd.track.data.links[_b.key].link, 1.0f));
				}
				break;
			case ButtonType.Skip:
				{
					// Hides only the pressed Skip key and raises a flag for other code to read.
					SetStatusWithKey(ButtonType.Skip, ButtonStatus.Hidden, _b.key);
					Global.use.skipButtonHasPressed = true;
				}
				break;
			case ButtonType.Erase:
				{
					// Erase is a three-step chain. Key 0 shows key 1 and key 1 shows key 2, each
					// hiding the pressed button, and only key 2 deletes anything. Controls and
					// Overlay presses reset the chain to key 0.
					switch(_b.key)
					{
						case 0:
							{
								UpdateMenuText("Delete", "all saved data?", string.Empty, string.Empty, string.Empty); 
								SetStatusWithKey(ButtonType.Erase, ButtonStatus.Active, 1, true);
								SetStatus(_b, ButtonStatus.Hidden);
							}
							break;
						case 1:
							{
								UpdateMenuText("Confirm", "the deletion!", string.Empty, string.Empty, string.Empty); 
								SetStatusWithKey(ButtonType.Erase, ButtonStatus.Active, 2, true);
								SetStatus(_b, ButtonStatus.Hidden);
							}
							break;
						case 2:
							{
								// Deletes every PlayerPrefs key, tutorialIsFinished included, so
								// DestroyUnusedButtons below now also removes the SelectTrack
								// buttons. The track index goes back to 0, and TrackSet swaps the
								// audio to it and later re-activates the Main buttons.
								PlayerPrefs.DeleteAll();
								SetStatus(ButtonType.Confirm, ButtonStatus.Hidden);
								DestroyUnusedButtons();
								Global.use.trackSelected = 0;
								StartCoroutine(TrackSet(Global.use.trackSelected));
								SetStatusExcept(MenuType.Main, ButtonStatus.Hidden);
							}
							break;
					}
				}
				break;
			case ButtonType.Controls:
				{
					// The toggle is saved as 1 for left and 0 for right, and the Controls key
					// matching the new value then appears in place of the pressed one.
					Global.use.controlsIsOnLeft = !Global.use.controlsIsOnLeft;
					PlayerPrefs.SetInt("controlsIsOnLeft", Global.use.controlsIsOnLeft ? 1 : 0);
					UpdateMenuText("Controls", "are on the " + (Global.use.controlsIsOnLeft ? "left" : "right"), string.Empty, string.Empty, string.Empty);
					SetStatus(_b, ButtonStatus.Hidden);
					// Hiding every Erase key except 0, then showing key 0, restarts the deletion
					// chain whenever a setting changes.
					SetStatusExceptKey(ButtonType.Erase, ButtonStatus.Hidden, 0);
					SetStatusWithKey(ButtonType.Erase, ButtonStatus.Active, 0, true);
					SetStatusWithKey(ButtonType.Controls, ButtonStatus.Active, Global.use.controlsIsOnLeft ? 1 : 0, true);
				}
				break;
			case ButtonType.Overlay:
				{
					// Cycles 0 to 1 to 2 and back. The button shown for value 2 has key 2, so
					// pressing it gives (2 + 1) % 3 = 0. The new value is saved, its button shown
					// and the overlay rebuilt at once.
					Global.use.overlayType = (_b.key + 1) % 3;
					switch(Global.use.overlayType)
					{
						case 0:
							{
								UpdateMenuText("Overlay", "coarse fx", string.Empty, string.Empty, string.Empty);									
							}
							break;
						case 1:
							{
								UpdateMenuText("Overlay", "fine-meshed fx", string.Empty, string.Empty, string.Empty);									
							}
							break;
						case 2:
							{
								UpdateMenuText("Overlay", "clear", string.Empty, string.Empty, string.Empty);									
							}
							break;
					}
					PlayerPrefs.SetInt("overlayType", Global.use.overlayType);
					SetStatusWithKey(ButtonType.Overlay, ButtonStatus.Active, Global.use.overlayType, true);
					SetStatus(_b, ButtonStatus.Hidden);
					SetStatusExceptKey(ButtonType.Erase, ButtonStatus.Hidden, 0);
					SetStatusWithKey(ButtonType.Erase, ButtonStatus.Active, 0, true);
					UpdateOverlay();	
				}
				break;
			case ButtonType.RateThisApp:
				{
					SetStatus(_b, ButtonStatus.Hidden);
					// Toggles between RateThisApp keys 0 and 1: (0 + 1) % 2 = 1 and (1 + 1) % 2 =
					// 0. Games is reset to its key 0 at the same time, so at most one of the two
					// pairs is on its second key.
					SetStatusWithKey(ButtonType.RateThisApp, ButtonStatus.Active, (_b.key + 1) % 2, true);
					SetStatusWithKey(ButtonType.Games, ButtonStatus.Active, 0, true);
					SetStatusExceptKey(ButtonType.Games, ButtonStatus.Hidden, 0);
					// The second key opens a notes-table URL after one second on Android; on other
					// platforms it only shows a note.
					if (_b.key == 1)
					{
						if (Global.use.config.platform == PlatformType.Android)
							StartCoroutine(OpenUrlDelay("http://" + Global.dat.notes[18], 1.0f));
						else
						{
							StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[19], TextEffect.Fade, 0.0f, 0.3f, 0.3f, -100.0f));
						}
						UpdateMenuText("We need", "your support", string.Empty, string.Empty, string.Empty);
					}
					else
					{
						StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[17], TextEffect.Fade, 0f, 0.3f, 0.3f, -100f));
						UpdateMenuText("Rate", "this App!", string.Empty, string.Empty, string.Empty);
					}
				}
				break;
			case ButtonType.Games:
				{
					SetStatus(_b, ButtonStatus.Hidden);
					// The same two-key toggle as RateThisApp, with RateThisApp reset to its key 0.
					SetStatusWithKey(ButtonType.Games, ButtonStatus.Active, (_b.key + 1) % 2, true);
					SetStatusWithKey(ButtonType.RateThisApp, ButtonStatus.Active, 0, true);
					SetStatusExceptKey(ButtonType.RateThisApp, ButtonStatus.Hidden, 0);
					StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[14], TextEffect.Fade, 0f, 0.3f, 0.3f, -100f));
					if (_b.key == 1)
					{
						if (Global.use.config.platform == PlatformType.Android)
							StartCoroutine(OpenUrlDelay("http://" + Global.dat.notes[15], 1.0f));
						else
						{
							StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[19], TextEffect.Fade, 0.0f, 0.3f, 0.3f, -100.0f));
						}
						UpdateMenuText("We need", "your support", string.Empty, string.Empty, string.Empty);
					}
					else
						UpdateMenuText("iDaTank", "check this out", string.Empty, string.Empty, string.Empty);
				}
				break;
			case ButtonType.Mail:
				{
					// Resets both toggle pairs to key 0, then opens the notes entry with no delay.
					SetStatusWithKey(ButtonType.Games, ButtonStatus.Active, 0, true);
					SetStatusExceptKey(ButtonType.Games, ButtonStatus.Hidden, 0);
					SetStatusWithKey(ButtonType.RateThisApp, ButtonStatus.Active, 0, true);
					SetStatusExceptKey(ButtonType.RateThisApp, ButtonStatus.Hidden, 0);
					StartCoroutine(OpenUrlDelay(Global.dat.notes[20], 0f));
				}
				break;
			case ButtonType.Sensitivity:
				{
					Global.use.sensitivityIsChanged = true;
                    // The button key is the sensitivity value itself. It is saved, and the flag
                    // makes the next SetPause resume show a note once.
                    Global.use.swipeSensitivity = _b.key;
                    PlayerPrefs.SetInt("swipeSensitivity", Global.use.swipeSensitivity);
					if (Game.player != null)
						Game.player.UpdateTwistAcceleration();
					else
						Debug.LogWarning("[ProcessButton: " + _b.type + " key " + _b.key + "] There is no player in scene!");
					// Every other Sensitivity key gets sprite 36 and the pressed one gets 37, each
					// through a fade out and back in.
					ChangeSpriteExceptKey(ButtonType.Sensitivity, 36, _b.key);
                    ChangeSprite(_b, 37);
                    StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[22] + Global.use.swipeSensitivity, TextEffect.Fade, 0f, 0.3f, 0.3f, -100f));
				}
				break;
        }
        // Runs after every case. Cases that started coroutines reach this line before those
        // coroutines finish, so clicked covers only the synchronous part.
        _b.clicked = false;
    }  
    #endregion
    #region Events listeners
    //! Run button processing if clicked
    public void OnPress(ButtonType _type, int _key)
    {
        // Presses each button matching both type and key through the collider path. If none
        // matches, nothing happens, and a matched button must still be Active to act.
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key == _key)
            OnPress(it.Key);
    }
    //! Run button processing if clicked				
    public void OnPress(Collider _col)
    {
        // Colliders that are not in the map are ignored.
        if (buttons.ContainsKey(_col))
            ProcessButton(buttons[_col]);
    }

    #endregion
    #region Button sets stuff
    //! Inverse X axis position
    public void InverseButtonPositionX(ButtonType _type)
    {
        // Mirrors world x around 0 for every button of the type, whatever its status; calling it
        // twice restores the original positions.
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type)
        {
            Vector3 position = it.Value.t.position;
            position.x = -position.x;
            it.Value.t.position = position;
        }
    }    
    //! Changes rotation of buttons with spcified type
    public void SetRotation(ButtonType _type, Quaternion _q)
    {
        // Hidden buttons keep their rotation.
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.status != ButtonStatus.Hidden)
            it.Value.t.rotation = _q;
    }
    #endregion
    #region Visibility-related stuff
    #region Except last button
    //! Changes status of all buttons except of last button and sets it's visibility
    public void SetStatusExcept(GuiButton _b, ButtonStatus _status)
    {
        // There is no status check, so buttons already at the target status still restart a fade.
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value != _b)
            StartButtonTransition(it.Value, _status);
    }
    #endregion    
    #region Visibility with parameter detection
    
    #region Buttons with specified type
    //! Changes visibility status of all buttons with specified type
    public void SetStatusExcept(ButtonType _type, ButtonStatus _status)
    {
        // Affects every button whose type differs from the given one. Like the GuiButton overload,
        // it does not skip buttons already at the target status.
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type != _type)
            StartButtonTransition(it.Value, _status);
    }
	#endregion
    #region Buttons with specified type and button key
    /// <summary>
    /// The overloads without _start reuse each button's own start flag. Those with _start override
    /// it, which decides whether ButtonTransition first waits startTime.
    /// </summary>
    public void SetStatusExceptKey(ButtonType _type, ButtonStatus _status, int _key)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key != _key && it.Value.status != _status)
            StartButtonTransition(it.Value, _status);
    }
	public void SetStatusExceptKey(ButtonType _type, ButtonStatus _status, int _key, bool _start)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key != _key && it.Value.status != _status)
            StartButtonTransition(it.Value, _status, _start);
    }
	public void SetStatusWithKey(ButtonType _type, ButtonStatus _status, int _key)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key == _key && it.Value.status != _status)
            StartButtonTransition(it.Value, _status);
    }
	public void SetStatusWithKey(ButtonType _type, ButtonStatus _status, int _key, bool _start)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key == _key && it.Value.status != _status)
            StartButtonTransition(it.Value, _status, _start);
    }
    #endregion
    #region Button with specified type except specified menu type
    /// <summary>
    /// Targets buttons whose menu differs from the given one. Buttons already at the status are
    /// skipped, but a button mid-fade holds Transition and so is not skipped.
    /// </summary>
    public void SetStatusExcept(MenuType _type, ButtonStatus _status)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.menu != _type && it.Value.status != _status)
            StartButtonTransition(it.Value, _status);
    }
	public void SetStatus(MenuType _type, ButtonStatus _status, bool _start)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.menu == _type && it.Value.status != _status)
            StartButtonTransition(it.Value, _status, _start);
    }
    #endregion
    #endregion
    #region Sets status of buttons
    #region Buttons with specified type
    public void SetStatus(ButtonType _type, ButtonStatus _status)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.status != _status)
            StartButtonTransition(it.Value, _status);
    }
	public void SetStatus(ButtonType _type, ButtonStatus _status, bool _start)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.status != _status)
            StartButtonTransition(it.Value, _status, _start);
    }
    #endregion
    #region Specified button
    //! Changes visibility status of specified button
    public void SetStatus(GuiButton _b, ButtonStatus _status)
    {
		if (_b.status != _status)
        StartButtonTransition(_b, _status);
    }
    #endregion
    #region All buttons
    /// <summary>
    /// Runs each button through a transition to the status it already holds. ButtonsInit uses this
    /// to fade every button from colorCurrent to the colour of that status.
    /// </summary>
    public void SetStatusToAll()
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
            StartButtonTransition(it.Value, it.Value.status);
    }    
    public void SetStatusToAll(ButtonStatus _status)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
            StartButtonTransition(it.Value, _status);
    }
    #endregion
    #endregion
    #region Immediately set status
    #region to all
    /// <summary>
    /// Skips the fade; the end state matches what a transition would leave.
    /// </summary>
    public void SetStatusImmediatelyToAll(ButtonStatus _status)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.status != _status)
            SetStatusImmediately(it.Value, _status);
    }
    #endregion
    #region all buttons with specified type
    public void SetStatusImmediately(ButtonType _type, ButtonStatus _status)
    {
        foreach(KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.status != _status)
            SetStatusImmediately(it.Value, _status);
    }
    #endregion
    #region set to button immediately
    /// <summary>
    /// The collider is what makes a button pressable, since presses arrive as colliders. Disabled
    /// and Transition both leave the button visible but unclickable.
    /// </summary>
    private void SetStatusImmediately(GuiButton _b, ButtonStatus _status)
    {
        switch(_status)
        {
            case ButtonStatus.Hidden:
                _b.r.enabled = false;
                _b.c.enabled = false;
                break;
            case ButtonStatus.Active:
                _b.r.enabled = true;
                _b.c.enabled = true;
                break;
            case ButtonStatus.Disabled:
                _b.r.enabled = true;
                _b.c.enabled = false;
                break;
            case ButtonStatus.Transition:
                _b.r.enabled = true;
                _b.c.enabled = false;
                break;
        }
        _b.status = _status;
    }
    #endregion    
    #endregion
    #region Set statue colors using button statuses
    /// <summary>
    /// Only sets the target colour; ButtonTransition performs the fade. Hidden fades toward
    /// Color.clear.
    /// </summary>
    private void SetColors(GuiButton _b, ButtonStatus _status)
    {
        switch(_status)
        {
            case ButtonStatus.Hidden:
                _b.colorGoal = Color.clear;
                break;
            case ButtonStatus.Active:
                _b.colorGoal = _b.colorActive;
                break;
            case ButtonStatus.Disabled:
                _b.colorGoal = _b.colorDisabled;
                break;
            case ButtonStatus.Transition:
                _b.colorGoal = Color.red;
                break;
        }
    }
    #endregion
    #region Sprite changing
    #region Immediately
    /// <summary>
    /// Swaps the sprite at once, with no fade and regardless of status.
    /// </summary>
    private void ChangeSpriteWithKeyImmediately(ButtonType _type, int _spriteIndex, int _key)
    {
        foreach (KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key == _key)
            it.Value.atlas.Process(_spriteIndex);
    }
    #endregion
    #region after fade out
    private void ChangeSpriteWithKey(ButtonType _type, int _spriteIndex, int _key)
    {
        foreach (KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key == _key)
            StartCoroutine(ChangeSpriteTransition(it.Value, _spriteIndex));
    }
    #endregion
    #region button with key except specified and type
    private void ChangeSpriteExceptKey(ButtonType _type, int _spriteIndex, int _key)
    {
        foreach (KeyValuePair<Collider, GuiButton> it in buttons)
        if (it.Value.type == _type && it.Value.key != _key)
            StartCoroutine(ChangeSpriteTransition(it.Value, _spriteIndex));
    }
    #endregion
    #region specified button
    private void ChangeSprite(GuiButton _b, int _spriteIndex)
    {
        StartCoroutine(ChangeSpriteTransition(_b, _spriteIndex));
    }
    #endregion       
    #region coroutine with transition
    /// <summary>
    /// Fades the button out to Hidden without a start delay, swaps the sprite, then fades back to
    /// the status captured on entry. The status is read first because the hide overwrites it. An
    /// Active button goes Transition, Hidden, Transition, Active, and cannot be pressed for about
    /// twice gameFadeTimeDefault.
    /// </summary>
    private IEnumerator ChangeSpriteTransition(GuiButton _b, int _spriteIndex)
    {
        ButtonStatus statusCurrent = _b.status;
        
        _b.statusGoal = ButtonStatus.Hidden;
        _b.start = false;
        yield return StartCoroutine(ButtonTransition(_b));
        _b.atlas.Process(_spriteIndex);
        
        _b.statusGoal = statusCurrent;
        StartCoroutine(ButtonTransition(_b));
    }
    #endregion
    #endregion
    #region Button transitioning
    /// <summary>
    /// Passing _b.start keeps any start delay that is still pending.
    /// </summary>
    private void StartButtonTransition(GuiButton _b, ButtonStatus _to)
    {
        StartButtonTransition(_b, _to, _b.start);
    }
    private void StartButtonTransition(GuiButton _b, ButtonStatus _to, bool _start)
    {
        _b.statusGoal   = _to;
        _b.start        = _start;
        StartCoroutine(ButtonTransition(_b));
    }
    /// <summary>
    /// The button enters Transition first, so it cannot be pressed during the fade. Its new status,
    /// and with it the collider, is applied only after gameFadeTimeDefault. Overlapping transitions
    /// on one button each finish by applying whatever statusGoal holds at that moment, so the
    /// latest request wins.
    /// </summary>
    private IEnumerator ButtonTransition(GuiButton _b)
    {
        if (_b.start)
        {
            // The delay is used once; clearing start makes later transitions run immediately.
            yield return new WaitForSeconds(_b.startTime);
            _b.start = false;
        }
        SetStatusImmediately(_b, ButtonStatus.Transition);
        SetColors(_b, _b.statusGoal);
        StartCoroutine(Global.tool.MeshColorFade(_b.mesh, _b.colorCurrent, _b.colorGoal, Global.use.gameFadeTimeDefault));
        yield return new WaitForSeconds(Global.use.gameFadeTimeDefault);
        // Taken as the reached colour once the fade time has passed, and used as the starting
        // colour of the next fade.
        _b.colorCurrent = _b.colorGoal;
        SetStatusImmediately(_b, _b.statusGoal);
    }
    #endregion
    #region Open url with optional delay
    private IEnumerator OpenUrlDelay(string _url, float _delay)
    {
        yield return new WaitForSeconds(_delay);
        Application.OpenURL(_url);
    }
    #endregion
    #endregion
    #region Buttons processing
    #region Init
    //! Adds buttons to local HUD collection
    public void ButtonsInit()
    {
        // Collects the GuiButton components under the HUD camera. Add throws on a duplicate
        // collider, so this must run once per scene, on the empty dictionary created in Awake.
        GuiButton[] arrayOfButtons = cam.GetComponentsInChildren<GuiButton>();
        foreach (var it in arrayOfButtons)
            buttons.Add(it.c, it);

        // Removal runs after the map is filled, because DestroyButton finds buttons through the
        // map.
        DestroyUnusedButtons();

        // In the game scene with left-side controls, the profile buttons are mirrored to the other
        // side.
        if (Global.use.sceneType == SceneType.Game && Global.use.controlsIsOnLeft)
            Global.hud.InverseButtonPositionX(ButtonType.SwitchProfile);

        // Starts the first fade of every button.
        SetStatusToAll();
    }
    #endregion
    #region Deinit
    //! Removes buttons that are not used on the current platform or progress
    public void DestroyUnusedButtons()
    {
        // hide unused buttons
        if (!PlayerPrefs.HasKey("tutorialIsFinished"))
            DestroyButton(ButtonType.SelectTrack);

        // On that platform the whole Support screen and its buttons are removed. Exit survives
        // only on Android, on that platform, or when the debug flag is set.
        if (Global.use.config.platform == PlatformType.SamsungApps)
        {
            DestroyButton(ButtonType.Support);
            DestroyButton(ButtonType.RateThisApp);
            DestroyButton(ButtonType.Games);
            DestroyButton(ButtonType.Mail);
        }
        if (Global.use.config.platform != PlatformType.Android && Global.use.config.platform != PlatformType.SamsungApps) 
            if (!Global.use.config.debugExitButton)
                DestroyButton(ButtonType.Exit);
    }


    public void DestroyButton(ButtonType _type)
    {
        // A dictionary cannot change while foreach walks it. So each match is removed, the walk is
        // broken off, and a new pass starts until a full pass finds no button of the type.
        bool loopFlag = true;
        while (loopFlag)
        {
            loopFlag = false;
            foreach (var it in buttons)
            if (it.Value.type == _type)
            {
                buttons.Remove(it.Key);
                Destroy(it.Value.gameObject);
                loopFlag = true;
                break;
            }
        }
    }   
    #endregion
    #endregion

    #region Screen transition
    //! Screen fading with optional level loading
    public IEnumerator ScreenFadeAndLoad(EaseType _type, float _waitTime, string _level = null)
    {
        // The black plane is shown and its collider enabled before the wait; the ease type then
        // decides the direction of the fade.
        screenBlack.renderer.enabled = true;
        screenBlack.collider.enabled = true;
        yield return new WaitForSeconds(_waitTime);
        switch(_type)
        {
            case EaseType.In:
                {
                    // Music fades out over one second alongside the one-second colour fade; only
                    // the colour fade is awaited before a load.
                    StartCoroutine(Global.tool.AudioFade(Global.snd.src[Global.snd.mainSrcIndex], Global.snd.volume, 0f, 1f, EaseType.Out));
                    yield return StartCoroutine(Global.tool.MeshColorFade(screenBlack, Color.white, Color.black, 1f));
                }
                break;
            case EaseType.Out:
                {
                    yield return StartCoroutine(Global.tool.MeshColorFade(screenBlack, Color.black, Color.white, 1f));
                    screenBlack.renderer.enabled = false;
                    screenBlack.collider.enabled = false;
                    // Buttons are registered only here, after the screen has cleared.
                    ButtonsInit();
                }
                break;
        }
        // A null level means fade only, with no scene change.
        if (_level != null)
            Application.LoadLevel(_level);
    }
    //! Stream switching which relies on timesamples to find accurate relative position of loop start
    public IEnumerator TrackSwitch(int _direction)
    {        
        // The sample position of the playing source is read before anything changes, so the new
        // track can start at the same point.
        int startSamples = Global.snd.src[Global.snd.mainSrcIndex].timeSamples;
        StartCoroutine(Global.tool.AudioFade(Global.snd.src[Global.snd.mainSrcIndex], Global.snd.volume, 0f, 1f, EaseType.Out));
        // Switch to inactive stream
        Global.snd.mainSrcIndex = ++Global.snd.mainSrcIndex % 2;
        Global.snd.InitComposition(Global.use.trackSelected, Global.snd.src[Global.snd.mainSrcIndex]);
        // Update track name
        Global.use.TrackTextUpdate(_direction);
        // Current composition events and tunnel sections duration modification
        Global.ev.ResetEvents(startSamples);
        // Set relative start position
        Global.snd.src[Global.snd.mainSrcIndex].timeSamples = startSamples;
        // Fade in
        yield return StartCoroutine(Global.tool.AudioFade(Global.snd.src[Global.snd.mainSrcIndex], 0f, Global.snd.volume, 0.33f, EaseType.In));
        // Prevent fast button selecting
        yield return new WaitForSeconds(0.67f);
        SetStatus(MenuType.Main, ButtonStatus.Active, false);
    }
    /// <summary>
    /// The same swap as TrackSwitch, but it loads Global.use.trackSelected as set by the caller and
    /// always passes -1 to TrackTextUpdate.
    /// </summary>
    public IEnumerator TrackSet(int _index)
    {        
        int startSamples = Global.snd.src[Global.snd.mainSrcIndex].timeSamples;
        StartCoroutine(Global.tool.AudioFade(Global.snd.src[Global.snd.mainSrcIndex], Global.snd.volume, 0f, 1f, EaseType.Out));
        // Switch to inactive stream
        Global.snd.mainSrcIndex = ++Global.snd.mainSrcIndex % 2;
        Global.snd.InitComposition(Global.use.trackSelected, Global.snd.src[Global.snd.mainSrcIndex]);
        // Update track name
        Global.use.TrackTextUpdate(-1);
        // Current composition events and tunnel sections duration modification
        Global.ev.ResetEvents(startSamples);
        // Set relative start position
        Global.snd.src[Global.snd.mainSrcIndex].timeSamples = startSamples;
        // Fade in
        yield return StartCoroutine(Global.tool.AudioFade(Global.snd.src[Global.snd.mainSrcIndex], 0f, Global.snd.volume, 0.33f, EaseType.In));
        // Prevent fast button selecting
        yield return new WaitForSeconds(0.67f);
        SetStatus(MenuType.Main, ButtonStatus.Active, false);
    }
    public IEnumerator SetPause(GuiButton _b)
    {
		// The pressed Pause key is hidden at once, and the other Pause key fades in with its start
		// delay unless the end of the track is reached.
		SetStatusImmediately(_b, ButtonStatus.Hidden);
		if (!Game.my.endTrackIsReached)
			SetStatusExceptKey(ButtonType.Pause, ButtonStatus.Active, _b.key, true);

		// When pauseIsOn is set, this branch fades game time from 0 to 1 over 0.7 s. It sets
		// menuType to Game so that Escape maps to Pause key 0, hides the pause-screen buttons, and
		// re-shows the profile buttons with the current one disabled.
		if (Global.use.pauseIsOn) 
		{
			// Game -> Pause	
			Global.hud.menuType = MenuType.Game;	
			SetStatus(ButtonType.BackToMenu, ButtonStatus.Hidden);
			SetStatus(ButtonType.Replay, ButtonStatus.Hidden);
			SetStatus(ButtonType.Sensitivity, ButtonStatus.Hidden);
			SetStatus(_b, ButtonStatus.Hidden);
				SetStatusExceptKey(ButtonType.Pause, ButtonStatus.Active, _b.key, true);
			if (Game.player != null)
			{
				SetStatusExceptKey(ButtonType.SwitchProfile, ButtonStatus.Active, Game.player.profile);
				SetStatusWithKey(ButtonType.SwitchProfile, ButtonStatus.Disabled, Game.player.profile);
			}
			else
				Debug.LogWarning("[ProcessButton: " + _b.type + " key " + _b.key + "] There is no player in scene!");
			// After a sensitivity change the note is shown once; clearing the flag keeps it from
			// repeating.
			if (Global.use.sensitivityIsChanged)
			{
				Global.use.sensitivityIsChanged = false;
				StartCoroutine(Global.msg.UpdateText(MessageType.Note, Global.dat.notes[0], TextEffect.Fade, 0f, 0.3f, 0.3f, -100f));
			}
			StartCoroutine(Global.use.GameTimeFade(0f, 1f, 0.7f, EaseType.In));
			// The button grows from 0.8 to full scale over 0.8 s, and the coroutine ends when that
			// finishes.
			yield return StartCoroutine(Global.tool.LocalScaleFade(_b.t, _b.scale * 0.8f, _b.scale, 0.8f));		
		}
		else
		{
			// Pause -> Game	
			Global.hud.menuType = MenuType.Pause;	
			SetStatus(ButtonType.BackToMenu, ButtonStatus.Active, true);
			SetStatus(ButtonType.Replay, ButtonStatus.Active, true);
			SetStatus(ButtonType.SwitchProfile, ButtonStatus.Hidden);
			ChangeSpriteWithKeyImmediately(ButtonType.Sensitivity, 37, Global.use.swipeSensitivity);
			SetStatus(ButtonType.Sensitivity, ButtonStatus.Active, true);
			StartCoroutine(Global.use.GameTimeFade(1f, 0f, Global.use.gameFadeTimeDefault, EaseType.Out));
			yield return StartCoroutine(Global.tool.LocalScaleFade(_b.t, _b.scale, _b.scale * 0.8f, 0.3f));
			// Once the button has shrunk, reaching the end of the track starts SetPause again with
			// the same button.
			if (Game.my.endTrackIsReached) 
				StartCoroutine(SetPause(_b));
		}
    }
    #endregion
    #region Background transition
    #region Scaling on focal length		
    private void ScreenScaleTune(Transform _t)
    {
        // Finds the world point of the bottom-left pixel at the plane's depth. For a camera
        // centred on the world origin, the negated x and y are half the visible width and height,
        // so doubling them fills the screen.
        Vector3 backPosition = cam.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, _t.localPosition.z)); // retrieve 1/4 of rectangular sides
        _t.localScale = new Vector3(2.0f * -backPosition.x, 2.0f * -backPosition.y, 0.1f);
    }
    #endregion
    #endregion
    #region Native

    void Awake()
    {
        // The HUD camera and its planes are found by name. Find returns null for a missing child,
        // and Init checks that only for the two background planes.
        t             = GameObject.Find("_cameraHud").transform;
        cam           = t.camera;
        screenOverlay = t.Find("_screenOverlay");
        screenBlack   = t.Find("_screenBlack");
        planeLower    = t.Find("_planeLower");
        planeUpper    = t.Find("_planeUpper");
        
        menuType      = MenuType.Main;
        // Created here, before any ButtonsInit call adds to it.
        buttons         = new Dictionary<Collider, GuiButton>();
    }

    void UpdateOverlay()
    {
		// An overlayType outside 0 to 2 leaves overlaySize at its previous value.
		switch(Global.use.overlayType)
		{
			case 0:
				{
					overlaySize = OverlaySize.Medium;
				}
                break;
			case 1:
				{
					overlaySize = OverlaySize.Small;
				}
                break;
			case 2:
				{
					overlaySize = OverlaySize.Clear;
				}
                break;
		}
        // Clear only hides the overlay and leaves its mesh untouched.
        if (overlaySize == OverlaySize.Clear)
        {
            screenOverlay.renderer.enabled = false;
            return;
        }
		Mesh mesh = screenOverlay.GetComponent<MeshFilter>().mesh;
		Vector2[] uv  = mesh.uv;
		// normalize positions based on quad 'pivot'
		for (int i=0; i<4; i++)
			uv[i] = new Vector2(uv[i].x < 0.5f ? 0: 1, uv[i].y < 0.5f ? 0 : 1);
		mesh.uv = uv;
		// Each axis is scaled by the screen size in pixels divided by the numeric value of
		// overlaySize.
		Global.tool.MeshScaleUV(mesh, new Vector2((float)Screen.width / (float)overlaySize, (float)Screen.height / (float)overlaySize));
		screenOverlay.renderer.enabled = true;
    }
	
    /**
     *  Scales screen planes, tints backgrounds and applies the overlay
     */
    public void Init()
    {
        // Needs cam from Awake, because ScreenScaleTune projects through it.
        ScreenScaleTune(screenBlack);
        ScreenScaleTune(screenOverlay);
        // A quarter of the player colour is passed to each background plane; either plane may be
        // absent.
        if (planeUpper != null) planeUpper.GetComponent<AtlasPlane>().Process(0.25f * Global.tunnel.config.colorPlayer);
        if (planeLower != null) planeLower.GetComponent<AtlasPlane>().Process(0.25f * Global.tunnel.config.colorPlayer);
        // Without shader it is needed, in other case it gives overlay effect for static background
		UpdateOverlay();
    }

    void Update()
    {
        if (hardwareEscapeEnabled)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                hardwareEscapeEnabled = false;
                switch(menuType)
                {
                    // Main opens the Exit confirmation and Exit confirms quitting. Game and Pause
                    // press the matching Pause key, Startup returns to the menu, and any other
                    // menu uses Confirm key 0 to go back to Main. Each mapped press still needs
                    // that button to exist and be Active.
                    case MenuType.Main:
                    {
                        OnPress(ButtonType.Exit, 1);
                    }
                    break;
                    case MenuType.Exit:
                    {
                        OnPress(ButtonType.Confirm, 1);
                    }
                    break;
                    case MenuType.Game:
                    {
                        OnPress(ButtonType.Pause, 0);
                    }
                    break;
                    case MenuType.Pause:
                    {
                        OnPress(ButtonType.Pause, 1);
                    }
                    break;
                    case MenuType.Startup:
                    {
                        OnPress(ButtonType.BackToMenu, 0);
                    }
                    break;
                    default:
                    {
                        OnPress(ButtonType.Confirm, 0);
                    }
                    break;
                }
            }
        }
        else
        {
            // Escape stays locked until more than hardwareEscapeCooldown seconds have accumulated,
            // then unlocks and resets the timer.
            hardwareEscapeTimer += Time.deltaTime;
            if (hardwareEscapeTimer > hardwareEscapeCooldown)
            {
                hardwareEscapeEnabled = true;
                hardwareEscapeTimer = 0.0f;
            }
        }
    }
	#endregion
}
