using UnityEngine;
using TMPro;

/// <summary>
/// An answer row of the dialogue window. An answer that links to a dialogue carries linkedDialog,
/// any other carries its function.
/// </summary>
public class UIAnswer : MonoBehaviour
{
    public TextMeshProUGUI tx;
    public int CUID;
    public int linkedDialog;
    public string function;
}
