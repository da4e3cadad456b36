/*
 * A serializable Message holds one line of text, and GameMessageRow is a scroller cell that shows
 * it through the TextMeshProUGUI on its own object, looking the component up once and caching it.
 */
using UnityEngine;
using TMPro;
using EnhancedUI.EnhancedScroller;

[System.Serializable]
public class Message
{
    public string text;
}

public class GameMessageRow : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
    TextMeshProUGUI _tx;
    Message message;

    public TextMeshProUGUI tm
    {
        get
        {
            if (!_tx)
            {
                _tx = GetComponent<TextMeshProUGUI>();
            }
            return _tx;
        }
    }

    public void setMessage (Message msg)
    {
        message = msg;
        tm.text = msg.text;
    }

    /// <summary>
    /// After reparenting, scale and local position are reset so the row is not left carrying over
    /// the old parent's transform.
    /// </summary>
    public void setParent(Transform t)
    {
        transform.SetParent(t);
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
    }
}
