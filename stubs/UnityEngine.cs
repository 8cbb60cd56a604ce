// Stand-in for the Unity engine (UnityEngine), which no registry serves: plain objects, maths, input, GUI
// records and the frame loop (Engine.Step), with only the members that the scripts, the start and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) => o != null && !o.destroyed;

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var source = original as GameObject ?? ((Component)(Object)original).gameObject;
			var copy = source.Copy(null);
			Engine.roots.Add(copy);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return (T)(original is GameObject ? copy : (Object)copy.components[source.components.IndexOf((Component)(Object)original)]);
		}

		/// <summary>
		/// Step only ever destroys GameObjects in this stub, so a component passed here is left in
		/// place. Unity destroys that component.
		/// </summary>
		public static void Destroy(Object o) => Engine.pending.Add(o);
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;
		internal List<Component> components = new List<Component>();
		bool activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.roots.Add(this);
		}

		public bool active
		{
			get => activeSelf && (transform.parent == null || transform.parent.gameObject.active);
			set => activeSelf = value;
		}

		public static GameObject Find(string name) => Engine.All().FirstOrDefault(g => g.name == name);

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);
		public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type);
		public T[] GetComponentsInChildren<T>() => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

		internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

		internal GameObject Copy(Transform parent)
		{
			var g = (GameObject)MemberwiseClone();
			g.components = components.Select(c => c.Copy(g)).ToList();
			g.transform = (Transform)g.components[0];
			g.transform.up = parent;
			parent?.children.Add(g.transform);
			foreach (var child in transform.children)
				child.gameObject.Copy(g.transform);
			return g;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		internal bool awoken, started;

		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public bool active { get => gameObject.active; set => gameObject.active = value; }
		public Rigidbody rigidbody => (Rigidbody)GetComponent(typeof(Rigidbody));
		public GUITexture guiTexture => (GUITexture)GetComponent(typeof(GUITexture));
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public Component GetComponent(string type) => gameObject.GetComponent(type);

		internal virtual Component Copy(GameObject g)
		{
			var c = (Component)MemberwiseClone();
			c.gameObject = g;
			c.awoken = c.started = false;
			return c;
		}
	}

	public class MonoBehaviour : Component { }

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform>();
		internal Transform up;
		public Vector3 localPosition;
		internal Quaternion localRotation = Quaternion.identity;

		public Transform parent
		{
			get => up;
			// Keeps localPosition, so the object moves with its new parent, and it is never
			// removed from an old parent's children. A null value throws here. Unity keeps the
			// world position when parent is set, and null unparents the object.
			set { Engine.roots.Remove(gameObject); up = value; value.children.Add(this); }
		}

		public Vector3 position
		{
			get => up ? up.position + up.rotation * localPosition : localPosition;
			set => localPosition = up ? (Vector3)N.Vector3.Transform(value - up.position, N.Quaternion.Inverse(up.rotation)) : value;
		}

		public Quaternion rotation
		{
			get => up ? up.rotation * localRotation : localRotation;
			set => localRotation = up ? (Quaternion)N.Quaternion.Inverse(up.rotation) * value : value;
		}

		public Vector3 eulerAngles => rotation.eulerAngles;
		public IEnumerator GetEnumerator() => children.GetEnumerator();
		public Transform Find(string name) => children.Find(c => c.gameObject.name == name);
		public void Translate(Vector3 move) => position += rotation * move;
		public void LookAt(Transform target) => LookAt(target.position);
		public void LookAt(Vector3 point) => rotation = Quaternion.LookRotation(point - position);

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion turn = N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle * Mathf.Deg2Rad);
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}

		internal override Component Copy(GameObject g)
		{
			var t = (Transform)base.Copy(g);
			t.children = new List<Transform>();
			return t;
		}
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t));
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
		public static Vector3 operator -(Vector3 a, Vector3 b) => (N.Vector3)a - (N.Vector3)b;
		public static Vector3 operator *(Vector3 a, float f) => (N.Vector3)a * f;
		public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a, b);
		public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);
		public static implicit operator N.Quaternion(Quaternion q) => new N.Quaternion(q.x, q.y, q.z, q.w);
		public static implicit operator Quaternion(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
		public static Quaternion operator *(Quaternion a, Quaternion b) => (N.Quaternion)a * (N.Quaternion)b;
		public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);

		// Turns z degrees round z, then x round x, then y round y.
		public static Quaternion Euler(float x, float y, float z) =>
			N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad);

		public static Quaternion LookRotation(Vector3 forward)
		{
			float length = ((N.Vector3)forward).Length();
			return length == 0 ? identity : Euler(MathF.Asin(-forward.y / length) * Mathf.Rad2Deg, MathF.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Slerp(a, b, Mathf.Clamp(t, 0, 1));

		public Vector3 eulerAngles
		{
			get
			{
				Vector3 f = this * Vector3.forward, u = this * Vector3.up, r = this * new Vector3(1, 0, 0);
				float Degrees(float radians) => (radians * Mathf.Rad2Deg + 360) % 360;
				return new Vector3(Degrees(MathF.Asin(Mathf.Clamp(-f.y, -1, 1))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
			}
		}
	}

	public static class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180, Rad2Deg = 180 / MathF.PI;
		public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
		public static float Pow(float f, float p) => MathF.Pow(f, p);
		public static float Abs(float f) => Math.Abs(f);
		public static float Sign(float f) => f >= 0 ? 1 : -1;

		public static float LerpAngle(float a, float b, float t)
		{
			float delta = ((b - a) % 360 + 360) % 360;
			return Lerp(a, a + (delta > 180 ? delta - 360 : delta), t);
		}
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		internal bool Contains(float px, float py) => px >= x && px < x + width && py >= y && py < y + height;
		public override string ToString() => $"({x:F0}, {y:F0}, {width:F0}, {height:F0})";
	}

	public static class Application
	{
		/// <summary>
		/// Unity's default is -1. Here 60 fixes the frame rate that the clock is built on.
		/// </summary>
		public static int targetFrameRate = 60;
	}

	public static class Time
	{
		public static float timeScale = 1, time;
		public static int frameCount;
		/// <summary>
		/// Every frame lasts exactly timeScale / 60 seconds here, while Unity measures real frame
		/// time.
		/// </summary>
		public static float deltaTime => timeScale / Application.targetFrameRate;
	}

	public static class Screen
	{
		public static int width = 1024, height = 768;
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
	}

	/// <summary>Held by the start: axes until set again, buttons pressed for the next frame, the mouse.</summary>
	public static class Input
	{
		public static Dictionary<string, float> axes = new Dictionary<string, float>();
		public static HashSet<string> buttonsDown = new HashSet<string>();
		public static bool mouseHeld;
		public static Vector3 mousePosition;
		/// <summary>
		/// Returns the set value at once, with none of the smoothing Unity applies to keyboard
		/// axes.
		/// </summary>
		public static float GetAxis(string name) => axes.GetValueOrDefault(name);
		public static bool GetButtonDown(string name) => buttonsDown.Contains(name);
		public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
	}

	/// <summary>Integer settings kept as name=value lines in the file that Use names, so they outlive a run.</summary>
	public static class PlayerPrefs
	{
		static string file;
		static Dictionary<string, int> values;

		static Dictionary<string, int> Load() => File.Exists(file)
			? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
			: new Dictionary<string, int>();

		public static void Use(string path) { file = path; values = Load(); }
		public static bool HasKey(string key) => values.ContainsKey(key);
		public static int GetInt(string key) => values.GetValueOrDefault(key);
		public static void SetInt(string key, int value) => values[key] = value;
		public static void Save() => File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
	}

	public class AudioClip : Object { }

	public static class AudioListener
	{
		public static bool pause;
	}

	public class AudioSource : Component
	{
		public bool isPlaying;
		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			if (!AudioListener.pause)
				Console.WriteLine("sound: " + clip.name);
		}
	}

	public class Animator : Component
	{
		Dictionary<string, bool> flags = new Dictionary<string, bool>();
		public void SetBool(string name, bool value) => flags[name] = value;
		public bool GetBool(string name) => flags.GetValueOrDefault(name);

		internal override Component Copy(GameObject g)
		{
			var a = (Animator)base.Copy(g);
			a.flags = new Dictionary<string, bool>(flags);
			return a;
		}
	}

	/// <summary>A sphere round the object's position; touching ones get contact messages each frame.</summary>
	public class Collider : Component
	{
		public float radius = 0.5f;
		public bool isTrigger;
	}

	public class CharacterController : Collider
	{
		/// <summary>
		/// Moves by the full motion with no collision or sliding. Unity's CharacterController.Move
		/// stops at colliders.
		/// </summary>
		public void Move(Vector3 motion) => transform.position += motion;
	}

	public class Collision
	{
		public Transform transform;
	}

	/// <summary>A force gives the body a speed of force / mass that drag slows back to rest.</summary>
	public class Rigidbody : Component
	{
		public float mass = 1, drag;
		public bool freezeRotation;
		internal Vector3 velocity;
		/// <summary>
		/// Adds the whole force / mass to velocity at once, with no time step. Unity's default
		/// force mode spreads the force over the physics step.
		/// </summary>
		public void AddRelativeForce(Vector3 force) => velocity += transform.rotation * force * (1 / mass);
	}

	public class GUITexture : Component
	{
		public Rect pixelInset;
		public bool HitTest(Vector3 screenPoint) => pixelInset.Contains(screenPoint.x, screenPoint.y);
	}

	public class GUIStyle
	{
		public string name;
		public int fontSize;
	}

	/// <summary>Records what is drawn in a frame; a button is pressed when the pending click falls in it.</summary>
	public static class GUI
	{
		public static List<(string kind, string style, Rect rect, string text)> drawn = new List<(string, string, Rect, string)>();
		public static Vector2? click;

		public static void Box(Rect rect, string text, GUIStyle style) => drawn.Add(("Box", style.name, rect, text));
		public static void Label(Rect rect, string text, GUIStyle style) => drawn.Add(("Label", style.name, rect, text));

		public static bool Button(Rect rect, string text, GUIStyle style)
		{
			drawn.Add(("Button", style.name, rect, text));
			if (click is not Vector2 p || !rect.Contains(p.x, p.y))
				return false;
			click = null;
			return true;
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public class AddComponentMenuAttribute : Attribute
	{
		public AddComponentMenuAttribute(string menu) { }
	}

	/// <summary>The frame loop that Unity runs: Step is one frame.</summary>
	public static class Engine
	{
		public static List<GameObject> roots = new List<GameObject>();
		internal static List<Object> pending = new List<Object>();
		static List<(MonoBehaviour owner, IEnumerator routine, float resume)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		public static void Reset()
		{
			roots.Clear(); pending.Clear(); routines.Clear(); touching.Clear();
			Time.time = Time.frameCount = 0;
			Time.timeScale = 1;
			AudioListener.pause = false;
			Input.axes.Clear();
			Input.mouseHeld = false;
			GUI.click = null;
		}

		public static List<GameObject> All() => roots.ToList().SelectMany(r => r.Tree()).Where(g => g.active).ToList();

		static object Send(Component script, string message, params object[] args) =>
			script.active && !script.destroyed
				? script.GetType().GetMethod(message)?.Invoke(script, BindingFlags.DoNotWrapExceptions, null, args, null)
				: null;

		static void Resume(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine.MoveNext())
				routines.Add((owner, routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
		}

		public static void Step()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			var scripts = All().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
			// Awake waits for the next Step here, whereas Unity calls it as soon as an object is
			// created or instantiated.
			foreach (var s in scripts.Where(s => !s.awoken))
			{
				s.awoken = true;
				Send(s, "Awake");
			}
			foreach (var s in scripts.Where(s => !s.started))
			{
				s.started = true;
				if (Send(s, "Start") is IEnumerator routine)
					Resume(s, routine);
			}
			scripts.ForEach(s => Send(s, "Update"));
			foreach (var r in routines.ToList())
				if (r.owner.active && !r.owner.destroyed && Time.time >= r.resume)
				{
					routines.Remove(r);
					Resume(r.owner, r.routine);
				}
			// Contacts are found after Update and coroutines here, whereas Unity runs its physics
			// step before Update.
			Physics();
			scripts.ForEach(s => Send(s, "LateUpdate"));
			GUI.drawn.Clear();
			scripts.ForEach(s => Send(s, "OnGUI"));
			GUI.click = null;
			Input.buttonsDown.Clear();
			foreach (var g in pending.OfType<GameObject>().ToList())
			{
				foreach (var o in g.Tree())
				{
					o.destroyed = true;
					o.components.ForEach(c => c.destroyed = true);
				}
				roots.Remove(g);
				g.transform.parent?.children.Remove(g.transform);
			}
			pending.Clear();
		}

		static void Physics()
		{
			var objects = All();
			foreach (var body in objects.SelectMany(g => g.components.OfType<Rigidbody>()))
			{
				body.transform.position += body.velocity * Time.deltaTime;
				body.velocity *= Math.Max(0, 1 - body.drag * Time.deltaTime);
			}
			var colliders = objects.SelectMany(g => g.components.OfType<Collider>()).ToList();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i], b = colliders[j];
					if (Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius)
						continue;
					now.Add((a, b));
					bool enter = !touching.Contains((a, b)), trigger = a.isTrigger || b.isTrigger;
					Contact(a, b, trigger, enter);
					Contact(b, a, trigger, enter);
				}
			touching = now;
		}

		static void Contact(Collider self, Collider other, bool trigger, bool enter)
		{
			foreach (var s in self.gameObject.components.OfType<MonoBehaviour>().Where(s => s.started).ToList())
			{
				// Only enter and stay messages exist here. Unlike Unity, no OnTriggerExit,
				// OnCollisionEnter or OnCollisionExit is ever sent.
				if (trigger && enter)
					Send(s, "OnTriggerEnter", other);
				if (trigger)
					Send(s, "OnTriggerStay", other);
				else
					Send(s, "OnCollisionStay", new Collision { transform = other.transform });
			}
		}
	}
}
