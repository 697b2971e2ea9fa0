/*
 * Keeps per-session choices in TempData, rewarded-video and premium-entry history in UserBehavior,
 * and a content subscription plus a play-ticket wallet in User. User and UserBehavior each save
 * themselves as one JSON string in PlayerPrefs, writing DateTime values as tick counts.
 * RestoreUser should run before saved state is relied on: it loads the user record, then the
 * behavior record, and only then initializes the ad manager. User reads and writes difficulty,
 * assist mode and the free-level flag through the TempData held by the shared Toolbox. Changes
 * that alter ticket display are announced to PlayMaker state machines with the PlayTicketsUpdate
 * broadcast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using System.Security.Cryptography;
using System.Linq;
using System.Security;

/// <summary>
/// Session state reached through the shared Toolbox. selectedDiff, assistMode and freeLevelPlayed
/// are also written into the user record and read back by User.RestoreUser, while the other fields
/// live only in memory.
/// </summary>
public class TempData {
	public Difficulty selectedDiff = Difficulty.One;
	public LevelPropertiesBase selectedLevel;
	public bool assistMode = true;
	public bool finishedCurrentWorld;
	public int lastUnlockedLevel = -1;
	public bool firstAdventureLoad = true;
	public FocusLevelInfo focusLevel;
    public bool freeLevelPlayed;
}

public class UserBehavior : ScriptableObject {
    /// <summary>
    /// UTC times of watched rewarded videos, oldest first, kept to at most seven entries by
    /// OnRewardVideo.
    /// </summary>
    private List<DateTime> theVideoWatchTimes;
    private bool theHasEnteredPremiumContentFlag;

    public UserBehavior() {
        theVideoWatchTimes = new List<DateTime>();
    }

    /// <summary>
    /// Counts the kept watch times that fall within the last 24 hours and needs three or more. For
    /// example, watches 25, 10, 2 and 1 hours ago give a count of 3, so this returns true.
    /// </summary>
    public bool watchedMultipleVideosRecently {
        get {
            DateTime refTime = DateTime.UtcNow.AddDays(-1);
            int numVideos = 0;
            foreach (DateTime dt in theVideoWatchTimes) {
                if (dt > refTime) {
                    numVideos++;
                }
            }
            return numVideos >= 3;
        }
    }

    public bool HasEnteredPremiumContentBefore {
        get { return theHasEnteredPremiumContentFlag; }
    }

    public void OnRewardVideo() {
        theVideoWatchTimes.Add(DateTime.UtcNow);
        // Once an eighth time is added, the oldest is dropped, so the list never holds more than
        // seven entries, which is still enough for the three-in-a-day check.
        if (theVideoWatchTimes.Count > 7) {
            theVideoWatchTimes.RemoveAt(0);
        }

        Store();
    }

    public void OnEnteredPremiumContent() {
        theHasEnteredPremiumContentFlag = true;

        Store();
    }

    /// <summary>
    /// Reads back what Store wrote. A missing or unparsable pref comes back as a JSON null, and the
    /// in-memory defaults stay. An empty vids string also keeps the current list, because splitting
    /// it would give one empty token that cannot be parsed.
    /// </summary>
    public void Restore() {
        var data = Util.StringToJSON(PlayerPrefs.GetString("STORED_BEHAVIOR"));
        if (!data.IsNull) {
            if (data["vids"].Value.Length > 0) {
                // Each comma-separated token is a tick count that is turned back into a DateTime.
                theVideoWatchTimes = new List<string>(data["vids"].Value.Split(','))
                    .ConvertAll(s => new DateTime(long.Parse(s)));
            }
            theHasEnteredPremiumContentFlag = data["prem"].AsBool;
        }
    }

    private void Store() {
        var data = new JSONObject();
        data.Add("vids", new JSONString(String.Join(",", theVideoWatchTimes.ConvertAll(dt => dt.Ticks.ToString()).ToArray())));
        data.Add("prem", new JSONBool(theHasEnteredPremiumContentFlag));

        // JSONToString returns null when serialization fails, so an empty string is saved instead
        // of null.
        PlayerPrefs.SetString("STORED_BEHAVIOR", Util.JSONToString(data) ?? String.Empty);
    }

    private void Log() {
        Debug.Log("vids: " + String.Join(",", theVideoWatchTimes.ConvertAll(dt => dt.ToString()).ToArray()));
        Debug.Log("prem: " + theHasEnteredPremiumContentFlag);
    }
}

/// <summary>
/// Holds the player's subscription state, play-ticket wallet and behavior record. Other code
/// reaches it as Singleton&lt;Toolbox&gt;.Shared.User.
/// </summary>
public class User : MonoBehaviour {
    private DateTime theContentSubStartTime;
    private DateTime theLastServerValidationTime;
    /// <summary>
    /// Deadline of the one-day grace period started by UnsubscribeContent. DateTime.MinValue means
    /// that no grace period is running.
    /// </summary>
    private DateTime theUnsubscribeGracePeriodTime;
    private ContentSubscriptionState theContentSubState;
    private Wallet thePlayTickets;
    private UserBehavior theBehavior;

    public BaseGame activeGame;
    
    /// <summary>
    /// Sets the defaults that RestoreUser later overwrites: no subscription, zero start and
    /// validation times, and a wallet given five tickets.
    /// </summary>
    private void Awake() {
        theContentSubState = ContentSubscriptionState.None;
        // SubscribeContent treats a start time of zero ticks as never having subscribed.
        theContentSubStartTime = new DateTime(0);
        theLastServerValidationTime = new DateTime(0);
        thePlayTickets = new Wallet();
        thePlayTickets.Add(5);
        theBehavior = new UserBehavior();
	}

    public bool displayFullUI {
        get {
            return !Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent;
        }
    }

    /// <summary>
    /// The locally restored state and the server-confirmed state both count as subscribed. None and
    /// Unsubscribed do not.
    /// </summary>
    public bool hasContentSubscription {
        get { return theContentSubState == ContentSubscriptionState.ClientVerified || theContentSubState == ContentSubscriptionState.ServerVerified; }
    }

    public DateTime lastServerValidationTime {
        get { return theLastServerValidationTime; }
        set { theLastServerValidationTime = value; }
    }

    public int playTickets {
        // While the player is subscribed, -1 is reported in place of the wallet balance, and the
        // balance itself is left untouched.
        get { return hasContentSubscription ? -1 : thePlayTickets.balance; }
    }

    public UserBehavior behavior {
        get { return theBehavior; }
    }

    public DateTime contentSubscriptionStartTime {
        get { return theContentSubStartTime; }
    }

    /// <summary>
    /// With no saved record, the defaults are written at once so that a record exists. A saved
    /// subscription comes back only as ClientVerified and never as ServerVerified, so the server
    /// has to confirm it again.
    /// </summary>
    public void RestoreUser() {
        var data = Util.StringToJSON(PlayerPrefs.GetString("STORED_USER_DATA"));
        if (!data.IsNull) {
            theContentSubState = data["hasContentSubFlag"].AsBool ? ContentSubscriptionState.ClientVerified : ContentSubscriptionState.None;
            theContentSubStartTime = new DateTime(long.Parse(data["contentSubStartTime"].Value));
            theLastServerValidationTime = new DateTime(long.Parse(data["lastServerValidationTime"].Value));
            theUnsubscribeGracePeriodTime = new DateTime(long.Parse(data["unsubscribeGracePeriodTime"].Value));
            // When the wallet entry is absent or not a string, the five-ticket wallet from Awake
            // stays in place.
            if (data["playTickets"].IsString) {
                thePlayTickets = JsonUtility.FromJson<Wallet>(data["playTickets"].Value);
            }
            Singleton<Toolbox>.Shared.TempData.selectedDiff = (Difficulty)data["lastDiff"].AsInt;
            Singleton<Toolbox>.Shared.TempData.assistMode = data["assistMode"].AsBool;
            Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = data["freeLevelPlayed"].AsBool;
        } else {
            StoreUser();
        }

        theBehavior.Restore();

        // Ads are initialized only after the user and behavior state have been loaded.
        Singleton<Toolbox>.Shared.AdManager.Initialize();
    }

    /// <summary>
    /// Called after the game receives subscription validation response from the server.
    /// See info on the following for error codes:
    /// https://docs.unity3d.com/Manual/UnityIAPAppleConfiguration.html
    /// </summary>
    /// <param name="responseCode">Apple code returned by Unity IAP</param>
    public void OnServerValidatedContentSubscription(int responseCode) {
        // The attempt time is recorded in local time whatever the result. Code 0 upgrades the
        // state to ServerVerified, and every code is then handed to the error handler, which
        // ignores 0.
        theLastServerValidationTime = DateTime.Now;

        if (responseCode == 0) {
            theContentSubState = ContentSubscriptionState.ServerVerified;
        }

        OnHandleServerContentSubscriptionError(responseCode);
    }

    public void OnHandleServerContentSubscriptionError(int responseCode) {
        
        if (responseCode != 0) {
            Debug.Log("[User] Server validation responded with error #" + responseCode);

            // Only codes 1, 10 and 11 revoke access. They do so at once, forcing
            // UnsubscribeContent past its grace period. Other non-zero codes are only logged.
            switch (responseCode) {
                case 1:
                case 10:
                case 11:
                    // Remove client content access.
                    Singleton<Toolbox>.Shared.User.UnsubscribeContent(true);
                    break;
            }
        }
    }

    /// <summary>
    /// Reports a lapsed subscription once: the first call resets Unsubscribed to None, so later
    /// calls return false and the alert with its shop button appears only one time.
    /// </summary>
    public bool DidSubscriptionExpire() {
        if (theContentSubState == ContentSubscriptionState.Unsubscribed) {
            theContentSubState = ContentSubscriptionState.None;

            Util.ShowAlert("popup_sub_expired_title".Localized(), "popup_sub_expired_body".Localized(), new[] {
                "popup_shop_title".Localized()
            }, new UnityAction[] {
                () => {
                    DoozyUI.UIManager.ShowNotification("UINotification/ShopPrefab", -1);
                }
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// Does nothing when the player is already subscribed. Otherwise it keeps the first start time
    /// across resubscriptions, cancels any running grace period, broadcasts and saves.
    /// </summary>
    public void SubscribeContent() {
        if (!hasContentSubscription) {
            Debug.Log("[User] Valid subscription, allowed to enter paid content.");

            // In case this is the first time we are subscribing, we take note of when the subscription started.
            if (theContentSubStartTime.Ticks == 0) {
                theContentSubStartTime = DateTime.UtcNow;
            }

            theUnsubscribeGracePeriodTime = DateTime.MinValue;

            theContentSubState = ContentSubscriptionState.ClientVerified;

            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");

            StoreUser();
        }
    }

    /// <summary>
    /// The first call while subscribed starts a one-day grace period. A later call after the
    /// deadline, or any forced call, sets Unsubscribed and requests a rewarded video. For example,
    /// a first call at noon sets the deadline to noon the next day, and a call at 1 pm the next day
    /// then unsubscribes.
    /// </summary>
    public void UnsubscribeContent(bool aForceFromServerFlag = false) {
        if (hasContentSubscription) {

            var gracePeriodTime = theUnsubscribeGracePeriodTime;

            if (theUnsubscribeGracePeriodTime == DateTime.MinValue) {
                gracePeriodTime = DateTime.Now.AddDays(1);
                theUnsubscribeGracePeriodTime = gracePeriodTime;
            }

            if (aForceFromServerFlag || DateTime.Now > gracePeriodTime) {
                Debug.Log("[User] Subscription expired or invalid.");

                theUnsubscribeGracePeriodTime = DateTime.MinValue;

                theContentSubState = ContentSubscriptionState.Unsubscribed;

                PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");

                Singleton<Toolbox>.Shared.AdManager.RequestRewardedVideo();
            }
        }
    }

    /// <summary>
    /// True while the subscription is known only from local state and has not been confirmed by the
    /// server.
    /// </summary>
    public bool ShouldManualRestoreSubscription() {
        if (theContentSubState == ContentSubscriptionState.ClientVerified) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Free content shows only its localized title. Paid content fills the content_title entry with
    /// the localized title and the year. The result is empty when no content is active.
    /// </summary>
    public string GetContentTitle() {
        var c = Singleton<Toolbox>.Shared.ContentManager.Active;
        if (c != null) {
            if (c.isFreeContent) {
                return c.title.Localized();
            }
            return "content_title".Localized(c.title.Localized(), c.year.ToString());
        }
        return String.Empty;
    }

    public string GetPreviewTitle() {
        return "preview_title".Localized();
    }

    public void PrepareLevel() {
        Singleton<Toolbox>.Shared.TempData.selectedLevel.Prepare();
    }

    public LevelPropertiesBase GetActiveLevelProperties() {
        return Singleton<Toolbox>.Shared.TempData.selectedLevel;
    }

    /// <summary>
    /// Chooses the prefab under Resources by game type and instantiates it at the origin. It falls
    /// back to "Game" when no level is selected or the type is neither Memory nor TimeAttack.
    /// </summary>
    public GameObject GetActiveLevel() {
        string level = "Game";
        var properties = GetActiveLevelProperties();
        if (properties != null) {
            switch (properties.gameType) {
                case LevelPropertiesBase.GameType.Memory: level = "GameMemory"; break;
                case LevelPropertiesBase.GameType.TimeAttack: level = "GameTimeAttack"; break;
                default: level = "Game"; break;
            }
        }
        return Instantiate(Resources.Load(level), Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
    }

    /// <summary>
    /// Subscribers play without paying. Otherwise the wallet decides: a successful payment is saved
    /// and broadcast, and a failed one changes nothing here.
    /// </summary>
    public bool PayPlayTicket(int amount) {
        if (hasContentSubscription) {
            return true;
        }
        if (thePlayTickets.Pay(amount)) {
            StoreUser();

            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");

            return true;
        }
        return false;
    }

    /// <summary>
    /// When withGUIUpdate is false, both broadcasts are skipped but the new balance is still saved.
    /// </summary>
    public void AddPlayTicket(int amount, bool withGUIUpdate=true) {
        thePlayTickets.Add(amount);

        StoreUser();

        if (withGUIUpdate) {
            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
            PlayMakerFSM.BroadcastEvent("PlayTicketsAdded"); // triggers floating numbers
        }
    }

    /// <summary>
    /// Answers the calling state machine with PaymentFinished or PaymentAborted. Subscribers finish
    /// at once. On success, the TicketFly effect is spawned under the DoozyUI object, and
    /// PaymentFinished follows one second later.
    /// </summary>
    public void PayToPlay(PlayMakerFSM sender) {
        // Cleared first, so that a refund can only apply to a ticket charged in this call.
        Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = false;
        if (Singleton<Toolbox>.Shared.User.hasContentSubscription) {
            sender.SendEvent("PaymentFinished");
        } else {
            // Free content with no tickets is let through without paying. For example, free
            // content with 3 tickets pays one, leaves 2 and is marked refundable, while paid
            // content with 0 tickets aborts and raises PlayTicketsAlert.
            bool isFreeContentButOutOfTickets = (Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && Singleton<Toolbox>.Shared.User.playTickets == 0);
            if (isFreeContentButOutOfTickets || Singleton<Toolbox>.Shared.User.PayPlayTicket(1)) {
                if(!isFreeContentButOutOfTickets && Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent) {
                    Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = true;
                }
                Instantiate(Resources.Load<GameObject>("TicketFly"), GameObject.Find("DoozyUI").transform);
                Singleton<Toolbox>.Shared.DelayedCallUnscaled(1f, () => {
                    sender.SendEvent("PaymentFinished");
                });
            } else {
                sender.SendEvent("PaymentAborted");
                PlayMakerFSM.BroadcastEvent("PlayTicketsAlert");
            }
        }

        // Saves in every branch, which also persists the reset or newly set freeLevelPlayed flag.
        StoreUser();
    }

    /// <summary>
    /// Returns the ticket that PayToPlay charged for free content. Because the flag is cleared
    /// before the ticket is added, each payment can be refunded at most once.
    /// </summary>
    public void RefundFreeTicket() {
        if (Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && Singleton<Toolbox>.Shared.TempData.freeLevelPlayed) {
            Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = false;
            AddPlayTicket(1);
        }
    }

    public void StoreUser() {
        PlayerPrefs.SetString("STORED_USER_DATA", Util.JSONToString(GetAsJSON()) ?? String.Empty);
    }

    /// <summary>
    /// Builds the record that RestoreUser reads, so the keys must match there. The subscription is
    /// saved as a plain flag, which is why it comes back only as client-verified. Times are tick
    /// counts stored as strings, and the wallet is nested as a JsonUtility string.
    /// </summary>
    public JSONObject GetAsJSON() {
        JSONObject data = new JSONObject();
        data.Add("hasContentSubFlag", new JSONBool(hasContentSubscription));
        data.Add("contentSubStartTime", new JSONString(theContentSubStartTime.Ticks.ToString()));
        data.Add("lastServerValidationTime", new JSONString(theLastServerValidationTime.Ticks.ToString()));
        data.Add("unsubscribeGracePeriodTime", new JSONString(theUnsubscribeGracePeriodTime.Ticks.ToString()));
        data.Add("lastDiff", new JSONNumber((int)Singleton<Toolbox>.Shared.TempData.selectedDiff));
        data.Add("assistMode", new JSONBool(Singleton<Toolbox>.Shared.TempData.assistMode));
        data.Add("playTickets", new JSONString(JsonUtility.ToJson(thePlayTickets)));
        data.Add("freeLevelPlayed", new JSONBool(Singleton<Toolbox>.Shared.TempData.freeLevelPlayed));
        return data;
    }
}
