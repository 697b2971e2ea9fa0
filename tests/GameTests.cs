using UnityEngine;
using Xunit;

// One class, so that the tests share the stand-in engine's one scene in turn.
public class GameTests {
	private readonly User theUser;

	public GameTests() {
		foreach (var go in Object.FindObjectsOfType<GameObject>()) {
			Object.Destroy(go);
		}
		PlayerPrefs.DeleteAll();
		var doozyUI = new GameObject("DoozyUI");
		doozyUI.AddComponent<Canvas>();
		doozyUI.AddComponent<RectTransform>();
		new GameObject("Boot").AddComponent<Toolbox>();
		theUser = Singleton<Toolbox>.Shared.User;
	}

	[Fact]
	public void PayToPlayWithTicketPaysOneAndFinishes() {
		var button = new GameObject("LevelButton").AddComponent<PlayMakerFSM>();
		theUser.PayToPlay(button);
		Assert.Equal(4, theUser.playTickets);
		Assert.NotNull(GameObject.Find("TicketFly(Clone)").transform.parent);
		Assert.Contains("PaymentFinished", button.events);
	}
}
