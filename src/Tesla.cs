/*
 * Keeps a fixed pool of mesh strips and turns each into either a bolt between two points or a
 * trail that follows a transform. Awake sizes the pool and PoolInit gives each slot a hidden
 * GameObject. InitBolt claims the first inactive slot and sets its style; InitNodes sets node
 * radii and colors, and BuildBolt writes a ribbon mesh that faces Game.my.t. Each frame Update
 * moves trails through UpdateTrail and BuildTrail, and starts RebuildNode for bolts that rebuild
 * themselves; coroutines fade colors and free slots. The scratch fields (count, f, q, vCross,
 * meshVertices) are overwritten by every build.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// A serializable set of settings; in this file only colorPlayer and colorMissed are read, through
/// Global.tunnel.config.
/// </summary>
[Serializable]
public class TunnelConfig
{
	public float radius;
	public int sectorsCount;
	public float segmentWidth;
	public int segmentsPerU;
	public int tilesPerV;
	public Color colorStart;
	public Color colorEnd;
	public Color colorMain;
	public Color colorSpectrum;
	public Color colorPlayer;
	public Color colorPlayerAnchor;
	public Color colorMissed;
}

public class TunnelSegment
{
	public Transform t;
	public Mesh mesh;
	public Vector3[] v;
	public Color32[] c;
	public Quaternion noiseRotation;

    /// <summary>
    /// Places and reparents the transform and keeps the vertex and color arrays read from its
    /// MeshFilter's mesh.
    /// </summary>
    public TunnelSegment(Transform _t, Vector3 _pos, Quaternion _rot, Transform _parent)
	{
		t = _t;
		t.position = _pos;
		t.rotation = _rot;
		mesh = t.GetComponent<MeshFilter>().mesh;
		v = mesh.vertices;
		c = mesh.colors32;
		t.parent = _parent;
		noiseRotation = Quaternion.identity;
	}
}

public class Tesla : MonoBehaviour
{
    /// <summary>
    /// Upper bound on bolt node count, and the segment count used for trap trails.
    /// </summary>
    private const int countMax = 32;
	[NonSerialized] public CBolt[] bolts;
	public Material trapTrail;
	[NonSerialized] public Material materialSynapse;
	[NonSerialized] public Material materialBolt;
	[NonSerialized] public Material materialTentacle;
    /// <summary>
    /// Pool size, read once in Awake; changing it later does not resize bolts.
    /// </summary>
    public int boltMaxCount = 24;
	
	int idx;
	float f;
	Quaternion q;
	Vector3 vCross;
	Vector4[] data;

	float textureOffset;
	Vector3[] crossPoints;
	int count;

	Vector3[] meshVertices;
	Vector2[] uvs;
	Color[] colors;
	int[] tris;
	/// <summary>
	/// Receives the slot index for overloads whose callers don't need it.
	/// </summary>
	int nullRef;
	/// <summary>
	/// Vertex indices of the previous and current node pair, used by BuildBolt to stitch triangles
	/// between them.
	/// </summary>
	readonly int[] lastVertices = new int[2];
	readonly int[] theseVertices = new int[2];
	Mesh[] tempMeshes;
	int n;
	Vector3 windOffset;

	#region CALC POSITIONS
	float ToFloat(int _n) { return (float)_n; } 
	
	void GetBoltsPositions(CBolt _bolt)
    {
		// One node per step of length, clamped to 2..32: a distance of 3 with step 0.3 gives 1 +
		// 10 = 11 nodes, and a Synapse (step 0.01) over 1 unit gives 101, clamped to 32.
		count = (int)Mathf.Clamp(1f + Vector3.Distance(_bolt.from, _bolt.to) / _bolt.step, 2f, countMax);
		_bolt.nodes = new CBoltNode[count];
		float segmentCenter = count*0.5f;
		Vector3 vSegmentOffset = (_bolt.to - _bolt.from) / (count - 1);
		Vector3 vSegmentSpread = Vector3.zero;
		Vector3 vSegmentSpreadPrev = Vector3.zero;
		Quaternion qRot = Quaternion.FromToRotation(Vector3.forward, vSegmentOffset);
		
		for (int i = 0; i < count; i++)
        {
			if(i == 0 || i == count-1) 
				vSegmentSpread = Vector3.zero;
			else
            {
				// Tent weight that is 0 at the ends and 1 at the middle: with count 10 the center
				// is 5, so i = 5 gives 1 and i = 1 gives 0.2.
				f = (segmentCenter-Mathf.Abs(segmentCenter-i))/segmentCenter;
				// Random jitter in the XY plane, scaled by the shorter of the bolt length and
				// count times curvature.
				Vector3 vRandomPos = UnityEngine.Random.insideUnitCircle * 0.1f * Mathf.Min((_bolt.to - _bolt.from).magnitude, count * _bolt.curvature);
				// add aditional curve
				vSegmentSpreadPrev = vSegmentSpreadPrev.normalized * f * count * _bolt.curvature;
				// Adding the previous offset's direction, weighted by f, makes neighbouring nodes
				// drift the same way, so the bolt arcs instead of only jittering.
				vRandomPos += vSegmentSpreadPrev;
				vSegmentSpreadPrev = vRandomPos;
				// Turns the XY-plane offset so that it lies across the bolt, because forward is
				// mapped onto the bolt direction.
				vSegmentSpread = qRot * vRandomPos;
            }
			_bolt.nodes[i] = new CBoltNode(_bolt.from + vSegmentOffset*i + vSegmentSpread);
		}
	}

    /// <summary>
    /// Stacks every node on the parent position so the trail grows out of a single point as the
    /// parent moves.
    /// </summary>
    void FillTrail(CBolt _bolt)
    {
		_bolt.textureScale = 1f;
		_bolt.pitch = 0f;
		_bolt.trail = true;
		_bolt.nodes = new CBoltNode[_bolt.trailSegments];
		_bolt.from = _bolt.p.position;
		for(int i=0;i<_bolt.nodes.Length;i++)
			_bolt.nodes[i] = new CBoltNode(_bolt.p.position);
	}
	#endregion

	float GetRandomTime()
	{
		// A delay between 3 and 33 seconds.
		return 3f + 30 * Random.value;
	}

	#region INIT BOLTS
    /// <summary>
    /// Trails pass zero endpoints because FillTrail sets from to the parent position.
    /// </summary>
    public void InitTrail(BoltStyle _style, Transform _parent, Vector3 _wind, ref int _boltIndex)
    {
		InitBolt(_style, Vector3.zero, Vector3.zero, 1f, _parent, _wind, ref _boltIndex);
	}
	public void InitTrail(BoltStyle _style, Transform _parent)
    {
		InitBolt(_style, Vector3.zero, Vector3.zero, 1f, _parent, Vector3.zero, ref nullRef);
	}
	public void InitTrail(BoltStyle _style, Transform _parent, float _scale)
	{
		InitBolt(_style, Vector3.zero, Vector3.zero, _scale, _parent, Vector3.zero, ref nullRef);
	}

	public void InitBolt(Vector3 _from, Vector3 _to)
    {
		InitBolt(BoltStyle.None, _from, _to, 1f, null, Vector3.zero, ref nullRef);
    }
	public void InitBolt(BoltStyle _style, Vector3 _from, Vector3 _to, float _scale)
	{
		InitBolt(_style, _from, _to, _scale, null, Vector3.zero, ref nullRef);
	}
    public void InitBolt(BoltStyle _style, Vector3 _from, Vector3 _to)
    {
		InitBolt(_style, _from, _to, 1f, null, Vector3.zero, ref nullRef);
    }
	/// <summary>
	/// Claims the first inactive slot. If every slot is active nothing is set up and _boltIndex is
	/// left unchanged.
	/// </summary>
	public void InitBolt(BoltStyle _style, Vector3 _from, Vector3 _to, float _scale, Transform _parent, Vector3 _wind, ref int _boltIndex)
    {
		foreach (CBolt bolt in bolts)
		{
			//create new or select already created
			if (!bolt.bActive)
			{
				// clean from rebuilding
				bolt.selfRebuild = false;
				bolt.selfRebuildTime = 0f;

				bolt.bActive = true;
				bolt.builded = false;

				bolt.from = _from;
				bolt.to = _to;

                bolt.dotFactor = 0f;
                bolt.windDirection = _wind.normalized;
                bolt.windEnabled = _wind.magnitude > 0f;
				
				switch (_style)
				{
					case BoltStyle.TrapTrail:
						bolt.endsColorIndex = 0;
						bolt.prediction = true;
						// Starts at half the player color and fades to black along the trail.
						bolt.colorStart = 0.5f * Global.tunnel.config.colorPlayer;
						bolt.colorEnd = Color.black;

						bolt.material = trapTrail;

						bolt.step = 0.08f;
						bolt.style = WidthType.Lance;
						bolt.curvature = 0f;
						bolt.thickness = 0.02f * _scale;
						bolt.lifetime = 0.1f;
						bolt.pitch = 0f;

						// Trap trails use the maximum node count; orb trails below use 12.
						bolt.trailSegments = countMax;
						bolt.p = _parent;

						FillTrail(bolt);
						break;

					case BoltStyle.OrbTrail:
						bolt.endsColorIndex = 1;
						bolt.prediction = true;
						bolt.colorStart = 0.75f * Global.tunnel.config.colorMissed;
						bolt.colorEnd = Color.black;

						bolt.material = trapTrail;

						bolt.step = 0.14f;
						bolt.style = WidthType.Lance;
						bolt.curvature = 0f;
						bolt.thickness = 0.033f * _scale;
						bolt.lifetime = 0.1f;
						bolt.pitch = 0.33f;

						bolt.trailSegments = 12;
						bolt.p = _parent;

						FillTrail(bolt);
						break;

					case BoltStyle.Synapse:
						bolt.selfRebuild = true;
						bolt.selfRebuildTime = GetRandomTime();
						bolt.endsColorIndex = 0;
						bolt.colorStart = Color.black;
                        bolt.colorEnd = new Color(0.024f, 0.129f, 0.239f);

                        bolt.material = materialSynapse;
						bolt.textureScale = 0.1f;

						bolt.step = 0.01f;
						bolt.style = WidthType.Synapse;
						bolt.curvature = 0.01f;
						bolt.thickness = 0.4f;
						bolt.lifetime = 0f;
						bolt.pitch = 0f;

						bolt.trail = false;
						bolt.p = null;
						break;

					case BoltStyle.Lightning:
						bolt.selfRebuild = true;
						bolt.selfRebuildTime = GetRandomTime();
						bolt.endsColorIndex = 1;
						bolt.colorStart = Color.white;
                        bolt.colorEnd = new Color(0f, 0.3f, 0f);
                        bolt.material = materialBolt;
						bolt.textureScale = 0.1f;

						bolt.step = 0.3f;
						bolt.style = WidthType.Constant;
                        bolt.curvature = 0.04f;
                        bolt.thickness = 0.2f;
						bolt.lifetime = 0.4f;
						bolt.pitch = 0f;

						bolt.trail = false;
						bolt.p = null;
						break;
				}

				// The index is reported before InitNodes, so it is written even if the build then
				// drops the slot.
				_boltIndex = bolt.index;
				InitNodes(bolt);

				break;
			}
		}
	}

	void InitNodes(CBolt _bolt)
    {
		// calculate points
		if (!_bolt.trail)
			GetBoltsPositions(_bolt);
	
		// calculate node radius
		count = _bolt.nodes.Length;
		// A trail with fewer than two segments gets no mesh, so builded stays false and Update
		// never moves it.
		if (count < 2) return;
		for (int v = 0; v < count; v++)
		{
			f = v;
			// width function
			if (_bolt.style == WidthType.Constant)
				_bolt.nodes[v].radius = _bolt.thickness;
			else if (_bolt.style == WidthType.Muscle)
			{
				// Muscle is a sine bulge that peaks at 0.66 of thickness in the middle and is zero
				// at both ends.
				_bolt.nodes[v].radius = _bolt.thickness * Mathf.Pow(0.66f * Mathf.Clamp01(Mathf.Sin(Mathf.PI * f / (count - 1))), 1);
			}
			else if(_bolt.style == WidthType.Synapse)
            {
				// Synapse inverts that bulge: full thickness at the ends, and about 0.13 of
				// thickness in the middle, since 0.66^0.33 ≈ 0.87.
				_bolt.nodes[v].radius = _bolt.thickness * (1f - Mathf.Pow(0.66f * Mathf.Clamp01(Mathf.Sin(Mathf.PI * f / (count - 1))), 0.33f));
			}
			else if (_bolt.style == WidthType.Lance)
            {
				// Lance tapers from full width at node 0 and never goes below 0.33 of thickness,
				// which is what the last node gets.
				_bolt.nodes[v].radius = _bolt.thickness * Mathf.Max(1f - (f / (count - 1)), 0.33f);
            }
			else if (_bolt.style == WidthType.Beam)
            {
				// Beam widens from 0.33 of thickness at the start to full width at the last node.
				_bolt.nodes[v].radius = _bolt.thickness * Mathf.Max(f / (count - 1), 0.33f);
            }

	        // Dividing by count rather than count-1 stops the last node at (count-1)/count of the
	        // way to colorEnd.
	        _bolt.nodes[v].color = Color.Lerp(_bolt.colorStart, _bolt.colorEnd, ToFloat(v)/count);

        }

		BuildBolt(_bolt);
	}
	#endregion

	 /// <summary>
	 /// Computes new target positions the same way GetBoltsPositions does, then eases the existing
	 /// nodes toward them for 2 seconds of game time, rebuilding the mesh every frame. It sets
	 /// selfRebuild again at the end so Update starts a new countdown from the fresh
	 /// selfRebuildTime.
	 /// </summary>
	 IEnumerator RebuildNode(CBolt _bolt)
	{
		_bolt.selfRebuildTime = GetRandomTime();

		int count = (int)Mathf.Clamp(1f + Vector3.Distance(_bolt.from, _bolt.to) / _bolt.step, 2f, countMax);

		if (count >= 2)
		{
			Vector3[] vGoalNodesPos = new Vector3[count];
			float segmentCenter = count * 0.5f;
			Vector3 vSegmentOffset = (_bolt.to - _bolt.from) / (count - 1);

			Vector3 vSegmentSpread;
			Vector3 vSegmentSpreadPrev = Vector3.zero;
			Quaternion qRot = Quaternion.FromToRotation(Vector3.forward, vSegmentOffset);

			for (int i = 0; i < count; i++)
			{
				if (i == 0 || i == count - 1)
					vSegmentSpread = Vector3.zero;
				else
				{
					f = (segmentCenter - Mathf.Abs(segmentCenter - i)) / segmentCenter;
					Vector3 vRandomPos = UnityEngine.Random.insideUnitCircle * 0.1f * Mathf.Min((_bolt.to - _bolt.from).magnitude, count * _bolt.curvature); 
					vSegmentSpreadPrev = vSegmentSpreadPrev.normalized * f * count * _bolt.curvature;
					vRandomPos += vSegmentSpreadPrev;
					vSegmentSpreadPrev = vRandomPos;
					vSegmentSpread = qRot * vRandomPos;
				}

				vGoalNodesPos[i] = _bolt.from + vSegmentOffset * i + vSegmentSpread;
			}

			float timer = 2.0f;
			while (timer > 0f)
			{
				for (int i1 = 0; i1 < count; i1++)
					_bolt.nodes[i1].point = Vector3.Lerp(_bolt.nodes[i1].point, vGoalNodesPos[i1], ((float)(count-i1) * 0.3f * Time.deltaTime )  );

				// Once the slot is freed, the coroutine stops without setting selfRebuild, so
				// rebuilding ends.
				if (_bolt.bActive)
					BuildBolt(_bolt);
				else yield break;
				// The timer runs on game-scaled time while the easing uses raw deltaTime.
				timer -= Global.use.gameTimeScale * Time.deltaTime;
				yield return 0;
			}

			_bolt.selfRebuild = true;
		}
	}
	
	/// <summary>
	/// Moves only the vertices of the mesh BuildBolt made when the trail started; triangles, UVs
	/// and colors stay valid because the vertex count does not change.
	/// </summary>
	void BuildTrail(CBolt _bolt)
	{
        _bolt.t.position = _bolt.p.position;

		count = _bolt.nodes.Length;
		meshVertices = new Vector3[count * 2];
        colors = new Color[count*2];

		for (int v = 0; v < count; v++)
		{
			// The last node keeps the side vector of the node before it.
			if (v < count - 1)
            {
				if(v > 0)
					vCross = Vector3.Cross(_bolt.nodes[v + 1].point - _bolt.nodes[v - 1].point, _bolt.nodes[v].point - Game.my.t.position);
				else
					vCross = Vector3.Cross(_bolt.nodes[v + 1].point - _bolt.nodes[v].point, _bolt.nodes[v].point - Game.my.t.position);
			}

			// crossPoints are ±right, so this places the node's two vertices at ±radius along
			// vCross.
			q = Quaternion.FromToRotation(Vector3.right, vCross);
			for (int v2 = 0; v2 < 2; v2++)
			{
				idx = v * 2 + v2 ;
				meshVertices[idx] = _bolt.nodes[v].point + q * crossPoints[v2] * _bolt.nodes[v].radius;
			}
		}

		// adjust vertices & set vertices
		for (int v = 0; v < meshVertices.Length; v++)
			meshVertices[v] -= _bolt.p.position;
		_bolt.mf.mesh.vertices = meshVertices;
		_bolt.mf.mesh.RecalculateBounds();
    }

	/// <summary>
	/// Fades the mesh colors from 1 to 0.5 over the lifetime, then frees and hides the slot.
	/// </summary>
	IEnumerator BoltLifetime(CBolt _bolt)
	{
		yield return StartCoroutine(MeshColorFade(_bolt.t, Color.white, 1f, 0.5f, _bolt.lifetime));

		_bolt.builded = false;
		_bolt.bActive = false;
		if (_bolt.t)
			_bolt.t.renderer.enabled = false;
	}

    void BuildBolt(CBolt _bolt)
    {
        bool bInvalidBolt = false;

        if (!bInvalidBolt)
        {
            // A bolt with no usable nodes is hidden and its slot is freed.
            if (_bolt.nodes == null || _bolt.nodes.Length < 2)
            {
                _bolt.t.renderer.enabled = false;
                _bolt.bActive = false;

                bInvalidBolt = true;
            }

            if (!bInvalidBolt)
            {
                // calc data for draw 
                count = _bolt.nodes.Length;
                _bolt.t.position = _bolt.from;
                _bolt.t.renderer.material = _bolt.material;
                // A new random texture offset on every build makes each rebuild show a different
                // part of the texture.
                textureOffset = UnityEngine.Random.value;

                meshVertices = new Vector3[count * 2];
                uvs = new Vector2[count * 2];
                colors = new Color[count * 2];
                // Two triangles (six indices) for each segment between neighbouring nodes.
                tris = new int[(count - 1) * 6];

                for (int v = 0; v < count; v++)
                {
                    if (v < count - 1)
                        if (v > 0)
                            vCross = Vector3.Cross(_bolt.nodes[v + 1].point - _bolt.nodes[v - 1].point, _bolt.nodes[v].point - Game.my.t.position);
                        else 
                            vCross = Vector3.Cross(_bolt.nodes[v + 1].point - _bolt.nodes[v].point, _bolt.nodes[v].point - Game.my.t.position);
                    q = Quaternion.FromToRotation(Vector3.right, vCross);

                    for (int v2 = 0; v2 < 2; v2++)
                    {
                        idx = v * 2 + v2;
                        meshVertices[idx] = _bolt.nodes[v].point + q * crossPoints[v2] * _bolt.nodes[v].radius;

                        // uv maping
                        if (_bolt.trail)
                            uvs[idx] = new Vector2((0f + v) / (count - 1), 0f + v2);
                        else
                            uvs[idx] = new Vector2(textureOffset + count * _bolt.textureScale * (0f + v) / count, 0f + v2);

                        // colors
                        colors[idx] = _bolt.nodes[v].color;
                        // endsColorIndex 0 keeps node colors at the ends; a positive value makes
                        // both ends fully clear and a negative value makes them transparent white.
                        if (_bolt.endsColorIndex != 0)
                        {
                            if (v == 0 || v == count - 1)
                                colors[idx] = _bolt.endsColorIndex > 0
                                    ? Color.clear
                                    : new Color(1f, 1f, 1f, 0f);
                        }

                        // triangulation
                        lastVertices[v2] = theseVertices[v2];
                        theseVertices[v2] = v * 2 + v2;
                    }

                    if (v > 0)
                    {
                        // Stitches the quad as (last0, last1, this0) and (this0, last1, this1).
                        int i = (v - 1) * 6;
                        tris[i + 0] = lastVertices[0];
                        tris[i + 1] = lastVertices[1];
                        tris[i + 2] = theseVertices[0];
                        tris[i + 3] = tris[i + 2];
                        tris[i + 4] = tris[i + 1];
                        tris[i + 5] = theseVertices[1];
                    }
                }


                // adjust vertices & set vertices
                for (int v = 0; v < meshVertices.Length; v++)
                    meshVertices[v] -= _bolt.from;
                // Clear comes first so the old triangle indices never refer to vertices that are
                // no longer there when the node count changes.
                _bolt.mf.mesh.Clear();
                _bolt.mf.mesh.vertices = meshVertices;
                _bolt.mf.mesh.triangles = tris;
                _bolt.mf.mesh.RecalculateNormals();
                _bolt.mf.mesh.uv = uvs;
                _bolt.mf.mesh.colors = colors;

                // set data & update
                _bolt.t.renderer.enabled = true;
                _bolt.builded = true;

                // Only bolts with a positive lifetime fade out; Synapse uses 0 and stays until the
                // slot is freed some other way.
                if (!_bolt.trail && _bolt.lifetime > 0)
                    StartCoroutine(BoltLifetime(_bolt));
            }
        }
    }




    /// <summary>
    /// Needs bolts to be allocated first, as Awake does. Each slot gets its own mesh on a hidden
    /// renderer without shadows.
    /// </summary>
    public void PoolInit()
    {
		Transform boltsHolder = new GameObject("bolts_pool").transform;

		tempMeshes = new Mesh[boltMaxCount];
		for (int i = 0; i < boltMaxCount; i++)
		{
			tempMeshes[i] = new Mesh();

			GameObject goBolt = new GameObject("bolt_" + i);
			goBolt.AddComponent<MeshFilter>();
			goBolt.AddComponent<MeshRenderer>();
			goBolt.renderer.enabled = false;
			goBolt.renderer.castShadows = false;
			goBolt.renderer.receiveShadows = false;

			bolts[i] = new CBolt()
			{
				index = i,
				t = goBolt.transform
			};
			bolts[i].t.parent = boltsHolder;
			bolts[i].bActive = false;


			bolts[i].tempMesh = tempMeshes[i];
			bolts[i].mf = bolts[i].t.GetComponent<MeshFilter>();
			bolts[i].mf.mesh = new Mesh();
		}
	}

	/// <summary>
	/// Clearing trail and builded at once stops Update from calling UpdateTrail again, so only one
	/// fade starts. The colors then fade to zero before the slot is freed.
	/// </summary>
	IEnumerator FinishTrail(CBolt _bolt)
    {
		_bolt.trail = false;

		_bolt.builded = false;

		yield return StartCoroutine(MeshColorFade(_bolt.t, Color.white, 1f, 0f, _bolt.lifetime));
		_bolt.bActive = false;

		if (_bolt.t)
			_bolt.t.renderer.enabled = false;
	}

	void UpdateTrail(CBolt _bolt)
	{
		// Once the followed transform is gone the trail fades out.
		if (!_bolt.p)
			StartCoroutine(FinishTrail(_bolt));
		else
        {
	        // A Corpse tag detaches the trail; on the next frame the missing parent starts the
	        // fade.
	        if (_bolt.p.CompareTag("Corpse"))
	            _bolt.p = null;
            else
            {
	            if (_bolt.windEnabled)
	            {
		            windOffset = _bolt.windDirection * 4f * Time.deltaTime * Global.use.gameTimeScale;

                    // Wind pushes every node except the last.
                    for (int node = 0; node < _bolt.nodes.Length - 1; node++)
                        _bolt.nodes[node].point += windOffset;
	            }

	            // With prediction, node 0 is an extrapolated tip and node 1 follows the parent.
	            n = _bolt.prediction ? 1 : 0;
					// Nodes shift only after the parent moves more than step, for example 0.08 for
					// trap trails, so the spacing between nodes stays close to step.
					if (Vector3.Distance(_bolt.nodes[n].point, _bolt.p.position) > _bolt.step)
					{
						for (int node = _bolt.trailSegments - 1; node > n; node--)
							_bolt.nodes[node].point = _bolt.nodes[node - 1].point;

						_bolt.nodes[n].point = _bolt.p.position;
						if(_bolt.prediction)
							_bolt.nodes[0].point = _bolt.nodes[1].point + _bolt.nodes[1].point - _bolt.nodes[2].point;

                        if(!_bolt.windEnabled)
						    BuildTrail(_bolt);
					}

		            // With wind the nodes move every frame, so the mesh is rebuilt every frame and
		            // not just on a shift.
		            if(_bolt.windEnabled)
						BuildTrail(_bolt);
            }
		}
	}

    public void DisableAllBolts()
    {
	    // Stops fades and rebuilds first so none of them act on slots after they are freed.
	    StopAllCoroutines();
	    foreach (CBolt bolt in bolts)
	    {
		    bolt.bActive = false;
		    bolt.t.renderer.enabled = false;
	    }
	}

	IEnumerator MeshColorFade(Transform _t, Color _c, float _start, float _end, float _time)
	{
		// t goes from 0 to 1 over _time seconds of game time; a _time of 0 makes the first step
		// infinite, so the loop ends after one frame at the end value.
		float t = 0f;
		Mesh mesh = _t.GetComponent<MeshFilter>().mesh;
		while (t < 1f)
		{
			t += Global.use.gameTimeScale * Time.deltaTime * (1f / _time);

			if(_t != null)
				Global.tool.MeshColorForceMultiply(mesh, mesh.colors, _c * Mathf.Lerp(_start, _end, t));

			yield return 0;
		}
	}





	/// <summary>
	/// bolts must exist before PoolInit fills it, and crossPoints must be set before any build.
	/// </summary>
	void Awake()
	{
		bolts = new CBolt[boltMaxCount];
		PoolInit();

		crossPoints = new Vector3[2];
		crossPoints[0] = Vector3.right;
		crossPoints[1] = -Vector3.right;
	}

   
	void Update()
    {
		foreach (CBolt bolt in bolts)
		{
			if (bolt.bActive)
			{
				// trail update
				if (bolt.trail && bolt.builded)
					UpdateTrail(bolt);

				// self rebuilding
				if (bolt.selfRebuild)
				{
					// The countdown uses game-scaled time. selfRebuild is cleared before the
					// coroutine starts, so only one rebuild runs at a time.
					bolt.selfRebuildTime -= Global.use.gameTimeScale * Time.deltaTime;
					if (bolt.selfRebuildTime < 0f)
					{
						bolt.selfRebuild = false;
						StartCoroutine(RebuildNode(bolt));
					}
				}
			}
		}
	}
}
