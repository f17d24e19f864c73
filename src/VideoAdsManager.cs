/*
 * Runs watch-to-earn rewarded videos through HeyzapAds incentivized ads. init starts the SDK,
 * registers the display listener and fetches one ad. IsVideoAvailable gates on the feature flag,
 * the daily watch limit and tutorial completion, and fetches again once after each finished video.
 * PlayVideo clears the state flags, keeps the caller's callback and shows the ad. Display events
 * arrive in any order; once both a hide and a result are seen, Wrapup restores audio, grants the
 * reward on success, clears the flags and reports the result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

public class VideoAdsManager : MonoBehaviour {		
	public Dictionary<string,object> RuntimeSettings;
	public int WatchesPerPeriod = 1;
	public int WatchesPerPeriodPayer = 1;
	
	public List<IVideoAdProvider> Providers;
	public IVideoAdProvider ProviderWithAd;
	public VideoFinished Callback;
	public int WatchToEarnGrant = 0;
	public double WatchToEarnTimer = 0;
	public int WatchesThisPeriod = 0;
	/// <summary>
	/// False after each Wrapup, so the next availability check starts a new fetch.
	/// </summary>
	private bool hasFetched = false;
	private bool wasSuccessful = false;
	/// <summary>
	/// endCallback marks that a result event arrived and hideRequested that a hide arrived; Wrapup
	/// needs both.
	/// </summary>
	private bool endCallback = false;
	private bool hideRequested = false;
	public delegate void VideoFinished(bool success);
	public GameObject GO; 
		
	public VideoAdsManager()
	{
	}
	
	public void init()
	{
		if(GameConstants.ENABLE_W2E)
		{
			HeyzapAds.start("HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
			HZIncentivizedAd.setDisplayListener(HandleVideoStateChanged);
			hasFetched = true;
			HZIncentivizedAd.fetch("default");
		}
	}
	
	/// <summary>
	/// Missing keys keep earlier values, starting at 1, 1 and 0. Without a payer key the payer
	/// limit copies the general one: W2EWatchesPerPeriod 3 alone gives 3 for both.
	/// </summary>
	public void LoadRuntimeSettings(Dictionary<string,object> liveGameSettings)
	{
		RuntimeSettings = liveGameSettings;
		if(RuntimeSettings.ContainsKey("W2EWatchesPerPeriod"))
		{
			WatchesPerPeriod = Convert.ToInt32(RuntimeSettings["W2EWatchesPerPeriod"]);
		}
		if(RuntimeSettings.ContainsKey("W2EWatchesPerPeriodPayer"))
		{
			WatchesPerPeriodPayer = Convert.ToInt32(RuntimeSettings["W2EWatchesPerPeriodPayer"]);
		}
		else 
		{
			WatchesPerPeriodPayer = WatchesPerPeriod;
		}
		if(RuntimeSettings.ContainsKey("W2EWatchToEarnGrant"))
		{
			WatchToEarnGrant = Convert.ToInt32(RuntimeSettings["W2EWatchToEarnGrant"]);
		}
	}
	
	
	public void HandleVideoStateChanged(string adState, string adTag) {
		if(adState.Equals("audio_starting"))
		{			
			// Sets the playlist volume and silences ambience while the ad plays audio.
			MasterAudio.PlaylistMasterVolume = SoundManager.MUSIC_VOLUME;
			ServiceLocator.SoundManager.DisableAmbience();
		}
		if(adState.Equals("hide"))
		{
			hideRequested = true;
		}
		if(adState.Equals("incentivized_result_complete"))
		{
			wasSuccessful = true;
			endCallback = true;
		}
		if(adState.Equals("incentivized_result_incomplete"))
		{
			endCallback = true;
			wasSuccessful = false;
		}
		
		// Runs once both halves have arrived, e.g. hide, then complete: the hide alone waits, and
		// the complete triggers Wrapup.
		if(hideRequested && endCallback)
		{
			Wrapup();
		}
	}
	
	private void Wrapup()
	{
		ServiceLocator.SoundManager.MusicLevelChanged();
		// Ambience comes back only when the music level setting is 1.
		if(PlayerPreferences.MusicLevel == 1)
		{
			ServiceLocator.SoundManager.EnableAmbience();
		}
				
		if(wasSuccessful)
		{
			// Flags are cleared before the callback runs, so the callback may start another video.
			ExecuteReward();	
			this.hasFetched = false;
			wasSuccessful = false;
			endCallback = false;
			hideRequested = false;
			Callback(true);
		}
		else
		{
			this.hasFetched = false;
			wasSuccessful = false;
			endCallback = false;
			hideRequested = false;
			Callback(false);
		}
	}
	
	public void ExecuteReward()
	{
		WatchToEarnTransaction w2e = new WatchToEarnTransaction();
		// Queues the server transaction, then applies the grant locally, records the purchase
		// stat, plays sounds and shows the flyup.
		w2e.queue();
		
		Grant grant = new Grant();
		grant.GrantType = "ResourceGrant";		
		grant.EntityTemplateId = "e_resource_premium";
		grant.Value = WatchToEarnGrant;
		grant.Source = "W2E";
		grant.SourceId = "Grant";
		ServiceLocator.Rewards.DoGrant(grant, null);
		ServiceLocator.Stats.Purchase("e_resource_premium","w2e",1,WatchToEarnGrant,"w2e");
		ServiceLocator.SoundManager.PlayClip("GM_buy_chest_open_premium_01");
		ServiceLocator.SoundManager.PlayClip("GM_collect_generic_item_01");
		ServiceLocator.UIManager.ShowResourceFlyup("e_resource_premium",WatchToEarnGrant);
		// This daily counter is what AtWatchLimit compares against the limit.
		GameState.Player.IncDailyCounterValue("W2E_WATCHES",1);

	}
	
	public bool IsVideoAvailable()
	{
		if(!GameConstants.ENABLE_W2E)
			return false;
		if(AtWatchLimit)
			return false;
		if(!IsEligible)
			return false;
		if(!hasFetched)
		{
			hasFetched = true;
			HZIncentivizedAd.fetch("default");
		}
		return HZIncentivizedAd.isAvailable("default");
	}
	
	public void PlayVideo(VideoFinished callback)
	{
		ServiceLocator.Stats.Count("w2e","play");
		wasSuccessful = false;
		endCallback = false;
		hideRequested = false;
		Callback = callback;
		HZIncentivizedAd.show("default");
	}
	
	public void OnVideoFinished (bool success)
	{
		// Unpauses the audio listener and forwards the result to the stored callback when one is
		// set.
		ServiceLocator.Stats.Count("w2e","complete");
		AudioListener.pause = false;
		if (Callback != null)
		{
		  Callback(success);
		}
	}
		
		
	public bool IsEligible
	{
		get
		{
			if(!GameState.Player.HasCompletedFTUE)
				return false;
			return true;
		}		
	}
	
	public bool AtWatchLimit
	{
		get
		{
			int watches = (int)GameState.Player.GetDailyCounterValue("W2E_WATCHES");
			// Any spend in the last 7 days makes the payer limit apply. With 2 and 5 as limits, a
			// player who spent and has 3 watches is under the limit of 5.
			double spend = GameState.Player.getSpendInLastXDays(7);
			int watchLimit = WatchesPerPeriod;
			if(spend > 0)
			{
				watchLimit = WatchesPerPeriodPayer;
			}
			if(watches>=watchLimit)
				return true;
			return false;
		}
	}		
}
