/*
 * Static, process-wide race state: phase flags, player and opponent distance and motion values,
 * and player and opponent identity and social profiles, all readable from anywhere without an
 * instance. RaceTime derives elapsed seconds from Unity's clock.
 */
using UnityEngine;
using CyroNor.Social;

namespace CyroNor.TunerLife
{
	public class RaceState
	{
		public static float mDistanceLimit = 0;
		public static float mDistance = 0;
		public static float RaceTime
		{
			get
			{
				// This is only meaningful once mStartTime is set; after Reset it is 0, so this
				// returns Time.time itself, e.g. 42.5 when 42.5 seconds have passed since startup.
				return Time.time - mStartTime;
			}
		}
		public static float mStartTime;
		public static bool mRaceInitialized = false;
		public static bool mRaceReady = false;
		public static bool mRaceStarted = false;
		public static bool mRaceFinished = false;
		public static bool mRaceEnded = false;
		public static bool mRaceFullyEnded = false;
		
		public static bool mOpponentIsBot;
		public static float mOpponentDistance = 0;
		public static float mOpponentVisualDistance = 0;
		public static float mOpponentSpeed = 0;
		public static float mOpponentAcceleration = 0;
		public static float mOpponentAccelAccel = 0;
		
		public static string mPlayerName;
		public static string mOpponentName;
		public static string mOpponentPage;
		public static string mPlayerPage;
		public static string mOpponentNetworkID;
		public static SocialUserProfile mPlayerNetworkData;
		public static SocialUserProfile mOpponentNetworkData;
		
		/// <summary>
		/// Clears timing, distance, phase flags and opponent motion, but keeps mDistanceLimit,
		/// mOpponentIsBot, names, pages and network data, so those carry over between races until
		/// overwritten.
		/// </summary>
		public static void Reset()
		{
			mStartTime = 0;
			mDistance = 0;
			mRaceInitialized = false;
			mRaceReady = false;
			mRaceStarted = false;
			mRaceFinished = false;
			mRaceEnded = false;
			mRaceFullyEnded = false;
			
			mOpponentDistance = 0;
			mOpponentVisualDistance = 0;
			mOpponentSpeed = 0;
			mOpponentAcceleration = 0;
			mOpponentAccelAccel = 0;
		}
	}
}
