/*
 * Plain record of a labelled bar's ID, colour ID and start and end fill values.
 */
using UnityEngine;

public class TrackerBar {
	public int ID;
	public string text;
	public float startFill;
	public float endFill;
	public int colorID;
}
