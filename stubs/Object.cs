// Stand-in for the Unity engine: objects, the GameObject/Transform hierarchy, components and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideInHierarchy = 1 }

	public class Object
	{
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }
		public HideFlags hideFlags;

		static bool IsNull(Object _o) { return ReferenceEquals(_o, null) || _o.destroyed; }

		public static implicit operator bool(Object _o) { return !IsNull(_o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// This gives the bare name, while Unity's ToString also appends the type in parentheses.
		/// </summary>
		public override string ToString() { return name; }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object _original) { return Prefabs.Instantiate(_original, null, null); }
		public static Object Instantiate(Object _original, Vector3 _position, Quaternion _rotation) { return Prefabs.Instantiate(_original, _position, _rotation); }

		// Unity destroys at the end of the frame
		public static void Destroy(Object _o) { if (!IsNull(_o)) Engine.destroyQueue.Add(_o); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;

		public int layer;
		public string tag = "Untagged";
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string _name)
		{
			name = _name;
			transform = new Transform();
			Attach(transform);
			Engine.objects.Add(this);
		}

		internal void Attach(Component _c)
		{
			_c.gameObject = this;
			components.Add(_c);
			if (!isAsset) Engine.Awaken(_c);
		}

		public Component AddComponent(Type _type)
		{
			Component c = (Component)Activator.CreateInstance(_type);
			Attach(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string _typeName)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(_a => _a.GetType(_typeName) ?? _a.GetType("UnityEngine." + _typeName)).FirstOrDefault(_t => _t != null);
			return AddComponent(type);
		}

		public Component GetComponent(Type _type) { return components.FirstOrDefault(_c => !_c.destroyed && _type.IsInstanceOfType(_c)); }
		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		/// <summary>
		/// This stub only compares strings, so an undefined tag just gives false; Unity logs an
		/// error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string _tag) { return tag == _tag; }

		/// <summary>
		/// This stub matches whole names only and has no active state. Unity's Find returns only
		/// active objects and treats '/' in the name as a hierarchy path.
		/// </summary>
		public static GameObject Find(string _name)
		{
			foreach (GameObject go in Engine.objects)
				if (!go.destroyed && !go.isAsset && go.name == _name) return go;
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public Component GetComponent(Type _type) { return gameObject.GetComponent(_type); }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public bool CompareTag(string _tag) { return gameObject.CompareTag(_tag); }

		public T[] GetComponentsInChildren<T>() where T : class
		{
			List<T> found = new List<T>();
			Collect(transform, found);
			return found.ToArray();
		}

		static void Collect<T>(Transform _t, List<T> _found) where T : class
		{
			_found.AddRange(_t.gameObject.components.Where(_c => !_c.destroyed).OfType<T>());
			foreach (Transform child in _t.children) Collect(child, _found);
		}

		// engine-side start of a component's life (Awake for scripts)
		internal virtual void OnAwake() { }
		internal virtual Component Copy() { return (Component)ShallowCopy(); }
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator _routine) { return Engine.StartCoroutine(this, _routine); }
		public void StopAllCoroutines() { Engine.StopAllCoroutines(this); }

		internal override void OnAwake() { Engine.Message(this, "Awake"); }

		internal override Component Copy()
		{
			MonoBehaviour copy = (MonoBehaviour)base.Copy();
			copy.started = false;
			return copy;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float _seconds) { seconds = _seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal object waitFor;
		internal double resumeAt;
		internal int steppedFrame;
	}

	public class Transform : Component
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				if (parentTransform != null) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null) value.children.Add(this);
				position = pos;
				rotation = rot;
				Vector3 parentScale = value != null ? value.lossyScale : Vector3.one;
				localScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
			}
		}

		static float Divide(float a, float b) { return b == 0 ? a : a / b; }

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public int childCount { get { return children.Count; } }

		public Transform GetChild(int _index) { return children[_index]; }

		public Vector3 TransformPoint(Vector3 _p) { return position + rotation * Vector3.Scale(lossyScale, _p); }

		public Vector3 InverseTransformPoint(Vector3 _p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (_p - position), scale = lossyScale;
			return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
		}

		public void Rotate(float _x, float _y, float _z) { localRotation = localRotation * Quaternion.Euler(_x, _y, _z); }

		public Transform Find(string _name)
		{
			Transform t = this;
			foreach (string part in _name.Split('/'))
			{
				t = t.children.FirstOrDefault(_c => !_c.destroyed && _c.name == part);
				if (t == null) return null;
			}
			return t;
		}
	}
}
