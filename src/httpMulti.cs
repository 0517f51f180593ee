/*
 * Remembers the spawner passed to goToTheatre, nothing else.
 */
using UnityEngine;

public class httpMulti : MonoBehaviour {
	public GameObject theatreSpawner;

	public void goToTheatre(GameObject spawner) { theatreSpawner = spawner; }
}
