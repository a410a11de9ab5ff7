/*
 * Holds a serializable Detector record with a status, an index, two sprites and a modifier value;
 * construction starts it as Status.Free with value zero.
 */
using UnityEngine;
using System;

[Serializable]
public class Detector
{
    //Fx Class
    public Status status;
    public int index;
    public Sprite outerFx;
    public Sprite innerFx;

    //for Fx modifiers
    public float value;

    //Constructor
    public Detector(int _i)
    {
        status = Status.Free;
        index = _i;
        value = 0.0f;
    }
}
