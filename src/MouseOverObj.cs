/*
 * Holds only mouse-over strings; the battle test's companion carries twelve, each "Kria".
 */
using UnityEngine;

public class MouseOverObj : MonoBehaviour {
	public string[] mouseOverText;
}
