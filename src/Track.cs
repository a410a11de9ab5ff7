using UnityEngine;

public class Track
    {
        public TrackData data;
        public int bpm;
        public float radarSpeed;

        public float nameScale = 1.0f;
        public bool showName;

        public SpectrumPoint[] spectrumPoints;
        public BeatData beatData;
        public EventData eventData;

        public int index;
        public AudioClip clip;
        public int samples;

        public Track(TrackData _data, int beatsPerMinut, float radarSpeed)
        {
            data = _data;
            bpm = beatsPerMinut;
            this.radarSpeed = radarSpeed;
        }
    }
