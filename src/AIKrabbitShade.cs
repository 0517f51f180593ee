/*
 * Keeps a companion's orders, a target with an attack flag and a destination, and tests that
 * target. canSeeTarget is true when a line to it hits nothing on any layer, since ~0 sets every
 * mask bit, and is false with no target.
 */
using UnityEngine;

public class AIKrabbitShade : MonoBehaviour {
	public Font numberFont;
	public Texture2D healthBar;
	public Texture2D healthBarBG;
	public bool useAIPaths = true;
	public bool isHenchMan = false;
	public Transform target;
	public bool attackTarget = false;
	public Vector3 dest = Vector3.zero;	// zero: none
	public float meleeReach = 2;

	public void setHenchMan(bool inBool) { isHenchMan = inBool; }

	// Drops the current orders
	public void setOutOfRange() {
		target = null;
		attackTarget = false;
		dest = Vector3.zero;
	}

	public void setTarget(Transform inTarget, bool attack) {
		target = inTarget;
		attackTarget = attack;
	}

	public void setDest(Vector3 inDest) { dest = inDest; }

	public bool canSeeTarget() {
		RaycastHit hit;
		return ((target) && (!Physics.Linecast(transform.position, target.position, out hit, ~0)));
	}

	// A range fighter reaches rangeAttackDist, others only the melee reach
	public bool IsTargetInRange() {
		if (!target) { return false; }
		KrabbitAttack ka = (KrabbitAttack)GetComponent(typeof(KrabbitAttack));
		float reach = meleeReach;
		if ((ka) && (ka.isRangeFighter)) { reach = ka.rangeAttackDist; }
		// For example, from (-2, 0, 0) to an enemy at (10, 0, 0) is 12: beyond the melee reach of
		// 2, inside a range of 25.
		return ((target.position - transform.position).magnitude <= reach);
	}
}
