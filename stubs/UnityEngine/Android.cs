// Stand-in for the Unity engine's Android Java bridge (UnityEngine.dll): there is no Java device, a call returns its type's default.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		// A Java object result stands as a fresh bridge object, so chained calls go on; other results are defaults.
		static T Result<T>()
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject() : default(T);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Result<T>();
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Result<T>();
		}

		public T GetStatic<T>(string fieldName)
		{
			return Result<T>();
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
		}
	}
}
