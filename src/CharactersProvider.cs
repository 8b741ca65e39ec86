/*
 * Serves a fixed list of three characters and persists choices in PlayerPrefs: the active one as
 * its index in that list, and each unlock as a flag keyed by the character's id.
 */
using UnityEngine;

/// <summary>
/// The game's characters, the ones unlocked and the active one, kept in PlayerPrefs. The first
/// character is free.
/// </summary>
public static class CharactersProvider {
	public class CharacterInfo {
		public string uniqueId;
		public string displayName;
		public int coinsPrice;
		public string prefabName;
	}

	static CharacterInfo[] _characters = new CharacterInfo[] {
		new CharacterInfo { uniqueId = "penguin", displayName = "PENGUIN", coinsPrice = 0, prefabName = "Penguin" },
		new CharacterInfo { uniqueId = "seal", displayName = "SEAL", coinsPrice = 50, prefabName = "Seal" },
		new CharacterInfo { uniqueId = "polarbear", displayName = "POLAR BEAR", coinsPrice = 100, prefabName = "PolarBear" },
	};

	public static CharacterInfo[] Characters() {
		return _characters;
	}

	public static CharacterInfo ActiveCharacterInfo() {
		// Nothing stored gives index 0, the first character.
		return _characters [PlayerPrefs.GetInt ("ActiveCharacter", 0)];
	}

	public static bool IsCharacterUnlocked(CharacterInfo info) {
		// A price of 0 needs no stored flag; otherwise any nonzero stored value counts as
		// unlocked.
		return info.coinsPrice == 0 || PlayerPrefs.GetInt ("Unlocked_" + info.uniqueId, 0) != 0;
	}

	public static void UnlockCharacter(CharacterInfo info) {
		PlayerPrefs.SetInt ("Unlocked_" + info.uniqueId, 1);
		PlayerPrefs.Save ();
	}

	public static void MakeActiveCharacter(CharacterInfo info) {
		// Stored by position, so reordering the array changes which character a saved index names.
		PlayerPrefs.SetInt ("ActiveCharacter", System.Array.IndexOf (_characters, info));
		PlayerPrefs.Save ();
	}
}
