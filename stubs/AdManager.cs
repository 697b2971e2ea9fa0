// Stand-in for the ad network: no ads are served here; it logs and keeps what was asked of it.
using UnityEngine;

public class AdManager {
	public bool initialized;
	public bool rewardedVideoRequested;

	public void Initialize() {
		Debug.Log("[AdManager] Initialize");
		initialized = true;
	}

	public void RequestRewardedVideo() {
		Debug.Log("[AdManager] Request rewarded video");
		rewardedVideoRequested = true;
	}
}
