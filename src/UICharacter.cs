/*
 * Runs the character select screen: a 3D character model beside a canvas of buttons, text and
 * groups of GameObjects. In Existing mode, Next and Previous step CurrentSlotIndex through the
 * profile's characters and one slot past the last, which shows as empty or locked. In New mode
 * they step currentSkinIndex through the GameMenu.DB.Player skins. Buttons reach RunFunction by
 * name, and each view_ method switches exactly one of the five groups on and sets the model's
 * target scale. Update eases the model's position, scale and rotation and the canvas alpha toward
 * their desired values, and runs actionOn once the first of them settles.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using System;

/// <summary>
/// UI CHARACTTER
/// This displays a 3D model of the character and displays information about the character.
/// </summary>
public class UICharacter : MonoBehaviour
{
    public Transform canvas;
    public Transform character;
    public Transform characterPos1;
    public Transform characterPos2;

    public TextMeshProUGUI textTop;
    public TextMeshProUGUI textBottom;

    public UIButton buttonNext;
    public UIButton buttonPrevious;
    public UIButton buttonCreate;
    public UIButton buttonSelect;

    public TMP_InputField input;

    public List<GameObject> characterSelectNewGroup;
    public List<GameObject> characterLockedGroup;
    public List<GameObject> characterSlotLockedGroup;
    public List<GameObject> characterExistsGroup;
    public List<GameObject> characterEmptyGroup;

    private CanvasGroup _cg;
    /// <summary>
    /// One-shot callback run by Update when a tweened value settles, then cleared.
    /// </summary>
    protected Action actionOn;
    protected float desiredCanvasAlpha = 1;
    protected Vector3 desiredCharacterPos;
    /// <summary>
    /// Target model scale that Update eases toward: 100 is full size, 0 hides the model and 75 is
    /// used while hiding.
    /// </summary>
    protected float desiredCharacterScale;
    private float rotationSpeed = 500;
    private Vector3 startingCharacterRotation;

    /// <summary>
    /// These are static, so the slot and skin positions outlive a single show; Show resets both to
    /// 0.
    /// </summary>
    public static int CurrentSlotIndex = 0;
    private static int currentSkinIndex = 0;

    public enum SelectionState
    {
        None,
        Existing,
        New
    }

    public SelectionState selectionState = SelectionState.None;

    /// <summary>
    /// Reads the static instance, so it works only after Awake has run.
    /// </summary>
    public static bool CharacterVisible
    {
        set {
            instance.character.gameObject.SetActive(value);
        }
    }

    public static bool isVisible
    {
        get {
            // Any alpha above zero counts, including partway through a fade.
            return instance.cg.alpha > 0;
        }
    }

    /// <summary>
    /// Receives the message strings that UIButton sends; a name not listed here does nothing.
    /// </summary>
    private void RunFunction(string func)
    {
        switch (func) {
            case "Create":
                createNewCharacter();
                break;
            case "Cancel":
                cancelNewCharacter();
                break;
            case "Unlock":
                unlockCharacterOrSlot();
                break;
            case "Select":
                selectCharacter();
                break;
            case "Rename":
                renameCharacter();
                break;
            case "Delete":
                deleteCharacter();
                break;
            case "Next":
                navigateNext();
                break;
            case "Previous":
                navigatePrevious();
                break;
        }
    }

    private void view_NewCharacterSelection(int index)
    {
        desiredCharacterScale = 100;
        setVisible(characterEmptyGroup, false);
        setVisible(characterLockedGroup, false);
        setVisible(characterExistsGroup, false);
        setVisible(characterSlotLockedGroup, false);
        setVisible(characterSelectNewGroup, true);
        _setSkinView(index);
        // Focuses the name field so the player can type straight away.
        input.ActivateInputField();
    }

    private void view_LockedCharacterSelection(int index)
    {
        desiredCharacterScale = 100;
        setVisible(characterSlotLockedGroup, false);
        setVisible(characterEmptyGroup, false);
        setVisible(characterExistsGroup, false);
        setVisible(characterSelectNewGroup, false);
        setVisible(characterLockedGroup, true);
        _setSkinView(index);
    }

    private void _setSkinView(int index)
    {
        // Skins are read from GameMenu.DB.Player by position. Previous is disabled on the first
        // skin and Next on the last, so with four skins, index 3 disables Next.
        Character skin = GameMenu.DB.Player[index];
        setCharacter(skin.appearanceIndex);
        textTop.text = skin.name;
        buttonPrevious.isDisabled = index == 0;
        buttonNext.isDisabled = index == (GameMenu.DB.Player.Count - 1);
    }

    private void _setCharacterView(int index)
    {
        CharacterLive live = GameClient.CurrentProfile.characters[index];
        // Snaps the model to characterPos1 rather than easing it there.
        character.position = characterPos1.position;
        setCharacter(live.appearanceIndex);
        textBottom.text = live.name;
        buttonPrevious.isDisabled = index == 0;
        // Next stays enabled because one step past the last character leads to the empty or locked
        // slot view.
        buttonNext.isDisabled = false;
    }

    private void view_LockedSlotSelection()
    {
        // Scale 0 hides the model, since a locked slot has no character.
        desiredCharacterScale = 0;
        setVisible(characterEmptyGroup, false);
        setVisible(characterExistsGroup, false);
        setVisible(characterSelectNewGroup, false);
        setVisible(characterLockedGroup, false);
        setVisible(characterSlotLockedGroup, true);
        // The slot number is shown 1-based, so index 2 reads as Character Slot 3.
        textBottom.text = "Character Slot " + (CurrentSlotIndex + 1);
    }

    private void view_LiveCharacterSelection(int index)
    {
        desiredCharacterScale = 100;
        setVisible(characterSlotLockedGroup, false);
        setVisible(characterEmptyGroup, false);
        setVisible(characterSelectNewGroup, false);
        setVisible(characterLockedGroup, false);
        setVisible(characterExistsGroup, true);
        _setCharacterView(index);
    }

    private void view_EmptyCharacterSelection()
    {
        desiredCharacterScale = 0;
        setVisible(characterSlotLockedGroup, false);
        setVisible(characterExistsGroup, false);
        setVisible(characterSelectNewGroup, false);
        setVisible(characterLockedGroup, false);
        setVisible(characterEmptyGroup, true);
        // Nothing lies beyond an empty slot, so Next is disabled.
        buttonNext.isDisabled = true;
        buttonPrevious.isDisabled = CurrentSlotIndex == 0;
        textBottom.text = "Character Slot " + (CurrentSlotIndex + 1);
    }

    private CanvasGroup cg
    {
        get {
            if (!_cg) {
                _cg = GetComponent<CanvasGroup>();
            }
            return _cg;
        }
    }

    private Animator _anim;
    private Animator anim
    {
        get {
            if (!_anim) {
                _anim = character.GetComponent<Animator>();
            }
            return _anim;
        }
    }

    private static UICharacter inst;

    /// <summary>
    /// Keep a static memory of this script.
    /// </summary>
    public static UICharacter instance
    {
        get {
            return inst;
        }
    }

    private void Awake()
    {
        // Sets the instance that every static member reads.
        inst = this;
    }

    private void Start()
    {
        // Records the rest rotation that Update eases the model back to.
        startingCharacterRotation = character.localEulerAngles;
    }

    public static void Show()
    {
        UILoading.Hide();
        // Both indices are reset before the view is built, so every Show opens on the first slot.
        CurrentSlotIndex = 0;
        currentSkinIndex = 0;
        instance.initCharacterSelector();
        instance.show();
    }

    public static void Hide()
    {
        GameMenu.EnterButton = null;
        instance.hideAll();
    }

    private void setCharacter(int index)
    {
        for (int i = 0; i < character.childCount; i++) {
            if (i == index) {
                character.GetChild(i).gameObject.SetActive(true);
            }
            else {
                character.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    private void initCharacterSelector()
    {
        CharacterVisible = true;
        selectionState = SelectionState.Existing;

        // With no characters, Create becomes the Enter button and the empty slot view shows;
        // otherwise Select is the Enter button and the first character shows.
        if (GameClient.CurrentProfile.characterCount == 0) {
            GameMenu.EnterButton = buttonCreate;
            buttonCreate.isDisabled = false;
            view_EmptyCharacterSelection();
        }
        else {

            GameMenu.EnterButton = buttonSelect;
            view_LiveCharacterSelection(CurrentSlotIndex);
        }
    }

    private void _nextSkinSelector()
    {
        currentSkinIndex++;
        _setCharacterSelector();
    }

    private void _previousSkinSelector()
    {
        currentSkinIndex--;
        _setCharacterSelector();
    }

    private void _nextSlotSelector()
    {
        CurrentSlotIndex++;
        _setSlotSelector();
    }

    private void _previousSlotSelector()
    {
        CurrentSlotIndex--;
        _setSlotSelector();
    }
    
    private void _setSlotSelector()
    {
        // Zeroing the scale makes the model grow back from nothing toward the scale set by the
        // chosen view.
        character.localScale = Vector3.one * 0;
        // Indices below characterCount show a live character. The index equal to characterCount
        // shows either an empty slot or a locked one. For example, with 2 characters and 3 slots,
        // index 2 is empty; with 2 slots, it is locked.
        if (CurrentSlotIndex == GameClient.CurrentProfile.characterCount) {

            if (CurrentSlotIndex >= GameClient.CurrentProfile.getCharacterSlots()) {
                view_LockedSlotSelection();
                // The locked view sets no buttons, so they are set here: forward is blocked and
                // back is allowed.
                buttonNext.isDisabled = true;
                buttonPrevious.isDisabled = false;
            }
            else {
                view_EmptyCharacterSelection();
            }

        }
        else {
            view_LiveCharacterSelection(CurrentSlotIndex);
        }
    }

    private void _setCharacterSelector()
    {
        character.localScale = Vector3.one * 0;
        // Unlocked skins get the naming view; others get the locked view, from which Unlock sends
        // a purchase request.
        if (GameClient.CurrentProfile.hasUnlockedSkin(currentSkinIndex)) {
            view_NewCharacterSelection(currentSkinIndex);
        }
        else {
            view_LockedCharacterSelection(currentSkinIndex);
        }
    }

    private void selectCharacter()
    {
        GameClient.CurrentCharacter = GameClient.CurrentProfile.characters[CurrentSlotIndex];
        // GameMenu.Show is handed to hideCanvas and runs from Update once the first hide tween
        // settles.
        hideCanvas(GameMenu.Show);
    }

    private void renameCharacter()
    {
        // Without a rename allowance, a purchase request with a fixed code is sent instead of
        // opening the prompt.
        if (GameClient.CurrentProfile.isRenameAllowed()) {
            _showRenameMessage();
        }
        else {
            GameClient.SendIAPRequest(PayProvider.Paypal, "DsEpyeLn");
        }
    }

    private void deleteCharacter()
    {
        _showDeleteMessage();
    }

    private void unlockCharacterOrSlot()
    {
        // In New mode the request carries the current skin index as its one parameter; otherwise a
        // different code is sent with no parameters.
        if (selectionState == SelectionState.New) {
            List<string> para = new List<string>() {
                currentSkinIndex.ToString()
            };
            GameClient.SendIAPRequest(PayProvider.Paypal, "TwjCbqQU", para);
        }
        else {
            GameClient.SendIAPRequest(PayProvider.Paypal, "ZtEFHxwX");
        }
    }

    private void _showRenameMessage()
    {
        string s = "Change your characters name by entering it into the box below.\n\n" +
			"You can choose to rename a different character, by closing this window, highlighting the other character and again selecting 'Rename.'\n\n" +
			"Feel free to close this game session and rename your character another time. " +
			"The rename character credit will stay on your account.";
        UIMessage.instance.message("Character Rename!", s, "OK!", _doRename, null, UIMessage.Type.Input);
    }

    private void _showDeleteMessage()
    {
        string s = "It seems this wastelanders adventure has come to an abrupt end.\n\n" +
			"If you really want to permenantly delete this character, type the following words into the box below:\n\n" +
			"<align=\"center\"><size=170%>Bye Bye</size>\n\n" +
			"<color=red>Deleted characters cannot be recovered!</color></align>";
        UIMessage.instance.message("Delete Character!", s, "OK!", _doDelete, null, UIMessage.Type.Input);
    }

    private void _doDelete()
    {
        // Deletion goes ahead only when the typed text matches the phrase shown in the prompt
        // exactly; any other input does nothing here.
        if (UIMessage.InputString == "Bye Bye") {
            UILoading.Show("Deleting character...");
            GameUISFX.Play(GameUISFX.Type.Error);
            // The callback is registered before the network call so that the profile update that
            // follows runs _afterDelete.
            GameMenu.instance.onProfileUpdate = _afterDelete;
            GameMenu.instance.netDeleteCharacter(CurrentSlotIndex);
        }
    }

    private void _afterDelete()
    {
        // After the loading overlay hides, the view returns to slot 0, showing the first remaining
        // character or the empty slot.
        UILoading.Hide(() => {
            buttonCreate.isDisabled = false;
            CurrentSlotIndex = 0;
            _setSlotSelector();
        });
    }

    private void _doRename()
    {
        CharacterLive c = GameClient.CurrentProfile.characters[CurrentSlotIndex];

        // A name identical to the current one, or empty input, shows a message and returns before
        // any network call.
        if (c.name == UIMessage.InputString) {
            UIMessage.instance.message("Ooops!", "You typed the same name! The rename credit has not been used.", "OK!");
            return;
        }

        if (UIMessage.InputString.Length == 0) {
            UIMessage.instance.message("Ooops!", "Name field is empty, the rename credit has not been used.", "OK!");
            return;
        }

        // Rebuilds the slot view after the profile updates, so the new name is displayed.
        GameMenu.instance.onProfileUpdate = _setSlotSelector;
        GameMenu.instance.netRenameCharacter(UIMessage.InputString, CurrentSlotIndex);
    }

    private void _unlockRename()
    {
        GameClient.CurrentProfile.allowRename();
    }

    private void cancelNewCharacter()
    {
        selectionState = SelectionState.Existing;
        buttonCreate.isDisabled = false;
        _setSlotSelector();
    }

    private void createNewCharacter()
    {
        // The first press enters New mode: it clears the name and disables Create until text is
        // typed. It also sets currentSkinIndex to -1 so that _nextSkinSelector lands on skin 0. A
        // second press sends the typed name and the chosen skin.
        if (selectionState == SelectionState.Existing) {
            selectionState = SelectionState.New;
            input.text = string.Empty;
            buttonCreate.isDisabled = true;
            currentSkinIndex = -1;
            _nextSkinSelector();
        }
        else {
            UILoading.Show("Creating character...");
            GameMenu.instance.netAddCharacter(input.text, currentSkinIndex);
        }
    }

    public void inputChanged()
    {
        // Create is enabled only while the name field holds text.
        buttonCreate.isDisabled = input.text.Length == 0;
    }

    private void navigateNext()
    {
        if (selectionState == SelectionState.New) {
            _nextSkinSelector();
        }
        else {
            _nextSlotSelector();
        }
    }

    private void navigatePrevious()
    {
        if (selectionState == SelectionState.New) {
            _previousSkinSelector();
        }
        else {
            _previousSlotSelector();
        }
    }

    private void setVisible(List<GameObject> objs, bool a)
    {
        // Skips objects already in the requested state.
        foreach (GameObject obj in objs) {
            if (obj.activeSelf != a) {
                obj.SetActive(a);
            }
        }
    }

    public void show(Action aO = null)
    {
        desiredCanvasAlpha = 1;
        // The optional action runs from Update once a tweened value settles.
        actionOn = aO;
        canvas.gameObject.SetActive(true);
        cg.setEnabled(true);
    }

    protected void hideAll(Action aO = null)
    {
        // Unlike hideCanvas alone, the canvas object and the model are switched off at once.
        canvas.gameObject.SetActive(false);
        CharacterVisible = false;
        hideCanvas(aO);
    }

    protected void hideCanvas(Action aO = null)
    {
        actionOn = aO;
        desiredCanvasAlpha = 0;
        // While the canvas fades, the model moves toward characterPos2 and shrinks to 75.
        desiredCharacterPos = characterPos2.position;
        desiredCharacterScale = 75;
        cg.setEnabled(false);
    }

    /// <summary>
    /// Applies the hidden state in a single call instead of easing toward it.
    /// </summary>
    public void forceHide()
    {
        desiredCanvasAlpha = 0;
        desiredCharacterScale = 0;
        desiredCharacterPos = characterPos1.position;
        character.localScale = Vector3.one * desiredCharacterScale;
        character.position = desiredCharacterPos;
        cg.alpha = desiredCanvasAlpha;
        cg.setEnabled(false);
    }

    private void Update()
    {
        // Drag rotation needs the model near full scale (within 0.6 of 100), a mouse button held
        // and the name field unfocused; otherwise the rotation eases back to its start.
        if (character.localScale.x.IsApprox(100, 0.6f) &&
            (Input.GetMouseButton(0) || Input.GetMouseButton(1)) &&
            !input.isFocused) {
            character.Rotate(0, Input.GetAxis("Mouse X") * Time.deltaTime * rotationSpeed, 0);
        }
        else {
            character.localEulerAngles = Vector3.Lerp(
                character.localEulerAngles,
                startingCharacterRotation,
                Time.deltaTime * 10);
        }

        // Each of the three settle checks snaps its value and runs actionOn. Whichever settles
        // first runs the callback and clears it, so it fires once per assignment; for example, if
        // the model is already at its target position, the action runs before the fade finishes.
        if (character.position.IsApprox(desiredCharacterPos, 0.01f)) {
            character.position = desiredCharacterPos;
            if (actionOn != null) {
                actionOn();
                actionOn = null;
            }
        }
        else {
            character.position = Vector3.Lerp(
                character.position,
                desiredCharacterPos,
                Time.deltaTime * UIWindow.FadeSpeed);
        }


        if (character.localScale.x.IsApprox(desiredCharacterScale, 0.01f)) {
            character.localScale = Vector3.one * desiredCharacterScale;
            if (actionOn != null) {
                actionOn();
                actionOn = null;
            }
        }
        else {
            character.localScale = Vector3.one * Mathf.Lerp(
                character.localScale.x,
                desiredCharacterScale,
                Time.deltaTime * 5);
        }


        if (cg.alpha.IsApprox(desiredCanvasAlpha, 0.01f)) {
            cg.alpha = desiredCanvasAlpha;
            if (actionOn != null) {
                actionOn();
                actionOn = null;
            }
        }
        else {
            cg.alpha = Mathf.Lerp(
                cg.alpha,
                desiredCanvasAlpha,
                Time.deltaTime * UIWindow.FadeSpeed);
        }
    }
}
