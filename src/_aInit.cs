/*
 * Holds a temporary image and a loading flag, nothing more.
 */
using UnityEngine;

public class _aInit : MonoBehaviour {
	public Texture2D tmpImage;
	public bool isLoading = false;
}
