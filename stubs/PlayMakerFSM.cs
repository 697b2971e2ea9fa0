// Stand-in for PlayMaker's state machine: the machines are editor assets, so it records the events it is sent.
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour {
	public readonly List<string> events = new List<string>();

	public void SendEvent(string aEventName) {
		events.Add(aEventName);
	}

	public static void BroadcastEvent(string aEventName) {
		foreach (var fsm in FindObjectsOfType<PlayMakerFSM>()) {
			fsm.SendEvent(aEventName);
		}
	}
}
