/*
 * Login and registration form in one window. show(bool) toggles the register-only and login-only
 * objects, focuses the first field and binds the menu's Enter key to OK. qualifyOK keeps OK
 * disabled until each active required field has text. The OK action validates registration input
 * and then calls GameMenu.Login or GameMenu.Register. Link clicks in the footer text open
 * registration, guest entry or the forgot-something flow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UILogin : UIWindow
{
    private static UILogin inst;
    public UIButton buttonOK;
    public TextMeshProUGUI title;
    public TextMeshProUGUI registerOrGuest;
    public List<GameObject> registerActives;
    public List<GameObject> loginActives;
    public List<TMP_InputField> inputFields;
    /// <summary>
    /// -1 means no field is focused; giveNextFocus moves it to 0 first.
    /// </summary>
    public int currentInputField = -1;

    public static UILogin instance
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

    private void Start()
    {
        // OK starts disabled until qualifyOK or ActivateOKButton enables it.
        buttonOK.isDisabled = true;
    }


    public static void ForceRunFunction(string func)
    {
        instance.RunFunction(func);
    }

    private void RunFunction(string func)
    {
        switch (func)
        {
            case "Hide":

                // An active field 3 marks the register layout: backing out returns to login, while
                // backing out of login fades and quits.
                if(inputFields[3].IsActive())
                {
                    hide(() =>
                        ShowLogin()
                    );
                }
                else
                {
                    hide(() => UIFade.Hide(() => GameMenu.Quit()));
                }

                break; //back
            case "Guest":
                // Guest entry needs the master-server connection; otherwise an error message is
                // shown.
                if (Barebones.MasterServer.Msf.Connection.IsConnected)
                    GameMenu.ShowGuestMessage();
                else
                    UIMessage.instance.message("Ooops!", "Not connected to server", "OK!");
                break; //enter as guest
            case "OK":

                // Checks run in order (mismatch, length, e-mail); each one clears the bad fields,
                // refocuses and returns before anything is sent.
                if (inputFields[3].IsActive() && inputFields[3].text != inputFields[2].text)
                {
                    UIMessage.instance.message("Ooops!", "Passwords don't match!", "OK!");
                    inputFields[2].text = string.Empty;
                    inputFields[3].text = string.Empty;
                    inputFields[2].ActivateInputField();
                    currentInputField = 2; //password input
                    return;
                }

                // Length is checked on field 3, which already matches field 2 at this point.
                if (inputFields[3].IsActive() && inputFields[3].text.Length < 8)
                {
                    UIMessage.instance.message("Ooops!", "Passwords must be at least 8 characters long!", "OK!");
                    inputFields[2].text = string.Empty;
                    inputFields[3].text = string.Empty;
                    inputFields[2].ActivateInputField();
                    currentInputField = 2; //password input
                    return;
                }

				if (inputFields[3].IsActive() && (!inputFields[1].text.Contains("@") || !inputFields[1].text.Contains(".")))
				{
					UIMessage.instance.message("Ooops!", "Not an email address!\n\nYou should register with a proper e-mail address in case you ever forget your password.", "OK!");
					inputFields[1].text = string.Empty;
					inputFields[1].ActivateInputField();
					currentInputField = 1; //email input
					return;
				}

				// An inactive field 1 means the login layout, which sends only fields 0 and 2.
				if (!inputFields[1].IsActive()) //login
                {
                    GameMenu.Login(inputFields[0].text, inputFields[2].text);
                }
                else //register
                {
                    GameMenu.Register(inputFields[0].text, inputFields[2].text, inputFields[1].text);
                }




                break;
        }
    }

    public static void ActivateOKButton()
    {
        instance.buttonOK.isDisabled = false;
    }

    public void qualifyOK()
    {
        // Fields 1 and 3 count only when active, so the login layout needs just fields 0 and 2.
        if(inputFields[0].text.Length == 0)
        {
            buttonOK.isDisabled = true;
            return;
        }

        if (inputFields[1].IsActive() && inputFields[1].text.Length == 0)
        {
            buttonOK.isDisabled = true;
            return;
        }

        if(inputFields[2].text.Length == 0)
        {
            buttonOK.isDisabled = true;
            return;
        }

        if(inputFields[3].IsActive() && inputFields[3].text.Length == 0)
        {
            buttonOK.isDisabled = true;
            return;
        }

        buttonOK.isDisabled = false;
    }

    private void giveNextFocus()
    {
        // Wraps to 0 past the last field; starting from -1 this focuses field 0.
        currentInputField++;
        if (currentInputField >= inputFields.Count)
            currentInputField = 0;

        inputFields[currentInputField].ActivateInputField();
    }

    public static void Hide(Action aO = null)
    {
        // Unbinds Enter from the OK button that show(bool) bound.
        GameMenu.EnterButton = null;
        instance.hide(aO);
    }


    public static void ShowLogin()
    {
        // Fields 1 and 3 are left alone because they are hidden in the login layout.
        instance.inputFields[0].text = string.Empty;
        instance.inputFields[2].text = string.Empty;
        instance.title.text = "Login!";
        instance.show(true);

    }

    public static void ShowRegister()
    {
        // Field 0 keeps its text.
        instance.inputFields[1].text = string.Empty;
        instance.inputFields[2].text = string.Empty;
        instance.inputFields[3].text = string.Empty;
        instance.title.text = "Register";
        instance.show(false);
    }

    private void show(bool isLogin)
    {
        foreach(GameObject g in registerActives)
        {
            g.SetActive(!isLogin);
        }
        foreach (GameObject g in loginActives)
        {
            g.SetActive(isLogin);
        }

        // Reset so giveNextFocus lands on field 0.
        currentInputField = -1;
        giveNextFocus();
        qualifyOK();

        GameMenu.EnterButton = buttonOK;
        show(GameUISFX.Type.WindowOpen);

    }

    private void Update()
    {
        if (isVisible)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Tab steps forward once, then keeps stepping past inactive fields.
                giveNextFocus();
                while (!inputFields[currentInputField].IsActive()) giveNextFocus();

            }

            if (registerOrGuest.IsActive())
            {
                // Returning here also skips base.Update.
                if (UIMessage.isVisible) return; //block for only one message allowed
                if (UILoading.isVisible) return; //block for only one message allowed

                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    int _index = TMP_TextUtilities.FindIntersectingLink(registerOrGuest, Input.mousePosition, null);
                    if (_index != -1)
                    {
                        GameUISFX.Play(GameUISFX.Type.Button2);
                        // The order of links in the text decides the action: 0 register, 1 guest,
                        // 2 forgot.
                        switch (_index)
                        {
                            case 0:
								//register
								hide(()=>ShowRegister());
                                break;
                            case 1:
                                RunFunction("Guest"); //guest
                                break;
                            case 2:
                                GameMenu.ForgotSomething();
                                break;
                        }
                    }
                    
                }
            }
        }

        base.Update();
    }

}
