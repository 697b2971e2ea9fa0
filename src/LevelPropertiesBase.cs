/*
 * A level asset that names its game type; Prepare is an empty hook.
 */
using UnityEngine;

public class LevelPropertiesBase : ScriptableObject {
	public enum GameType {
		Classic,
		Memory,
		TimeAttack
	}

	public GameType gameType;

	public virtual void Prepare() {
	}
}
