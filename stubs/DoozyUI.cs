// Stand-in for DoozyUI's notifications: shows a notification prefab under the scene's DoozyUI object, newest on top.
using UnityEngine;

namespace DoozyUI {
	public class UINotification : MonoBehaviour {
		public float lifetime;
	}

	public static class UIManager {
		private static int theLastSortingOrder;

		public static UINotification ShowNotification(string aPrefabName, float aLifetime) {
			var prefab = Resources.Load<GameObject>(aPrefabName);
			var root = GameObject.Find("DoozyUI");
			var go = Object.Instantiate(prefab, root != null ? root.transform : null);
			var notification = go.AddComponent<UINotification>();
			notification.lifetime = aLifetime;
			theLastSortingOrder++;
			foreach (Transform t in go.transform) {
				var canvas = t.GetComponent<Canvas>();
				if (canvas != null) {
					canvas.sortingOrder = theLastSortingOrder;
				}
			}
			return notification;
		}
	}
}
