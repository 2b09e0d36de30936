/*
 * Holds one recorded engine sample as a normal and an under-load AudioSource. Its setters turn
 * volume, load and RPM into those sources' volume, mute and pitch.
 */
using UnityEngine;

namespace CyroNor.TunerLife
{
	public class CarEngineSoundSample : MonoBehaviour
	{
		public AudioSource mSoundNormal;
		public AudioSource mSoundLoad;
		public int mBaseRPM; // rpm for which the sample was recorded

		protected float mLoad = 0f;
		private float mVolume = 0.15f;
		private float mRpm;
		
		public float load
		{
			get {
				return mLoad;
			}

			set {
				mLoad = value;

				if (mLoad < 0)
				{
					mLoad = 0;
				}
				else if (mLoad > 1)
				{
					mLoad = 1;
				}
			}
		}

		public float volume
		{
			get {
				return mVolume;
			}

			set {
				// NaN leaves the stored volume unchanged, but the sources are still refreshed from
				// it below.
				if(!float.IsNaN(value))
				{
					if (value < 0)
					{
						mVolume = 0;
					}
					else if (value > 1)
					{
						mVolume = 1;
					}
					else
					{
						mVolume = value;
					}
				}
				
				if (mSoundNormal != null)
				{
					// Volume is split between the two sources by load: volume 0.5 with load 0.3
					// gives 0.35 normal and 0.15 loaded. A volume of 0 mutes both instead.
					if (mVolume > 0)
					{
						mSoundNormal.mute = false;
						mSoundNormal.volume = mVolume * (1f - mLoad);
					}
					else
					{
						mSoundNormal.mute = true;
					}
				}

				if (mSoundLoad != null)
				{
					if (mVolume > 0)
					{
						mSoundLoad.mute = false;
						mSoundLoad.volume = mVolume * mLoad;
					}
					else
					{
						mSoundLoad.mute = true;
					}
				}
			}
		}

		public float rpm
		{
			get {
				return mRpm;
			}

			set {
				mRpm = value;

				if (mBaseRPM > 0)
				{
					// Sets playback speed relative to the recording: RPM 3000 on a 2000 RPM sample
					// gives pitch 1.5. A base RPM of 0 or less leaves pitch untouched.
					float pitch = value / (float)mBaseRPM;

					if (mSoundNormal != null)
					{
						mSoundNormal.pitch = pitch;
					}

					if (mSoundLoad != null)
					{
						mSoundLoad.pitch = pitch;
					}
				}
			}
		}

		// Use this for initialization
		void Start()
		{
		}
	}
}
