/*
 * Holds the game's shared services. Awake returns early unless this instance is Shared after base
 * Awake. Otherwise it builds temp data, localization, content and ads, adds the User and Vibration
 * components, and restores the user last. DelayedCallUnscaled calls back after a delay in real
 * time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Toolbox : Singleton<Toolbox> {
	public TempData TempData { get; private set; }
	public LocaManager LocaManager { get; private set; }
	public ContentManager ContentManager { get; private set; }
	public AdManager AdManager { get; private set; }
	public User User { get; private set; }

	protected override void Awake() {
		base.Awake();
		if (Shared != this) {
			return;
		}
		TempData = new TempData();
		LocaManager = new LocaManager();
		ContentManager = new ContentManager();
		AdManager = new AdManager();
		User = gameObject.AddComponent<User>();
		gameObject.AddComponent<Vibration>();
		User.RestoreUser();
	}

	public void DelayedCallUnscaled(float aDelay, UnityAction aCall) {
		StartCoroutine(DelayedCall(aDelay, aCall));
	}

	private IEnumerator DelayedCall(float aDelay, UnityAction aCall) {
		yield return new WaitForSecondsRealtime(aDelay);
		aCall();
	}
}
