using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// An answer row of the dialogue window. An answer that links to a dialogue carries linkedDialog,
/// any other carries its function. A click sends the function, else the linked dialogue's id, else
/// nothing (the server then talks again).
/// </summary>
public class UIAnswer : MonoBehaviour, IPointerClickHandler
{
    public TextMeshProUGUI tx;
    public int CUID;
    public int linkedDialog = -1;
    public string function;

    public void OnPointerClick(PointerEventData eventData)
    {
        string netID = UnitHuman.LocalPlayer.netID;
        if (!string.IsNullOrEmpty(function))
        {
            GameNetworkManager.SendDialogueAnswer(netID, CUID, function);
            UIDialogueWindow.instance.RunFunction(function);
        }
        else if (linkedDialog != -1)
        {
            GameNetworkManager.SendDialogueAnswer(netID, CUID, linkedDialog.ToString());
        }
        else
        {
            GameNetworkManager.SendDialogueAnswer(netID, CUID);
        }
    }
}
