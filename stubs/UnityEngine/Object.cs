// Stand-in for the Unity engine's Object (UnityEngine.dll): names, Destroy, Instantiate, FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		string objectName;

		public string name
		{
			get { return this is Component c && c.owner != null ? c.owner.name : objectName; }
			set
			{
				if (this is Component c && c.owner != null)
				{
					c.owner.name = value;
				}
				else
				{
					objectName = value;
				}
			}
		}

		// A destroyed object prints as "null", as in Unity.
		public override string ToString()
		{
			return destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public override bool Equals(object o)
		{
			return o is Object other ? this == other : o == null && destroyed;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj != null)
			{
				EngineLoop.ScheduleDestroy(obj, Time.time + t);
			}
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			if (obj != null)
			{
				EngineLoop.DestroyNow(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if (go != null)
			{
				// A child GameObject marks its root to be kept here, whereas Unity warns that
				// DontDestroyOnLoad only works for root GameObjects and keeps nothing.
				go.transform.root.gameObject.keepOnLoad = true;
			}
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original);
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}

		// The array is of the type asked for, as Unity's is, so callers may cast it.
		public static Object[] FindObjectsOfType(Type type)
		{
			Object[] found = EngineLoop.AllObjects(type, false).ToArray();
			Object[] typed = (Object[])Array.CreateInstance(type, found.Length);
			Array.Copy(found, typed, found.Length);
			return typed;
		}
	}

	// Instantiate: copies a GameObject tree with its components' serialized fields; references to
	// objects inside the copied tree point at their copies.
	static class Cloner
	{
		public static Object Clone(Object original)
		{
			// Objects other than GameObjects and Components throw InvalidCastException here,
			// whereas Unity's Instantiate copies them too.
			GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, map);
			copy.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
			{
				if (pair.Key is MonoBehaviour)
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			if (copy.activeInHierarchy)
			{
				copy.Activate();
			}
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			copy.activeSelfFlag = source.activeSelf;
			copy.isPlaceholder = source.isPlaceholder;
			copy.layer = source.layer;
			Transform t = copy.transform, s = source.transform;
			map[s] = t;
			t.localPosition = s.localPosition;
			t.localRotation = s.localRotation;
			t.localScale = s.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform)
				{
					continue;
				}
				// Components that are not MonoBehaviours start fresh with only their enabled state
				// copied, whereas Unity copies all their properties.
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b)
				{
					((Behaviour)cc).enabledFlag = b.enabled;
				}
				copy.Attach(cc);
				map[c] = cc;
			}
			foreach (Transform child in s.children)
			{
				CopyTree(child.gameObject, map).transform.SetParent(t, false);
			}
			return copy;
		}

		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type type = from.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
			{
				foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Private fields marked [SerializeField] stay at their defaults here, whereas
					// Unity copies them.
					if (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
					{
						object value = f.GetValue(from);
						// The serializer never leaves a field of a [Serializable] class null.
						if (value == null && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
						{
							value = Activator.CreateInstance(f.FieldType, true);
						}
						f.SetValue(to, Remap(value, map));
					}
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : o;
			}
			if (value is Array array)
			{
				Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					result.SetValue(Remap(array.GetValue(i), map), i);
				}
				return result;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				IList result = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					result.Add(Remap(item, map));
				}
				return result;
			}
			// A value of a [Serializable] class comes back as the same instance, shared by the
			// original and the copy, whereas Unity gives the copy its own.
			return value;
		}
	}
}
