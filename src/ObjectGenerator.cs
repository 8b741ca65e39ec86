using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lays out a part's obstacles for the player's progress: one more for every RoadsPerObstacle
/// roads passed, up to MaxObstacles, at random x across the part.
/// </summary>
public class ObjectGenerator : MonoBehaviour {
	public string ObstaclesPrefabs = "iceblock,snowman";
	public int MaxObstacles = 4;
	public int RoadsPerObstacle = 10;
	public float Width = 8.0f;

	private int roadsPassed = 0;
	private List<GameObject> placed = new List<GameObject> ();

	public void setRoadsPassed(int roads) {
		roadsPassed = roads;
	}

	public void UpdateForT() {
		foreach (GameObject obstacle in placed) {
			GameManager.Instance ().DestroyObjectInDead (obstacle);
		}
		placed.Clear ();

		string[] prefabs = ObstaclesPrefabs.Split (',');
		int count = Mathf.Min (MaxObstacles, 1 + roadsPassed / RoadsPerObstacle);
		for (int i = 0; i < count; i++) {
			GameObject obstacle = GameManager.Instance ().PrefabInstance (prefabs [Random.Range (0, prefabs.Length)].Trim ());
			obstacle.transform.parent = transform;
			obstacle.transform.localPosition = new Vector3 (Random.Range (-Width / 2, Width / 2), 0.0f, 0.0f);
			placed.Add (obstacle);
		}
	}
}
