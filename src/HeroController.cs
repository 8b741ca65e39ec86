using UnityEngine;

/// <summary>
/// On each character's prefab: the run's score and the last place the hero stood safely, which
/// drifts along z with the world.
/// </summary>
public class HeroController : MonoBehaviour {
	public int score = 0;
	public Vector3 LastSafePlace;

	void Start () {
		LastSafePlace = transform.position;
	}

	public void OnShift(float delta) {
		LastSafePlace += new Vector3 (0.0f, 0.0f, delta);
	}

	public void PerformGameover() {
		GameManager.Instance ().OnGameover ();
	}

	public void PerformRevive() {
		GameManager.Instance ().GameisOvered (false);
	}
}
