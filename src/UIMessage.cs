/*
 * Single shared modal dialog with standard, input and purchase layouts. message() stores the OK
 * and hide callbacks, fills in the text, picks which rows to show and opens the window. OK runs
 * the completion callback, and Escape or Hide runs the hide callback, each after the window
 * closes. Text typed in the input layout is copied to InputString on close so a callback can read
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIMessage : UIWindow
{
    private static UIMessage inst;
    /// <summary>
    /// None marks that no dialog is open; hide resets the type to it.
    /// </summary>
    public Type type = Type.None;
    public CanvasGroup mainCanvas;
    public UIButton button;
    public TextMeshProUGUI title, textMain;

    //Purchase
    public TextMeshProUGUI textRowPurchaseMain;
    public TextMeshProUGUI textRowPurchaseCost;

    public TextMeshProUGUI textRowPurchaseQuantityMain;
    public TextMeshProUGUI textRowPurchaseQuantityAmount;
    public TextMeshProUGUI textRowPurchaseQuantityCost;

    public TextMeshProUGUI textButton;
    public TMP_InputField input;
    public GameObject rowPurchaseQuantity, rowPurchase, rowInput;
    private Action actionOnComplete, actionOnHide;
    private string purchaseCode;
    /// <summary>
    /// Set in hide before the callback runs, so the OK callback of an input message can read it.
    /// </summary>
    public static string InputString;

    public static UIMessage instance
    {
        get
        {
            return inst;
        }
    }

    
    private void Awake()
    {
        inst = this;
    }

    public static bool isVisible
    {
        get
        {
            // Exact equality, so this is false during a fade in or out.
            return instance.mainCanvas.alpha == 1f;
        }
    }

    public void RunFunction(string func)
    {
        switch (func)
        {
            case "OK": hide(actionOnComplete); break;
            case "Hide": hide(actionOnHide); break;
            case "Up": break;
            case "Down": break;
            default: break;
        }
    }

    private void Update()
    {
        // Runs first, so the window keeps updating while hidden.
        base.Update();

        if (!isVisible) return;

        // Return acts as OK only while the button is enabled.
        if (Input.GetKeyDown(KeyCode.Return) && !button.isDisabled) RunFunction("OK");
        if (Input.GetKeyDown(KeyCode.Escape)) RunFunction("Hide");

    }

    public void hide(Action aO=null)
    {
        // The input is copied and cleared before the type is reset, because the type decides
        // whether to copy.
        if (instance.type == Type.Input)
        {
            InputString = input.text;
            input.text = string.Empty;
        }

        instance.type = Type.None;

        base.hide(()=> {
            // The canvas is disabled only after the base hide completes, and then the caller's
            // action runs.
            mainCanvas.setEnabled(false, 0f);
            if (aO != null) aO();
        });
    }

    public static void ShowPayMessage(string code, Action OK = null, Action cancel = null)
    {
        string _desc = "Please review the choice below and click 'Buy!' to be taken to the payment provider (Paypal) you can adjust the quantity on the payment page.\n\nOnce the payment is completed return to the game and it will be automatically updated after a short delay.\n\n<b>Thanks so much for supporting Zombie Barricades and making the game even better!</b>";
        instance.message("Purchase!", _desc, "BUY!", OK, cancel, t: Type.Purchase, pCode: code);
    }

    public static void ShowMessage(string tit, string txt, GameUISFX.Type type, Action aOK = null)
    {
        instance.message(tit, txt, "OK!", aOK);
        GameUISFX.Play(type);
    }

    public static void ShowMessage(string tit, string txt, GameUISFX.Type type, Action aOK, Action aOC)
    {
        // aOK runs on OK, and aOC runs on Escape or Hide.
        instance.message(tit, txt, "OK!", aOK, aOC);
        GameUISFX.Play(type);
    }

    public static void ShowInputMessage(string tit, string txt, GameUISFX.Type type, TMP_InputField.ContentType ctype, Action aOK, Action aOC = null)
    {
        instance.message(tit, txt, "OK!", aOK, aOC, Type.Input, null, ctype);
        GameUISFX.Play(type);
    }

    public static void DisableButton()
    {
        // message re-enables the button, so call this after showing.
        instance.button.isDisabled = true;
    }

    Purchasable iap_current;
    float iap_total_cost;
    public void message(string tit, string txt, string but, Action aOC =  null, Action aOH = null, Type t = Type.Standard, string pCode=null, TMP_InputField.ContentType it = TMP_InputField.ContentType.Standard)
    {
        // Each call overwrites both callbacks of any earlier message.
        button.isDisabled = false;
        actionOnHide = aOH;
        actionOnComplete = aOC;

        type = t;
        title.text = tit;
        textMain.text = txt;
        textButton.text = but;
        input.contentType = it;

        switch (type)
        {
            case Type.Standard:
                rowPurchaseQuantity.SetActive(false);
                rowPurchase.SetActive(false);
                rowInput.SetActive(false);
                break;
            case Type.Input:
                rowPurchaseQuantity.SetActive(false);
                rowPurchase.SetActive(false);
                rowInput.SetActive(true);
                break;
            case Type.Purchase:
                // The code selects the purchasable from the menu database; its cost is shown with
                // a "$" prefix.
                iap_current = GameMenu.DB.GetIAP(pCode);
                rowPurchaseQuantity.SetActive(false);
                rowPurchase.SetActive(true);
                rowInput.SetActive(false);
                textRowPurchaseMain.text = iap_current.description;
                textRowPurchaseCost.text = "$" + iap_current.cost;
                break;
        }

        mainCanvas.setEnabled(true, 1f);
        GameUISFX.Play(GameUISFX.Type.WindowOpen);
        show();

        // Focus comes after show so the player can type right away.
        if (type == Type.Input) input.ActivateInputField();

    }

    public enum Type {None,Standard, Input, Purchase}



}
