/*
 * Holds a row's transform, index, orb array, status and position. Init sets it Free at the zero
 * position but leaves rhythmOrbs untouched.
 */
using UnityEngine; 

public class Row : MonoBehaviour
{
    ////////////////////////////////////////////
    //
    // Variables
    //
    //
    
    public Transform t;

    public int index;
    public RhythmOrb[] rhythmOrbs;

    public Status status;
    public Vector3 pos;
    
    ////////////////////////////////////////////
    //
    // Methods
    //
    //    

    public void Init(Transform _t, int _index)
    {
        t = _t;
        index = _index;
        status = Status.Free;
        pos = Vector3.zero;
    }
}
