/*
 * Sets a note's Label text, green when positive and red otherwise.
 */
using UnityEngine;

public class NotePopup : MonoBehaviour {
	public void Set(string aLabel, bool aIsPositive) {
		var label = transform.FindChildren("Label")[0].gameObject;
		label.SetTMPComponentText(aLabel);
		label.SetTMPComponentColor(aIsPositive ? Color.green : Color.red);
	}
}
