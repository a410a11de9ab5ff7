// The game's shared enumerations
public enum SceneType { Startup, Menu, Game }
/// <summary>
/// Android is the platform the host's _global starts with unless --config sets another.
/// </summary>
public enum PlatformType { Android, SamsungApps, Desktop }
/// <summary>
/// Real is what the host's Config starts with.
/// </summary>
public enum OnlineStatus { Real, ForceOnline, ForceOffline }

#region Gui
/// <summary>
/// Hidden is 0, the default of an unset ButtonStatus field.
/// </summary>
public enum ButtonStatus { Hidden = 0, Active = 1, Disabled = 2, Transition = 3 }
/// <summary>
/// The names go into button object names, such as button_Play_0.
/// </summary>
public enum ButtonType { Play, SelectTrack, AuthorInfo, Options, Support, Exit, Confirm, Back, Link, Skip, BackToMenu, Replay, Pause, SwitchProfile, Sensitivity, Controls, Overlay, Erase, RateThisApp, Games, Mail }
/// <summary>
/// None is first, so an unset MenuType reads None.
/// </summary>
public enum MenuType { None, Startup, Main, Options, AuthorInfo, Support, Exit, Game, Pause }
/// <summary>
/// Each value keys one text slot in Messager and names its object, as in _textScore.
/// </summary>
public enum MessageType { GameTitle, TrackAuthor, TrackName, TrackRecordTitle, TrackRecord, Accuracy, SystemTime, Note, Score, Combo, DebugFPS }
/// <summary>
/// Messager's Place gives each of these six its own way in and out.
/// </summary>
public enum TextEffect { Fade, Zoom, TwistLeft, TwistRight, Move, Bounce }
public enum AspectCorrectType { None, Position, Scale, PositionAndScale }
public enum BarType { Combo, Track }
// overlay cell size in pixels
public enum OverlaySize { Clear = 0, Small = 2, Medium = 4 }
// atlas sprite index of the link's button
public enum LinkType { VKontakte = 48, FaceBook = 49, SoundCloud = 50, PromoDJ = 51 }
#endregion

#region Effects
/// <summary>
/// Messager eases its text effects with InOut.
/// </summary>
public enum EaseType { None, In, Out, InOut }
public enum BlendType { Replace, Additive, Modulate, Alpha }
public enum Status { Free, Active, In, Wait, Out }
public enum EffectFamily { OrbIn, OrbOut, MissedGlow, ComboFlashUp, ComboFlashDown }
public enum SpriteOrienation { None, Rotate, Parent }
// render layer of a sprite
public enum SpriteRenderLayer { Default = 0, HUD = 8 }
public enum BoltStyle { None, TrapTrail, OrbTrail, Synapse, Lightning }
public enum WidthType { Constant, Muscle, Synapse, Lance, Beam }
public enum SpectrumPointStatus { Off, In, Delay, Out }
public enum SpectrumEffect { TunnelBend, TunnelColor, Rings, BlackVeins, CameraShake }
#endregion

#region Beats
// orbs in a row, anchors in a trap
public enum Profile { Single = 1, Dual = 2, Triple = 3, Quad = 4 }
public enum Shape { Circle, Triangle, Square, Diamond }
/// <summary>
/// None is 0, the default of an unset GameEventType.
/// </summary>
public enum GameEventType { None, FinishTrack, Text, Note }
public enum EditorButtonStatus { Released, Pressed }
// beats before the loop rewinds
public enum LoopRegion { Off = 0, Beats4 = 4, Beats8 = 8, Beats16 = 16, Beats32 = 32 }
#endregion
