/*
 * Drives a beat-recording and playback editor around one music clip. Awake finds the scene
 * objects, creates empty beat and event lists and picks a track. Start then sets the clip, derives
 * step lengths from the tempo, loads both point lists from text resources, sorts them, spawns
 * markers and rewinds. Each frame, Update runs Metronome to read the play position and count
 * steps, moves the pointer, optionally records key presses as new points, and lets PlayBeats fire
 * points the position has passed. Samples map linearly to z through SoundPlaneScale, and the
 * playback addresses rely on both lists staying sorted by sample.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
				
public class BeatManager : MonoBehaviour
{
	// GLOBALS
	private const int BlockSize = 8;
    /// <summary>
    /// World z units per sample; at 44100 Hz one second of audio spans 2.205 units.
    /// </summary>
    private const float SoundPlaneScale = 0.00005f;
    /// <summary>
    /// Space-separated fields expected on each line of the beat and event files; lines with any
    /// other count are skipped when loading.
    /// </summary>
    private const int NumOfBeatPointFields = 5;
    private const int NumOfEventPointFields = 5;
    /// <summary>
    /// Number of evenly spaced angles that angleIndex selects from, so each index step turns an orb
    /// by 30 degrees.
    /// </summary>
    private const int AnglesCount = 12;

    // MONOBEHAVIORS
    public static BeatManager mgr;
    /// <summary>
    /// Found by name in Awake; PlaceOrb spawns effects through it and Start calls its Init last.
    /// </summary>
    public static BeatVisualizer vis;

    // COMPONENTS
    public Data dat;
    private Transform t;

    // PRIVATE
    [System.NonSerialized] public Track track;


    // INTERFACE
    public int trackIndex;
    public bool record;
    public bool metronome;
    public BeatData beatData;
    public EventData eventData;
    
    public int bpm;
    /// <summary>
    /// When above zero, Start uses this in place of the track's tempo.
    /// </summary>
    public int forceBpm;

    public AudioSource srcMain;
    public AudioSource src;
    private AudioClip beep;
    /// <summary>
    /// Total samples in the clip; sets the sound plane length in Start.
    /// </summary>
    private int sampleCount;
    
    /// <summary>
    /// Block that playback restarts from; restored from PlayerPrefs and reset to 0 when it is not
    /// below numOfBlocks.
    /// </summary>
    public int startBlock;
    public int numOfBlocks;
    
    public float time;

    // Markers
    private Transform tempt;
    
    private Transform beatMarkersGroup;
    private Transform eventMarkersGroup;
    
    private BeatMarker [] beatMarkers;
	
    // Gameplay volume
    private Transform soundPlane;
    /// <summary>
    /// Moved to the current sample each frame; the Add overloads without a position place new
    /// markers here.
    /// </summary>
    public Transform soundPointer;
    private Transform soundStart;
    private Transform loopPlane;
	
    // Prefabs
    public Transform beatMarkerPrefab;
    public Transform eventMarkerPrefab;
	public Transform beatBlockPrefab;

	// Point recorders
	public List<int> points;
	
	/// <summary>
	/// Edge detectors for the W and E keys: a point is added on release, after the key was seen
	/// pressed in an earlier frame.
	/// </summary>
	private EditorButtonStatus statusW;
	private EditorButtonStatus statusE;


	/// <summary>
	/// Divisor for samplesInSubStep, so it must not be zero when SetBPM runs.
	/// </summary>
	public int subStepCount = 2;
    /// <summary>
    /// Its integer value is the number of steps played before looping back and also sizes the loop
    /// plane; Off disables looping.
    /// </summary>
    public LoopRegion loopRegion;
    
    /// <summary>
    /// Steps counted since the last rewind; sampleGoal marks the start of step beatCounter.
    /// </summary>
    public int beatCounter;
    
    public int samplesInStep;
    public int samplesInSubStep;

    /// <summary>
    /// Play position read from the source each frame; every other per-frame method uses this value.
    /// </summary>
    private int sampleCurrent;
    /// <summary>
    /// Next step boundary; reaching it triggers the metronome.
    /// </summary>
    private int sampleGoal;
    
    /// <summary>
    /// Index of the next beat still to fire; only valid while endOfBeats is false.
    /// </summary>
    private int currentBeatAdress;
    private int currentEventAdress;
    
    
    private Quaternion eventMarkerRotation = Quaternion.Euler(0,180,0);
    
    // Files Data:
    public string fileLocation;
    public string fileFolder;
    public string fileType;
    public string fileName;
    
    public Vector3 visOffset = Vector3.zero;


    /// <summary>
    /// Set once every point in the list has fired, so PlayBeats stops indexing the list.
    /// </summary>
    private bool endOfBeats;
    private bool endOfEvents;
	// Methods
	
	// returns the first point in beat list, that is below startSample
	public int GetFirstBeatAdress(int _startSample)
	{
		// Linear scan for the first point strictly after _startSample, so a point exactly at the
		// start counts as passed. With samples 0, 500 and 900 and a start of 500 it returns 2; it
		// returns Count when no point qualifies.
		for(int i = 0; i < beatData.beatPoints.Count; i++)
		{
			if(beatData.beatPoints[i].sample > _startSample)
			{
				return i;
			}
		}
		
		return beatData.beatPoints.Count;
	}
	
	public int GetFirstEventAdress(int _startSample)
	{
		// Same scan over event points; returning Count marks that no event is left.
		for(int i = 0; i < eventData.eventPoints.Count; i++)
		{
			if(eventData.eventPoints[i].sample > _startSample)
			{
				return i;
			}
		}
		
		return eventData.eventPoints.Count;
	}

    // Helpers:
    public void LockMeInScene(Transform _me)
    {
        _me.gameObject.hideFlags = HideFlags.HideInHierarchy;
    }

	public void RewindTimeSample()
	{
        // Restarts the main source and jumps to the first sample of startBlock. For example,
        // startBlock 2 with 10000 samples per step gives sample 160000, which sits at z 8.
        srcMain.Stop ();
        srcMain.Play();

        sampleCurrent = startBlock * BlockSize * samplesInStep;
        srcMain.timeSamples = sampleCurrent;
        
        beatCounter = 0;
        sampleGoal = startBlock * BlockSize * samplesInStep + (beatCounter * samplesInStep);

        soundStart.position = new Vector3(0, 0, startBlock * BlockSize * samplesInStep * SoundPlaneScale);

        loopPlane.position = new Vector3(soundStart.position.x, soundStart.position.y, soundStart.position.z);
        // The y scale spans loopRegion steps converted to world units.
        loopPlane.localScale = new Vector3(1, (int)loopRegion * (samplesInStep) * SoundPlaneScale, 1);

        // Addresses are taken from the source's actual position, so points at or before the
        // restart point do not fire again.
        currentBeatAdress = GetFirstBeatAdress( srcMain.timeSamples);
        currentEventAdress = GetFirstEventAdress( srcMain.timeSamples);

        // An empty list gives address 0 and sets its end flag at once.
        endOfBeats = currentBeatAdress >= beatData.beatPoints.Count;
        endOfEvents = currentEventAdress >= eventData.eventPoints.Count;
	}

	private void Metronome()
	{
        // Runs once per frame, so a step boundary is seen up to a frame late, and each frame
        // advances at most one step.
        sampleCurrent = srcMain.timeSamples;
        
       if(sampleCurrent >= sampleGoal)
		{
            // Loop !
            beatCounter ++;
            if(loopRegion != LoopRegion.Off)
			{
                // With loopRegion 4, the counter reaches 5 at the end of the fourth step after the
                // start, which triggers the rewind.
                if(beatCounter > (int)loopRegion)
				{
                    // visual loop region is implemented cause sample counter updates on frame by frame basis
                    RewindTimeSample();
				}
			}

            // After a rewind beatCounter is 0, so the goal is the block start and the next frame
            // counts the first step again.
            sampleGoal = startBlock * BlockSize * samplesInStep + (beatCounter * samplesInStep);

			if(metronome)
			{
                // Pitch 1 marks a metronome tick; PlayBeats plays the same source at half pitch
                // for beats and quarter pitch for events.
                src.pitch = 1;
                src.Play();
			}
		}
	}
	



	public void RefreshPath()
	{
	    // Saves go under the project's Assets/Resources/data folder, so Resources.Load can find
	    // the files by folder and clip name without an extension.
	    fileLocation = Application.dataPath + "/Resources/data/";
		fileFolder = "data/";
        fileName = srcMain.clip.name;
		fileType = ".txt";
	}
	
	// Beat part
	private void CreateNewBeatData()
	{
        // A single point at sample 0 seeds a beat list that has no file.
        beatData.beatPoints.Add(new BeatPoint(0));
	}

	private void FillBeatData() 
	{
        BeatPoint _bp = new BeatPoint();
		// Fields per line are index, sample, profile name, shape name and angle index. A failed
		// integer parse leaves 0, but an unknown enum name makes Enum.Parse throw.
		TextAsset _textAsset  = Resources.Load(fileFolder + fileName, typeof(TextAsset)) as TextAsset;
		
		if(_textAsset == null)
		{
		    Debug.LogWarning ("No beat data for " + fileFolder + fileName);
            CreateNewBeatData();
		    return;
		}

        int _int;

		string[] _word = _textAsset.text.Split('\n');
		for (int i = 0; i < _word.Length; i++) 
		{
			 string[] _bits = _word[i].Split(' ');
			 if (_bits.Length == NumOfBeatPointFields) 
			 {
			     
				int.TryParse(_bits[0], out _int);
                _bp.index = _int;
				int.TryParse(_bits[1], out _int);
                _bp.sample = _int;
                _bp.profile = (Profile)System.Enum.Parse(typeof (Profile), _bits[2]);
                _bp.shape = (Shape)System.Enum.Parse(typeof (Shape), _bits[3]);
			    int.TryParse(_bits[4], out _int);
			    _bp.angleIndex = _int;
				
					// _bp serves only as scratch for parsing, and each accepted line adds a newly
					// constructed point.
					beatData.beatPoints.Add(new BeatPoint(_bp.index, _bp.sample, _bp.profile, _bp.shape, _bp.angleIndex));
			 }
		}
	}
	
    // Event part
	private void CreateNewEventData()
	{
        eventData.eventPoints.Add(new EventPoint(0));

    }

	private void FillEventData() 
	{
        EventPoint _ep = new EventPoint();
		// Loads the resource with the _events suffix; fields are index, sample, event type name
		// and two float keys.
		TextAsset _textAsset  = Resources.Load(fileFolder + fileName + "_events", typeof(TextAsset)) as TextAsset;
		
		if(_textAsset == null)
		{
		    Debug.LogWarning ("No event data for " + fileFolder + fileName);
            CreateNewEventData();
		    return;
		}

        int _int;

        float _float;

		string[] _word = _textAsset.text.Split('\n');
		for (int i = 0; i < _word.Length; i++) 
		{
			 string[] _bits = _word[i].Split(' ');
			 if (_bits.Length == NumOfEventPointFields)
			 {
				int.TryParse(_bits[0], out _int);
                _ep.index = _int;
				int.TryParse(_bits[1], out _int);
                _ep.sample = _int;
                _ep.type = (GameEventType)System.Enum.Parse(typeof (GameEventType), _bits[2]);

                float.TryParse(_bits[3], out _float);
			    _ep.keyFirst = _float;
                float.TryParse(_bits[4], out _float);
			    _ep.keySecond = _float;
				
				eventData.eventPoints.Add(new EventPoint(_ep.index, _ep.sample, _ep.type, _ep.keyFirst, _ep.keySecond));
			 }
		}
	}
	

	
	void Awake()
	{

		// Runs before Start and sets up everything Start relies on: the static instance, the found
		// transforms, both empty lists, the Data component and the chosen track.
		mgr = this;
        vis = GameObject.Find("_cameraVisualizer").GetComponent<BeatVisualizer>();

        dat = GetComponent<Data>();
        t = transform;

        soundPlane = GameObject.Find("_soundPlane").transform;
        soundPointer = GameObject.Find("_soundPointer").transform;
        soundStart = GameObject.Find("_soundStart").transform;
        loopPlane = GameObject.Find("_loopPlane").transform;
        

        beatData = new BeatData{
        beatPoints = new List<BeatPoint>()
        };


        eventData = new EventData{
        eventPoints = new List<EventPoint>()
        };

        // data
        dat.Init();

        // track
        InitComposition(trackIndex);

    }
	
	// event part
	private void FillEventMarkerData(Transform _t, EventPoint _ep)
	{
	
	EventMarker _em = _t.GetComponent<EventMarker>();
	
	_em.eventPoint = new EventPoint(_ep);
	}
	
	public void RefreshEventMarkers()
	{

		// dirty cleanup
		if(eventMarkersGroup != null)
		{
			// Destroying the group object also removes every marker parented under it.
			Destroy(eventMarkersGroup.gameObject);
		}
		  
		eventMarkersGroup = new GameObject("eventMarkersGroup").transform;
	
		// Spawns one marker per point at its sample position, under a new group.
		foreach (EventPoint _ep in eventData.eventPoints)
		{
			tempt = Instantiate(eventMarkerPrefab, GetPositionFromSample(_ep.sample), eventMarkerRotation) as Transform;
			tempt.parent = eventMarkersGroup;
		FillEventMarkerData(tempt, _ep);
		}
	}
	
	// beat part
	private void FillBeatMarkerData(Transform _t, BeatPoint _bp) 
	{
	
	BeatMarker _bm = _t.GetComponent<BeatMarker>();
	
	_bm.beatPoint = new BeatPoint(_bp);
    _bm.PlaceBeatBlocks();


	}
	
	public void RefreshBeatMarkers()
	{

		// dirty cleanup
		if(beatMarkersGroup != null)
		{
			Destroy(beatMarkersGroup.gameObject);
		}
		  
		beatMarkersGroup = new GameObject("beatMarkersGroup").transform;
        
		// Same rebuild as the event markers; each marker also gets its beat point and places its
		// blocks.
		foreach (BeatPoint _bp in beatData.beatPoints)
		{
			tempt = Instantiate(beatMarkerPrefab, GetPositionFromSample(_bp.sample), Quaternion.identity) as Transform;
			tempt.parent = beatMarkersGroup;
			
			FillBeatMarkerData(tempt, _bp);
		}
	}
	
	public void SetBPM(int _bpm)
	{
		// Converts tempo to samples per step. For example, 44100 Hz at 140 bpm gives 18900 samples
		// per step, 9450 per sub-step with two sub-steps, and 151200 per block; numOfBlocks
		// truncates, so a partial last block is not counted.
		samplesInStep = (int)(60f * srcMain.clip.frequency / _bpm);
        samplesInSubStep =  samplesInStep / subStepCount;
        sampleGoal = startBlock * BlockSize * samplesInStep;
		numOfBlocks =  srcMain.clip.samples / (BlockSize * samplesInStep);
	}
	
	void Start () 
	{
		// init vars
        srcMain = audio;
        // The clip must be set before SetBPM reads its frequency. Sorting comes before marker
        // spawning, and RewindTimeSample runs after loading so the addresses see the filled lists.
        srcMain.clip = track.clip;
        
        sampleCount = srcMain.clip.samples;
        
        soundPlane.localScale = new Vector3(1, sampleCount * SoundPlaneScale, 1);
        soundPlane.position = new Vector3(0, -0.02f, 0);
		
        // bpm
        
        if(forceBpm >0)
        {
           SetBPM( forceBpm);
        }
        else
        {
		  // Falls back to 160 when the track has no positive tempo.
		  SetBPM(track.bpm > 0 ? track.bpm : 160);
        }
		
		// A missing key reads as 0. The check needs numOfBlocks, which SetBPM has just set.
		startBlock = PlayerPrefs.GetInt("recorder_startBlock");
		if(startBlock >= numOfBlocks)
		{
			startBlock = 0;
		}
		
		
		beep = Resources.Load("sounds/beep", typeof(AudioClip)) as AudioClip;
		
		points = new List<int>();
		
		beatCounter = 0;
		
        statusW = EditorButtonStatus.Released;
        statusE = EditorButtonStatus.Released;

        // beeper
        src = gameObject.AddComponent<AudioSource>();
        src.clip = beep;
        src.volume = srcMain.volume;

        
		
	    // Data part
		RefreshPath();
        
        // Beats
		FillBeatData();
		SortBeatData(); //safety
	
        // Events
       FillEventData();
	    SortEventData(); //safety

	    RefreshBeatMarkers();
        RefreshEventMarkers();

        RewindTimeSample();

        vis.Init();
        
	}

	public void SortBeatData()
	{
	SortBeatData(beatData);
	}
	// WARNING ! Sort data at the method call, so callee should be carefull about current indexes
	public void SortBeatData(BeatData _me)
	{
	// Bubble sort by sample; swapping only on a strictly greater sample keeps points with equal
	// samples in their existing order.
	BeatPoint _bpTemp = new BeatPoint();
		// bubble sort, backwards
		for(int i = _me.beatPoints.Count - 1; i > 0; i--)
		{
			for(int j = 0; j < i; j++)
			{
				if(_me.beatPoints[j].sample > _me.beatPoints[j+1].sample)
				{
					_bpTemp = _me.beatPoints[j];
					_me.beatPoints[j] = _me.beatPoints[j+1];
					_me.beatPoints[j+1] = _bpTemp;
				}
			}
		}
		
		
		// refresh indexes
		for(int i = 0; i < _me.beatPoints.Count; i++)
		{
			// After sorting, each index equals the point's list position, and that position is
			// what the save writes out.
			_me.beatPoints[i].index = i;
		}
		
	}
	
	public void SaveBeatData()
	{
		string s = null;
		
		SortBeatData(); // safety
		
        RefreshPath();
				
		// No newline follows the last point, and WriteLine adds one final line break. With an
		// empty list, s stays null and only that line break is written.
		int last = beatData.beatPoints.Count - 1;
        
		Debug.Log("Saving beat data [" + beatData.beatPoints.Count  + " points]");
        
		for (int i = 0; i < beatData.beatPoints.Count; i++) 
		{
			// Profile and shape are written by enum name, which Enum.Parse reads back on load.
			s = s + beatData.beatPoints [i].index + " "
				    + beatData.beatPoints [i].sample + " "
                        + beatData.beatPoints [i].profile + " "
                      + beatData.beatPoints [i].shape + " "
				      + beatData.beatPoints [i].angleIndex +
				    (i == last ? string.Empty : "\n");
		}
                
                string fn = fileLocation + fileName + fileType;
		// Overwrites any existing file at this path.
		StreamWriter sw = new StreamWriter(fn); 
		sw.WriteLine(s);
		sw.Flush();
		sw.Close();
	}

	public void AddBeatPoint(BeatPoint _bp)
	{
		AddBeatPoint(_bp, soundPointer.position);
	}
	
	public void AddBeatPoint(BeatPoint _bp, Vector3 _pos)
	{
		// Appended without sorting, so the list stays sorted only if the caller sorts, as
		// RecordBeats does straight after.
		beatData.beatPoints.Add(_bp);
        
        tempt = Instantiate(beatMarkerPrefab, _pos, Quaternion.identity) as Transform;
		tempt.parent = beatMarkersGroup;
		FillBeatMarkerData(tempt, _bp);
		
		Debug.Log("Released #" + beatData.beatPoints.Count + " at " + _bp.sample  + " samples."  );
	}
	
	// event part
	public void SortEventData()
	{
	SortEventData(eventData);
	}
	// WARNING ! Sort data at the method call, so callee should be carefull about current indexes
	public void SortEventData(EventData _me)
	{
	EventPoint _epTemp = new EventPoint();
		// bubble sort, backwards
		for(int i = _me.eventPoints.Count - 1; i > 0; i--)
		{
			for(int j = 0; j < i; j++)
			{
				if(_me.eventPoints[j].sample > _me.eventPoints[j+1].sample)
				{
					_epTemp = _me.eventPoints[j];
					_me.eventPoints[j] = _me.eventPoints[j+1];
					_me.eventPoints[j+1] = _epTemp;
				}
			}
		}
		
		
		// refresh indexes
		for(int i = 0; i < _me.eventPoints.Count; i++)
		{
			_me.eventPoints[i].index = i;
		}
		
	}
	
	public void SaveEventData()
	{
		string s = null;
		
		SortEventData(); // safety
		
        RefreshPath();
				
		int last = eventData.eventPoints.Count - 1;
        
		Debug.Log("Saving event data [" + eventData.eventPoints.Count  + " points]");
        
		for (int i = 0; i < eventData.eventPoints.Count; i++) 
		{
			s = s + eventData.eventPoints [i].index + " "
				    + eventData.eventPoints [i].sample + " "
                        + eventData.eventPoints [i].type + " "
                            + eventData.eventPoints [i].keyFirst + " "
                                + eventData.eventPoints [i].keySecond +
				    (i == last ? string.Empty : "\n");
		}
                
                // Same format as the loader expects, saved under the _events name that
                // FillEventData loads.
                string fn = fileLocation + fileName + "_events" + fileType;
		StreamWriter sw = new StreamWriter(fn); 
		sw.WriteLine(s);
		sw.Flush();
		sw.Close();
	}

	public void AddEventPoint(EventPoint _ep)
	{
		AddEventPoint(_ep, soundPointer.position);
	}
	
	public void AddEventPoint(EventPoint _ep, Vector3 _pos)
	{
		eventData.eventPoints.Add(_ep);
        
        tempt = Instantiate(eventMarkerPrefab, _pos, eventMarkerRotation) as Transform;
		tempt.parent = eventMarkersGroup;
		FillEventMarkerData(tempt, _ep);
		
		Debug.Log("Released #" + eventData.eventPoints.Count + " at " + _ep.sample  + " samples."  );
	}
	
	
	public Vector3 GetPositionFromSample(int _sample)
	{
		// Sample 20000 maps to z 1.
		return new Vector3(0, 0, _sample * SoundPlaneScale);
	}
	
	public int GetSampleFromPosition(Vector3 _pos)
	{
		// Floors to the sample at or below the position.
		return Mathf.FloorToInt( _pos.z / SoundPlaneScale);
	}
	
	private void RecordBeats()
	{
		// standard point
		if(Input.GetKey( "w" ))
		{
			if(statusW == EditorButtonStatus.Released)
			{
				statusW = EditorButtonStatus.Pressed;
			}
			
		}
		else
		{
			if(statusW == EditorButtonStatus.Pressed)
			{
				statusW = EditorButtonStatus.Released;

                AddBeatPoint(new BeatPoint(sampleCurrent));
                SortBeatData();
				SaveBeatData();
			}
		}
		
		// event point
		if(Input.GetKey( "e" ))
		{
			if(statusE == EditorButtonStatus.Released)
			{
				statusE = EditorButtonStatus.Pressed;
			}
			
		}
		else
		{
			if(statusE == EditorButtonStatus.Pressed)
			{
                statusE = EditorButtonStatus.Released;

                AddEventPoint(new EventPoint(sampleCurrent));
                SortEventData();
                SaveEventData();
			}
		}

	}
	
	// gameplay part //
	private void PlaceOrb(BeatPoint _bp)
	{
        
        // Spawns one orb for each unit of the profile's integer value, spread evenly round a unit
        // circle about visOffset and turned by angleIndex steps. For example, profile 3 with
        // angleIndex 2 gives 60, 180 and 300 degrees; a profile of 0 spawns nothing.
        for(int i = 0; i < (int) _bp.profile; i++)
        {
            // orb angle

            float _angle = _bp.angleIndex * 360f / AnglesCount + i * 360f / (int) _bp.profile;

            // orb rotation
            Quaternion _rotation = Quaternion.Euler( 0,0, _angle );

            // orb position
            Vector3 _pos =  visOffset + _rotation * Vector3.up;

            // FX

            vis.CreateFx(_pos, _rotation, EffectFamily. OrbIn);

            // Reads the point at currentBeatAdress, which is _bp because PlayBeats advances the
            // address only after this call.
            vis.CreateFx(_pos, _rotation, EffectFamily. OrbOut , (int)beatData.beatPoints[currentBeatAdress].shape);

        }
	}
	
	void PlayBeats()
	{
        // check beat start
        if(!endOfBeats)
        {
            // At most one beat and one event fire per frame, so several points passed within one
            // frame are caught up one per frame.
            if(sampleCurrent >= beatData.beatPoints[currentBeatAdress].sample)
            {
                src.pitch = 0.5f;
                src.Play();
                
                // show
                PlaceOrb( beatData.beatPoints[currentBeatAdress]);
                
                // advance to next beat address
                currentBeatAdress++;
                if(currentBeatAdress >= beatData.beatPoints.Count)
                {
                    endOfBeats = true;
                }
            }
        }
       
        // check event start
        if(!endOfEvents)
        {
            if(sampleCurrent >= eventData.eventPoints[currentEventAdress].sample)
            {
                src.pitch = 0.25f;
                src.Play();
                currentEventAdress++;
                if(currentEventAdress >= eventData.eventPoints.Count)
                {
                    endOfEvents = true;
                }
            }
        }
        
	}
	
	void Update () 
	{
		// Must run first, because it refreshes the sampleCurrent that the pointer, recording and
		// playback use this frame.
		Metronome();
		
		soundPointer.position = GetPositionFromSample(sampleCurrent);
		
		if(record)
		{
			RecordBeats();
		}

		PlayBeats();
        
        // keep offsetted position
        t.position = new Vector3(t.position.x, t.position.y, soundPointer.position.z);
	}

    public void InitComposition(int _track)
    {
        // Indexes 0 to 6 each set a tempo and radar speed; any other index leaves track as it was,
        // and the clip load below needs it set.
        switch (_track)
        {
            case 0:

                track = new Track(dat.trackData[0], beatsPerMinut: 132, radarSpeed : 1.2f);
                break;

            case 1:
                track = new Track(dat.trackData[1], beatsPerMinut: 140, radarSpeed: 1.2f);
                break;

            case 2:
                track = new Track(dat.trackData[2], beatsPerMinut: 140, radarSpeed: 1f);
                break;

            case 3:
                track = new Track(dat.trackData[3], beatsPerMinut: 190, radarSpeed: 1f);
                break;

            case 4:
                track = new Track(dat.trackData[4], beatsPerMinut: 149, radarSpeed: 1.1f);
                break;
            case 5:
                track = new Track(dat.trackData[5], beatsPerMinut: 150, radarSpeed: 1.2f);
                break;
            case 6:
                track = new Track(dat.trackData[6], beatsPerMinut: 260, radarSpeed: 1.2f);
                break;
        }

        track.clip = Resources.Load("music/" + track.data.fileName, typeof (AudioClip)) as AudioClip;
    }

}
