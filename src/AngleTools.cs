/*
 * Radian angle helpers: one wraps a value into 0 to 2π, the other shifts it by whole turns to lie
 * within π of a reference.
 */
using UnityEngine;

public static class AngleTools {
	public static float ToAngleRange(this float angle) {
		while (angle > 2 * Mathf.PI) angle -= 2 * Mathf.PI;
		while (angle < 0) angle += 2 * Mathf.PI;
		return angle;
	}

	public static float ClosestAngle(this float angle, float other) {
		while (angle > other + Mathf.PI) angle -= 2 * Mathf.PI;
		while (angle < other - Mathf.PI) angle += 2 * Mathf.PI;				
		return angle;		
	}
}
