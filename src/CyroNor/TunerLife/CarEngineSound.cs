/*
 * Mixes recorded engine samples by crossfading between the two whose base RPMs bracket the current
 * RPM. Start gathers the CarEngineSoundSample components on the "EngineSoundSources" object. Each
 * Update then pushes volume, load and RPM into every sample, whose setters apply them to audio.
 */
using UnityEngine;
using CyroNor.TunerLife;

namespace CyroNor.TunerLife
{
	public class CarEngineSound : MonoBehaviour
	{

		public int RPM = 750;
		public float Load = 0.5f;

		private CarEngineSoundSample[] mSamples;
		private int mMinSampleRPM = 0;
		private int mMaxSampleRPM = 0;

		public bool Turbo;
		public AudioSource TurboSound;

		void Start()
		{
			GameObject sources = GameObject.Find("EngineSoundSources");
			if (sources != null)
			{
				mSamples = sources.GetComponents<CarEngineSoundSample>();

				if (mSamples != null)
				{
					foreach (CarEngineSoundSample s in mSamples)
					{
						// mMinSampleRPM begins at 0, so it stays 0 unless a base RPM is negative.
						if (s.mBaseRPM < mMinSampleRPM)
						{
							mMinSampleRPM = s.mBaseRPM;
						}

						if (s.mBaseRPM > mMaxSampleRPM)
						{
							mMaxSampleRPM = s.mBaseRPM;
						}
					}
				}
			}
		}

		void Update()
		{
			if (!MainApp.sound)
			{
				return;
			}

			int deltaMin = mMinSampleRPM;
			int deltaMax = mMaxSampleRPM;
			int count = mSamples.Length;

			// Example: with samples at 1000, 3000 and 5000 and RPM 2000, the bracket becomes
			// 1000..3000 and deltaRPM is 2000. Volumes come out 0.5, 0.5 and -0.5, and the sample
			// setter clamps the last to 0.
			for (int i = 0; i < count; i++)
			{
				CarEngineSoundSample sample = mSamples[i];
				if (!sample.enabled)
				{
					continue;
				}

				// find lower sample
				if (sample.mBaseRPM > deltaMin && sample.mBaseRPM <= RPM && sample.mBaseRPM < mMaxSampleRPM)
				{
					deltaMin = sample.mBaseRPM;
				}

				// find higher sample
				if (sample.mBaseRPM < deltaMax && sample.mBaseRPM > RPM)
				{
					deltaMax = sample.mBaseRPM;
				}
			}

			float deltaRPM = deltaMax - deltaMin;

			for (int i = 0; i < count; i++)
			{
				CarEngineSoundSample sample = mSamples[i];
				// Above the highest sample RPM every sample plays at full volume. Volume is set
				// before load, so the sample's volume setter splits it using the load stored on
				// the previous Update.
				sample.volume = RPM <= mMaxSampleRPM ? (1 - Mathf.Abs(sample.mBaseRPM - RPM) / deltaRPM) : 1;
				sample.load = Load;
				sample.rpm = RPM;
			}
		}

		/// <summary>
		/// Plays the turbo sound only when a turbo is fitted, a source is assigned, sound is on and
		/// it isn't already playing.
		/// </summary>
		public void BlowTurbo()
		{
			if (Turbo && TurboSound != null && !TurboSound.isPlaying && MainApp.sound)
			{
				TurboSound.Play();
			}
		}
	}
}
