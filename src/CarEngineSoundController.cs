/*
 * Drives two looping engine sounds and a one-shot shift sound from fields that other code writes,
 * namely RPM, maxRPM, throttle and the shift and turbo flags. Start creates three child
 * AudioSources, or deactivates the object when sound is off so FixedUpdate never runs. Each
 * FixedUpdate then recomputes volume and pitch from RPM/maxRPM and throttle, and consumes the
 * shift flags.
 */
using UnityEngine;
using CyroNor.TunerLife;

public class CarEngineSoundController : MonoBehaviour
{
	public AudioClip engineThrottle;
	public AudioClip engineNoThrottle;
	public AudioClip shiftTrigger;

	public float engineThrottleVolume = 0.35f;
	public float engineThrottlePitchFactor = 1f;
	public float engineNoThrottleVolume = 0.35f;
	public float engineNoThrottlePitchFactor = 1f;
	public float shiftTriggerVolume = 1.0f;
	public float throttle = 1.0f;
	public float RPM;
	public float maxRPM;

	private AudioSource engineThrottleSource;
	private AudioSource engineNoThrottleSource;
	private AudioSource shiftTriggerSource;

	public bool Turbo;
	public AudioSource TurboSound;

	public bool shiftTriggered;
	public bool turboTriggered;

	private float volumeFactor;
	private int i;
	private int k;

	/// <summary>
	/// Each source gets its own child object at the parent's origin. Looping sources start at
	/// volume 0, so they stay silent until FixedUpdate sets a real volume.
	/// </summary>
	private AudioSource CreateAudioSource(AudioClip clip, bool loop, bool playImmediately)
	{
		GameObject gameObject = new GameObject("audio");
		gameObject.transform.parent = transform;
		gameObject.transform.localPosition = Vector3.zero;
		AudioSource audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.playOnAwake = false;

		if (loop)
		{
			audioSource.volume = 0;
			audioSource.loop = true;
		}
		else
		{
			audioSource.loop = false;
		}

		if (playImmediately)
		{
			audioSource.Play();
		}

		return audioSource;
	}



	void Start()
	{
		if (!MainApp.sound)
		{
			this.gameObject.SetActive(false);
			return;
		}

		engineThrottleSource = CreateAudioSource(engineThrottle, true, true);
		engineNoThrottleSource = CreateAudioSource(engineNoThrottle, true, true);
		shiftTriggerSource = CreateAudioSource(shiftTrigger, false, false);
		shiftTriggerSource.volume = shiftTriggerVolume;
	}

	void FixedUpdate()
	{
		// In the editor the shift volume is applied again every step, so inspector changes take
		// effect while playing.
		if (Application.isEditor && shiftTriggerSource != null)
		{
			shiftTriggerSource.volume = shiftTriggerVolume;
		}

		// Fraction of the rev range. RPM 3000 of 6000 gives 0.5, which with a pitch factor of 1
		// gives a pitch of 1.0 below.
		float rpmFactor = RPM / maxRPM;

		// Throttle is clamped into [0, 1] and written back to the public field.
		if (throttle < 0f)
		{
			throttle = 0;
		}
		else if (throttle > 1f)
		{
			throttle = 1;
		}

		// No throttle noises

		engineNoThrottleSource.volume = Mathf.Clamp01((1 - throttle) * engineNoThrottleVolume * rpmFactor);
		// The no-throttle volume set just above fades out as throttle rises. Throttle 0.25, volume
		// 0.35 and rpmFactor 0.5 give 0.75 × 0.35 × 0.5 ≈ 0.131.
		engineNoThrottleSource.pitch = 0.5f + engineNoThrottlePitchFactor * rpmFactor;

		if (!engineNoThrottleSource.isPlaying)
		{
			engineNoThrottleSource.Play();
		}

		// High throttle noises

		engineThrottleSource.volume = Mathf.Clamp01(throttle * engineThrottleVolume * rpmFactor + engineThrottleVolume * 0.2f * rpmFactor);
		// The throttle volume above adds a fixed 20% share, so it stays audible at zero throttle.
		// With the same numbers it gives 0.25 × 0.35 × 0.5 + 0.35 × 0.2 × 0.5 ≈ 0.079.
		engineThrottleSource.pitch = 0.5f + engineThrottlePitchFactor * rpmFactor;

		if (!engineThrottleSource.isPlaying)
		{
			engineThrottleSource.Play();
		}

		// Shift turbo

		if (shiftTriggered)
		{
			// shiftTriggered works as a one-step request. The shift sound plays once, and the
			// turbo sound plays too if turboTriggered is also set. Both flags are cleared below,
			// so each fires again only when set anew.
			shiftTriggerSource.PlayOneShot(shiftTrigger);

			if (turboTriggered)
			{
				if (Turbo && TurboSound != null && !TurboSound.isPlaying && MainApp.sound)
				{
					TurboSound.Play();
				}
			}

			shiftTriggered = false;
			turboTriggered = false;
		}
	}
}
