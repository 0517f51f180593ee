/*
 * Finds the nearest living krabbit that is not ignored; a distance equal to maxDist still counts,
 * a later one at the same distance wins, and no match gives null.
 */
using UnityEngine;
using System.Collections;

public class PlayerTracker : MonoBehaviour {
	public ArrayList ignored = new ArrayList();

	public void setActorIgnore(GameObject actor, bool ignore) {
		if (ignore) { ignored.Add(actor); } else { ignored.Remove(actor); }
	}

	// The nearest living krabbit of another team (or the same), within maxDist of pos
	public Transform getClosetsActor(Vector3 pos, int teamID, bool sameTeam, float maxDist) {
		Transform closest = null;
		float best = maxDist;
		foreach (KrabbitAttack ka in FindObjectsOfType(typeof(KrabbitAttack))) {
			// With sameTeam false, a team 0 searcher skips team 0 and keeps team 1.
			if ((ka.IsDead()) || (ignored.Contains(ka.gameObject)) || ((ka.getTeamID() == teamID) != sameTeam)) { continue; }
			float dist = (ka.transform.position - pos).magnitude;
			if (dist <= best) {
				best = dist;
				closest = ka.transform;
			}
		}
		return closest;
	}
}
