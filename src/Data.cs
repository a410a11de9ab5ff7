/*
 * Holds the game's fixed text content: Init fills seven TrackData records, each with display
 * names, a file name and a list of outbound links, and a table of note strings that other code
 * picks by index.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plain record for one track; the constructor always creates an empty links list, so callers can
/// Add to it straight away.
/// </summary>
public class TrackData {
	public string alias, author, name, fileName;
	public List<LinkTo> links;

	public TrackData (string _alias, string _author, string _name, string _fileName) {
		alias = _alias;
		author = _author;
		name = _name;
		fileName = _fileName;
		links = new List<LinkTo>();
	}
}

public class Data : MonoBehaviour {
	[NonSerialized] public TrackData[] trackData;
	[NonSerialized] public string[] hudTexts;
	[NonSerialized] public string[] notes;

	private void InitTracksData () {
		// Seven entries, matching Global's tracksCount; each fileName starts with the same digit
		// as its array index, and entry 0 is the track that Game treats as the tutorial.
		trackData = new TrackData[7];
		
		trackData[0] = new TrackData("Artist.A", "John Doe", "Sound Of Silence", "0_ArtistA_SoundOfSilence");
		trackData[0].links.Add(new LinkTo(LinkType.VKontakte, "vk.com/artist_a"));

		trackData[1] = new TrackData("Artist B", "Jack Roe", "Pick The Bass", "1_ArtistB_PickTheBass");
		trackData[1].links.Add(new LinkTo(LinkType.FaceBook, "m.facebook.com/artistb"));

		// The newline in alias and author splits both names over two lines when the text is shown.
		trackData[2] = new TrackData("Artist C\n& Artist B", "Max Poe \n& Jack Roe", "Brainstorm", "2_ArtistC_BrainStorm");
		trackData[2].links.Add(new LinkTo(LinkType.FaceBook, "m.facebook.com/artistb"));
		trackData[2].links.Add(new LinkTo(LinkType.SoundCloud, "m.soundcloud.com/artist-c"));

		trackData[3] = new TrackData("Artist D", "Ian Moe", "Dimbo", "3_ArtistD_Dimbo");
		trackData[3].links.Add(new LinkTo(LinkType.SoundCloud, "m.soundcloud.com/artist-d"));

		trackData[4] = new TrackData("Artist E", "Tom Loe", "Underlit", "4_ArtistE_Underlit");
		trackData[4].links.Add(new LinkTo(LinkType.SoundCloud, "m.soundcloud.com/artist-e-official"));
		trackData[4].links.Add(new LinkTo(LinkType.PromoDJ, "promodj.com/artist-e"));

		trackData[5] = new TrackData("Artist F", "Vic Koe", "Feel It", "5_ArtistF_FeelIt");
		trackData[5].links.Add(new LinkTo(LinkType.PromoDJ, "promodj.com/artist-f/tracks/4210672/ArtistF_Fall_From_Height_Original_Mix?hq=1"));

		trackData[6] = new TrackData("Artist G", "Dan Hoe", "Devour", "6_ArtistG_Devour");
		trackData[6].links.Add(new LinkTo(LinkType.PromoDJ, "promodj.com/artist-g"));
		trackData[6].links.Add(new LinkTo(LinkType.VKontakte, "vk.com/artist_g"));
	}

	private void InitNotes () {
		// Only slots 0 to 22 are filled; the remaining slots stay null. Game picks slots 7 to 12
		// for tutorial results by accuracy.
		notes = new string[32];

		notes[0] = string.Empty;
		notes[1] = "Welcome! Let's start.";
		notes[2] = "Tap any side button and select the trap.";
		notes[3] = "Slide your finger.";
		notes[4] = "Try to catch the orbs.";
		notes[5] = "A bit faster . . .";
		notes[6] = "Now let's add some variety . . .";
		notes[7] = "Perfect! Hope you will not be bored.";
		notes[8] = "Excellent! Time to challenge!";
		notes[9] = "Well, you're ready to slide.";
		notes[10] = "Not bad, but you have to practice.";
		notes[11] = "Try to catch more orbs next time.";
		notes[12] = "Zero orbs? You kidding me?";
		notes[13] = "no internet connection";
		notes[14] = "Tiny robot's space adventures";
		notes[15] = "play.google.com/store/search?q=idatank";
		notes[16] = "[AppStore iDaTank link is not implemented yet]";
		notes[17] = ". . . new tracks and game modes, leaderboards,\n\nachievements and many more . . .";
		notes[18] = "play.google.com/store/apps/details?id=com.tormelor.DubSlider";
		notes[19] = "[AppStore rate link is not implemented yet]";
		// Built from Global.use.config, so Global's Awake must have run before Init is called.
		notes[20] = "mailto:support@tormelor.com?subject=dubSlider " + Global.use.config.version + " [" + Global.use.config.platform + "] user's feedback&body=Helo, TormeLor... \n";
		notes[21] = "Design, code, gaphics by Alex Doe\n\nThanks to friends and family for their patience.";
		notes[22] = "Sensitivity ";
	}

	/// <summary>
	/// Global.Init calls this on every scene load, so both tables are rebuilt each time.
	/// </summary>
	public void Init () {
		InitTracksData ();
		InitNotes ();
	}
}
