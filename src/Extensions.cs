/*
 * Extension helpers for list shuffling, mapping world positions onto a canvas, localization,
 * TextMeshPro text and colour, searching children by name, and event names for difficulties.
 * Shuffle draws from one static random generator, and the other helpers look things up in the
 * scene or in the shared Toolbox.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions {

	private static readonly System.Random rng = new System.Random();

	/// <summary>
	/// An in-place Fisher–Yates shuffle: n walks down from the end, and each slot is swapped with a
	/// random index at or below it. Lists of zero or one item are left unchanged.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list) {
		var n = list.Count;
		while (n > 1) {
			n--;
			var k = rng.Next(n + 1);
			var value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	/// <summary>
	/// Projects the anchor to screen space with the UI Camera for objects on the UI layer, and
	/// otherwise with the main camera or, failing that, the Game Camera. The screen point is then
	/// converted to the canvas's local coordinates.
	/// </summary>
	public static Vector2 WorldToCanvas(this Canvas canvas, GameObject anchor, Camera camera = null) {
		var worldCamera = (anchor.layer == LayerMask.NameToLayer("UI"))
			? GameObject.Find("UI Camera").GetComponent<Camera>()
			: Camera.main ?? GameObject.Find("Game Camera").GetComponent<Camera>();

		if (camera == null) {
			camera = GameObject.Find("UI Camera").GetComponent<Camera>();
		}
		RectTransform canvasRect = canvas.GetComponent<RectTransform>();
		Vector3 screenPosition = worldCamera.WorldToScreenPoint(anchor.transform.position);
		Vector2 canvasPosition = Vector2.zero;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPosition, camera, out canvasPosition);
		return canvasPosition;
	}

	public static string Localized(this string str, params string[] args) {
		return Singleton<Toolbox>.Shared.LocaManager.Get(str, args);
	}

	/// <summary>
	/// Tries the UI TextMeshPro component first, then the world-space one, and logs an error if
	/// neither exists. The colour setter below does the same but stays silent.
	/// </summary>
	public static void SetTMPComponentText(this GameObject o, string label) {
		var uiTMP = o.GetComponent<TextMeshProUGUI>();
		if (uiTMP != null) {
			uiTMP.SetText(label);
		} else {
			var tmp = o.GetComponent<TextMeshPro>();
			if (tmp != null) {
				tmp.SetText(label);
			} else {
				Debug.LogError("[Util] Could not find a TextMeshPro field to assign value: " + label);
			}
		}
	}

	public static void SetTMPComponentColor(this GameObject o, Color color) {
		var uiTMP = o.GetComponent<TextMeshProUGUI>();
		if (uiTMP != null) {
			uiTMP.color = color;
		} else {
			var tmp = o.GetComponent<TextMeshPro>();
			if (tmp != null) {
				tmp.color = color;
			}
		}
	}

    /// <summary>
    /// A depth-first search that does not descend into a match, so matching descendants of a
    /// matching child are not returned.
    /// </summary>
    public static List<Transform> FindChildren(this Transform o, string name) {
        List<Transform> result = new List<Transform>();
        for (var n = 0; n < o.childCount; n++) {
            var child = o.GetChild(n);
            if (child.name == name) {
                result.Add(child);
            } else {
                result.AddRange(FindChildren(child, name));
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the lowercased enum name; for example, Difficulty.One gives "one".
    /// </summary>
    public static string GetNameForEvent(this Difficulty d) {
        return d.ToString().ToLower();
    }
}
