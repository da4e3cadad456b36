/*
 * Runs the client's front-end flow as a singleton MonoBehaviour, from login to starting a game.
 * Start opens the main menu canvas and calls showLogin, which either shows the login window, logs
 * out a session it will not reuse, or fetches the profile. Login, guest login and registration go
 * through the master server auth client; on success fetchProfile deserializes the JSON profile,
 * keeps GameClient.CurrentProfile in sync with later updates, and then loggedOn opens the
 * character picker or the play menu. Menu visibility is a fade: show, hide and disable set
 * desiredMenuAlpha and a pending actionOn, and Update moves menu_cg.alpha toward that target,
 * running the action once it arrives. Each login rebinds the onDisconnect handler, and _startGame
 * removes it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using TMPro;
using Barebones.Logging;
using RSG;
using Newtonsoft.Json;


    public class GameMenu : MonoBehaviour
    {
        // Accessors
        static public Database DB { get { return instance.db; } } 
        static public GameMenu instance { get { return inst; } }

        // Properties
        public Database db;
        public CanvasGroup menu_cg;
        public CanvasGroup main_menu_cg;

        public UIButton buttonLogout;

        /// <summary>
        /// Set in Awake; if a second GameMenu wakes, it replaces the first as the target of every
        /// static wrapper.
        /// </summary>
        static private GameMenu inst;
        /// <summary>
        /// One-shot callback that Update runs, then clears, once menu_cg.alpha reaches
        /// desiredMenuAlpha; each show, hide or disable call replaces any callback still pending.
        /// </summary>
        protected Action actionOn;

        public UIButton buttonPlay;
        public UIButton buttonExit;
        public UIButton buttonFind;

        public int musicMenuID = 0;

        /// <summary>
        /// One-shot callback that the PropertyUpdated handler from fetchProfile invokes and then
        /// clears, so it fires on the next profile change only.
        /// </summary>
        public Action onProfileUpdate;
        /// <summary>
        /// The handler currently bound to the connection's Disconnected event; the login paths
        /// unsubscribe the old delegate before assigning a new one, so only one stays bound.
        /// </summary>
        public Action onDisconnect;
        /// <summary>
        /// Created fresh by each fetchProfile call; its property with code 0 carries the whole
        /// profile as a JSON string.
        /// </summary>
        public ObservableProfile profile;

        /// <summary>
        /// Button that Return activates in handleMenuInput; show points it at buttonPlay and hide
        /// sets it to null, so Return does nothing while the menu is hidden.
        /// </summary>
        public static UIButton EnterButton;

        private void Awake()
        {
            // Assigned in Awake so the static accessors and wrappers work for any code that runs
            // after this object has woken.
            inst = this;
        }

        private void Start()
        {
            main_menu_cg.setEnabled(true, 1);
            showLogin();
            GameMusic.Play(musicMenuID);
            // Editor-only diagnostics: prints the XP required for levels 1 to 20 and the level
            // that Skill.GetLevel computes back from that XP, plus the device id.
            if (Application.isEditor)
            {
                for (int i = 1; i < 21; i++)
                {
                    float xp = Skill.GetXP(i);
                    print("Level " + i + " requires "+xp+" (convert back check " + Skill.GetLevel(xp));
                }

                print("Device UID: "+SystemInfo.deviceUniqueIdentifier);
            }
        }

        /// <summary>
        /// Asks the server to add a character for the current profile; GameClient.CurrentProfile
        /// must be set, since its username is read here. A successful add is not handled in the
        /// response callback; instead the next profile property update runs onProfileUpdate, which
        /// is set to UICharacter.Show just before sending.
        /// </summary>
        public void netAddCharacter(string _name, int _index)
        {
            var msg = new CustomMessage.AddCharacter()
            {
                username = GameClient.CurrentProfile.username,
                charname = _name,
                charID = _index
            };

            // On a successful response show profile data
            onProfileUpdate = UICharacter.Show;

            GameClient.Client.Peer.SendMessage(OpCodes.CharacterAdd, msg, (status, response) =>
            {
                // Only failure is handled here: the loading window is hidden and the server's
                // response text is shown.
                if (status == ResponseStatus.Failed)
                {
                    UILoading.Hide();
                    UIMessage.instance.message("Ooops!", response.AsString(), "OK!", null, null);
                }
            } );
        }

        /// <summary>
        /// Sent with no response callback, so nothing here reacts to a failed rename.
        /// </summary>
        public void netRenameCharacter(string _name, int _index)
        {
            var msg = new CustomMessage.RenameCharacter()
            {
                username = GameClient.CurrentProfile.username,
                charname = _name,
                index = _index
            };

            GameClient.Client.Peer.SendMessage(OpCodes.CharacterRename, msg);
        }

        /// <summary>
        /// Sent with no response callback, like the rename request; the current profile's username
        /// identifies the owner of the slot.
        /// </summary>
        public void netDeleteCharacter(int _index)
        {
            var msg = new CustomMessage.DeleteCharacter()
            {
                username = GameClient.CurrentProfile.username,
                index = _index,
            };

            GameClient.Client.Peer.SendMessage(OpCodes.CharacterDelete, msg);
        }

        /// <summary>
        /// Returns the menu to its logged-out starting point. It first removes itself from LoggedIn
        /// and LoggedOut, so the one-time binding made by logout fires only once; removing a
        /// handler that is not subscribed has no effect.
        /// </summary>
        private void showLogin()
        {
            // Unbind from events
            Msf.Client.Auth.LoggedIn -= showLogin;
            Msf.Client.Auth.LoggedOut -= showLogin;

            buttonLogout.gameObject.SetActive(false);

            // Other windows are hidden immediately instead of faded, so nothing from the previous
            // state stays visible behind the login window.
            UIJoin.instance.forceHide();
            UICharacter.instance.forceHide();
            UIOptionsWindow.instance.forceHide();
            forceHide();

            // if we are logged in (from an existing session, for example),
            // continue with fetchying the profile
            if (Msf.Client.Auth.IsLoggedIn)
            {
                // An existing session is reused only when client data exists and is not a guest's;
                // otherwise logout runs, and its LoggedOut binding calls showLogin again, this
                // time reaching the login window.
                if ((GameClient.CurrentClientData == null)||(GameClient.CurrentClientData.isGuest))
                {
                    logout();
                }
                else
                {
                    fetchProfile();
                }
            }
            else // show login window
            {
                UILogin.ShowLogin();
            }
        }

        /// <summary>
        /// Static wrappers forward to the singleton so UI code can start registration or login
        /// without holding a reference.
        /// </summary>
        static public void Register(string username, string password, string email)
        {
            instance.register(username,password, email);
        }

        static public void Login(string username, string password)
        {
            instance.login(username, password);
        }

        /// <summary>
        /// Clears the local profile data and binds showLogin to LoggedOut before calling LogOut, so
        /// the handler is in place when the event fires.
        /// </summary>
        private void logout()
        {
            GameClient.ClearProfileData();

            // Bind to an action that is fires when we have logged out
            Msf.Client.Auth.LoggedOut += showLogin;
            Msf.Client.Auth.LogOut();
        }

        static public void ForgotSomething()
        {
            instance.forgotSomething();
        }

        /// <summary>
        /// Starts a chain of input dialogs: email, then RequestPasswordReset, then
        /// _showReminderWindow for the emailed code, then two password prompts, ending in
        /// ChangePassword.
        /// </summary>
        void forgotSomething()
        {        
            string inf = "If you've forgotten your username or password then enter your email address in the box below to be sent a reminder";

            UIMessage.ShowInputMessage("Forgot Something?", inf, GameUISFX.Type.WindowOpen, TMP_InputField.ContentType.EmailAddress, () =>
            {
                UILoading.Show("Checking system...");
                // Success is judged by the error string: any non-empty error shows the message,
                // and anything else moves on to the reminder window.
                Msf.Client.Auth.RequestPasswordReset(UIMessage.InputString, (success, error) =>
                {
                    // is there an error?
                    if (!string.IsNullOrEmpty(error))
                    {
                        UILoading.Hide(() =>
                        {
                            UIMessage.instance.message("Ooops!", error, "OK!", null, null);
                        });

                    }
                    else
                    {
                        UILoading.Hide(() =>
                        {
                            // UIMessage.InputString is shared static state; it is read here after
                            // the loading window has finished hiding and passed on as the email.
                            _showReminderWindow(UIMessage.InputString);
                        });                       
                    }
                });
            }, null);
        }

        void _showReminderWindow(string email)
        {           
            string inf = "We have sent a reminder to that email address which contains a reminder of your username, if that's all you need close this window and happy hunting!\n\nIf you need to reset your password please type or paste the code found in the reminder email into the box below to continue";

            // The email is captured in the closure so it can be paired with the code typed into
            // this dialog.
            UIMessage.ShowInputMessage("Got the code?", inf, GameUISFX.Type.WindowOpen, TMP_InputField.ContentType.Standard, () =>
            {
                _showPasswordWindow1(email, UIMessage.InputString);

            }, null);
        }

        static void _showPasswordWindow1(string email, string code)
        {
            string inf = "Please enter a new password";

            UIMessage.ShowInputMessage("New Password!", inf, GameUISFX.Type.WindowOpen, TMP_InputField.ContentType.Password, () =>
            {
                
                // Passwords shorter than 8 characters are refused, and the error's close action
                // reopens this same prompt with the same email and code. For example, "abc1234"
                // has 7 characters and loops back here.
                if (UIMessage.InputString.Length < 8)
                {
                    UIMessage.ShowMessage("Ooops!", "Passwords must be at least 8 characters long!", GameUISFX.Type.Error, () => {
                        _showPasswordWindow1(email, code);
                    });                
                    return;
                }

                // The first entry is passed along so the confirmation prompt can compare against
                // it.
                _showPasswordWindow2(email, code, UIMessage.InputString);

            }, null);
        }

        static void _showPasswordWindow2(string email,string code,string password)
        {
            string inf = "Please type the password again";

            UIMessage.ShowInputMessage("Confirm Password!", inf, GameUISFX.Type.WindowOpen, TMP_InputField.ContentType.Password, () =>
            {

                // A mismatch restarts from the first password prompt, not the confirmation, so
                // both entries must be typed again.
                if (UIMessage.InputString != password)
                {
                    UIMessage.ShowMessage("Ooops!", "Passwords do not match!", GameUISFX.Type.Error, () => {
                        _showPasswordWindow1(email, code);
                    });
                    return;
                }

                UILoading.Show("Updating details...");

                // Bundles the emailed code, the address and the confirmed password for the auth
                // client's ChangePassword call.
                var data = new PasswordChangeData
                {
                    Code = code,
                    Email = email,
                    NewPassword = password
                };

                

                // submit
                Msf.Client.Auth.ChangePassword(data, (success, error) =>
                {
                    // is there an error?
                    if (!string.IsNullOrEmpty(error))
                    {
                      
                        UILoading.Hide(() =>
                        {
                            UIMessage.instance.message("Ooops!", error, "OK!", null, null);
                        });
                    }
                    else
                    {
                        UILoading.Hide(() =>
                        {                            
                            UIMessage.ShowMessage("Success!", "Your password has been updated",GameUISFX.Type.WindowOpen);
                        });                        
                    }
                });

            }, null);
        }

        /// <summary>
        /// Set to true by loginAsGuest and to false by login. loggedOn reads it to choose between
        /// the play menu and the character picker, and _startGame reads it to choose the character
        /// index and the isGuest flag.
        /// </summary>
        private bool guestLogin = false;

        private void loginAsGuest()
        {
            guestLogin = true;
            UILoading.Show("Logging in Guest...");

            Msf.Client.Auth.LogInAsGuest((successful, error) =>
            {
                // if there's an error
                UnityEngine.Debug.Log("Guest login is successful: " + successful
                    + "; Error (if exists): " + error);

                // On an error the flow stops after showing the message, and guestLogin remains
                // true.
                if (!string.IsNullOrEmpty(error))
                {
                    UILoading.Hide(() =>
                    {
                        UIMessage.instance.message("Ooops!", error, "OK!", null, null);
                    });

                    return;
                }

                // The old delegate has to be removed before the field is overwritten; once
                // replaced, that delegate could no longer be unsubscribed.
                Msf.Client.Connection.Disconnected -= onDisconnect;
                // The guest version shows the logout message directly, while the one in login
                // first hides the loading window. Both then fade the menu out and run showLogin.
                onDisconnect = () => //Action
                {
                    UIMessage.ShowMessage("Ooops!", "You have been logged out", GameUISFX.Type.Error, () =>
                    {
                        hide(showLogin);
                    });
                };
                Msf.Client.Connection.Disconnected += onDisconnect;
                // Unlike a normal login, a guest skips email verification and goes straight to
                // fetching the profile.
                fetchProfile();
            });
        }

        private void login(string username, string password)
        {
            // Cleared here so a guest session earlier in this run does not make loggedOn skip the
            // character picker.
            guestLogin = false;
            UILoading.Show("Logging in...");

            Msf.Client.Auth.LogIn(username, password, (successful, error) =>
            {
                // if there's an error
                UnityEngine.Debug.Log("Login is successful: " + successful
                    + "; Error (if exists): " + error);

                // Any non-empty error ends the attempt here, with the loading window hidden before
                // the message shows.
                if (!string.IsNullOrEmpty(error))
                {
                    UILoading.Hide(() =>
                    {
                        UIMessage.instance.message("Ooops!", error, "OK!", null, null);
                    });
                    return;
                }

                // The handler of an earlier log-in goes before this one's is set.
                Msf.Client.Connection.Disconnected -= onDisconnect;
                // Built here but subscribed only once the account is known to be verified:
                // directly below for verified accounts, or in promptUserForVerification after
                // ConfirmEmail succeeds.
                onDisconnect = () => //Action
                {
               
                    UILoading.Hide(() =>
                     {
                         UIMessage.ShowMessage("Ooops!", "You have been logged out", GameUISFX.Type.Error, () =>
                         {
                             hide(showLogin);
                         });
                     });
                };

                // An unverified account gets a confirmation code requested, and the user is
                // prompted for it before any profile is fetched.
                if (!successful.IsVerified)
                {
                    UILoading.Show("Sending email verification...");
                    // Request email code
                    Msf.Client.Auth.RequestEmailConfirmationCode((requestSuccessful, requestError) =>
                    {
                        if (!string.IsNullOrEmpty(requestError))
                        {
                            UILoading.Hide(() =>
                            {
                                UIMessage.instance.message("Ooops!", requestError, "OK!", null, null);
                                // If the code request fails, the half-finished session is logged
                                // out once the error message has been shown.
                                Msf.Client.Auth.LogOut();
                            });                            
                            return;
                        }

                        if (requestSuccessful) // It must be true anyway
                        {
                            // prompt user to enter the code
                            UILoading.Hide(()=>
                            {
                                promptUserForVerification();
                            });                          
                        }
                    });
                }
                else
                {
                    // For a verified account, the disconnect handler is bound before the profile
                    // fetch starts.
                    Msf.Client.Connection.Disconnected += onDisconnect;
                    // if profile is fetched, this method will cause request for the player to pick a character
                    fetchProfile();
                }
            });
        }

        /// <summary>
        /// Shows an input dialog for the emailed code. OK sends UIMessage.InputString to
        /// ConfirmEmail, and cancel logs out. On an error, the dialog offers a retry that reopens
        /// this prompt, or log-out as the cancel choice.
        /// </summary>
        private void promptUserForVerification()
        {

            string msg =
                "We have sent a verification code to the provided email address. Please type or paste this code below to continue.\n\n" +
                "To resend your verification code, close this window and login again.";

            UIMessage.instance.message("Verify!",
                msg,
                "OK!",
                // An action to fire, when user enters the code
                () =>
                {
                    // Send verification code
                    UILoading.Show("Checking verification code...");
                    Msf.Client.Auth.ConfirmEmail(UIMessage.InputString, (success, error) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            UILoading.Hide(() =>
                            {
                                UIMessage.instance.message("Ooops!", error, "OK!", promptUserForVerification,
                                    Msf.Client.Auth.LogOut);
                            });

                            return;
                        }

                        // After a successful confirmation, the handler built in login is
                        // subscribed, and closing the success message starts fetchProfile.
                        if (success)
                        {
                        // OK
                        Msf.Client.Connection.Disconnected += onDisconnect;

                            msg = "Your email address has been confirmed";

                            UIMessage.ShowMessage( "Success!",  msg, GameUISFX.Type.OK, () => { fetchProfile(); });
                        }
                    });
                },
                // An action to fire, if user chooses to cancel (log out in this case)
                ()=>
                {
                    Msf.Client.Auth.LogOut();
                },
                UIMessage.Type.Input);
        }

        /// <summary>
        /// Replaces profile with a new ObservableProfile whose property 0 is an empty string;
        /// GetProfileValues fills it from the server. On failure the user is shown the error and
        /// logged out when they close it. On success the JSON is deserialized into
        /// GameClient.CurrentProfile, and a PropertyUpdated handler re-parses it on every later
        /// change.
        /// </summary>
        private void fetchProfile()
        {
            UILoading.Show("Fetching profile...");

            // Create profile
            profile = new ObservableProfile();

            profile.Add(new ObservableString(0, string.Empty));

            Msf.Client.Profiles.GetProfileValues(profile, (isSuccessful, profileError) =>
            {
                // Read before the success check, so on failure this is the empty initial string
                // and the log reports a length of 0.
                string serializedProfile = ((ObservableString)profile.GetProperty(0)).Value;

                UnityEngine.Debug.Log("Profile fetch ("+ serializedProfile.Length + " bytes) is successful: " + isSuccessful + "; Error (if exists): " + profileError);

                if (!isSuccessful)
                {
                    UILoading.Hide(() =>
                    {
                        UIMessage.instance.message("Ooops!", profileError, "OK!", logout);
                    });

                    return;
                }

                // TypeNameHandling.All makes the JSON carry type names, which are resolved through
                // ProfileBinder; the same settings are captured for use by the update handler.
                var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All, SerializationBinder = new ProfileBinder() };

                GameClient.CurrentProfile = JsonConvert.DeserializeObject<Profile>(serializedProfile, settings);

                // When serialized profile changes, update it
                profile.PropertyUpdated += (code, property) =>
                {
                    serializedProfile = ((ObservableString)profile.GetProperty(0)).Value;
                    GameClient.CurrentProfile = JsonConvert.DeserializeObject<Profile>(serializedProfile, settings);

                    if (onProfileUpdate != null)
                    {
                        onProfileUpdate();
                        onProfileUpdate = null;
                    }

                    UnityEngine.Debug.Log("Profile updated (" + serializedProfile.Length + " bytes)");
                };

                // The loading window hides first, then the login window, and only then does
                // loggedOn run.
                UILoading.Hide(() =>
                {
                    UILogin.Hide(()=>
                        {
                            loggedOn();
                        } );
                });
            });
        }

        private void register(string username, string password,string email)
        {
            UILoading.Show("Registering...");

            // Sent as the key/value map "username", "password" and "email" for the auth client's
            // Register call.
            var data = new Dictionary<string, string>
            {
                { "username", username },
                { "password", password },
                { "email", email }
            };

            Msf.Client.Auth.Register(data, (successful, error) =>
            {
                // if there's an error
                UnityEngine.Debug.Log("Registeration is successful: " + successful
                    + "; Error (if exists): " + error);

                if (!string.IsNullOrEmpty(error))
                {
                    UILoading.Hide(() =>
                    {
                        UIMessage.instance.message("Ooops!", error, "OK!", null, null);
                    });
                    return;
                }

                // After registration the same credentials go through login, so the new account
                // continues into the email verification flow.
                UILoading.Hide(() =>
                {
                    login(username, password);
                });                
            });
        }

        void loggedOn()
        {
            buttonLogout.gameObject.SetActive(true);

            // Find is disabled on every log-on; Exit is also disabled in the editor and the web
            // player.
            buttonFind.isDisabled = true;
            buttonExit.isDisabled = Application.isEditor || Application.isWebPlayer;

            // if logged in as guest, play game straight away
            if (guestLogin)
            {
                Show();
            }
            else // pick character
            {
                UICharacter.Show();
            }
        }

        static public void ShowGuestMessage()
        {
            instance.showGuestMessage();
        }

        void showGuestMessage()
        {
            string inf = "Guests are free to play the game for any length of time but your progress won't be saved between play sessions.\n\nIf you have fun come out and register to start saving your progress, it only takes a second and it's freeeee!";

            // Only the OK action starts the guest login; cancel passes null.
            UIMessage.instance.message("Welcome!", inf, "OK!", () =>
            {
                loginAsGuest();

            }, null);
        }

        public void _startGame()
        {
            // Unbind from "Disconnected" event
            // so that we don't return to menu when we leave
            Msf.Connection.Disconnected -= onDisconnect;

            // Guests always request character index 0; registered users send the slot selected in
            // UICharacter.
            int SelectedCharacter = 0;

            if (!guestLogin)
            {
                // This is a temporary way of getting active character.
                // In future master server will be the one providing
                // a selected character
                SelectedCharacter = UICharacter.CurrentSlotIndex;
            }
               

            // we need this message to authenticate the user
            // on map server
            var requestClient = new CustomMessage.CharacterRequestClient
            {
                username = GameClient.CurrentProfile.username,
                index = SelectedCharacter,
                guid = GameClient.GUID.ToString(),
                isGuest = guestLogin
            };


            // Stored so that showLogin can later see whether the session was a guest's and log it
            // out instead of reusing it.
            GameClient.CurrentClientData = requestClient;
            GameClient.QuickCreateOrJoinGame();
        }        

        /// <summary>
        /// Turns off the main menu group at alpha 0 without fading. A call with no arguments binds
        /// to this overload, not to Hide(Action).
        /// </summary>
        public static void Hide()
        {
            instance.main_menu_cg.setEnabled(false,0);        
        }

        void RunFunction(string func)
        {
            // Dispatches button names; any name not listed is ignored.
            switch (func)
            {
                case "Play":
                    _startGame();
                    break;
                case "Find":
                    // Find dims the menu to a quarter alpha, and UIJoin opens once that fade is
                    // done.
                    disable(UIJoin.Show);                   
                    break;
                case "Options":
                    // Show is added to OnCloseOptions so the menu returns when the options close;
                    // the options window opens only after the menu has faded out.
                    UIOptionsWindow.OnCloseOptions += Show;
                    hide(UIOptionsWindow.Show);
                    break;
                case "Exit":
                    // Exit fades the screen out and quits when the fade completes.
                    UIFade.Hide(Quit);
                    break;
                case "Logout":
                    logout();
                    break;
                default:
                    break;
            }
        }

        public static void Quit()
        {
            Application.Quit();
        }

        public static void Show()
        {
            instance.show();
        }

        /// <summary>
        /// Fades the menu in toward alpha 1, queues aO to run when it arrives, and makes Return
        /// trigger Play.
        /// </summary>
        public void show(Action aO = null)
        {
            desiredMenuAlpha = 1f;
            actionOn = aO;
            menu_cg.setEnabled(true);

            EnterButton = buttonPlay;
        }

        /// <summary>
        /// Dims to 0.25 rather than hiding, with the canvas group disabled; EnterButton keeps its
        /// value.
        /// </summary>
        public void disable(Action aO = null)
        {
            desiredMenuAlpha = 0.25f;
            menu_cg.setEnabled(false);
            actionOn = aO;
        }

        public static void Hide(Action aO = null)
        {
            instance.hide(aO);
        }

        /// <summary>
        /// Fades to 0 and queues aO, clearing EnterButton so Return does nothing while hidden.
        /// </summary>
        protected void hide(Action aO = null)
        {
            actionOn = aO;
            menu_cg.setEnabled(false);         
            desiredMenuAlpha = 0f;
            EnterButton = null;
        }

        /// <summary>
        /// Starts at 1, so the menu fades in from whatever alpha menu_cg begins with.
        /// </summary>
        protected float desiredMenuAlpha = 1f;

        /// <summary>
        /// Snaps the alpha to 0 right away; hide has set actionOn to null, so the next Update finds
        /// the target reached with nothing to run.
        /// </summary>
        public void forceHide()
        {
            hide();
            menu_cg.alpha = desiredMenuAlpha;
        }

        void Update()
        {
            // Lerp only closes a fixed fraction of the gap each frame, so the alpha is snapped
            // once it is within 0.01; otherwise actionOn might never fire. With a factor of 0.1,
            // fading from 1 to 0 gives 0.9, 0.81, 0.729 and so on. Mathf.Lerp clamps its factor,
            // so a factor of 1 or more lands on the target in one frame.
            if (menu_cg.alpha.IsApprox(desiredMenuAlpha, 0.01f))
            {
                menu_cg.alpha = desiredMenuAlpha;

                if (actionOn != null)
                {
                    actionOn();
                    actionOn = null;
                }
            }
            else
            {
                menu_cg.alpha = Mathf.Lerp(menu_cg.alpha, desiredMenuAlpha, Time.deltaTime * UIWindow.FadeSpeed);
            }

            handleMenuInput();
        }

        void handleMenuInput()
        {
            // Keys are ignored while a message or loading window is open, so Return and Escape
            // reach those windows instead.
            if (UIMessage.isVisible)
                return;

            if (UILoading.isVisible)
                return;

            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (EnterButton != null)
                    EnterButton.activate();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape closes the topmost layer first: options, then a visible menu, then the
                // character window, then the login window.
                if (UIOptionsWindow.instance.isVisible)
                {
                    UIOptionsWindow.Hide();
                    return;
                }

                // from MAIN to MAIN
                if (menu_cg.alpha > 0f)
                {
                    hide(showLogin);
                }
                else
                {
                    // from CHARACTER to MAIN
                    if (UICharacter.isVisible)
                    {
                        showLogin();
                    } else
                    {
                        // from LOGIN to QUIT
                        if (UILogin.instance.isVisible)
                        {
                            UILogin.ForceRunFunction("Hide");
                    }
                    }
                }
            }
        }
    }
