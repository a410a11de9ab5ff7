/*
 * Animates a bar's x scale toward a fraction of its full width. Start records the full scale after
 * aspect correction and empties the bar. SetBar eases toward a new width over 0.24 s, and
 * SetVisible fades the mesh colour in or out.
 */
using UnityEngine;
using System.Collections;

public class GuiBar : MonoBehaviour
{
	public AspectCorrectType aspectCorrect;
	
	[System.NonSerialized]
	public Transform t;
	[System.NonSerialized]
	public AtlasPlane atlas;
	[System.NonSerialized]
	public Renderer r;
	[System.NonSerialized]
	public Mesh mesh;
	
	public BarType type;
	float scaleStep;
	public Status status;
	bool onTransition;
	Vector3 scaleMax;
	Vector3 scaleCur;
	Vector3 scaleGoal;
	Vector3 scaleFrom;
	Vector3 scaleTo;
	float scaleTime;
	
	public void BarReset()
	{
		SetBar(0);
	}
	
	public void SetBar(float _value)
	{
		scaleFrom = t.localScale;
		// _value is a fraction of the full width: 0.5 gives half of scaleMax.x. y and z keep
		// scaleMax's values, because scaleTo starts as scaleMax.
		scaleTo.x = scaleMax.x * _value;
		scaleTime = 0;
		
		StartCoroutine(Transition(0.24f));
	}
	
	IEnumerator Transition(float _time)
	{

		// While a transition is running a new one exits here. Because SetBar has already replaced
		// scaleFrom and scaleTo and zeroed scaleTime, the running loop restarts toward the new
		// goal.
		if (onTransition) { yield break; }

		onTransition = true;
		scaleTime = 0f;

		while (scaleTime < 1f)
		{
			scaleTime += Time.deltaTime * (1f/_time);
			t.localScale = Vector3.Lerp(scaleFrom, scaleTo, Global.tool.FadeEase(scaleTime, EaseType.Out));
			yield return 0;
		}
		
		t.localScale = scaleTo;
		onTransition = false;
	}
	
	public void SetVisible(bool _setVisible)
	{
		// Fades between black and the player colour over 0.33 s, toward the colour when showing
		// and toward black when hiding.
		StartCoroutine(Global.tool.MeshColorFade(mesh, _setVisible ? Color.black : Global.tunnel.config.colorPlayer, _setVisible ? Global.tunnel.config.colorPlayer : Color.black, 0.33f));
	}

	void Awake ()
	{
		t = transform;
		atlas = GetComponent<AtlasPlane>();
		r = renderer;
		mesh = GetComponent<MeshFilter>().mesh;
	}

	void Start ()
	{
		Global.tool.AspectCorrect(t, aspectCorrect);
		// Taken after AspectCorrect, so the full width includes the correction.
		scaleMax = scaleTo = t.localScale;
		BarReset();
	}
}
