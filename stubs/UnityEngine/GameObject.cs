// Stand-in for the Unity engine's GameObject, Component and Behaviour (UnityEngine.dll): the object tree and active flags.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		internal readonly Type type;

		public RequireComponent(Type requiredComponent)
		{
			type = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool keepOnLoad;
		internal bool isPrefab;
		// Made by EngineLoop.SetReferences: it stands for whatever the scene's object holds.
		internal bool isPlaceholder;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
			EngineLoop.objects.Add(this);
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// This stub takes any number as a layer, while Unity accepts only 0 to 31 and logs an
		/// error for any other.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transform.parent;
				return !destroyed && activeSelfFlag && (parent == null ? !isPrefab : parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			// A destroyed object is passed over silently here, while Unity throws a
			// MissingReferenceException when code uses one.
			if (value == activeSelfFlag || destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			if (!was && activeInHierarchy)
			{
				Activate();
			}
			else if (was && !activeInHierarchy)
			{
				Deactivate();
			}
		}

		// Awake and OnEnable of every component in the (now active) tree.
		internal void Activate()
		{
			foreach (Component c in components.ToArray())
			{
				if (activeInHierarchy)
				{
					c.Activated();
				}
			}
			foreach (Transform child in transform.children.ToArray())
			{
				if (child.gameObject.activeSelf && activeInHierarchy)
				{
					child.gameObject.Activate();
				}
			}
		}

		internal void Deactivate()
		{
			foreach (Component c in components.ToArray())
			{
				c.Deactivated();
			}
			foreach (Transform child in transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					child.gameObject.Deactivate();
				}
			}
		}

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// A type that is abstract or not a Component throws here, while Unity logs an error and
		/// returns null.
		/// </summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.type) == null)
				{
					AddComponent(required.type);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (activeInHierarchy)
			{
				c.Activated();
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		// A placeholder makes the component asked for, its references set, as the scene's object would hold it.
		internal Component GetComponent(Type type)
		{
			Component found = components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
			if (found == null && isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
			{
				found = (Component)Activator.CreateInstance(type, true);
				Attach(found);
				EngineLoop.SetReferences(found);
				if (activeInHierarchy)
				{
					found.Activated();
				}
			}
			return found;
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		// A placeholder with none in its tree makes one, as for GetComponent.
		public T GetComponentInChildren<T>()
		{
			T found = GetComponentsInChildren<T>().FirstOrDefault();
			return found == null && isPlaceholder ? GetComponent<T>() : found;
		}

		// The components of the active objects of this tree.
		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		void Collect<T>(List<T> found)
		{
			if (activeInHierarchy)
			{
				found.AddRange(GetComponents<T>());
				foreach (Transform child in transform.children)
				{
					child.gameObject.Collect(found);
				}
			}
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		// An active object by name, or by path ("Root/Child", "/Root/Child") from a root object.
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in EngineLoop.objects.ToArray())
			{
				if (go.name != parts[0] || !go.activeInHierarchy || (parts.Length > 1 || name.StartsWith("/")) && go.transform.parent != null)
				{
					continue;
				}
				Transform t = parts.Length > 1 ? go.transform.Find(string.Join("/", parts.Skip(1))) : go.transform;
				if (t != null && t.gameObject.activeInHierarchy)
				{
					return t.gameObject;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		internal virtual void Activated()
		{
		}

		internal virtual void Deactivated()
		{
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return owner.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner.GetComponentsInChildren<T>();
		}

		/// <summary>
		/// This stub has no overload that passes a value with the message, unlike Unity's
		/// Component.SendMessage.
		/// </summary>
		public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			owner.SendMessage(methodName, null, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		internal bool awoken;
		internal bool running;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (value == enabledFlag)
				{
					return;
				}
				enabledFlag = value;
				if (value && owner != null && owner.activeInHierarchy)
				{
					Activated();
				}
				else if (!value)
				{
					Stopped();
				}
			}
		}

		internal bool isActiveAndEnabled
		{
			get { return enabledFlag && owner != null && owner.activeInHierarchy; }
		}

		internal override void Activated()
		{
			if (!awoken)
			{
				awoken = true;
				Messages.Call(this, "Awake");
			}
			if (enabledFlag && !running && !destroyed && owner.activeInHierarchy)
			{
				running = true;
				Messages.Call(this, "OnEnable");
			}
		}

		internal override void Deactivated()
		{
			Stopped();
		}

		void Stopped()
		{
			if (running)
			{
				running = false;
				Messages.Call(this, "OnDisable");
			}
		}
	}
}
