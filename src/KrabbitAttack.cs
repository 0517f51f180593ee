/*
 * Holds a krabbit's fight values: team, health, attack range, and whether it is a companion, the
 * main player or a steered companion. Start looks up "_PlayerSelect" when KrabbitSelect_ID is 0 or
 * more, so that object must exist by then; health at or below 0 counts as dead.
 */
using UnityEngine;

public class KrabbitAttack : MonoBehaviour {
	public int KrabbitSelect_ID = -1;	// -1: no player slot
	public bool isRangeFighter = false;
	public float rangeAttackDist = 15;
	public float health = 100;
	public int teamID = 0;
	public bool isHenchie = false;
	public bool isMainPlayer = false;
	public bool isControlledHenchie = false;

	void Start() {
		// a krabbit in a player slot hands itself to the select object
		if (KrabbitSelect_ID > -1) {
			KrabbitSelect ks = (KrabbitSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(KrabbitSelect));
			ks.setTempSpawn(KrabbitSelect_ID, gameObject);
		}
	}

	public bool IsDead() { return (health <= 0); }
	public void setTeamID(int id) { teamID = id; }
	public int getTeamID() { return teamID; }
	public void setIsHenchie(bool inBool) { isHenchie = inBool; }
	public void setIsMainPlayer(bool inBool) { isMainPlayer = inBool; }
	public void setIsControlledHenchie(bool inBool) { isControlledHenchie = inBool; }
}
