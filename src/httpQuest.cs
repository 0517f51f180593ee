/*
 * A behaviour with no fields or methods.
 */
using UnityEngine;

public class httpQuest : MonoBehaviour {
}
