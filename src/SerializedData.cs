/*
 * Plain containers pairing integer IDs with string data; the dictionary keeps one string per ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class SerializedPair {
	public int ID;
	public string data;
}
public class SerializedData {
	public Dictionary<int, string> data = new Dictionary<int, string>();
}
