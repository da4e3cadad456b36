using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI DIALOGUE WINDOW
/// Parent type: UI Window
/// This handles dialogues sent from an NPC to the player.
/// </summary>
public class UIDialogueWindow : UIWindow
{
    public Transform prefabAnswer;
    public Image portrait;
    public TextMeshProUGUI dialog;
    public TextMeshProUGUI title;
    public Transform parentAnswers;
    public Transform parentRewards;
    public List<GameObject> rewardObjects;
    public List<GameObject> answerObjects;
    private static UIDialogueWindow inst;

    /// <summary>
    /// Keep a static memory of this script.
    /// </summary>
    public static UIDialogueWindow instance { get { return inst; } }

    /// <summary>
    /// Keep a static memory of the script, when the game starts.
    /// </summary>
    private void Awake()
    {
        inst = this;
    }

    /// <summary>
    /// Static function to hide the dialog.
    /// </summary>
    public static void Hide()
    {
        instance.hide();
    }

    /// <summary>
    /// Static function to show the dialog.
    /// </summary>
    /// <param name="msg">The data from the server message.</param>
    public static void Show(CustomMessage.Dialogue msg)
    {
        instance.show(msg);
    }

    /// <summary>
    /// When the player responds to the dialog.
    /// </summary>
    public void RunFunction(string func)
    {
        // Only "END" is handled. Answers carrying other strings do nothing here.
        switch (func) {
            case "END":
                Hide();
                break;
        }
    }


    /// <summary>
    /// Use data to show the dialog.
    /// </summary>
    private void show(CustomMessage.Dialogue msg)
    {
        // Old answers are destroyed first so they do not pile up across dialogues.
        reset();

        CharacterLive cl = GameController.HumansByCUID[msg.CUID].charLive;
        ResourceHolder resource = GameResources.Prefabs[msg.resourceID];

        title.text = "Dialogue with " + msg.name;
        dialog.text = msg.dialog;
        portrait.sprite = resource.sprite;
        // Reward icons are always cleared, and the reward objects are shown again only when the
        // message carries rewards.
        hideRewards();

        if (msg.rewards.Count != 0) {
            showRewards(msg);
        }

        foreach (CustomMessage.Dialogue.Answer answer in msg.answers) {
            Transform ansObj = Instantiate(prefabAnswer);
            UIAnswer ans = ansObj.GetComponent<UIAnswer>();
            ans.tx.text = answer.answerText;
            ans.CUID = msg.CUID;
            // An answerMID of -1 means the answer links to no further dialogue, so it carries a
            // function reference instead.
            if (answer.answerMID != -1) {
                ans.linkedDialog = answer.answerMID;
            }
            else {
                ans.function = answer.answerRef;
            }

            // Answers are added in message order under parentAnswers.
            ansObj.setParent(parentAnswers);
            answerObjects.Add(ansObj.gameObject);
        }

        show(GameUISFX.Type.WindowOpen);
    }

    /// <summary>
    /// Remove previous data
    /// </summary>
    private void reset()
    {
        foreach (GameObject obj in answerObjects) {
            Destroy(obj);
        }
        answerObjects.Clear();
    }

    private void showRewards(CustomMessage.Dialogue msg)
    {
        foreach (GameObject obj in rewardObjects) {
            obj.SetActive(true);
        }

        foreach (CustomMessage.Dialogue.Reward rwd in msg.rewards) {
            UIIcon icon = GameUI.SpawnInventoryIcon(rwd.itemHash, rwd.itemQuantity, false, true);
            icon.transform.setParent(parentRewards);
        }
        
    }

    private void hideRewards()
    {
        // Destroy takes effect at the end of the frame, so the children being enumerated stay in
        // place during the loop.
        foreach (Transform trns in parentRewards) {
            Destroy(trns.gameObject);
        }

        foreach (GameObject obj in rewardObjects) {
            obj.SetActive(false);
        }
    }
}
