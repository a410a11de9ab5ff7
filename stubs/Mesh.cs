// Stand-in for the Unity engine: meshes, renderers, materials, box colliders with ray casts, and the camera's
// perspective projection. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Bounds
	{
		public Vector3 center, size;
	}

	public sealed class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		Vector3[] normalArray = new Vector3[0];
		Vector2[] uvArray = new Vector2[0];
		Color[] colorArray = new Color[0];
		int[] triangleArray = new int[0];

		public Bounds bounds;

		// like Unity, the getters hand out copies
		public Vector3[] vertices { get { return (Vector3[])vertexArray.Clone(); } set { vertexArray = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])colorArray.Clone(); } set { colorArray = (Color[])value.Clone(); } }
		public int[] triangles { get { return (int[])triangleArray.Clone(); } set { triangleArray = (int[])value.Clone(); } }
		public int vertexCount { get { return vertexArray.Length; } }

		public Color32[] colors32
		{
			get { return colorArray.Select(_c => (Color32)_c).ToArray(); }
			set { colorArray = value.Select(_c => (Color)_c).ToArray(); }
		}

		public void Clear()
		{
			vertexArray = new Vector3[0];
			normalArray = new Vector3[0];
			uvArray = new Vector2[0];
			colorArray = new Color[0];
			triangleArray = new int[0];
		}

		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertexArray[0], max = vertexArray[0];
			foreach (Vector3 v in vertexArray)
			{
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			bounds = new Bounds { center = (min + max) * 0.5f, size = max - min };
		}

		public void RecalculateNormals()
		{
			Vector3[] sum = new Vector3[vertexArray.Length];
			for (int i = 0; i + 2 < triangleArray.Length; i += 3)
			{
				int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
				Vector3 n = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
				sum[a] += n; sum[b] += n; sum[c] += n;
			}
			normalArray = sum.Select(_n => _n.normalized).ToArray();
		}

		internal Mesh Copy()
		{
			Mesh copy = (Mesh)ShallowCopy();
			copy.Clear();
			copy.vertices = vertexArray;
			copy.normals = normalArray;
			copy.uv = uvArray;
			copy.colors = colorArray;
			copy.triangles = triangleArray;
			return copy;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh own;

		public Mesh mesh { get { return own ?? (own = new Mesh()); } set { own = value; } }

		internal override Component Copy()
		{
			MeshFilter copy = (MeshFilter)base.Copy();
			if (own != null) copy.own = own.Copy();
			return copy;
		}
	}

	public sealed class Shader : Object
	{
		/// <summary>
		/// Any name gives a new Shader here, unlike Unity, which returns null when no shader of
		/// that name exists.
		/// </summary>
		public static Shader Find(string _name) { return new Shader { name = _name }; }
	}

	public sealed class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Shader shader;
		public Color color = Color.white;
		public Vector2 mainTextureOffset;

		public Material(Shader _shader) { shader = _shader; name = _shader.name; }

		public void SetFloat(string _property, float _value) { floats[_property] = _value; }
		public float GetFloat(string _property) { float f; return floats.TryGetValue(_property, out f) ? f : 0; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		/// <summary>
		/// This is a plain field, so readers share the one Material, unlike Unity, whose material
		/// getter gives the renderer its own copy of the shared material on first use.
		/// </summary>
		public Material material;
		public bool castShadows = true;
		public bool receiveShadows = true;
	}

	public sealed class MeshRenderer : Renderer { }

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		// slab test in the box's own space
		internal bool Raycast(Ray _ray, out float _distance)
		{
			_distance = 0;
			Vector3 scale = transform.lossyScale;
			if (scale.x == 0 || scale.y == 0 || scale.z == 0) return false;
			Vector3 origin = transform.InverseTransformPoint(_ray.origin);
			Vector3 direction = transform.InverseTransformPoint(_ray.origin + _ray.direction) - origin;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] o = { origin.x, origin.y, origin.z }, d = { direction.x, direction.y, direction.z };
			float[] min = { center.x - size.x / 2, center.y - size.y / 2, center.z - size.z / 2 };
			float[] max = { center.x + size.x / 2, center.y + size.y / 2, center.z + size.z / 2 };
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1E-09f)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t0 = (min[i] - o[i]) / d[i], t1 = (max[i] - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(t0, t1));
				far = Mathf.Min(far, Mathf.Max(t0, t1));
			}
			if (near > far || far < 0) return false;
			_distance = Vector3.Distance(_ray.origin, transform.TransformPoint(origin + direction * Mathf.Max(near, 0)));
			return true;
		}
	}

	/// <summary>
	/// This holds only the collider and distance, unlike Unity's RaycastHit, which also gives the
	/// hit point, normal and more.
	/// </summary>
	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public static class Physics
	{
		// the nearest enabled box collider on the ray
		public static bool Raycast(Ray _ray, out RaycastHit _hit)
		{
			_hit = new RaycastHit { distance = float.PositiveInfinity };
			// Only BoxCollider components are tested here, unlike Unity, which casts against every
			// collider type.
			foreach (GameObject go in Engine.sceneObjects)
				foreach (BoxCollider box in go.components.OfType<BoxCollider>())
				{
					float distance;
					if (box.enabled && !box.destroyed && box.Raycast(_ray, out distance) && distance < _hit.distance)
						_hit = new RaycastHit { collider = box, distance = distance };
				}
			return _hit.collider != null;
		}
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public float nearClipPlane = 0.01f;
		public Color backgroundColor;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		float HalfHeight(float _depth) { return _depth * Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		// x and y in pixels, z the distance along the camera's forward
		public Vector3 ScreenToWorldPoint(Vector3 _p)
		{
			float h = HalfHeight(_p.z);
			Vector3 local = new Vector3((2 * _p.x / Screen.width - 1) * h * aspect, (2 * _p.y / Screen.height - 1) * h, _p.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 _p)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (_p - transform.position);
			float h = HalfHeight(local.z);
			return new Vector3((local.x / (h * aspect) + 1) * 0.5f * Screen.width, (local.y / h + 1) * 0.5f * Screen.height, local.z);
		}

		public Ray ScreenPointToRay(Vector3 _p)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(_p.x, _p.y, nearClipPlane));
			return new Ray(origin, origin - transform.position);
		}
	}
}
