/*
 * Gives a row lazy, cached access to the Image on its own game object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIRowBase : MonoBehaviour {

	Image _image = null;
	public Image image
	{
		get {
			if (!_image)
			{
				_image = GetComponent<Image>();
			}
			return _image;
		}
	}        
}
