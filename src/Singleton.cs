using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
	private static readonly object lockObject = new object ();
	private static T instance;

	protected virtual void Awake() {
		lock (Singleton<T>.lockObject) {
			if (null == Singleton<T>.instance) {
				Singleton<T>.instance = FindObjectOfType (typeof(T)) as T;
				DontDestroyOnLoad (gameObject);
				T shared = Shared;
				shared.name = "(singleton) " + typeof(T);
			} else {
				Destroy (gameObject);
				gameObject.name = "Destroyed";
			}
		}
	}

	public static T Shared {
		get { return Singleton<T>.instance; }
	}
}
