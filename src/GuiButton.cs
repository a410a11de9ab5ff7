/*
 * Holds settings, state and cached components for one menu button. Awake caches its transform,
 * atlas, renderer, mesh and box collider and starts the button hidden, with the renderer and
 * collider off and a clear colour. Start applies aspect correction. Nothing here changes the
 * public state after that.
 */
using UnityEngine;

public class GuiButton : MonoBehaviour
{
	public MenuType menu;
	public ButtonType type;
	public int key;
	public ButtonStatus status;
	public ButtonStatus statusGoal;
	public bool onlineDependent;
	
	[System.NonSerialized]
	public bool clicked;
	[System.NonSerialized]
	public bool start;
	
	/// <summary>
	/// These Color values are converted to Color32 when the field is initialised.
	/// </summary>
	public Color32 colorActive = new Color(1f, 1f, 1f, 0.3f);
	public Color32 colorDisabled = new Color(0.3f, 0.3f, 0.3f, 0.1f);
	
	[System.NonSerialized]
	public Color colorCurrent;
	[System.NonSerialized]
	public Color colorGoal;
	
	public float startTime;
	public AspectCorrectType aspectCorrect;
	
	[System.NonSerialized]
	public Transform t;
	[System.NonSerialized]
	public AtlasPlane atlas;
	[System.NonSerialized]
	public Renderer r;
	[System.NonSerialized]
	public Mesh mesh;
	[System.NonSerialized]
	public BoxCollider c;
	[System.NonSerialized]
	public Vector3 scale;
	
	void Awake ()
	{
		t = transform;
		atlas = GetComponent<AtlasPlane>();
		r = renderer;
		mesh = GetComponent<MeshFilter>().mesh;
		// Needs a BoxCollider. With another collider type, c is null and disabling it fails.
		c = collider as BoxCollider;
		start = true;
		// Stored before Start's aspect correction, so it is the uncorrected scale.
		scale = t.localScale;
		r.enabled = false;
		c.enabled = false;
		colorCurrent = Color.clear;
	}

	void Start ()
	{
		Global.tool.AspectCorrect(t, aspectCorrect);
	}
}
