/*
 * Looks up texts in the Localization JSON resource and formats them with the arguments; an unknown
 * key formats the key itself.
 */
using SimpleJSON;
using UnityEngine;

public class LocaManager {
	private readonly JSONNode theTexts;

	public LocaManager() {
		theTexts = JSON.Parse(Resources.Load<TextAsset>("Localization").text);
	}

	public string Get(string aKey, params string[] aArgs) {
		var text = theTexts[aKey];
		return string.Format(text.IsNull ? aKey : text.Value, aArgs);
	}
}
