using System;

[Serializable]
public class WeaponAttachment{
	public string name;
	public float cost;
	public int transformIndex = -1;
	public bool fitted;
}
