/*
 * Exposes a scene-set list of resource holders through a static accessor; the last GameResources
 * to wake becomes the instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameResources : MonoBehaviour {
	static GameResources inst;
	public List<ResourceHolder> gameResources = new List<ResourceHolder>();

	void Awake () {
		inst = this;
	}
	public static List<ResourceHolder> Prefabs {
		get { 
			return instance.gameResources;
		}
	}
	public static GameResources instance {
		get {
			return inst;
		}			
	}
}
