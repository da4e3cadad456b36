/*
 * Plain record of a health percentage paired with a colour ID.
 */
using UnityEngine;

public class TrackerHealth {
	public float perc;
	public int colorID;
}
