using UnityEngine;

//A band of the spectrum that pops an effect when it passes its cap
public class SpectrumPoint
    {
        public bool enabled;
        public int index;
        public float cap;
        public float capMin;
        public float inTime;
        public float delay;
        public float outTime;
        public SpectrumEffect effect;
        public string name;

        public float value;
        public float time;
        public SpectrumPointStatus status;

        //Debug
        public float debugValue;
        public Transform debugBar;

        /// <summary>
        /// Every point starts Off. Value, time and the debug fields keep their defaults until
        /// assigned.
        /// </summary>
        public SpectrumPoint(bool _enabled, int _index, float _cap, float _capMin, float _inTime, float _delay, float _outTime, SpectrumEffect _effect, string _name)
        {
            enabled = _enabled;
            index = _index;
            cap = _cap;
            capMin = _capMin;
            inTime = _inTime;
            delay = _delay;
            outTime = _outTime;
            effect = _effect;
            name = _name;
            status = SpectrumPointStatus.Off;
        }
    }
