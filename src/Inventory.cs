/*
 * Three parallel slots of krabbit ID and model type; slot runs 0 to 2.
 */
using UnityEngine;

public class Inventory : MonoBehaviour {
	public int[] krabbitIDs = new int[3];
	public string[] modelTypes = new string[3];

	public void setupIDX(int slot, int id, string modelType) {
		krabbitIDs[slot] = id;
		modelTypes[slot] = modelType;
	}
}
