/*
 * Holds one rhythm orb's state: status, counter, shape, ring angle and index, rotation and trail
 * slot. Awake caches the transform and renderer, marks the orb Free and sets trailBoltIndex to −1
 * for no trail, and Start tints it with the spawner default color.
 */
using UnityEngine;

public class RhythmOrb : MonoBehaviour
{
    ////////////////////////////////////////////
    //
    // Variables
    //
    //

    public Status status;
    [System.NonSerialized]
    public float counter;
   
    public Transform t;
    public Renderer r; 
    
    public Shape shape;
    public float angle;
    public int angleIndex;

    [System.NonSerialized]
    public int trailBoltIndex;

    [System.NonSerialized]
    public Quaternion rot;
    
    Vector3 positionOnRing;

    ////////////////////////////////////////////
    //
    // Methods
    //
    //
    
    void Awake()
    {
        trailBoltIndex = -1;
        t = transform;
        r = t.renderer;
        status = Status.Free;
    }
    
    void Start()
    {
        Global.tool.MeshColor(t, Game.spawner.colorDefault);
    }
}
