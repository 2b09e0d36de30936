// Stand-in for the Unity player's frame loop (the engine's native side): one call runs one frame.
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();

		// One frame: Start of new scripts, FixedUpdate, Update, Invoke timers, coroutines, LateUpdate,
		// end-of-frame coroutines, then the objects destroyed during the frame go.
		public static void RunFrame(float deltaTime = 1f / 60f)
		{
			Time.Advance(deltaTime);
			SceneManager.LoadPending();
			foreach (MonoBehaviour b in Live())
			{
				if (!b.started && b.isActiveAndEnabled)
				{
					b.started = true;
					Messages.Call(b, "Start");
				}
			}
			Send("FixedUpdate");
			ResumeCoroutines(FramePhase.Fixed);
			Send("Update");
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.owner.destroyed)
				{
					invokes.Remove(i);
				}
				else if (Time.time >= i.time && invokes.Remove(i))
				{
					Messages.Call(i.owner, i.methodName);
				}
			}
			ResumeCoroutines(FramePhase.Update);
			Send("LateUpdate");
			ResumeCoroutines(FramePhase.EndOfFrame);
			foreach (KeyValuePair<Object, float> pending in pendingDestroy.ToArray())
			{
				if (pending.Value <= Time.time)
				{
					pendingDestroy.Remove(pending);
					DestroyNow(pending.Key);
				}
			}
		}

		// The pointer put down on the object (its collider) in the next frame, as a finger touches it.
		public static void Press(GameObject target)
		{
			Input.pressed = target.GetComponent<Collider>() ?? target.AddComponent<BoxCollider>();
			Input.pressFrame = Time.frameCount + 1;
		}

		// The pointer moved along x, as a finger drags.
		public static void Move(float dx)
		{
			Input.position.x += dx;
		}

		// The pointer let go in the next frame, as a lifted finger ends a touch or a swipe.
		public static void Release()
		{
			Input.pressed = null;
			Input.releaseFrame = Time.frameCount + 1;
		}

		// A prefab for the host to build: a tree outside the scene (its scripts get no messages, Find does not
		// see it, a scene load keeps it) that Instantiate copies into the scene.
		public static GameObject CreatePrefab(string name)
		{
			GameObject prefab = new GameObject(name);
			prefab.isPrefab = true;
			return prefab;
		}

		// An object of the scene as the host builds it: it stands for whatever the scene's object holds, so
		// GetComponent finds (makes) any component that the code asks it for.
		public static GameObject CreatePlaceholder(string name, bool prefab = false)
		{
			GameObject go = prefab ? CreatePrefab(name) : new GameObject(name);
			go.isPlaceholder = true;
			return go;
		}

		// A prefab that Resources.Load finds under the path, as one built into the player's resources.
		public static void AddResource(string path, GameObject prefab)
		{
			Resources.prefabs[path] = prefab;
		}

		// Sets a script's serialized references as a scene file does. Each public field of a GameObject or
		// Component type that is still empty points at the scene's script of that type where the script's own
		// parents hold one or a root object of the scene named after it does, else at a new child named after the field, a
		// placeholder holding a component of that type whose references are set the same way; an empty
		// array or list of them gets `count` such children. A null string becomes "" and a null array of
		// other items an empty one, as the serializer leaves them.
		public static void SetReferences(Component script, int count = 3)
		{
			for (Type type = script.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)))
					{
						continue;
					}
					object value = f.GetValue(script);
					Type element = f.FieldType.IsArray ? f.FieldType.GetElementType() :
						f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) ? f.FieldType.GetGenericArguments()[0] : null;
					if (f.FieldType == typeof(string) && value == null)
					{
						f.SetValue(script, string.Empty);
					}
					else if (IsReference(f.FieldType) && (value == null || value is Object o && o == null))
					{
						f.SetValue(script, Reference(script, f.Name, f.FieldType));
					}
					else if (element != null && IsReference(element) && (value == null || ((IList)value).Count == 0))
					{
						IList list = f.FieldType.IsArray ? Array.CreateInstance(element, count) : (IList)Activator.CreateInstance(f.FieldType);
						for (int i = 0; i < count; i++)
						{
							object item = Reference(script, f.Name + i, element);
							if (f.FieldType.IsArray)
							{
								list[i] = item;
							}
							else
							{
								list.Add(item);
							}
						}
						f.SetValue(script, list);
					}
					else if (f.FieldType.IsArray && value == null)
					{
						f.SetValue(script, Array.CreateInstance(element, 0));
					}
				}
			}
		}

		static bool IsReference(Type type)
		{
			return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(MonoBehaviour);
		}

		static object Reference(Component owner, string name, Type type)
		{
			if (typeof(MonoBehaviour).IsAssignableFrom(type))
			{
				for (Transform t = owner.transform; t != null; t = t.parent)
				{
					MonoBehaviour own = t.GetComponents<MonoBehaviour>().FirstOrDefault(type.IsInstanceOfType);
					if (own != null)
					{
						return own;
					}
				}
				Object root = AllObjects(type, true).FirstOrDefault(c => c.name == type.Name && ((Component)c).transform.parent == null && !((Component)c).gameObject.isPrefab);
				if (root != null)
				{
					return root;
				}
			}
			GameObject child = CreatePlaceholder(name);
			child.transform.SetParent(owner.transform, false);
			if (type == typeof(GameObject))
			{
				return child;
			}
			return type == typeof(Transform) ? child.transform : child.GetComponent(type);
		}

		// Sends OnApplicationQuit to the scripts and saves PlayerPrefs, as the player does on quit.
		public static void Quit()
		{
			foreach (MonoBehaviour b in Live())
			{
				Messages.Call(b, "OnApplicationQuit");
			}
			PlayerPrefs.Save();
		}

		// Destroys every object and clears time, scene and timers (for tests).
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			Time.Reset();
			SceneManager.Reset();
			PlayerPrefs.Reload();
			Social.Active = null;
			Purchasing.StandardPurchasingModule.TestApprovePurchases(false);
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour b in Live())
			{
				if (b.started && b.isActiveAndEnabled)
				{
					Messages.Call(b, message);
				}
			}
		}

		static List<MonoBehaviour> Live()
		{
			return AllObjects(typeof(MonoBehaviour), false).Cast<MonoBehaviour>().ToList();
		}

		static void ResumeCoroutines(FramePhase phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.Ready(phase))
				{
					c.Run(phase);
				}
			}
		}

		internal static IEnumerable<Object> AllObjects(Type type, bool includeInactive)
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !includeInactive && !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					yield return go;
				}
				foreach (Component c in go.components.ToArray())
				{
					if (!c.destroyed && type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float time)
		{
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, time));
		}

		// Destroys at once: OnDisable and OnDestroy of the scripts, then the object leaves the tree.
		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy)
				{
					go.Deactivate();
				}
				foreach (Transform child in go.transform.children.ToArray())
				{
					DestroyNow(child.gameObject);
				}
				foreach (Component c in go.components.ToArray())
				{
					DestroyComponent(c);
				}
				go.destroyed = true;
				go.transform.parent = null;
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				if (!(c is Transform))
				{
					c.Deactivated();
					DestroyComponent(c);
					c.gameObject.components.Remove(c);
				}
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour b)
			{
				b.StopRoutines();
				invokes.RemoveAll(i => i.owner == b);
				if (b.awoken)
				{
					Messages.Call(b, "OnDestroy");
				}
			}
			c.destroyed = true;
		}
	}
}
