/*
 * Declares the contracts for loading one player's statistics. The loader returns a pending result
 * whose payload exposes session, purchase, spending and churn figures for that player.
 */
namespace Com.Google.Android.Gms.Games.Stats
{
	public interface PlayerStats
	{
		float getAverageSessionLength();
		
		float getChurnProbability();
		
		int getDaysSinceLastPlayed();
		
		int getNumberOfPurchases();
		
		int getNumberOfSessions();
		
		float getSessionPercentile();
		
		float getSpendPercentile();
		
		float getSpendProbability();
	}
	
	public interface Stats
	{
		/// <summary>
		/// The forceReload flag is passed through unchanged. The pending result is typed on
		/// Stats_LoadPlayerStatsResultObject, which is a different type from the
		/// Stats_LoadPlayerStatsResult interface declared below.
		/// </summary>
		Com.Google.Android.Gms.Common.Api.PendingResult<Com.Google.Android.Gms.Games.Stats.Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient apiClient, bool forceReload);
	}
	
	public interface Stats_LoadPlayerStatsResult : Com.Google.Android.Gms.Common.Api.Result
	{
		Com.Google.Android.Gms.Games.Stats.PlayerStats getPlayerStats();
	}
}
