using UnityEngine.UI;

// A raycast target that draws nothing.
public class Touchable : Graphic {
}
