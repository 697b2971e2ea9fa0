/*
 * Sets the alert's Title and Body texts, hooks CloseButton to Close, and adds one button per name.
 * A button click closes the alert first and then runs its own callback. Close destroys the alert
 * before it invokes the close callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AlertPopup : MonoBehaviour {
	private UnityAction theCloseCallback;

	public void Set(string aTitle, string aBody, string[] aButtonNames, UnityAction[] aButtonCallbacks, UnityAction aCloseCallback) {
		theCloseCallback = aCloseCallback;
		transform.FindChildren("Title")[0].gameObject.SetTMPComponentText(aTitle);
		transform.FindChildren("Body")[0].gameObject.SetTMPComponentText(aBody);
		transform.FindChildren("CloseButton")[0].GetComponent<Button>().onClick.AddListener(Close);
		for (var i = 0; aButtonNames != null && i < aButtonNames.Length; i++) {
			// A copy per loop pass gives each click its own callback; aButtonCallbacks needs an
			// entry for every name.
			var callback = aButtonCallbacks[i];
			var go = new GameObject("Button");
			go.transform.SetParent(transform);
			go.AddComponent<TextMeshProUGUI>().SetText(aButtonNames[i]);
			go.AddComponent<Button>().onClick.AddListener(() => {
				Close();
				callback();
			});
		}
	}

	private void Close() {
		Destroy(gameObject);
		theCloseCallback?.Invoke();
	}
}
