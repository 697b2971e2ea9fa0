/*
 * Tests the game's services against the stub engine. xUnit builds the class anew for each test.
 * The constructor clears the scene and PlayerPrefs, rebuilds the DoozyUI canvas and boots a
 * Toolbox, so every test starts from a first boot with five tickets and the first content active.
 * Most tests drive the User and check its balance, the events its state machines receive, or the
 * popups cloned under DoozyUI. The rest check Util helpers, localization, JSON, the stub's camera
 * arithmetic and vibration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// One class, so that the tests share the stand-in engine's one scene in turn.
public class GameTests {
	private readonly User theUser;

	/// <summary>
	/// A level that records whether PrepareLevel reached its Prepare.
	/// </summary>
	private class Level : LevelPropertiesBase {
		public bool prepared;

		public override void Prepare() {
			prepared = true;
		}
	}

	public GameTests() {
		foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>()) {
			UnityEngine.Object.Destroy(go);
		}
		PlayerPrefs.DeleteAll();
		var doozyUI = new GameObject("DoozyUI");
		doozyUI.AddComponent<Canvas>();
		// Added after the Canvas, the RectTransform takes the Transform's slot in the stub, so
		// transform and GetComponent<RectTransform> both reach it.
		doozyUI.AddComponent<RectTransform>();
		theUser = Boot();
	}

	private static User Boot() {
		// A live Toolbox would keep its place and get the new one destroyed, as
		// SecondToolboxIsDestroyed expects. So it goes first, and the new one's Awake restores the
		// user from the stored prefs.
		if (Singleton<Toolbox>.Shared != null) {
			UnityEngine.Object.Destroy(Singleton<Toolbox>.Shared.gameObject);
		}
		new GameObject("Boot").AddComponent<Toolbox>();
		return Singleton<Toolbox>.Shared.User;
	}

	[Fact]
	public void FirstBootStoresDefaultsAndStartsAds() {
		// The wallet is stored as its own JSON text inside the stored user, so Value is the
		// serialized Wallet with the default balance of 5.
		var stored = Util.StringToJSON(PlayerPrefs.GetString("STORED_USER_DATA"));
		Assert.Equal("{\"balance\":5}", stored["playTickets"].Value);
		Assert.False(stored["hasContentSubFlag"].AsBool);
		Assert.True(Singleton<Toolbox>.Shared.AdManager.initialized);
	}

	[Fact]
	public void NextBootRestoresStoredUser() {
		var data = Singleton<Toolbox>.Shared.TempData;
		data.selectedDiff = Difficulty.Three;
		data.assistMode = false;
		data.freeLevelPlayed = true;
		// Tickets go from 5 to 7. The next Boot must bring them back from PlayerPrefs, along with
		// the subscription start and the TempData choices.
		theUser.AddPlayTicket(2);
		theUser.SubscribeContent();
		var user = Boot();
		// The new Toolbox builds a new TempData, so it is fetched again.
		data = Singleton<Toolbox>.Shared.TempData;
		Assert.Equal((Difficulty.Three, false, true), (data.selectedDiff, data.assistMode, data.freeLevelPlayed));
		Assert.True(user.ShouldManualRestoreSubscription());
		Assert.Equal(theUser.contentSubscriptionStartTime, user.contentSubscriptionStartTime);
		// Once the forced unsubscribe ends the subscription, playTickets shows the restored 5 + 2
		// = 7 again.
		user.UnsubscribeContent(true);
		Assert.Equal(7, user.playTickets);
	}

	[Fact]
	public void PayPlayTicketPaysOnlyWhatTheBalanceCovers() {
		// 6 exceeds the balance of 5 and is refused without touching it; 5 then empties it.
		Assert.False(theUser.PayPlayTicket(6));
		Assert.True(theUser.PayPlayTicket(5));
		Assert.Equal(0, theUser.playTickets);
	}

	[Fact]
	public void AddPlayTicketBroadcastsUnlessToldNot() {
		var hud = new GameObject("Hud").AddComponent<PlayMakerFSM>();
		// Adding 1 without broadcasting leaves the Hud machine with no events. Adding 2 broadcasts
		// the update and the added event, for 5 + 1 + 2 = 8.
		theUser.AddPlayTicket(1, false);
		Assert.Empty(hud.events);
		theUser.AddPlayTicket(2);
		Assert.Equal(new[] { "PlayTicketsUpdate", "PlayTicketsAdded" }, hud.events);
		Assert.Equal(8, theUser.playTickets);
	}

	[Fact]
	public void PayToPlayWithTicketPaysOneAndFinishesAndRefundsAFreeLevelOnce() {
		var button = new GameObject("LevelButton").AddComponent<PlayMakerFSM>();
		// One ticket pays for the level (5 to 4), and the TicketFly clone lands under DoozyUI. The
		// button gets the update event, then the finish event.
		theUser.PayToPlay(button);
		Assert.Equal(4, theUser.playTickets);
		Assert.Equal("DoozyUI", GameObject.Find("TicketFly(Clone)").transform.parent.name);
		Assert.Equal(new[] { "PlayTicketsUpdate", "PaymentFinished" }, button.events);
		// Only the first refund counts, so the balance returns to 5, not 6.
		theUser.RefundFreeTicket();
		theUser.RefundFreeTicket();
		Assert.Equal(5, theUser.playTickets);
	}

	[Fact]
	public void PayToPlayWithSubscriptionTakesNoTicket() {
		// While subscribed, the button gets no PlayTicketsUpdate, and the stored wallet still
		// holds 5.
		theUser.SubscribeContent();
		var button = new GameObject("LevelButton").AddComponent<PlayMakerFSM>();
		theUser.PayToPlay(button);
		Assert.Equal(new[] { "PaymentFinished" }, button.events);
		Assert.Equal("{\"balance\":5}", theUser.GetAsJSON()["playTickets"].Value);
	}

	[Fact]
	public void PayToPlayOutOfTicketsPlaysFreeContentOnly() {
		// At 0 tickets the first content still plays and freeLevelPlayed stays false. Once
		// contents[1] is active, the same button gets PaymentAborted and PlayTicketsAlert.
		theUser.PayPlayTicket(5);
		var button = new GameObject("LevelButton").AddComponent<PlayMakerFSM>();
		theUser.PayToPlay(button);
		Assert.False(Singleton<Toolbox>.Shared.TempData.freeLevelPlayed);
		var contents = Singleton<Toolbox>.Shared.ContentManager;
		contents.Active = contents.contents[1];
		theUser.PayToPlay(button);
		Assert.Equal(new[] { "PaymentFinished", "PaymentAborted", "PlayTicketsAlert" }, button.events);
	}

	[Fact]
	public void SubscribeSetsTheStartTimeOnce() {
		theUser.SubscribeContent();
		var start = theUser.contentSubscriptionStartTime;
		// While subscribed, playTickets reads -1 instead of the balance.
		Assert.Equal(-1, theUser.playTickets);
		theUser.UnsubscribeContent(true);
		// After 20 ms a new start time would differ, so an equal one shows that the first start
		// was kept.
		Thread.Sleep(20);
		theUser.SubscribeContent();
		Assert.True(theUser.hasContentSubscription);
		Assert.Equal(start, theUser.contentSubscriptionStartTime);
	}

	[Fact]
	public void UnsubscribeKeepsADayOfGraceUnlessForced() {
		theUser.SubscribeContent();
		// Unsubscribing without force keeps the subscription and requests no video; forced, it
		// ends the subscription and requests a rewarded video.
		theUser.UnsubscribeContent();
		Assert.True(theUser.hasContentSubscription);
		Assert.False(Singleton<Toolbox>.Shared.AdManager.rewardedVideoRequested);
		theUser.UnsubscribeContent(true);
		Assert.False(theUser.hasContentSubscription);
		Assert.True(Singleton<Toolbox>.Shared.AdManager.rewardedVideoRequested);
	}

	[Fact]
	public void ServerValidationVerifiesEndsOrKeepsBySubscriptionCode() {
		// Code 0 verifies the subscription, turns off the manual-restore prompt and stamps a
		// validation time in the last minute. Code 5 keeps the subscription. Codes 1, 10 and 11
		// each end a fresh one.
		theUser.OnServerValidatedContentSubscription(0);
		Assert.True(theUser.hasContentSubscription);
		Assert.False(theUser.ShouldManualRestoreSubscription());
		Assert.True(theUser.lastServerValidationTime > DateTime.Now.AddMinutes(-1));
		theUser.OnServerValidatedContentSubscription(5);
		Assert.True(theUser.hasContentSubscription);
		foreach (var code in new[] { 1, 10, 11 }) {
			theUser.SubscribeContent();
			theUser.OnServerValidatedContentSubscription(code);
			Assert.False(theUser.hasContentSubscription);
		}
	}

	[Fact]
	public void ExpiredSubscriptionAlertsOnceAndItsButtonOpensTheShop() {
		// Expiry is reported only after a subscription ends, and only once.
		Assert.False(theUser.DidSubscriptionExpire());
		theUser.SubscribeContent();
		theUser.UnsubscribeContent(true);
		Assert.True(theUser.DidSubscriptionExpire());
		Assert.False(theUser.DidSubscriptionExpire());
		// The first reported expiry showed this alert. Its added Button destroys it, which removes
		// it from the scene, and then opens the shop.
		var alert = GameObject.Find("AlertPrefab(Clone)").transform;
		Assert.Equal("popup_sub_expired_title".Localized(), alert.FindChildren("Title")[0].GetComponent<TextMeshProUGUI>().text);
		alert.FindChildren("Button")[0].GetComponent<Button>().onClick.Invoke();
		Assert.Null(GameObject.Find("AlertPrefab(Clone)"));
		Assert.NotNull(GameObject.Find("ShopPrefab(Clone)"));
	}

	[Fact]
	public void ContentAndPreviewTitles() {
		// The first content gives its plain title and a reduced UI; the second gives its own
		// title, the full UI and a preview title.
		Assert.Equal("Free Collection", theUser.GetContentTitle());
		Assert.False(theUser.displayFullUI);
		var contents = Singleton<Toolbox>.Shared.ContentManager;
		contents.Active = contents.contents[1];
		Assert.Equal("Monthly Collection 2026", theUser.GetContentTitle());
		Assert.True(theUser.displayFullUI);
		Assert.Equal("Preview", theUser.GetPreviewTitle());
	}

	[Fact]
	public void ActiveLevelFollowsTheSelectedLevelsGameType() {
		// Before a level is chosen, the active level is a clone of Game; Memory and TimeAttack
		// pick the prefabs named with their type.
		Assert.Equal("Game(Clone)", theUser.GetActiveLevel().name);
		var level = new Level { gameType = LevelPropertiesBase.GameType.Memory };
		Singleton<Toolbox>.Shared.TempData.selectedLevel = level;
		Assert.Equal("GameMemory(Clone)", theUser.GetActiveLevel().name);
		level.gameType = LevelPropertiesBase.GameType.TimeAttack;
		Assert.Equal("GameTimeAttack(Clone)", theUser.GetActiveLevel().name);
		theUser.PrepareLevel();
		Assert.True(level.prepared);
	}

	[Fact]
	public void RecentVideosAndPremiumEntrySurviveRestore() {
		// Two stored videos from two days ago plus two new ones leave the flag off, and a third
		// new one turns it on. The flag and the premium entry must both come back in a second
		// Restore.
		var old = DateTime.UtcNow.AddDays(-2).Ticks;
		PlayerPrefs.SetString("STORED_BEHAVIOR", "{\"vids\":\"" + old + "," + old + "\",\"prem\":false}");
		var behavior = new UserBehavior();
		behavior.Restore();
		behavior.OnRewardVideo();
		behavior.OnRewardVideo();
		Assert.False(behavior.watchedMultipleVideosRecently);
		behavior.OnRewardVideo();
		behavior.OnEnteredPremiumContent();
		var restored = new UserBehavior();
		restored.Restore();
		Assert.True(restored.watchedMultipleVideosRecently);
		Assert.True(restored.HasEnteredPremiumContentBefore);
	}

	[Fact]
	public void ShuffleKeepsTheItems() {
		var items = Enumerable.Range(0, 20).ToList();
		items.Shuffle();
		Assert.Equal(Enumerable.Range(0, 20), items.OrderBy(i => i));
	}

	[Fact]
	public void WorldToCanvasLooksThroughTheCameraOfTheAnchorsLayer() {
		// Neither camera is tagged MainCamera. Under the stub's arithmetic, 910 is 1000 − 100 +
		// 10: the camera at x 100 gives the screen point and the one at x 10 gives the canvas
		// point. On the UI layer both offsets are 10 and cancel to 1000.
		new GameObject("UI Camera").AddComponent<Camera>().transform.position = new Vector3 { x = 10 };
		new GameObject("Game Camera").AddComponent<Camera>().transform.position = new Vector3 { x = 100 };
		var canvas = GameObject.Find("DoozyUI").GetComponent<Canvas>();
		var anchor = new GameObject("Anchor");
		anchor.transform.position = new Vector3 { x = 1000 };
		Assert.Equal(910, canvas.WorldToCanvas(anchor).x);
		anchor.layer = LayerMask.NameToLayer("UI");
		Assert.Equal(1000, canvas.WorldToCanvas(anchor).x);
	}

	[Fact]
	public void LocalizedFormatsArgumentsAndFallsBackToTheKey() {
		// The text for content_title, formatted with a and b, gives "a b"; no_such_key has no text
		// and comes back as itself.
		Assert.Equal("a b", "content_title".Localized("a", "b"));
		Assert.Equal("no_such_key", "no_such_key".Localized());
	}

	[Fact]
	public void SetTMPComponentTextAndColorOnUIAndWorldTexts() {
		var ui = new GameObject("UI");
		var uiText = ui.AddComponent<TextMeshProUGUI>();
		var world = new GameObject("World");
		var worldText = world.AddComponent<TextMeshPro>();
		ui.SetTMPComponentText("a");
		ui.SetTMPComponentColor(Color.red);
		world.SetTMPComponentText("b");
		world.SetTMPComponentColor(Color.green);
		Assert.Equal(("a", Color.red, "b", Color.green), (uiText.text, uiText.color, worldText.text, worldText.color));
		// The stub's Debug.LogError writes to Console.Error, so swapping it captures the error
		// logged for an object with no text component.
		var errors = new StringWriter();
		var stderr = Console.Error;
		Console.SetError(errors);
		new GameObject("Empty").SetTMPComponentText("c");
		Console.SetError(stderr);
		Assert.StartsWith("[Util] Could not find", errors.ToString());
	}

	[Fact]
	public void FindChildrenFindsNestedMatchesButNotInsideAMatch() {
		// Root holds Middle, which holds the deep X, and it holds the near X, which holds another
		// X. The expected result lists deep then near, and skips the X inside near because the
		// search does not look inside a match.
		var root = new GameObject("Root").transform;
		var middle = new GameObject("Middle").transform;
		var deep = new GameObject("X").transform;
		var near = new GameObject("X").transform;
		middle.SetParent(root);
		deep.SetParent(middle);
		near.SetParent(root);
		new GameObject("X").transform.SetParent(near);
		Assert.Equal(new[] { deep, near }, root.FindChildren("X"));
		Assert.Equal("two", Difficulty.Two.GetNameForEvent());
	}

	[Fact]
	public void SecondToolboxIsDestroyed() {
		// The surviving Toolbox is named "(singleton) Toolbox". The second one is flagged
		// destroyed, so it equals null through the stub's == override, yet its GameObject is still
		// reachable and named Destroyed.
		var first = Singleton<Toolbox>.Shared;
		var second = new GameObject("Boot").AddComponent<Toolbox>();
		Assert.Same(first, Singleton<Toolbox>.Shared);
		Assert.Equal("(singleton) Toolbox", first.name);
		Assert.True(second == null);
		Assert.Equal("Destroyed", second.gameObject.name);
	}

	[Fact]
	public void ShowAlertButtonsRunTheirCallbackAndClose() {
		var calls = new List<string>();
		// AlertPopup closes before running a button's callback, so close is recorded before ok.
		// The destroyed popup leaves the scene, so no notification remains.
		Util.ShowAlert("T", "B", new[] { "OK" }, new UnityAction[] { () => calls.Add("ok") }, () => calls.Add("close"));
		var alert = Util.GetTopNotification();
		Assert.Equal("B", alert.FindChildren("Body")[0].GetComponent<TextMeshProUGUI>().text);
		var button = alert.FindChildren("Button")[0];
		Assert.Equal("OK", button.GetComponent<TextMeshProUGUI>().text);
		button.GetComponent<Button>().onClick.Invoke();
		Assert.Equal(new[] { "close", "ok" }, calls);
		Assert.False(Util.IsShowingNotification());
		// With no buttons, only the CloseButton closes the alert and runs the close callback.
		Util.ShowAlert("T", "B", aCloseCallback: () => calls.Add("closed"));
		Util.GetTopNotification().FindChildren("CloseButton")[0].GetComponent<Button>().onClick.Invoke();
		Assert.Equal("closed", calls.Last());
		Assert.False(Util.IsShowingNotification());
	}

	[Fact]
	public void ShowNoteColorsItsLabelAndTheNewestIsOnTop() {
		// The first note is found by name and should be green. The second should be on top and
		// red.
		Util.ShowNote("good", true);
		Util.ShowNote("bad", false);
		var first = GameObject.Find("QuickNotePrefab(Clone)").transform.FindChildren("Label")[0].GetComponent<TextMeshProUGUI>();
		var top = Util.GetTopNotification().FindChildren("Label")[0].GetComponent<TextMeshProUGUI>();
		Assert.Equal(("good", Color.green), (first.text, first.color));
		Assert.Equal(("bad", Color.red), (top.text, top.color));
	}

	[Fact]
	public void FormattedTimes() {
		// 62345 ms is 1 min 2.345 s, shown with or without milliseconds. In the short form, 5345
		// ms gives 5.34 and 3662000 ms (1 h 1 min 2 s) gives 01:01:02.
		Assert.Equal("01:02.345", Util.GetFormattedTime(62345, true));
		Assert.Equal("01:02", Util.GetFormattedTime(62345, false));
		Assert.Equal("5.34", Util.GetFormattedTimeShort(5345));
		Assert.Equal("01:02", Util.GetFormattedTimeShort(62345));
		Assert.Equal("01:01:02", Util.GetFormattedTimeShort(3662000));
	}

	[Fact]
	public void JsonRoundTripsAndMalformedTextGivesANullNode() {
		// The quote in the string must survive escaping and parsing. Malformed text must give a
		// null node rather than an exception.
		var data = new JSONObject();
		data.Add("s", new JSONString("a\"b"));
		data.Add("n", new JSONNumber(3));
		data.Add("b", new JSONBool(true));
		var back = Util.StringToJSON(Util.JSONToString(data));
		Assert.Equal(("a\"b", 3, true), (back["s"].Value, back["n"].AsInt, back["b"].AsBool));
		Assert.True(Util.StringToJSON("{oops").IsNull);
	}

	[Fact]
	public void RandomStringHasTheLengthAndAlphabet() {
		// 40 characters, each a lowercase letter or a digit.
		Assert.Matches("^[a-z0-9]{40}$", Util.GenerateRandomString(40));
	}

	[Fact]
	public void ScreenWidthInUnitsComesFromTheDoozyUICanvas() {
		// 1080 pixels at the stub canvas's fixed 100 pixels per unit make 10.8 units, and the
		// expected 5.4 is half of that. Without DoozyUI, the result should be 0.
		GameObject.Find("DoozyUI").GetComponent<RectTransform>().rect = new Rect { width = 1080 };
		Assert.Equal(5.4f, Util.GetScreenWidthInUnits());
		UnityEngine.Object.Destroy(GameObject.Find("DoozyUI"));
		Assert.Equal(0, Util.GetScreenWidthInUnits());
	}

	[Fact]
	public void DecryptReadsBackAesCbc() {
		// Aes.Create makes a random key and IV, and EncryptCbc pads with PKCS7 by default; Decrypt
		// must read the text back.
		using (var aes = Aes.Create()) {
			var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes("secret"), aes.IV);
			Assert.Equal("secret", Util.Decrypt(encrypted, aes.Key, aes.IV));
		}
	}

	[Fact]
	public void IsValidSignRefusesAMismatchedSignature() {
		// A 256-byte signature that was not made over these bytes must be refused.
		Assert.False(Util.IsValidSign(Encoding.UTF8.GetBytes("receipt"), new byte[256]));
	}

	[Fact]
	public void ContentIdsDaysLeftAndVersions() {
		// Content ids are year and month as yyyyMM, shifted by whole months. The days left stay
		// between 1 and 30. "1.2.3" packs as 1 × 1000000 + 2 × 1000 + 3 = 1002003, and the
		// non-numeric part of "1.x.3" counts as 0.
		Assert.Equal(DateTime.Now.ToString("yyyyMM"), Util.GetContentIdFromDate());
		Assert.Equal(DateTime.Now.AddMonths(-1).ToString("yyyyMM"), Util.GetContentIdFromDate(-1));
		Assert.InRange(Util.GetDaysLeftInCurrentMonth(), 1, 30);
		Assert.Equal(1002003L, Util.VersionStringToLong("1.2.3"));
		Assert.Equal(1000003L, Util.VersionStringToLong("1.x.3"));
	}

	[Fact]
	public void VibrationReachesThePluginOncePerIntervalAndOnlyWhenEnabled() {
		// Light, right after Heavy, falls inside the interval and is dropped. The 60 ms wait lets
		// the interval pass, so Medium is dropped only because vibration is off, and that setting
		// is stored as 0.
		var vibration = Singleton<Toolbox>.Shared.GetComponent<Vibration>();
		var styles = com.quarorix.game.vibration.Vibration.styles;
		styles.Clear();
		vibration.Vibrate(Vibration.Heavy);
		vibration.Vibrate(Vibration.Light);
		Assert.Equal(new[] { Vibration.Heavy }, styles);
		vibration.SetEnabled(false);
		Thread.Sleep(60);
		vibration.Vibrate(Vibration.Medium);
		Assert.Equal(new[] { Vibration.Heavy }, styles);
		Assert.Equal(0, PlayerPrefs.GetInt("SETTING_VIBRATION_ENABLED", 1));
	}
}
