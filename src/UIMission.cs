/*
 * One mission entry in the UI. setup fills the title and description and keeps the mission id,
 * addObjective appends objective transforms under it, and destroy unregisters the id from
 * UIMissionWindow before destroying itself.
 */
using UnityEngine;
using TMPro;
public class UIMission : MonoBehaviour
{
    private UIAnimate _ani;

	public UIAnimate anim
    {
        get
        {
            // Looked up once on first use, then cached.
            if (!_ani) _ani = GetComponent<UIAnimate>();
            return _ani;
        }
    }

	int mUID;

    //Graphics
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;

	public void setup(CustomMessage.MissionClient m)
	{
		mUID = m.mUID;
		title.text = m.name;
		desc.text = m.txt;
	}

	public void addObjective(Transform o)
	{
		o.setParent(transform);
		o.SetAsLastSibling();
    }

	public void destroy()
	{
		UIMissionWindow._DeleteMission(mUID);
		Destroy(gameObject);
	}

}
