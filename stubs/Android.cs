// Stand-in for the Android side that the Java bridge reaches: the game's activity, and the vibration plug-in
// with the phone's vibrator (it keeps the styles it was asked to vibrate).
using System.Collections.Generic;

namespace com.unity3d.player {
	public class UnityPlayer {
		public static readonly object currentActivity = new object();
	}
}

namespace com.quarorix.game.vibration {
	public class Vibration {
		public static readonly List<int> styles = new List<int>();
		private object theContext;

		public void setContext(object aContext) {
			theContext = aContext;
		}

		public bool isSupported() {
			return theContext != null;
		}

		public void vibrate(int aStyle) {
			styles.Add(aStyle);
		}
	}
}
