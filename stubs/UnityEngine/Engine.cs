// A plain stand-in for the Unity engine, which is not on these machines: objects, components,
// coroutines and one frame of the engine's loop, with only the members the game, its start and
// its tests use. It draws, plays and animates nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		public static void Destroy(GameObject obj)
		{
			obj.transform.SetParent(null);
			Engine.Remove(obj);
		}

		/// <summary>
		/// Copies the object, its children and their components, and places the copy under parent.
		/// </summary>
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
		{
			GameObject copy = new GameObject(original.name);
			copy.tag = original.tag;
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.transform.SetParent(parent);

			foreach (Component component in original.components.Where(c => !(c is Transform)))
			{
				copy.Attach((Component)component.MemberwiseClone());
			}

			foreach (Transform child in original.transform.children)
			{
				Instantiate(child.gameObject, child.position, child.rotation, copy.transform);
			}

			return copy;
		}
	}

	public class GameObject : Object
	{
		public string tag;
		public Transform transform;
		internal List<Component> components = new List<Component>();
		bool activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			// Every object of this battle is a UI object, so its transform is a RectTransform.
			transform = AddComponent<RectTransform>();
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)Attach(new T());
		}

		internal Component Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T GetComponentInChildren<T>() where T : class
		{
			T found = GetComponent<T>();

			for (int i = 0; found == null && i < transform.childCount; i++)
			{
				found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
			}

			return found;
		}

		public static GameObject FindWithTag(string tag)
		{
			return Engine.objects.Find(o => o.tag == tag);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation;
		public Transform parent { get; private set; }
		internal List<Transform> children = new List<Transform>();

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform newParent)
		{
			if (parent != null)
			{
				parent.children.Remove(this);
			}

			parent = newParent;

			if (newParent != null)
			{
				newParent.children.Add(this);
			}
		}
	}

	public class RectTransform : Transform
	{
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public void StartCoroutine(IEnumerator routine)
		{
			Engine.StartCoroutine(routine);
		}
	}

	/// <summary>
	/// The engine's loop, which Unity runs by itself; here the start calls RunFrame.
	/// </summary>
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		static List<KeyValuePair<IEnumerator, double>> routines = new List<KeyValuePair<IEnumerator, double>>();
		static double time;

		/// <summary>
		/// Empties the scene, as loading a new one does.
		/// </summary>
		public static void NewScene()
		{
			objects.Clear();
			routines.Clear();
			time = 0;
		}

		/// <summary>
		/// One frame of deltaTime seconds of game time: Start() of each behaviour not yet started,
		/// Update() of each active one, then every coroutine whose wait has run out goes on.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			time += deltaTime;

			foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => !b.started))
			{
				behaviour.started = true;
				Call(behaviour, "Start");
			}

			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				Call(behaviour, "Update");
			}

			foreach (KeyValuePair<IEnumerator, double> routine in routines.Where(r => r.Value <= time).ToList())
			{
				routines.Remove(routine);
				StartCoroutine(routine.Key);
			}
		}

		internal static void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext())
			{
				WaitForSeconds wait = routine.Current as WaitForSeconds;
				routines.Add(new KeyValuePair<IEnumerator, double>(routine, time + (wait == null ? 0 : wait.seconds)));
			}
		}

		internal static void Remove(GameObject obj)
		{
			objects.Remove(obj);

			foreach (Transform child in obj.transform.children)
			{
				Remove(child.gameObject);
			}
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
		}

		static void Call(MonoBehaviour behaviour, string method)
		{
			MethodInfo found = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);

			if (found != null)
			{
				found.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}

	public class Animator : Component
	{
		Dictionary<string, bool> parameters = new Dictionary<string, bool>();

		public void SetTrigger(string name)
		{
			parameters[name] = true;
		}

		public void SetBool(string name, bool value)
		{
			parameters[name] = value;
		}

		public bool GetBool(string name)
		{
			return parameters.ContainsKey(name) && parameters[name];
		}
	}

	/// <summary>
	/// There is no sound device here: clips hold nothing and sources play nothing.
	/// </summary>
	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public AudioClip clip;

		public void PlayOneShot(AudioClip clip)
		{
		}
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Vector3
	{
	}

	public struct Quaternion
	{
	}

	public static class Time
	{
		public static float deltaTime;
	}

	public static class Random
	{
		static System.Random generator = new System.Random();

		/// <summary>
		/// A whole number from min up to, but not including, max.
		/// </summary>
		public static int Range(int min, int max)
		{
			return generator.Next(min, max);
		}
	}

	public static class Mathf
	{
		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}
}
