using System;

namespace CyroNor.TunerLife.Net
{
	/// <summary>
	/// Championship tracks: the track list, a track race start and the track rewards.
	/// </summary>
	public partial class Race
	{
		private void OnTracksGet(ExpandoObject data)
		{
			if((string) data["errorCode"] == "ok")
				mServer.DispatchEvent(mServer.RaceTracksListReceived, data);
		}

		/// <summary>
		/// A started track marks the next race as a championship race on that track, with nitro
		/// off when the track forbids it.
		/// </summary>
		private void OnTrackStart(ExpandoObject data)
		{
			if((string) data["errorCode"] != "ok")
			{
				mServer.DispatchEvent(mServer.RaceTrackInitFailed, data);
				return;
			}
			championship_challenge = true;
			championship_trackID = Convert.ToInt32(data["trackID"]);
			championship_nitro_disabled = Convert.ToBoolean(data["nitroDisabled"]);
		}

		private void OnTrackReward(ExpandoObject data)
		{
			if(data.HasMember("medals"))
				championship_last_count_medal = Convert.ToInt32(data["medals"]);
			mServer.DispatchEvent(mServer.RaceTrackRewarded, data);
		}

		private void OnTrackIsKing(ExpandoObject data)
		{
			mServer.DispatchEvent(mServer.RaceTrackKingRewarded, data);
		}
	}
}
