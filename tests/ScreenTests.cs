using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// texts, sprites, the tunnel and the swipe
public class ScreenTests
{
	[Theory]
	[InlineData(TextEffect.Fade)]
	[InlineData(TextEffect.Zoom)]
	[InlineData(TextEffect.TwistLeft)]
	[InlineData(TextEffect.TwistRight)]
	[InlineData(TextEffect.Move)]
	[InlineData(TextEffect.Bounce)]
	public void TextEffect_TakesTheOldTextOutAndBringsTheNewIn(TextEffect _effect)
	{
		Play.Start("menu");
		Play.Do("wait 2");
		Message message = Global.msg.messages[MessageType.TrackName];
		Vector3 position = message.t.localPosition;

		// The last argument, 0.5, is the scale the text settles at once the effect ends.
		Global.use.StartCoroutine(Global.msg.UpdateText(MessageType.TrackName, "new", _effect, 0.1f, 0.2f, 0.2f, 0.5f));
		Play.Do("wait 0.2");
		// At 0.2 s the old text is still shown, but whichever of alpha, scale, rotation or
		// position the effect drives has already left its rest value.
		Assert.Equal("Sound Of Silence", message.text);
		bool moved = message.alpha < 1 || message.t.localScale.x < 0.7f || message.t.localRotation.eulerAngles.z != 0 || message.t.localPosition != position;
		Assert.True(moved);

		Play.Do("wait 0.3");
		Assert.Equal("new", message.text);
		Assert.Equal(1f, message.alpha);
		Assert.Equal(Vector3.one * 0.5f, message.t.localScale);
		Assert.Equal(0f, message.t.localRotation.eulerAngles.z);
		Assert.Equal(position, message.t.localPosition);

		// a negative scale keeps it; skipFlyingText sets the text at once
		Global.use.config.skipFlyingText = true;
		Global.use.StartCoroutine(Global.msg.UpdateText(MessageType.TrackName, "at once", _effect, 1f, 1f, 1f, -100f));
		// Checked with no wait, so the text must be set in the coroutine's first synchronous step.
		Assert.Equal("at once", message.text);
		Assert.Equal(Vector3.one * 0.5f, message.t.localScale);
	}

	[Fact]
	public void AtlasPlane_PutsTheCellOfASquareGridOnTheQuad()
	{
		Play.Start("menu");
		Play.Do("wait 2");
		Mesh mesh = GameObject.Find("_screenOverlay").GetComponent<MeshFilter>().mesh;
		AtlasPlane atlas = GameObject.Find("_screenOverlay").AddComponent<AtlasPlane>();

		// 59 % 8 = 3 gives the column, so u runs from 3/8 to 4/8.
		atlas.Process(59, Color.red);   // the last row but one of an 8 x 8 grid, fourth column
		Vector2[] uv = mesh.uv;
		Assert.Equal(3 / 8f, uv.Min(_uv => _uv.x), 4);
		Assert.Equal(4 / 8f, uv.Max(_uv => _uv.x), 4);
		Assert.Equal(0f, uv.Min(_uv => _uv.y), 4);
		Assert.Equal(1 / 8f, uv.Max(_uv => _uv.y), 4);
		Assert.All(mesh.colors, _c => Assert.Equal(Color.red, _c));

		// Anchor rewrites the vertices, then Process puts the same cell on them
		Play.Start("game", new[] { "track=1" });
		Play.Do("wait 1");
		uv = GameObject.Find("fx").GetComponent<MeshFilter>().mesh.uv;
		// Sorted and rounded to 4 places, so the check holds whatever order Anchor leaves the
		// vertices in.
		Assert.Equal(new[] { 0f, 0f, 0.125f, 0.125f }, uv.Select(_uv => (float)System.Math.Round(_uv.x, 4)).OrderBy(_x => _x));
		Assert.Equal(new[] { 0.875f, 0.875f, 1f, 1f }, uv.Select(_uv => (float)System.Math.Round(_uv.y, 4)).OrderBy(_y => _y));
	}

	[Fact]
	public void Tunnel_AdvancesWithVelocityAndBendsWithAmplitude()
	{
		Play.Start("menu");
		Play.Do("wait 1");
		float distance = Global.tunnel.distance;
		Play.Do("wait 1");
		Assert.Equal(10f, Global.tunnel.distance - distance, 2);
		Assert.True(Global.tunnel.mat.mainTextureOffset.x > 0f);  // the walls come towards the camera

		Global.use.velocity = 0.5f;
		Play.Do("wait 1");
		// 15 is the first second's 10 plus 0.5 × 10 for this second.
		Assert.Equal(15f, Global.tunnel.distance - distance, 2);

		// bent: the far end leaves the axis, and each segment's far ring meets the next one's near ring
		Global.use.random = 1f;  // a fixed stretch of noise: some random ones bend back onto the axis
		Global.tunnel.amplitude = 6f;
		Play.Do("wait 0.1");
		TunnelSegment[] seg = Global.tunnel.seg;
		Assert.True(new Vector2(seg[15].t.position.x, seg[15].t.position.y).magnitude > 0.01f);
		Assert.Equal(seg[5].t.TransformPoint(seg[5].mesh.vertices[0]), seg[4].t.TransformPoint(seg[4].mesh.vertices[1]));
		// Even bent, the camera sits at segment 1's position.
		Assert.Equal(Global.tunnel.cameraPosition, seg[1].t.position);

		Global.tunnel.amplitude = 0f;
		Play.Do("wait 0.1");
		// Flat again, segment 15 lies on the axis, one unit per segment.
		Assert.Equal(new Vector3(0, 0, 15), seg[15].t.position);
	}

	[Fact]
	public void Spectrum_ALoudBandPopsItsPointAndFalls()
	{
		// the menu's music: one second of a tone in band 31, then silence
		string assets = Play.CopyAssets();
		// Overwrite is on so the second copy below can replace this file.
		File.Copy(Path.Combine(System.AppContext.BaseDirectory, "data", "tone.ogg"), Path.Combine(assets, "Resources/music/0_ArtistA_SoundOfSilence.ogg"), true);
		Play.Start("menu", null, null, false, assets);
		Global.snd.debug = true;

		Play.Do("wait 0.5");
		SpectrumPoint rings = Global.snd.track.spectrumPoints[2];
		Assert.True(Global.snd.spectrum[31] >= rings.cap);
		Assert.NotEqual(SpectrumPointStatus.Off, rings.status);
		Assert.True(Global.tunnel.mat.GetFloat("_InvertValue") > 0.5f);
		// The debug bar exists only because snd.debug was set above.
		Assert.Equal(rings.value, rings.debugBar.localScale.y);

		Play.Do("wait 0.6");
		Assert.True(Global.snd.spectrum[31] < rings.cap);
		Play.Do("wait 0.4");
		Assert.Equal(SpectrumPointStatus.Out, rings.status);
		Play.Do("wait 0.8");
		Assert.Equal(SpectrumPointStatus.Off, rings.status);
		Assert.Equal(0f, Global.tunnel.mat.GetFloat("_InvertValue"));

		// one second loud in band 0, where the menu's points are all turned off: none pops
		File.Copy(Path.Combine(System.AppContext.BaseDirectory, "data", "band0.ogg"), Path.Combine(assets, "Resources/music/0_ArtistA_SoundOfSilence.ogg"), true);
		Play.Start("menu", null, null, false, assets);
		Play.Do("wait 0.5");
		Assert.True(Global.snd.spectrum[0] >= Global.snd.track.spectrumPoints[0].cap);
		Assert.All(Global.snd.track.spectrumPoints.Where(_p => !_p.enabled), _p => Assert.Equal(SpectrumPointStatus.Off, _p.status));
	}

	[Fact]
	public void Swipe_TurnsTheTrapTheWayTheFingerGoesRoundTheCentre()
	{
		Play.Start("game", new[] { "track=1" });
		Play.Do("wait 2", "tap SwitchProfile 2", "wait 0.5");
		Transform root = GameObject.Find("_anchorRoot").transform;

		Play.Do("swipe 800 320 480 620 0.2");  // anticlockwise round the centre
		float left = root.localRotation.eulerAngles.z;
		Assert.InRange(left, 1f, 90f);

		Play.Do("swipe 480 620 800 320 0.2", "swipe 800 320 480 20 0.2");
		// eulerAngles.z is always 0 to 360, so DeltaAngle maps a clockwise turn into -90 to -1.
		Assert.InRange(Mathf.DeltaAngle(0, root.localRotation.eulerAngles.z), -90f, -1f);
		Assert.Equal(2, Game.player.profile);   // the swipe pressed no button
	}

	[Fact]
	public void Tap_OnAHiddenOrDisabledButtonDoesNothing()
	{
		Play.Start("game", new[] { "track=1" });
		Play.Do("wait 2");
		Game game = Game.my;
		Play.Do("tap SwitchProfile 1", "tap Replay", "wait 2");
		Assert.Equal(1, Game.player.profile);
		// The same Game object shows Replay did not restart the game.
		Assert.True(game == Game.my);
		// Play.Do returns its log, and a tap that finds no button reports it there.
		Assert.Equal("no button Play 0\n", Play.Do("tap Play"));
	}
}
