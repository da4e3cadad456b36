/*
 * Serializable record of a character ID with position, Y rotation, time and an integer timestamp.
 */
using UnityEngine;
using System;

[Serializable]
public class TrackerMovement {
	public int CUID;
	public float time;
	public Vector3 position;
	public float rotationY;
	public int timeStamp;
}
