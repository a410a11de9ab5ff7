/*
 * Shared tweening and mesh-colour helpers. Each coroutine advances t from 0 by deltaTime divided
 * by the duration every frame, shapes t with FadeEase, and lerps a volume, rotation, position,
 * scale or vertex colour, so it only runs when passed to StartCoroutine. The mesh methods read a
 * mesh's colour or UV array, change every entry and assign the array back, which is what makes the
 * change reach the mesh. Several of them first build an all-white colour array when the mesh has
 * none.
 */
using UnityEngine;
using System.Collections;


public class Tool : MonoBehaviour
{
    // Easing function embede the t [0,1] value
    public float FadeEase(float _t, EaseType _easeType)
    {
        // None is linear, In follows 1 - cos and starts slow, Out follows sin and ends slow, and
        // anything else uses SmoothStep. At t 0.5 they give 0.5, about 0.29, about 0.71 and 0.5;
        // the Lerp calls keep In and Out within 0 to 1.
        if(_easeType == EaseType.None)          { return _t; }
        
        if(_easeType == EaseType.In)      { return Mathf.Lerp(0, 1, 1-Mathf.Cos(_t * Mathf.PI * 0.5f)); }
        
        if(_easeType == EaseType.Out)      { return Mathf.Lerp(0, 1, Mathf.Sin(Mathf.Clamp01(_t) * Mathf.PI * 0.5f)); }
        
        return Mathf.SmoothStep(0, 1, _t);
    }
    
    // Parenting a transform, cleaning the position
    public void ToParent ( Transform _t, Transform _p)
    {
        // Snaps the child to the parent's origin and orientation; local scale is left unchanged.
        _t.parent = _p;
        _t.localPosition = Vector3.zero;
        _t.localRotation = Quaternion.identity;
    }
    
    // Ease part

    public IEnumerator AudioFade(AudioSource _src, float _from, float _to, float _time, EaseType _easeType)
    {
        float t = 0;

        while(t < 1)
        {
            // With a duration of 2 seconds at 60 fps, t grows by about 0.0083 per frame and the
            // loop ends after about 120 frames.
            t += Time.deltaTime * (1/_time);
            _src.volume = Mathf.Lerp(_from, _to, FadeEase(t, _easeType));
            yield return 0;
        }
        
        // The last step can push t past 1, so the exact target volume is set afterwards.
        _src.volume = _to;
    }
    
    public IEnumerator Twist(Transform _t, Quaternion _from, Quaternion _to, float _time, EaseType _easeType)
    {
        float t = 0;
        
        while(t < 1)
        {
            t += Time.deltaTime * (1/_time);
            // On the last frame t is at or past 1, and the clamped lerp lands on _to.
            _t.localRotation = Quaternion.Lerp(_from, _to, FadeEase(t, _easeType));
            yield return 0;
        }
    }
    
    public IEnumerator Zoom(Transform _t, Vector3 _from, Vector3 _to, float _time, EaseType _easeType)
    {
        float t = 0;
        
        while(t < 1)
        {
            t += Time.deltaTime * (1/_time);
            _t.localPosition = Vector3.Lerp(_from, _to, FadeEase(t, _easeType));
            yield return 0;
        }
    }
    
    public Vector3 AspectCorrect(Vector3 _v)
    {
        // Only x changes, by the aspect over 1.5: an aspect of 1.5 leaves x as it is and 1.0
        // shrinks it to two thirds.
        _v.x *= Global.use.aspect / 1.5f;
        return _v;
    }
    
    public void AspectCorrect(Transform _t)
    {
        _t.localPosition = AspectCorrect (_t.localPosition);
    }
    
    public void AspectCorrect(Transform _t, AspectCorrectType _type)
    {
        // Each type is checked separately, so PositionAndScale corrects each property once.
        if(_type == AspectCorrectType.Position)
        {
            _t.localPosition = AspectCorrect (_t.localPosition);
        }
        
        if(_type == AspectCorrectType.Scale)
        {
            _t.localScale = AspectCorrect (_t.localScale);
        }
        
        if(_type == AspectCorrectType.PositionAndScale)
        {
            _t.localPosition = AspectCorrect (_t.localPosition);
            _t.localScale = AspectCorrect (_t.localScale);
        }
    }
    
    public IEnumerator LocalScaleFade(Transform _t, Vector3 _start, Vector3 _end, float _time)
    {
        // Runs the eased overload with None and waits until it finishes.
        yield return StartCoroutine (LocalScaleFade (_t, _start, _end, _time, EaseType.None));
    }
    
    public IEnumerator LocalScaleFade(Transform _t, Vector3 _start, Vector3 _end, float _time, EaseType _easeType)
    {
        float t = 0;
        
        while( t < 1)
        {
            t += Time.deltaTime * (1/_time);
            _t.localScale = Vector3 .Lerp ( _start, _end, FadeEase(t, _easeType));
            yield return 0;
        }
    }
    
    public IEnumerator MeshAlphaFade(Transform _t, float _start, float _end, float _time, EaseType _easeType)
    {
        float t = 0;
        
        Mesh _mesh = _t.GetComponent<MeshFilter>().mesh;
 
        // White colours are built first because MeshColor returns early on a mesh without vertex
        // colours.
        if(_mesh.colors.Length == 0)
        {
            Debug.Log("No vertex color data in mesh " + _mesh.name + " ... building");
            Color[] _cols = new Color[_mesh.vertexCount];
            
            for(int i = 0; i < _cols.Length; i++)
            {
                _cols[i] = Color.white;
            }
            
            _mesh.colors = _cols;
        }
        
        while( t < 1)
        {
            t += Time.deltaTime * (1/_time);
            
            // If the transform is destroyed, the loop keeps running until t reaches 1 but skips
            // the update.
            if(_t != null)
            {
                MeshAlpha(_t, Mathf.Lerp (_start, _end, FadeEase(t, _easeType)));
            }
            
            yield return 0;
        }
    }
    
    public IEnumerator MeshColorFade(Transform _t, Color32 _start, Color32 _end, float _time)
    {
        yield return StartCoroutine ( MeshColorFade ( _t.GetComponent<MeshFilter>().mesh, _start, _end, _time));
    }
    
    public IEnumerator MeshColorFade(Mesh _mesh, Color32 _start, Color32 _end, float _time)
    {
        // safety
        if(_mesh == null)
        {
            Debug.LogWarning("no mesh defined...");
            yield break;
        }
        
        // safety
        if(_mesh.vertexCount == 0)
        {
            yield break;
        }
        

        
        float t = 0;

        // no vertex color data
        if(_mesh.colors.Length == 0)
        {
            Debug.Log("No vertex color data in mesh " + _mesh.name + " ... building");
            Color[] _cols = new Color[_mesh.vertexCount];
            
            for(int i = 0; i < _cols.Length; i++)
            {
                _cols[i] = Color.white;
            }
            
            _mesh.colors = _cols;
        }
        
        while( t < 1)
        {
            t += Time.deltaTime * (1/_time);
            // Linear in t, with no easing; every vertex colour is replaced each frame.
            MeshColor( _mesh, Color.Lerp ( _start, _end, t), BlendType.Replace);

            yield return 0;
        }
    }
    
    // Mesh part
    
    public void MeshColor(Transform _t, Color32 _color)
    {
        MeshColor (_t, _color, BlendType.Replace);
    }
    
    public void MeshColor(Mesh _mesh, Color32 _color)
    {
        MeshColor (_mesh, _color, BlendType.Replace);
    }
    
    public void MeshColorAdd(Transform _t, Color32 _color)
    {
        MeshColor (_t, _color, BlendType.Additive);
    }
    
    public void MeshColorMul(Transform _t, Color32 _color)
    {
        MeshColor (_t, _color, BlendType.Modulate);
    }
    
    private void MeshAlpha(Transform _t, float _alpha)
    {
        MeshColor (_t, new Color(1, 1, 1, _alpha), BlendType.Alpha);
    }

    private void MeshColor(Transform _t, Color32 _color, BlendType _blend)
    {
        MeshColor ( _t.GetComponent<MeshFilter>().mesh, _color, _blend);
    }
    
    private void MeshColor(Mesh _mesh, Color32 _color, BlendType _blend)
    {
        int i;
        Color[] _cols = _mesh.colors;
        
        if(_cols.Length == 0)
        {
            Debug.Log(_mesh.name + " has not vertex colors");
            return;
        }
        
        for(i = 0; i < _cols.Length; i++)
        {
            // Replace sets the colour, Additive adds it without clamping, Modulate multiplies per
            // component, and Alpha keeps RGB and sets alpha from a byte out of 255. For example,
            // alpha 0.5 arrives as 128 and becomes about 0.502.
            switch (_blend)
            {
                   case BlendType.Replace:
                    _cols[i] = _color;
                    break;
                    
                    
                   case BlendType.Additive:
                    _cols[i] += _color;
                    break;
                    
                    
                    case BlendType.Modulate:
                    _cols[i] *= _color;
                    break;
                    
                    case BlendType.Alpha:
                    _cols[i].a = _color.a / 255f;
                    break;
            }
        }
        
        _mesh.colors = _cols;
    }
    
    public void MeshGradient(Transform _t, Color32 _colorV0, Color32 _colorV1)
    {
        MeshGradient ( _t.GetComponent<MeshFilter>().mesh, _colorV0, _colorV1);
    }
    
    private void MeshGradient(Mesh _mesh, Color32 _colorV0, Color32 _colorV1)
    {
        int i;
        Color[] _cols = _mesh.colors;
        Vector2[]  _uvs = _mesh.uv;
        
        if(_cols.Length == 0)
        {
            Debug.Log(_mesh.name + " has not vertex colors");
            return;
        }
        
        if(_uvs.Length == 0)
        {
            Debug.Log(_mesh.name + " has not uvs");
            return;
        }
        
        for(i = 0; i < _cols.Length; i++)
        {
            // Colours follow each vertex's v coordinate: v 0 gets _colorV0, v 1 gets _colorV1, and
            // 0.25 lies a quarter of the way between them.
            _cols[i] = Color.Lerp( _colorV0, _colorV1, _uvs[i].y);
        }
        
        _mesh.colors = _cols;
    }
    
    public void MeshColorForceMultiply(Mesh _mesh, Color[] _cols, Color _color)
    {
        // Alpha is forced to 1 so the multiply keeps each vertex's own alpha; the passed array is
        // changed in place before being assigned.
        _color.a = 1;
        
        for(int i = 0; i < _cols.Length; i++)
        {
            _cols[i] *= _color;
        }
        
        _mesh.colors = _cols;
    }

    public void MeshCustom(Transform _t, Color32 _color)
    {
        MeshCustomColor ( _t.GetComponent<MeshFilter>().mesh, _color);
    }
    
    public void MeshCustom(Mesh _mesh, Color32 _color)
    {
        MeshCustomColor ( _mesh, _color);
    }
    
    public void MeshCustom(Transform _t, Vector2 _offset)
    {
        MeshCustomUV ( _t.GetComponent<MeshFilter>().mesh, _offset);
    }
    
    public void MeshCustom(Transform _t, Color32 _color, Vector2 _offset)
    {
        Mesh _mesh = _t.GetComponent<MeshFilter>().mesh;
        
        // A zero offset and a white colour would change nothing, so each is skipped.
        if(_offset.magnitude > 0)
        {
            MeshCustomUV ( _mesh, _offset);
        }
        
        if(_color != Color.white)
        {
            MeshCustomColor ( _mesh, _color);
        }
    }
    
    private void MeshCustomUV(Mesh _mesh, Vector2 _offset)
    {
        Vector2[] _uvs = _mesh.uv;
        
        for(int i = 0; i < _uvs.Length; i++)
        {
            // Starts from the current UVs, so repeated calls add their offsets together.
            _uvs[i] += _offset;
        }
        
        _mesh.uv = _uvs;
    }
    
    public void MeshScaleUV(Mesh _mesh, Vector2 _factor)
    {
        Vector2[] _uvs = _mesh.uv;
        
        for(int i = 0; i < _uvs.Length; i++)
        {
            // Scale multiplies the array element in place, per component.
            _uvs[i].Scale(_factor);
        }
        
        _mesh.uv = _uvs;
    }
    
    private void MeshCustomColor(Mesh _mesh, Color _color)
    {
        Color[] _cols = _mesh.colors;
        
        // A mesh without colours starts from white, so the result there is exactly _color.
        if(_cols.Length == 0)
        {
            _cols = new Color[_mesh.vertexCount];
            
            for(int i = 0; i < _cols.Length; i++)
            {
                _cols[i] = Color.white;
            }
        }
        
        for(int i = 0; i < _cols.Length; i++)
        {
            _cols[i] *= _color;
        }
        
        _mesh.colors = _cols;
    }

}
