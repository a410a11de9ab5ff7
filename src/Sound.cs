/*
 * Drives audio-reactive visuals for the selected music track. Awake sets the output sample rate,
 * allocates a 2048-bin spectrum buffer and prepares two audio sources. Init then builds the
 * track's five spectrum points and starts its clip, sets the data path, and parses the beat and
 * event text resources into the track's lists, in that order because each step reads what the step
 * before it set. Once inited, Update samples the spectrum every frame and moves each point through
 * an Off, In, Delay, Out envelope. SpectrumEffect then turns the five envelope values into tunnel
 * amplitude, colour, shader parameters and camera shake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// All spectrum state lives on this component, so Awake must run before Init, and Init must run
/// before Update does any work.
/// </summary>
public class Sound : MonoBehaviour
    {
        //PUBLIC
        //================================================
        [NonSerialized]
        public int frequency = 22050;

        /// <summary>
        /// Index 0 is the AudioSource already on this object, and index 1 is added in Awake with
        /// playOnAwake off; Init hands index 0 to InitComposition.
        /// </summary>
        [NonSerialized]
        public AudioSource[] src;

        /// <summary>
        /// Chooses which entry of src Update analyses; left at 0, it reads the source that Init
        /// starts playing.
        /// </summary>
        [NonSerialized]
        public int mainSrcIndex;

        [NonSerialized]
        public string fileLocation;

        /// <summary>
        /// Set by RefreshPath; together with fileName it forms a Resources path without an
        /// extension, while fileLocation holds an absolute path under Application.dataPath.
        /// </summary>
        [NonSerialized]
        public string fileFolder;

        [NonSerialized]
        public string fileType;

        [NonSerialized]
        public string fileName;

        /// <summary>
        /// Null until InitComposition runs; RefreshPath, ProcessSpectrumPoints and OnDrawGizmos all
        /// read it.
        /// </summary>
        [NonSerialized]
        public Track track;

        /// <summary>
        /// Instantiated once per spectrum point in InitComposition when debug is on;
        /// ProcessSpectrumPoints then moves and scales those transforms.
        /// </summary>
        public Transform spectrumBarPrefab;

        /// <summary>
        /// Seconds to seek to in Init, applied after InitComposition has already started the clip.
        /// </summary>
        public float playbackTime;

        public bool debug;

        /// <summary>
        /// Copied into both sources once in Awake.
        /// </summary>
        public float volume;


        //PRIVATE
        //================================================
        private bool inited;

        //Const
        private const int NumOfSamples = 2048;
        /// <summary>
        /// A data line is used only when it splits into exactly this many space-separated words;
        /// blank lines and lines of any other shape are skipped.
        /// </summary>
        private const int NumOfBeatPointFields = 5; //index sample profile shape angleIndex
        private const int NumOfEventPointFields = 5; //index sample type keyFirst keySecond
        /// <summary>
        /// Seconds each red spectrum segment stays on screen, so the segments from several recent
        /// frames overlap.
        /// </summary>
        private const float DebugLineVisibleTime = 0.2f;

        //Spectrum
        [NonSerialized]
        public float[] spectrum;

        //Debug
        [NonSerialized]
        public float debugStepX = 0.01f;

        /// <summary>
        /// Scales raw bin magnitudes and the grey guide lines alike, so the guides and the data
        /// stay comparable.
        /// </summary>
        [NonSerialized]
        public float debugScaleY = 1.0f;

        /// <summary>
        /// With debugStepX at 0.01, bin 100 is drawn at x = 0.01 * 100 - 0.64 = 0.36.
        /// </summary>
        public float debugOffsetX = -0.64f;
        public float debugOffsetY = -0.2f;

        //Other
        private float invertValue;


        #region Debug
        /// <summary>
        /// Draws a small white cube at each spectrum point's current bin magnitude; with the
        /// default offsets, a point on bin 9 lands at x = 0.01 * 9 - 0.64 = -0.55. The guards skip
        /// drawing until debug is on, a clip is assigned and the buffer exists.
        /// </summary>
        void OnDrawGizmos()
        {
            if (!debug) return;
            if (audio.clip == null) return;
            if (spectrum == null) return;
            if (spectrum.Length == 0) return;

            foreach (SpectrumPoint point in track.spectrumPoints)
            {
                Gizmos.color = Color.white;
                Gizmos.DrawCube(new Vector3(debugStepX * point.index + debugOffsetX, spectrum[point.index] * debugScaleY + debugOffsetY, 0.0f), Vector3.one * 0.03f); //index *.01 is just a scale
            }
        }
        #endregion


        /// <summary>
        /// Must run after InitComposition because it reads the file name from track.data; the
        /// folder is relative to a Resources directory, which is what Resources.Load expects.
        /// </summary>
        void RefreshPath()
        {
            fileLocation = Application.dataPath + "/Resources/data/";
            fileFolder = "data/";
            fileName = track.data.fileName;
        }

        /// <summary>
        /// Loads the track's beat text resource and appends one BeatPoint per valid line. For
        /// example, a line of 12, 5000, a Profile name, a Shape name and 3 yields index 12, sample
        /// 5000 and angleIndex 3. A failed integer parse leaves 0, while an unknown enum name makes
        /// Enum.Parse throw and stops the remaining lines.
        /// </summary>
        void FillBeatData(BeatData _data)
        {
            //Create point
            BeatPoint newPoint = new BeatPoint();

            //Create Resource pointer
            TextAsset textMap = Resources.Load(fileFolder + fileName, typeof(TextAsset)) as TextAsset;
            // A missing resource only logs a warning, leaving beatPoints empty but not null, since
            // InitComposition created the list.
            if (textMap == null)
            {
                Debug.LogWarning("No beat data for " + fileFolder + fileName);
                return;
            }

            //First - split all the text by new lines
            string[] lines = textMap.text.Split('\n');

            //Second - read each line and split by space
            foreach (string line in lines)
            {
                //Get 5 strings, spaced
                int intTemp;
                // Splitting on single spaces means two adjacent spaces produce an empty word and
                // change the count, so such a line fails the length check.
                string[] words = line.Split(' ');

                if (words.Length == NumOfBeatPointFields)
                {
                    // newPoint is a single scratch object reused for every line; a new BeatPoint
                    // is built from its fields when adding, so the list entries are not that
                    // scratch object.
                    int.TryParse(words[0], out intTemp);
                    newPoint.index = intTemp;
                    int.TryParse(words[1], out intTemp);
                    newPoint.sample = intTemp;
                    // Enum.Parse matches names case-sensitively here and also accepts numeric
                    // strings.
                    newPoint.profile = (Profile)Enum.Parse(typeof(Profile), words[2]);
                    newPoint.shape = (Shape)Enum.Parse(typeof(Shape), words[3]);
                    int.TryParse(words[4], out intTemp);
                    newPoint.angleIndex = intTemp;

                    //Create point in list
                    _data.beatPoints.Add(new BeatPoint(newPoint.index, newPoint.sample, newPoint.profile, newPoint.shape, newPoint.angleIndex));
                }
            }
        }

        /// <summary>
        /// Parses like FillBeatData, but reads the resource named with an _events suffix and
        /// produces EventPoints whose last two fields are floats. float.TryParse uses the current
        /// culture, so a value written with another decimal separator fails and leaves 0.
        /// </summary>
        void FillEventData(EventData _data)
        {
            //Create point
            EventPoint newPoint = new EventPoint();

            //Create Resource pointer
            TextAsset textMap = Resources.Load(fileFolder + fileName + "_events", typeof(TextAsset)) as TextAsset;
            // A missing events resource only logs a warning, and eventPoints stays empty.
            if (textMap == null)
            {
                Debug.LogWarning("No event data for " + fileFolder + fileName);
                return;
            }

            //First - split all the text by new lines
            string[] lines = textMap.text.Split('\n');

            //Second - read each line and split by space
            foreach (string line in lines)
            {
                //Get 5 strings, spaced
                int intTemp;
                float floatTemp;
                string[] words = line.Split(' ');
                if (words.Length == NumOfEventPointFields)
                {
                    int.TryParse(words[0], out intTemp);
                    newPoint.index = intTemp;
                    int.TryParse(words[1], out intTemp);
                    newPoint.sample = intTemp;
                    // The third word must name a GameEventType exactly; an unknown name throws and
                    // ends parsing.
                    newPoint.type = (GameEventType)Enum.Parse(typeof(GameEventType), words[2]);
                    float.TryParse(words[3], out floatTemp);
                    newPoint.keyFirst = floatTemp;
                    float.TryParse(words[4], out floatTemp);
                    newPoint.keySecond = floatTemp;

                    //Create point in list
                    _data.eventPoints.Add(new EventPoint(newPoint.index, newPoint.sample, newPoint.type, newPoint.keyFirst, newPoint.keySecond));
                }
            }
        }

        //Process bar values
        void ProcessSpectrumPoints()
        {
            // Runs once per frame from Update, after the buffer is refreshed. Within each state,
            // time runs from 0 to 1 and advances by gameTimeScale * deltaTime / duration. With
            // inTime 0.2, a time scale of 1 and 50 fps, that is 0.1 per frame, so the In phase
            // takes 10 frames.
            foreach (SpectrumPoint point in track.spectrumPoints)
            {
                // Disabled points are pinned to 0 every frame and never change state, so the
                // effect their slot drives stays at rest; track 0 disables slots 0, 3 and 4 this
                // way.
                if (!point.enabled)
                {
                    point.value = 0.0f;
                    continue;
                }

                //Debug bar
                if (debug)
                    point.debugValue = spectrum[point.index];

                //Process status
                switch (point.status)
                {
                    // Idle: the point triggers once its bin magnitude reaches cap, which restarts
                    // time and, in debug, moves its bar under that bin.
                    case SpectrumPointStatus.Off:
                        //If point should be popped
                        if (spectrum[point.index] >= point.cap)
                        {
                            point.time = 0.0f;
                            point.status = SpectrumPointStatus.In;
                            if (debug) point.debugBar.position = new Vector3(debugStepX * point.index + debugOffsetX, 0.0f + debugOffsetY, 0.0f);
                        }
                        break;

                    // Rising: value follows the In ease of time; on reaching 1 it is clamped to
                    // exactly 1, and time resets so Delay starts from zero.
                    case SpectrumPointStatus.In:
                        //Change value
                        point.time += Global.use.gameTimeScale * Time.deltaTime * 1.0f / point.inTime;
                        point.value = Global.tool.FadeEase(point.time, EaseType.In);

                        //Finish painfull raising 
                        if (point.time >= 1.0f)
                        {
                            point.status = SpectrumPointStatus.Delay;
                            point.time = 0.0f;
                            point.value = 1.0f;
                        }

                        //Modify debug
                        if (debug) point.debugBar.localScale = new Vector3(point.debugBar.localScale.x, point.value, point.debugBar.localScale.z);
                        break;

                    // Holding: value stays at 1 from the In phase. Any frame whose bin still
                    // reaches cap restarts the hold timer, so a sustained sound keeps the point
                    // fully on, and Out begins only delay seconds after the last trigger.
                    case SpectrumPointStatus.Delay:
                        if (spectrum[point.index] >= point.cap)
                            point.time = 0.0f;

                        //Change value
                        point.time += Global.use.gameTimeScale * Time.deltaTime * 1.0f / point.delay;
                        if (point.time >= 1.0f)
                        {
                            point.status = SpectrumPointStatus.Out;
                            point.time = 0.0f;
                        }
                        break;

                    // Falling: value is 1 minus the Out ease of time and reaches 0 after outTime
                    // seconds.
                    case SpectrumPointStatus.Out:
                        if (spectrum[point.index] >= point.cap) //Pop again
                        {
                            point.status = SpectrumPointStatus.In;
                            // A retrigger mid-fall re-enters In with time mirrored, so 0.3 into
                            // Out becomes 0.7 into In, and the rise resumes from a partly raised
                            // point instead of from zero.
                            point.time = 1.0f - point.time;
                            point.value = Global.tool.FadeEase(point.time, EaseType.Out);
                        }
                        else
                        {
                            //Change value
                            point.time += Global.use.gameTimeScale * Time.deltaTime * 1.0f / point.outTime;
                            point.value = 1.0f - Global.tool.FadeEase(point.time, EaseType.Out);

                            //Finish out process
                            if (point.time >= 1.0f)
                            {
                                // The fall is complete, so the point returns to Off with value
                                // exactly 0 and waits for the next trigger.
                                point.status = SpectrumPointStatus.Off;
                                point.time = 0.0f;
                                point.value = 0.0f;
                            }

                        }

                        //Modify debug
                        if (debug) point.debugBar.localScale = new Vector3(point.debugBar.localScale.x, point.value, point.debugBar.localScale.z);
                        break;
                }

            }

            //Spectrum effect
            SpectrumEffect();
        }


        /// <summary>
        /// Builds the Track for _track from hardcoded per-track settings and starts its clip on
        /// _src. Every case fills five spectrum points, whose positional arguments begin with the
        /// enabled flag and the spectrum bin. SpectrumEffect reads the points by slot position: 0
        /// drives tunnel amplitude, 1 colour, 2 inversion, 3 tile blend and 4 camera shake. A
        /// _track outside 0 to 6 matches no case and leaves track as it was, which is null on a
        /// first call.
        /// </summary>
        public void InitComposition(int _track, AudioSource _src)
        {
            switch (_track)
            {
                case 0:    //City dweller
                    track = new Track(Global.dat.trackData[0], 132, 1.2f);

                    // Only slots 1 and 2 are enabled here, so this track changes tunnel colour,
                    // inversion and tile blend only through those two values.
                    track.spectrumPoints = new SpectrumPoint[5];
                    track.spectrumPoints[0] = new SpectrumPoint(false, 0, 0.36f, 0.32f, 0.5f, 0.3f, 2.5f, global::SpectrumEffect.TunnelBend, "dub synth");

                    track.spectrumPoints[1] = new SpectrumPoint(true, 9, 0.17f, 0.15f, 0.2f, 0.1f, 0.7f, global::SpectrumEffect.TunnelColor, "synth");
                    track.spectrumPoints[2] = new SpectrumPoint(true, 31, 0.19f, 0.07f, 0.2f, 0.2f, 0.7f, global::SpectrumEffect.Rings, "snare drum");
                    track.spectrumPoints[3] = new SpectrumPoint(false, 0, 0.08f, 0.03f, 0.3f, 0.5f, 2.0f, global::SpectrumEffect.BlackVeins, "chainsaw");
                    track.spectrumPoints[4] = new SpectrumPoint(false, 0, 0.08f, 0.05f, 0.0f, 0.1f, 0.5f, global::SpectrumEffect.CameraShake, "bass drum");
                    track.showName = true;
                    break;

                case 1:    //Prepare the other arm   
                    // Slots 1 and 4 both watch bin 14 with identical settings, so colour and
                    // camera shake trigger together on this track.
                    track = new Track(Global.dat.trackData[1], 140, 1.2f);

                    track.spectrumPoints = new SpectrumPoint[5];
                    track.spectrumPoints[0] = new SpectrumPoint(true, 8, 0.42f, 0.1f, 0.2f, 0.5f, 3.0f, global::SpectrumEffect.TunnelBend, "dub synth");
                    track.spectrumPoints[1] = new SpectrumPoint(true, 14, 0.12f, 0.09f, 0.1f, 0.05f, 0.3f, global::SpectrumEffect.TunnelColor, "dub wah");
                    track.spectrumPoints[2] = new SpectrumPoint(true, 66, 0.10f, 0.04f, 0.2f, 0.05f, 0.3f, global::SpectrumEffect.Rings, "bass drum");
                    track.spectrumPoints[3] = new SpectrumPoint(true, 230, 0.02f, 0.005f, 0.2f, 0.05f, 0.9f, global::SpectrumEffect.BlackVeins, "claps");
                    track.spectrumPoints[4] = new SpectrumPoint(true, 14, 0.12f, 0.09f, 0.1f, 0.05f, 0.3f, global::SpectrumEffect.CameraShake, "dub wah");
                    track.showName = true;
                    break;

                case 2:      //Jump
                    track = new Track(Global.dat.trackData[2], 140, 1.0f);

                    track.spectrumPoints = new SpectrumPoint[5];
                    track.spectrumPoints[0] = new SpectrumPoint(true, 8, 0.42f, 0.1f, 0.2f, 0.5f, 3.0f, global::SpectrumEffect.TunnelBend, "dub synth");
                    track.spectrumPoints[1] = new SpectrumPoint(true, 13, 0.12f, 0.09f, 0.0f, 0.02f, 0.2f, global::SpectrumEffect.TunnelColor, "bass drum");
                    track.spectrumPoints[2] = new SpectrumPoint(true, 22, 0.12f, 0.06f, 0.4f, 0.04f, 0.7f, global::SpectrumEffect.Rings, "snare drum");
                    track.spectrumPoints[3] = new SpectrumPoint(true, 33, 0.08f, 0.04f, 0.1f, 0.01f, 0.5f, global::SpectrumEffect.BlackVeins, "claps");
                    track.spectrumPoints[4] = new SpectrumPoint(true, 13, 0.12f, 0.09f, 0.0f, 0.02f, 0.2f, global::SpectrumEffect.CameraShake, "bass drum");
                    track.showName = false;
                    break;

                case 3: //Take Control
                    track = new Track(Global.dat.trackData[3], 190, 1.0f);

                    track.spectrumPoints = new SpectrumPoint[5];
                    track.spectrumPoints[0] = new SpectrumPoint(true, 8, 0.42f, 0.1f, 0.2f, 0.5f, 3.0f, global::SpectrumEffect.TunnelBend, "");
                    track.spectrumPoints[1] = new SpectrumPoint(true, 12, 0.12f, 0.09f, 0.1f, 0.05f, 0.3f, global::SpectrumEffect.TunnelColor, "");
                    track.spectrumPoints[2] = new SpectrumPoint(true, 36, 0.10f, 0.04f, 0.2f, 0.05f, 0.3f, global::SpectrumEffect.Rings, "");
                    track.spectrumPoints[3] = new SpectrumPoint(true, 126, 0.04f, 0.02f, 0.2f, 0.05f, 1.8f, global::SpectrumEffect.BlackVeins, "");
                    track.spectrumPoints[4] = new SpectrumPoint(true, 12, 0.12f, 0.09f, 0.1f, 0.05f, 0.3f, global::SpectrumEffect.CameraShake, "");
                    track.showName = true;
                    break;

                case 4: //In-Between
                    track = new Track(Global.dat.trackData[4], 149, 1.1f);

                    track.spectrumPoints = new SpectrumPoint[5];
                    track.spectrumPoints[0] = new SpectrumPoint(true, 7, 0.36f, 0.32f, 0.5f, 0.3f, 2.5f, global::SpectrumEffect.TunnelBend, "dub synth");
                    track.spectrumPoints[1] = new SpectrumPoint(true, 33, 0.17f, 0.15f, 0.2f, 0.1f, 0.3f, global::SpectrumEffect.TunnelColor, "synth");
                    track.spectrumPoints[2] = new SpectrumPoint(true, 24, 0.10f, 0.05f, 0.3f, 0.3f, 0.7f, global::SpectrumEffect.Rings, "bass drum");
                    track.spectrumPoints[3] = new SpectrumPoint(true, 126, 0.08f, 0.03f, 0.3f, 0.5f, 2.0f, global::SpectrumEffect.BlackVeins, "chainsaw");
                    track.spectrumPoints[4] = new SpectrumPoint(true, 24, 0.08f, 0.05f, 0.0f, 0.1f, 0.5f, global::SpectrumEffect.CameraShake, "bass drum");
                    track.showName = true;
                    break;

                case 5: //Absurd construction
                    track = new Track(Global.dat.trackData[5], 150, 1.2f);

                    track.spectrumPoints = new SpectrumPoint[5];
                    track.spectrumPoints[0] = new SpectrumPoint(true, 10, 0.35f, 0.34f, 0.4f, 0.5f, 2.0f, global::SpectrumEffect.TunnelBend, "");
                    track.spectrumPoints[1] = new SpectrumPoint(true, 13, 0.10f, 0.07f, 0.1f, 0.1f, 0.75f, global::SpectrumEffect.TunnelColor, "");
                    track.spectrumPoints[2] = new SpectrumPoint(true, 34, 0.10f, 0.07f, 0.2f, 0.05f, 0.5f, global::SpectrumEffect.Rings, "");
                    track.spectrumPoints[3] = new SpectrumPoint(true, 132, 0.07f, 0.05f, 0.5f, 0.2f, 1.2f, global::SpectrumEffect.BlackVeins, "");
                    track.spectrumPoints[4] = new SpectrumPoint(true, 13, 0.11f, 0.09f, 0.1f, 0.1f, 0.5f, global::SpectrumEffect.CameraShake, "");
                    track.showName = true;
                    break;

                case 6: //Witch orchestra
                    track = new Track(Global.dat.trackData[6], 130, 1.2f);

                    track.spectrumPoints = new SpectrumPoint[5];
                    track.spectrumPoints[0] = new SpectrumPoint(true, 17, 0.20f, 0.1f, 2.5f, 1.0f, 2.5f, global::SpectrumEffect.TunnelBend, "");
                    track.spectrumPoints[1] = new SpectrumPoint(true, 104, 0.04f, 0.03f, 0.0f, 0.1f, 0.2f, global::SpectrumEffect.TunnelColor, "");
                    track.spectrumPoints[2] = new SpectrumPoint(true, 30, 0.10f, 0.07f, 0.3f, 0.1f, 0.5f, global::SpectrumEffect.Rings, "");
                    track.spectrumPoints[3] = new SpectrumPoint(true, 9, 0.12f, 0.08f, 0.3f, 0.2f, 1.2f, global::SpectrumEffect.BlackVeins, "");
                    track.spectrumPoints[4] = new SpectrumPoint(true, 12, 0.14f, 0.11f, 0.0f, 0.1f, 0.3f, global::SpectrumEffect.CameraShake, "");
                    track.showName = true;
                    break;

            }

            //Debug bars
            if (debug)
                foreach (SpectrumPoint point in track.spectrumPoints)
                    point.debugBar = (Transform)Instantiate(spectrumBarPrefab, Vector3.zero, Quaternion.identity);

            //Data
            track.beatData = new BeatData();
            // The lists are created here so that FillBeatData and FillEventData only append, and
            // so they exist even when a data resource is missing.
            track.beatData.beatPoints = new List<BeatPoint>();
            track.eventData = new EventData();
            track.eventData.eventPoints = new List<EventPoint>();
            // The index comes from Global.use.trackSelected, not from _track; the two agree when
            // the call comes from Init, which passes that same value.
            track.index = Global.use.trackSelected;

            //Sound clip
            track.clip = Resources.Load("music/" + track.data.fileName, typeof(AudioClip)) as AudioClip;

            // The clip is assigned and Play is called even when loading returned null.
            _src.clip = track.clip;
            // samples is updated only when a clip was loaded.
            if (track.clip != null)
                track.samples = track.clip.samples;
            // Playback starts here, before Init seeks to playbackTime.
            _src.Play();
        }

        void Awake()
        {
            AudioSettings.outputSampleRate = 24000;
            // GetSpectrumData needs a power-of-two length from 64 to 8192. The 2048 bins split 0
            // to half the output rate, so at 24000 Hz each bin covers about 5.86 Hz and bin 230
            // sits near 1.35 kHz.
            spectrum = new float[NumOfSamples];
            src = new AudioSource[2]; src[0] = gameObject.GetComponent<AudioSource>();
            src[1] = gameObject.AddComponent<AudioSource>(); src[1].playOnAwake = false;

            // The volume is applied once here, so later changes to the field do not reach the
            // sources through this code.
            src[0].volume = src[1].volume = volume;
        }


        //Public Init
        public void Init(SceneType _sceneType)
        {
            // The order matters: InitComposition creates track and its empty lists, RefreshPath
            // reads track.data, and the two Fill calls need both the path and the lists.
            InitComposition(Global.use.trackSelected, src[0]);
            RefreshPath();
            FillBeatData(track.beatData);
            FillEventData(track.eventData);

            // audio is the component shortcut to this object's AudioSource, and the seek happens
            // after InitComposition has already called Play.
            audio.time = playbackTime;
            // Set last, so Update does nothing until track and its data are ready.
            inited = true;
        }

        void SpectrumEffect()
        {
            // While the menu is open, tunnel amplitude is left as it was; otherwise it is 2 plus
            // four times the Out-eased slot-0 value.
            if (!Global.use.menuIsOn)
                Global.tunnel.amplitude = 2.0f + 4.0f * Global.tool.FadeEase(Global.snd.track.spectrumPoints[0].value, EaseType.Out);
            // Slot 1 at 0 gives colorMain, at 1 gives colorSpectrum, and at 0.5 gives the
            // midpoint.
            Global.tunnel.mat.color = Color.Lerp(Global.tunnel.config.colorMain, Global.tunnel.config.colorSpectrum, Global.snd.track.spectrumPoints[1].value);

            // Slot 1 pulls inversion down and slot 2 pushes it up: slot 1 at 1 with slot 2 at 0
            // gives -0.7, the reverse gives 1, and both at 1 give 0.3.
            invertValue = -0.7f * Global.snd.track.spectrumPoints[1].value + Global.snd.track.spectrumPoints[2].value;
            Global.tunnel.mat.SetFloat("_InvertValue", invertValue);
            // Tile blend is 1 at rest. Slot 3 at 1 lowers it to -1, or only to 0 when slot 1 is
            // also 1, because slot 1 halves slot 3's reach.
            Global.tunnel.mat.SetFloat("_TilesBlend", 1.0f - 2.0f * Global.snd.track.spectrumPoints[3].value * (1.0f - 0.5f * Global.snd.track.spectrumPoints[1].value));

            // The camera is placed relative to tunnel.cameraPosition every frame in a new random
            // direction, so offsets never accumulate; the offset length is 0.05 * gameTimeScale *
            // slot-4 value, which is 0.05 at full value and time scale 1.
            Global.use.mainCam.position = Global.tunnel.cameraPosition - Global.use.gameTimeScale * 0.05f * UnityEngine.Random.onUnitSphere * Global.snd.track.spectrumPoints[4].value;
        }


        //Update is called once per frame
        void Update()
        {

            // Nothing runs before Init, since track is null until then.
            if (!inited) { return; }

            //Spectrum analyzer
            src[mainSrcIndex].GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);
            // Runs after the spectrum read from channel 0 with a rectangular window, so triggers
            // compare against this frame's magnitudes.
            ProcessSpectrumPoints();

            //if debug draw lines
            if (debug)
            {
                // Grey guides at heights 0.05 to 0.40 in steps of 0.05, alternating half and full
                // grey, give a scale for choosing caps; each runs to x = 10 whatever the offset.
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.05f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.05f * debugScaleY + debugOffsetY, 0.0f), Color.gray * 0.5f);
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.10f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.10f * debugScaleY + debugOffsetY, 0.0f), Color.gray);
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.15f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.15f * debugScaleY + debugOffsetY, 0.0f), Color.gray * 0.5f);
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.20f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.20f * debugScaleY + debugOffsetY, 0.0f), Color.gray);
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.25f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.25f * debugScaleY + debugOffsetY, 0.0f), Color.gray * 0.5f);
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.30f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.30f * debugScaleY + debugOffsetY, 0.0f), Color.gray);
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.35f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.35f * debugScaleY + debugOffsetY, 0.0f), Color.gray * 0.5f);
                Debug.DrawLine(new Vector3(0.0f + debugOffsetX, 0.40f * debugScaleY + debugOffsetY, 0.0f), new Vector3(10.0f, 0.40f * debugScaleY + debugOffsetY, 0.0f), Color.gray);
                // NumOfSamples / 8 is 256, so the red trace joins each bin to the next across bins
                // 1 to 256 and, with a step of 0.01, spans 2.55 units.
                for (int i = 1; i < NumOfSamples / 8; ++i)
                {
                    Debug.DrawLine(new Vector3(debugStepX * (i - 1) + debugOffsetX, spectrum[i] * debugScaleY + debugOffsetY, 0.0f), new Vector3(debugStepX * (i) + debugOffsetX, spectrum[i + 1] * debugScaleY + debugOffsetY, 0.0f), Color.red, DebugLineVisibleTime);
                }
            }


        }




    }
