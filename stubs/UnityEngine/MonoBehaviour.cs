// Stand-in for the Unity engine's MonoBehaviour (UnityEngine.dll): script messages by reflection, Invoke and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		internal override void Deactivated()
		{
			base.Deactivated();
			StopRoutines();
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			EngineLoop.coroutines.Add(c);
			c.Run();
			return c;
		}

		public void StopAllCoroutines()
		{
			StopRoutines();
		}

		// Deactivation and destruction end the object's coroutines and timers.
		internal void StopRoutines()
		{
			EngineLoop.coroutines.Where(c => c.owner == this).ToList().ForEach(c => c.Stop());
		}

		public void Invoke(string methodName, float time)
		{
			EngineLoop.invokes.Add(new Invocation { owner = this, methodName = methodName, time = Time.time + time });
		}
	}

	class Invocation
	{
		public MonoBehaviour owner;
		public string methodName;
		public float time;
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	// The parts of a frame where waiting coroutines go on.
	enum FramePhase { Fixed, Update, EndOfFrame }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitFor;
		int waitFrame;
		FramePhase waitPhase;
		float waitTime;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			EngineLoop.coroutines.Remove(this);
		}

		internal bool Ready(FramePhase phase)
		{
			if (done || Time.frameCount == waitFrame && phase <= waitPhase)
			{
				return false;
			}
			switch (waitFor)
			{
				case WaitForEndOfFrame _:
					return phase == FramePhase.EndOfFrame;
				case WaitForFixedUpdate _:
					return phase == FramePhase.Fixed;
				case WaitForSeconds w:
					return phase == FramePhase.Update && Time.time >= waitTime + w.seconds;
				case IAsync a:
					return phase == FramePhase.Update && a.isDone;
				case Coroutine c:
					return phase == FramePhase.Update && c.done;
				default:
					return phase == FramePhase.Update;
			}
		}

		// Runs the routine (and the routines it yields) up to its next wait.
		internal void Run(FramePhase phase = FramePhase.Update)
		{
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					return;
				}
				if (!moved)
				{
					stack.Pop();
					if (stack.Count == 0)
					{
						Stop();
					}
					continue;
				}
				if (top.Current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				waitFor = top.Current;
				waitFrame = Time.frameCount;
				waitPhase = phase;
				waitTime = Time.time;
				return;
			}
		}
	}

	// Something a coroutine can wait for until it is done (a WWW, an AsyncOperation).
	interface IAsync
	{
		bool isDone { get; }
	}

	// Calls script messages by name, of any access level, as Unity does; a script's exception is logged.
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		public static MethodInfo Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
			}
			cache[(type, name)] = found;
			return found;
		}

		// Returns whether the component has the method.
		public static bool Call(Component c, string name, object arg = null)
		{
			MethodInfo m = c is MonoBehaviour ? Find(c.GetType(), name) : null;
			if (m == null)
			{
				return false;
			}
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				args = new[] { arg == null && p.IsValueType ? Activator.CreateInstance(p) : arg };
			}
			try
			{
				object result = m.Invoke(c, args);
				// Only a Start that returns IEnumerator is run as a coroutine in this stub; Unity
				// also does so for messages such as OnCollisionEnter.
				if (result is IEnumerator routine && name == "Start")
				{
					((MonoBehaviour)c).StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return true;
		}

		public static bool Send(GameObject go, string name, object arg)
		{
			if (!go.activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				received |= !c.destroyed && Call(c, name, arg);
			}
			return received;
		}
	}
}
