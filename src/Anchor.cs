/*
 * Sets up an anchor object: Init caches its "joint" and "fx" children and hides both, then
 * RebuildFx reshapes the fx mesh before it is tinted fully transparent.
 */
using UnityEngine;
using System;

public class Anchor : MonoBehaviour {
	[NonSerialized] public Transform t;
	[NonSerialized] private Mesh mesh;

	[NonSerialized] public int index;
    public bool isActive;

	public float angle;
	public int trailBoltIndex;

	[NonSerialized] public Vector3 pos;
	[NonSerialized] public Quaternion rot;
	[NonSerialized] public Transform joint;
    [NonSerialized] public Transform fx;
    [NonSerialized] public float jointScaleY;
	[NonSerialized] public Vector3 jointScale;

	/// <summary>
	/// Must run before the cached fields are read; the joint starts at zero scale while jointScale
	/// holds one.
	/// </summary>
	public void Init () {
        t = transform;
        joint = t.Find("joint");
        fx = t.Find("fx");

        isActive = false;

		jointScale = Vector3.one;
		joint.localScale = Vector3.zero;

		mesh = fx.GetComponent<MeshFilter>().mesh;
		trailBoltIndex = -1;

		RebuildFx();
		Global.tool.MeshColor(mesh, Color.clear);
	}

	private void RebuildFx () {
		// Four corners of a slanted quad reaching two units back along negative z, set before
		// AtlasPlane.Process runs.
		Vector3[] vertices = new Vector3[4]{
			new Vector3(-0.75F, -0.25F, 0.25F), new Vector3(-0.75F, 0.5F, -2.0F), new Vector3(0.75F, 0.5F, -2.0F), new Vector3(0.75F, -0.25F, 0.25F)
		};
		mesh.vertices = vertices;

		fx.GetComponent<AtlasPlane>().Process();
	}
}
