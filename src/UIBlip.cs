/*
 * Places a marker on the minimap for a target Transform and chooses which marker graphic it shows.
 * Each frame, Update projects the target's world position through GameUI's minimap camera into
 * viewport coordinates. It maps those coordinates onto the minimap's rect and activates the child
 * in types whose index equals the blip's Type value. show and destroy fade the blip through the
 * UIAnimate component on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

/* Dealing with the minimap
 * Takes normalized position vector (from 0 to 1)
 * Takes Center of Camera and World Position to CameraSpace position (view port point)
 * Take Viewport Point and ViewPort Matrix, to minimap UI position.
 */

/// <summary>
/// Creates a blip on the minimap
/// </summary>
public class UIBlip : MonoBehaviour
{
    /// <summary>
    /// Filled on first use by the anim property, which looks it up once with GetComponent.
    /// </summary>
    private UIAnimate _anim;

    [System.Serializable]
    public enum Type
    {
        Player,
        EnemyNPC,
        FriendlyNPC,
        QuestSubject,
        QuestGiver,
        PlayerTeam,
        PlayerEnemy,
        EnemyNPCTough,
        EnemyNPCBoss
    }

    /// <summary>
    /// Marker graphics indexed by the Type enum's integer value, so the list order must follow the
    /// enum order; for example, EnemyNPC is index 1.
    /// </summary>
    public List<Transform> types;
    /// <summary>
    /// Entity to map to the minimap
    /// </summary>
    public Transform target;
    private Type _type;

    private UIAnimate anim
    {
        get {
            if (!_anim) {
                _anim = GetComponent<UIAnimate>();
            }
            return _anim;
        }
    }

    /// <summary>
    /// Static types are blips that don't need to be updated every time
    /// </summary>
    public static bool isStatic(Type t)
    {
        return t == Type.EnemyNPCBoss ||
               t == Type.FriendlyNPC ||
               t == Type.PlayerEnemy ||
               t == Type.PlayerTeam ||
               t == Type.QuestGiver ||
               t == Type.QuestSubject;
    }

    /// <summary>
    /// The setter reapplies the graphics only when the value changes; for the types it handles,
    /// Update also calls setType every frame.
    /// </summary>
    public Type type
    {
        get {
            return _type;
        }
        set {
            if (_type == value) {
                return;
            }
            else {
                _type = value;
                setType((int)value);
            }
        }
    }

	/// <summary>
	/// Sets the child at index i to on and deactivates every other child, so an index past the end
	/// of the list leaves all children off. The activeSelf checks skip SetActive calls that would
	/// change nothing.
	/// </summary>
	private void setType(int i, bool on = true)
    {
        for (int a = 0; a < types.Count; a++) {
            GameObject g = types[a].gameObject;
            if (a == i) {
                if (g.activeSelf != on) {
                    g.SetActive(on);
                }
            }
            else {
                if (g.activeSelf) {
                    g.SetActive(false);
                }
            }
        }
    }

    private void Update()
    {
        if (target) {
            Vector3 viewPortPos = GameUI.instance.minimapCamera.WorldToViewportPoint(target.position);
            transform.localPosition = translatePoint(viewPortPos);

            switch (type) {

                case Type.EnemyNPC:
                case Type.FriendlyNPC:
                    // Enemy and friendly NPC markers are hidden while their target is outside the
                    // camera view, instead of sitting pinned to the minimap edge.
                    setType((int)type, !isOnBorder(viewPortPos));
                    break;
                
				case Type.Player:
				case Type.PlayerTeam:
				case Type.PlayerEnemy:
                    setType((int)type);
                    // Turns the marker about the UI z axis opposite to the target's yaw, so a
                    // target facing 90 degrees gives a z angle of -90.
                    transform.localEulerAngles = new Vector3(0, 0, -target.eulerAngles.y);
                    break;

                case Type.QuestSubject:
				case Type.QuestGiver:
                    setType((int)type);
                    break;
            }
        }
    }

    private bool isOnBorder(Vector3 point)
    {
        // True when either viewport coordinate leaves the 0 to 1 range, for example x of 1.2 for a
        // target to the right of the camera's view.
        return point.x < 0 || point.x > 1 ||
               point.y < 0 || point.y > 1;
    }

    private Vector2 translatePoint(Vector3 point)
    {
        // Mathf.Lerp clamps its factor. A viewport x of 0.25 on a rect from -100 to 100 gives -50,
        // and any point outside the view lands on the rect's edge.
        Rect r = GameUI.instance.minimap.rect;
        float x = Mathf.Lerp(r.xMin, r.xMax, point.x);
        float y = Mathf.Lerp(r.yMin, r.yMax, point.y);
        return new Vector2(x, y);
    }

    public void show()
    {
        anim.animate(0, 1);
    }

    public void destroy()
    {
        // The GameObject is destroyed from the callback passed to animate, so the 1 to 0 animation
        // plays before removal.
        anim.animate(1, 0, () => Destroy(gameObject));
    }
}
