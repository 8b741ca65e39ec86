using UnityEngine;

/// <summary>
/// The offer to revive. Hidden again when a new run starts.
/// </summary>
public class RestoreLife : MonoBehaviour {
	static RestoreLife _Instance = null;

	public static RestoreLife Instance() {
		return _Instance;
	}

	void Awake () {
		_Instance = this;
	}

	public void Restart() {
		gameObject.SetActive (false);
	}
}
