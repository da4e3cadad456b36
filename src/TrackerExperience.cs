/*
 * Plain record of a skill ID with start and end experience values.
 */
using UnityEngine;

public class TrackerExperience {
	public int skillID;
	public float startXP;
	public float endXP;
}
