// Stand-in for the Unity engine's camera, GL, Graphics, physics, animator and audio (UnityEngine.dll): nothing is drawn or heard, calls keep their state.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }

		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled); }
		}

		public Rect pixelRect
		{
			get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
		}

		public void Render()
		{
		}

		// An orthographic view: the screen's height spans twice orthographicSize world units.
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(position), transform.rotation * new Vector3(0f, 0f, 1f));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unit = 2f * orthographicSize / Screen.height;
			return transform.position + transform.rotation * new Vector3((position.x - Screen.width / 2f) * unit, (position.y - Screen.height / 2f) * unit, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float unit = 2f * orthographicSize / Screen.height;
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(p.x / unit + Screen.width / 2f, p.y / unit + Screen.height / 2f, p.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = WorldToScreenPoint(position);
			return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
		}
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat = null)
		{
		}
	}

	public struct Ray
	{
		public Vector3 origin, direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}

	// No colliders are simulated: a ray hits nothing but the pressed object, when its layer is asked for.
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit { collider = Input.pressed };
			return Input.pressed != null && (layerMask & 1 << Input.pressed.gameObject.layer) != 0;
		}
	}

	// Runs no animation: keeps the parameters and the state it was told to play.
	public class Animator : Behaviour
	{
		readonly Dictionary<int, bool> parameters = new Dictionary<int, bool>();
		string state;

		public static int StringToHash(string name)
		{
			int hash = 0;
			foreach (char c in name)
			{
				hash = hash * 31 + c;
			}
			return hash;
		}

		public void SetTrigger(int id)
		{
			parameters[id] = true;
		}

		public void ResetTrigger(int id)
		{
			parameters[id] = false;
		}

		public void SetBool(int id, bool value)
		{
			parameters[id] = value;
		}

		public void Play(string stateName, int layer, float normalizedTime)
		{
			state = stateName;
		}
	}

	public class AudioListener : Behaviour
	{
	}

	public class Renderer : Component
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

	public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

	// A clip holds the bytes its download brought; it is ready when the download is done.
	public class AudioClip : Object
	{
		internal WWW source;

		public AudioDataLoadState loadState
		{
			get { return source == null ? AudioDataLoadState.Unloaded : !source.isDone ? AudioDataLoadState.Loading : source.error == null ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed; }
		}

		public bool isReadyToPlay
		{
			get { return loadState == AudioDataLoadState.Loaded; }
		}
	}

	// Plays nothing: the source only keeps its clip and whether it is playing.
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = clip != null;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void PlayOneShot(AudioClip clip)
		{
			isPlaying = clip != null;
		}
	}
}

namespace UnityEngine.UI
{
	// The Unity UI package is named by a using directive only; the game draws with NGUI.
	public class Image : Behaviour
	{
	}
}
