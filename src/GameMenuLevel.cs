/*
 * Manages the in-level overlays as a singleton. Three canvas groups (main, menu, blur) each have a
 * target alpha that Update moves toward through lerpCanvas. A separate menu_cg keeps the same
 * fade-then-callback pattern as GameMenu, with a one-shot actionOn. Escape closes open windows in
 * a fixed order or swaps between the main canvas and the menu with blur, and RightBracket toggles
 * the main canvas. Quit tears down the network client and the controllers and loads the "Client"
 * scene.
 */
using System;
using UnityEngine;
using Barebones.Networking;
using Barebones.MasterServer;



    public class GameMenuLevel : MonoBehaviour
    {
        static private GameMenuLevel inst;

        static public GameMenuLevel instance { get { return inst; } }

        /// <summary>
        /// Menu and blur start hidden and the main canvas starts shown; Start applies these values
        /// without fading.
        /// </summary>
        protected float desiredMenuCanvasAlpha = 0f;
        protected float desiredBlurCanvasAlpha = 0f;

        public CanvasGroup canvasMenu;
        public CanvasGroup canvasMain;
        public CanvasGroup canvasBlur;

        void Awake()
        {
            inst = this;
        }

        void Start()
        {
            canvasMain.setEnabled(true, desiredMainCanvasAlpha);
            canvasMenu.setEnabled(false, desiredMenuCanvasAlpha);
            canvasBlur.setEnabled(false, desiredBlurCanvasAlpha);
        }

        void RunFunction(string func)
        {
            switch (func)
            {
                case "Options":
                    UIOptionsWindow.OnCloseOptions += Show;
                    hide(UIOptionsWindow.Show);
                    break;
                case "Exit":
                    UIFade.Hide(Quit);
                    break;
                case "Logout":
                    // Logout fades the screen, then logs out of the master server and runs the
                    // same teardown as Quit.
                    UIFade.Hide(() =>
                    {
                        Msf.Client.Auth.LogOut();
                        Quit();
                    });                    
                    break;
                default:
                    break;
            }
        }

        public static void Quit()
        {
        // Disconnects first, then clears the live and static controllers, and only then loads the
        // "Client" scene.
        GameNetworkManager.instance.client.Disconnect();
        GameClient.LiveControllers.Clear();
        GameController.Clear();

        UnityEngine.SceneManagement.SceneManager.LoadScene("Client");
        }

        public static void Show()
        {
            instance.show();
        }

        public static void ShowBlur(Action aO = null)
        {
            instance.showBlur(aO);
        }

        public static void HideBlur(Action aO = null)
        {
            instance.hideBlur(aO);
        }

        /// <summary>
        /// actionOn is only run in Update's menu_cg branch, so aO fires when menu_cg reaches its
        /// target, not when the blur does.
        /// </summary>
        public void showBlur(Action aO = null)
        {
            desiredBlurCanvasAlpha = 1f;
            actionOn = aO;
            canvasBlur.setEnabled(true);
        }

        /// <summary>
        /// The group is not disabled here; lerpCanvas disables it once its alpha reaches 0.
        /// </summary>
        public void hideBlur(Action aO = null)
        {
            desiredBlurCanvasAlpha = 0f;            
            actionOn = aO;
        }

        public void show(Action aO = null)
        {
            desiredMenuAlpha = 1f;
            actionOn = aO;
            menu_cg.setEnabled(true);
        }

        public CanvasGroup menu_cg;

        protected Action actionOn;

        protected void hide(Action aO = null)
        {
            actionOn = aO;
            menu_cg.setEnabled(false);         
            desiredMenuAlpha = 0f;
        }

        protected float desiredMainCanvasAlpha = 1f;
        protected float desiredMenuAlpha = 1f;


        void Update()
        {
            // Each group fades independently toward its own target every frame.
            lerpCanvas(canvasMenu, desiredMenuCanvasAlpha);
            lerpCanvas(canvasMain, desiredMainCanvasAlpha);
            lerpCanvas(canvasBlur, desiredBlurCanvasAlpha);

            // Legacy code to operate reworked stuff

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


            // When the menu canvas is showing, the return exits Update entirely, so Escape is not
            // handled on that frame.
            if (Input.GetKeyDown(KeyCode.RightBracket))
            {
                // No toggle if options are open, or other menu is open
                if (canvasMenu.alpha > 0)
                    return;

                // If main menu is open, close it
                if (desiredMainCanvasAlpha == 1)
                {
                    desiredMainCanvasAlpha = 0;
                }
                else
                { // If it's closed - open
                    desiredMainCanvasAlpha = 1;
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // If everything is hidden, Escape only brings back the main canvas.
                if ((desiredMenuCanvasAlpha == 0)&&(desiredMainCanvasAlpha == 0))
                {
                    desiredMainCanvasAlpha = 1;
                    return;
                }

                if (UIShop.isVisible)
                {
                    UIShop.instance.hide();
                    return;
                }

                if (UIDialogueWindow.instance.isVisible)
                {
                    UIDialogueWindow.Hide();
                    return;
                }

                if (UIInventory.instance.isVisible)
                {
                    UIInventory.Hide();
                    return;
                }

                if (UIOptionsWindow.instance.isVisible)
                {
                    UIOptionsWindow.Hide();
                    return;
                }

                // Otherwise Escape swaps between menu with blur and the main canvas, always
                // setting all three targets together.
                if (desiredMenuCanvasAlpha > 0)
                {                    
                    desiredBlurCanvasAlpha = 0;
                    desiredMenuCanvasAlpha = 0;
                    desiredMainCanvasAlpha = 1;
                } else
                {
                    desiredBlurCanvasAlpha = 1;
                    desiredMenuCanvasAlpha = 1;
                    desiredMainCanvasAlpha = 0;
                }
            }
        }

        /// <summary>
        /// Near the target the group is snapped with setEnabled, and it is enabled only when the
        /// target is exactly 1; a target such as 0.5 would leave it disabled.
        /// </summary>
        private void lerpCanvas(CanvasGroup cg,float alpha)
        {
            if (cg.alpha.IsApprox(alpha, 0.01f))
            {
                cg.setEnabled(alpha == 1,alpha);
            }
            else
            {
                cg.alpha = Mathf.Lerp(cg.alpha, alpha, Time.deltaTime * UIWindow.FadeSpeed);
            }
        }

        /// <summary>
        /// Reads the target rather than the current alpha, so it turns true as soon as opening is
        /// requested, before the fade finishes.
        /// </summary>
        public static bool isVisible { get { return instance.desiredMenuCanvasAlpha > 0; } }        
    }    
