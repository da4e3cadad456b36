/*
 * Gives static access, through the instance that last ran Awake, to layer masks, a database and a
 * list of sprite, material and prefab bundles set up in the scene. The static getters only work
 * once Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestGameController : MonoBehaviour {
    public static TestGameController instance
    {
        get {
            return inst;
        }
    }
    public static LayerMask Terrain => instance.terrain;
    public static LayerMask Character => instance.character;
    public static LayerMask Projectile => instance.projectile;
    public static List<ResourceHolder> GameResources => instance.gameResources;
    public static Database DB => instance.MainDatabase;
    private static TestGameController inst;
    public Database MainDatabase;
    public LayerMask terrain;
    public LayerMask character;
    public LayerMask projectile;
    public List<ResourceHolder> gameResources = new List<ResourceHolder>();

    [System.Serializable]
    public class ResourceHolder {
        public Sprite sprite;
        public Material material;
        public Transform prefab;
    }

    private void Awake() {
        // Each Awake overwrites the shared instance. Until one has run, the static getters throw a
        // NullReferenceException.
        inst = this;
    }
}
