/*
 * Stacks opened menus and shows only the top one: pushing hides the current top, and popping hides
 * it and reshows the one below; the last instance to wake is reachable statically.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A stack of menus: only the one on top is shown.
/// </summary>
public class MenuNavigation : MonoBehaviour {
	static MenuNavigation _Instance = null;

	private Stack<GameObject> menus = new Stack<GameObject> ();

	public static MenuNavigation instance() {
		return _Instance;
	}

	void Awake () {
		_Instance = this;
	}

	public void PushMenu(GameObject menu) {
		if (menus.Count > 0) {
			menus.Peek ().SetActive (false);
		}
		menus.Push (menu);
		menu.SetActive (true);
	}

	public void PopMenu() {
		// Popping an empty stack does nothing.
		if (menus.Count == 0) {
			return;
		}
		menus.Pop ().SetActive (false);
		if (menus.Count > 0) {
			menus.Peek ().SetActive (true);
		}
	}

	public static bool IsAdRemoved() {
		return PlayerPrefs.GetInt ("AdRemoved", 0) != 0;
	}
}
