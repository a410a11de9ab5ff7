using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps a fixed pool of RowsCount rows of MaxOrbsInRow orbs each. A beat is sent radarSamples
/// before its sample and judged once playback reaches it.
/// </summary>
public class Spawner : MonoBehaviour
{
    ////////////////////////////////////////////
    //
    // Consts
    //
    //

    // constant config
    private const int RowsCount = 16;
    private const int MaxOrbsInRow = 4;
    private const int SpawnRingNumber = 12;
    private const int PlayerPositionRingNumber = 4;
    private const float RadarBeats = 4;
    private const float AngleStep = 30;
    private const float CatchAngle = 15;

    ////////////////////////////////////////////
    //
    // Variables
    //
    //

    public Color colorDefault = Color.white;
    public Transform orbPrefab;

    [System.NonSerialized]
    public Row[] rows;
    BeatPoint[] rowBeats;

    int currentBeatAdress;
    int previousSample;
    int radarSamples;

    ////////////////////////////////////////////
    //
    // Methods
    //
    //

    void Awake()
    {
        rows = new Row[RowsCount];
        rowBeats = new BeatPoint[RowsCount];

        for (int i = 0; i < RowsCount; i++)
        {
            GameObject go = new GameObject("_row" + i);
            rows[i] = go.AddComponent<Row>();
            rows[i].Init(go.transform, i);
            rows[i].rhythmOrbs = new RhythmOrb[MaxOrbsInRow];

            for (int j = 0; j < MaxOrbsInRow; j++)
            {
                Transform orb = (Transform)Instantiate(orbPrefab, Vector3.zero, Quaternion.identity);
                orb.parent = rows[i].t;
                rows[i].rhythmOrbs[j] = orb.GetComponent<RhythmOrb>();
                rows[i].rhythmOrbs[j].r.enabled = false;
            }
        }
    }

    /// <summary>
    /// Example: at 120 bpm, radarSpeed 1 and a 44100 Hz clip, radarSamples = 4 * 60 / 120 * 44100 =
    /// 88200.
    /// </summary>
    void Start()
    {
        // an orb flies from the spawn ring to the player's in RadarBeats beats
        radarSamples = (int)(RadarBeats * 60f / Global.snd.track.bpm / Global.snd.track.radarSpeed * Global.snd.src[0].clip.frequency);
    }

    /// <summary>
    /// Takes the first free row. When all RowsCount rows are busy, the beat is only logged and
    /// never shown.
    /// </summary>
    void Send(BeatPoint _beat)
    {
        foreach (Row row in rows)
        {
            if (row.status != Status.Free) continue;

            row.status = Status.Active;
            rowBeats[row.index] = _beat;

            for (int i = 0; i < MaxOrbsInRow; i++)
            {
                RhythmOrb orb = row.rhythmOrbs[i];
                // The profile is the orb count, but only the first four orbs can light even if the
                // profile is larger. Example: angleIndex 2 and profile 3 give angles 60, 180 and
                // 300.
                orb.status = i < (int)_beat.profile ? Status.Active : Status.Free;
                orb.r.enabled = orb.status == Status.Active;
                orb.shape = _beat.shape;
                orb.angleIndex = _beat.angleIndex;
                orb.angle = _beat.angleIndex * AngleStep + i * 360f / (int)_beat.profile;
                orb.rot = Quaternion.Euler(0, 0, orb.angle);
            }

            // Orbs are placed before their trails start, because a new trail fills all its nodes
            // at the orb's current position.
            Fly(row, previousSample);
            foreach (RhythmOrb orb in row.rhythmOrbs)
                if (orb.status == Status.Active)
                    Global.tesla.InitTrail(BoltStyle.OrbTrail, orb.t, Vector3.zero, ref orb.trailBoltIndex);
            return;
        }
        Debug.Log("No free row for beat #" + _beat.index);
    }

    void Fly(Row _row, int _sample)
    {
        // Progress is 0 when the beat is radarSamples away and 1 at the beat. Example:
        // radarSamples 88200 with 44100 samples left gives 0.5, halfway from the spawn ring to the
        // player's ring.
        float progress = 1f - (float)(rowBeats[_row.index].sample - _sample) / radarSamples;
        _row.pos = Vector3.Lerp(Global.tunnel.seg[SpawnRingNumber].t.position, Global.tunnel.seg[PlayerPositionRingNumber].t.position, progress);

        foreach (RhythmOrb orb in _row.rhythmOrbs)
        {
            orb.counter = progress;
            orb.t.position = _row.pos + Game.player.t.rotation * (orb.rot * Vector3.up * Game.player.anchorOffset);
            orb.t.rotation = Game.player.t.rotation * orb.rot;
        }
    }

    bool IsCaught(RhythmOrb _orb)
    {
        // DeltaAngle wraps around, so an anchor at 355 and an orb at 5 are 10 degrees apart and
        // count as caught.
        foreach (AnchorAngle anchorAngle in Game.player.anchorAngles)
            if (anchorAngle.enabled && Mathf.Abs(Mathf.DeltaAngle(anchorAngle.value, _orb.angle)) <= CatchAngle)
                return true;
        return false;
    }

    void Judge(Row _row)
    {
        // Anchors are refreshed first so the orbs are judged against this frame's angles.
        Game.player.RefreshAnchorsAngles();

        int caught = 0, count = 0;
        foreach (RhythmOrb orb in _row.rhythmOrbs)
        {
            if (orb.status != Status.Active) continue;
            count++;

            if (IsCaught(orb))
            {
                caught++;
                Global.fx.CreateFx(orb.t, SpriteOrienation.Rotate, EffectFamily.OrbIn);
                Global.fx.CreateFx(orb.t, SpriteOrienation.Rotate, EffectFamily.OrbOut, (int)orb.shape);
            }
            else
            {
                Game.my.accuracyCurrent--;
                Game.my.comboBonusEnabled = false;
                Global.fx.CreateFx(orb.t, SpriteOrienation.None, EffectFamily.MissedGlow);
            }
        }

        // Score gets the caught share, e.g. 2 of 3 orbs gives 0.667. A row with no catch adds no
        // score.
        if (caught > 0)
            Game.my.ScoreUpdate((float)caught / count);
    }

    void Free(Row _row)
    {
        foreach (RhythmOrb orb in _row.rhythmOrbs)
        {
            // Clearing the bolt's parent makes Tesla fade the trail out. An index of -1 marks an
            // orb with no trail.
            if (orb.trailBoltIndex >= 0)
            {
                Global.tesla.bolts[orb.trailBoltIndex].p = null;
                orb.trailBoltIndex = -1;
            }
            orb.status = Status.Free;
            orb.r.enabled = false;
        }
        _row.status = Status.Free;
    }

    void Update()
    {
        int sample = Global.snd.src[0].timeSamples;
        List<BeatPoint> beatPoints = Global.snd.track.beatData.beatPoints;

        // the music went back: start again from the first beat not yet passed
        if (sample < previousSample)
        {
            // Beats before the new position are skipped, and rows in flight are freed without
            // being judged.
            currentBeatAdress = 0;
            while (currentBeatAdress < beatPoints.Count && beatPoints[currentBeatAdress].sample < sample)
                currentBeatAdress++;
            foreach (Row row in rows)
                if (row.status == Status.Active) Free(row);
        }
        previousSample = sample;

        // Several beats can be sent in one frame when playback jumps ahead or a frame runs long.
        while (currentBeatAdress < beatPoints.Count && sample >= beatPoints[currentBeatAdress].sample - radarSamples)
        {
            Send(beatPoints[currentBeatAdress]);
            currentBeatAdress++;
        }

        foreach (Row row in rows)
        {
            if (row.status != Status.Active) continue;

            if (sample < rowBeats[row.index].sample)
            {
                Fly(row, sample);
                continue;
            }

            if (!Game.my.endTrackIsReached)
                Judge(row);
            Free(row);
        }
    }
}
