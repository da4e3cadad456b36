using System;
using System.Collections.Generic;
using System.Linq;
using Barebones.MasterServer;
using MGPatcherClient.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    // The client's scenes, built in code as the scene files would hold them.
    public static partial class Scenes
    {
        public static string MasterIp = "127.0.0.1";
        public static int MasterPort = 5000;
        public static int WwwPort = 49199;
        public static string PublicIpUrl = string.Empty;
        public static string GameFolder;
        public static string UpdateUrl;

        public static void Register()
        {
            SceneManager.RegisterScene(0, "Launcher", Launcher);
            SceneManager.RegisterScene(1, "Client", Menu);
            SceneManager.RegisterScene(2, "Level0", Match.Level0);
        }

        public static void Launcher()
        {
            UI("EventSystem", null, typeof(EventSystem));
            UIUpdater updater = Window<UIUpdater>("UIUpdater");
            GameObject go = updater.gameObject;
            updater.buttonPlay = Button("buttonPlay", go.transform, go, "PLAY", "PLAY");
            Button("buttonUpdate", go.transform, go, "UPDATE", "UPDATE");
            Button("buttonQuit", go.transform, go, "QUIT", "QUIT");
            Fill(updater);
            GameObject patcher = UI("MGPatcher", null, typeof(MGPatcherControllVersion), typeof(MGPatcherUpdater));
            if (typeof(Component).IsAssignableFrom(typeof(MGProgressPatch)))
            {
                patcher.AddComponent(typeof(MGProgressPatch));
            }
            foreach (MonoBehaviour mb in patcher.GetComponents<MonoBehaviour>())
            {
                Fill(mb);
            }
            if (GameFolder != null)
            {
                patcher.GetComponent<MGPatcherControllVersion>().gameFolder = GameFolder;
            }
            if (UpdateUrl != null)
            {
                patcher.GetComponent<MGPatcherUpdater>().serverUrl = UpdateUrl;
            }
            Shared();
        }

        public static void Menu()
        {
            UI("EventSystem", null, typeof(EventSystem));
            Add<GameClient>("GameClient", null);
            ConnectionToMaster master = Add<ConnectionToMaster>("ConnectionToMaster", null);
            master.ServerIp = MasterIp;
            master.ServerPort = MasterPort;
            Fill(Add<GameOptions>("GameOptions", null));
            Add<GameMusic>("GameMusic", null).music = new List<AudioClip> { Asset<AudioClip>("Menu"), Asset<AudioClip>("Tension"), Asset<AudioClip>("Swarm") };
            GameWWW www = Add<GameWWW>("GameWWW", null);
            www.port = WwwPort;
            www.publicIPAddress = PublicIpUrl;
            new GameObject("Main Camera", typeof(Camera), typeof(AmplifyBloom.AmplifyBloomBase), typeof(HighlightingSystem.HighlightingRenderer));
            MainMenu();
            Login();
            Character();
            Join();
            Options();
            UIHintsTips hints = Window<UIHintsTips>("UIHintsTips");
            hints.texts = new List<string>
            {
                "New here? Read <link=howtoplay>how to play</link> on the blog.",
                "Questions? Ask on the <link=forum>forums</link>.",
                "Tab moves to the next field, Return presses the highlighted button.",
                "Escape closes the window on top."
            };
            Fill(hints);
            UILoading loading = Window<UILoading>("UILoading");
            loading.main_cg = loading.GetComponent<CanvasGroup>();
            loading.main_cg.setEnabled(false, 0f);
            Fill(loading);
            Shared();
        }

        static void Shared()
        {
            GameObject canvas = UI("UIMessageCanvas", null, typeof(CanvasGroup));
            UIMessage message = Window<UIMessage>("UIMessage", canvas.transform);
            Transform t = message.transform;
            message.mainCanvas = canvas.GetComponent<CanvasGroup>();
            message.mainCanvas.setEnabled(false, 0f);
            message.title = Text("messageTitle", t, string.Empty);
            message.textMain = Text("messageText", t, string.Empty);
            message.rowPurchase = UI("rowPurchase", t);
            message.textRowPurchaseMain = Text("purchaseItem", message.rowPurchase.transform, string.Empty);
            message.textRowPurchaseCost = Text("purchaseCost", message.rowPurchase.transform, string.Empty);
            message.rowPurchaseQuantity = UI("rowPurchaseQuantity", t);
            message.textRowPurchaseQuantityMain = Text("quantityItem", message.rowPurchaseQuantity.transform, string.Empty);
            message.textRowPurchaseQuantityAmount = Text("quantityAmount", message.rowPurchaseQuantity.transform, string.Empty);
            message.textRowPurchaseQuantityCost = Text("quantityCost", message.rowPurchaseQuantity.transform, string.Empty);
            message.rowInput = UI("rowInput", t);
            message.input = Field("messageInput", message.rowInput.transform, null);
            message.button = Button("messageOK", t, message.gameObject, "OK", "OK!");
            message.textButton = message.button.tx;
            Button("messageCancel", t, message.gameObject, "Hide", "CANCEL");
            Fill(message);
            UI("UIFade", null, typeof(CanvasGroup), typeof(Image), typeof(UIFade));
            Add<GameUISFX>("GameUISFX", null).allUISFX = Enum.GetNames(typeof(GameUISFX.Type)).Select(n => Asset<AudioClip>(n)).ToList();
        }

        static void MainMenu()
        {
            GameMenu menu = Add<GameMenu>("GameMenu", null);
            GameObject go = menu.gameObject;
            menu.db = DatabaseAsset.Load();
            menu.main_menu_cg = Add<CanvasGroup>("main_menu_cg", go.transform);
            menu.menu_cg = Add<CanvasGroup>("menu_cg", menu.main_menu_cg.transform);
            Transform t = menu.menu_cg.transform;
            menu.buttonPlay = Button("buttonPlay", t, go, "Play", "PLAY");
            menu.buttonFind = Button("buttonFind", t, go, "Find", "FIND GAME");
            Button("buttonOptions", t, go, "Options", "OPTIONS");
            menu.buttonExit = Button("buttonExit", t, go, "Exit", "EXIT");
            menu.buttonLogout = Button("buttonLogout", menu.main_menu_cg.transform, go, "Logout", "LOGOUT");
            Fill(menu);
        }

        static void Login()
        {
            UILogin login = Window<UILogin>("UILogin");
            Transform t = login.transform;
            GameObject go = login.gameObject;
            login.title = Text("title", t, "Login!");
            login.inputFields = new List<TMP_InputField>
            {
                Field("username", t, login.qualifyOK),
                Field("email", t, login.qualifyOK),
                Field("password", t, login.qualifyOK, TMP_InputField.ContentType.Password),
                Field("passwordConfirm", t, login.qualifyOK, TMP_InputField.ContentType.Password)
            };
            login.registerActives = new List<GameObject> { login.inputFields[1].gameObject, login.inputFields[3].gameObject };
            login.registerOrGuest = Text("registerOrGuest", t, "<link=register>Register</link> or play as a <link=guest>guest</link>. <link=forgot>Forgot something?</link>");
            login.loginActives = new List<GameObject> { login.registerOrGuest.gameObject };
            login.buttonOK = Button("buttonOK", t, go, "OK", "OK");
            Button("buttonBack", t, go, "Hide", "BACK");
            Fill(login);
        }

        static void Character()
        {
            UICharacter c = Window<UICharacter>("UICharacter");
            GameObject go = c.gameObject;
            c.character = UI("character", go.transform, typeof(Animator)).transform;
            c.canvas = UI("canvas", go.transform).transform;
            Transform t = c.canvas;
            c.buttonPrevious = Button("buttonPrevious", t, go, "Previous", "<");
            c.buttonNext = Button("buttonNext", t, go, "Next", ">");
            c.buttonCreate = Button("buttonCreate", t, go, "Create", "CREATE");
            c.buttonSelect = Button("buttonSelect", t, go, "Select", "SELECT");
            UIButton cancel = Button("buttonCancel", t, go, "Cancel", "CANCEL");
            UIButton unlock = Button("buttonUnlock", t, go, "Unlock", "UNLOCK");
            UIButton rename = Button("buttonRename", t, go, "Rename", "RENAME");
            UIButton delete = Button("buttonDelete", t, go, "Delete", "DELETE");
            c.input = Field("characterName", t, c.inputChanged);
            c.characterSelectNewGroup = new List<GameObject> { c.input.gameObject, cancel.gameObject, c.buttonCreate.gameObject };
            c.characterLockedGroup = new List<GameObject> { unlock.gameObject, cancel.gameObject };
            c.characterSlotLockedGroup = new List<GameObject> { unlock.gameObject };
            c.characterExistsGroup = new List<GameObject> { c.buttonSelect.gameObject, rename.gameObject, delete.gameObject };
            c.characterEmptyGroup = new List<GameObject> { c.buttonCreate.gameObject };
            Fill(c, t);
        }

        static void Join()
        {
            UIJoin join = Window<UIJoin>("UIJoin");
            GameObject go = join.gameObject;
            Button("joinBack", go.transform, go, "Hide", "BACK");
            Button("joinRefresh", go.transform, go, "Refresh", "REFRESH");
            Button("joinCreate", go.transform, go, "Create", "CREATE");
            Button("joinJoin", go.transform, go, "Join", "JOIN");
        }

        static void Options()
        {
            UIOptionsWindow w = Window<UIOptionsWindow>("UIOptionsWindow");
            Transform t = w.transform;
            w.selectorOptions = new List<UIOptionsWindow.Options>();
            List<Transform> panes = new List<Transform>();
            foreach (string pane in new[] { "Sound", "Display", "Controls", "Game" })
            {
                panes.Add(UI("pane" + pane, t).transform);
                w.selectorOptions.Add(new UIOptionsWindow.Options { name = pane, button = Selector(pane, t, pane.ToUpper()), options = new List<Transform> { panes[panes.Count - 1] } });
            }
            Selector("Apply", t, "APPLY");
            Selector("ApplyClose", t, "OK");
            Selector("Close", t, "CLOSE");
            w.soundMaster = Add<Slider>("soundMaster", panes[0]);
            w.soundSFX = Add<Slider>("soundSFX", panes[0]);
            w.soundUI = Add<Slider>("soundUI", panes[0]);
            w.soundMusic = Add<Slider>("soundMusic", panes[0]);
            w.displayResolution = Toggle("displayResolution", panes[1]);
            w.displayResolution.options.Add(new UIOptionsToggle.Option { name = "1920 x 1080 @ 60Hz", value = "1920 x 1080 @ 60Hz" });
            w.displayAO = Check("displayAO", panes[1], "Ambient occlusion");
            w.displayFullscreen = Check("displayFullscreen", panes[1], "Fullscreen");
            w.displayGlow = Check("displayGlow", panes[1], "Glow");
            w.controlZoom = Add<Slider>("controlZoom", panes[2]);
            w.controlRotate = Add<Slider>("controlRotate", panes[2]);
            w.gameBorderThickness = Toggle("gameBorderThickness", panes[3]);
            foreach (string preset in new[] { "Solid 1px", "Solid 2px", "Default", "Wide" })
            {
                w.gameBorderThickness.options.Add(new UIOptionsToggle.Option { name = preset, value = preset });
            }
        }

        static TMP_InputField Field(string name, Transform parent, Action onValueChanged, TMP_InputField.ContentType type = TMP_InputField.ContentType.Standard)
        {
            TMP_InputField field = Add<TMP_InputField>(name, parent);
            field.contentType = type;
            field.gameObject.AddComponent<InputListener>().onValueChanged = onValueChanged;
            return field;
        }

        static UIOptionsSelector Selector(string message, Transform parent, string label)
        {
            UIOptionsSelector s = Add<UIOptionsSelector>(message, parent);
            s.optionsMenuMessage = message;
            s.text = Text("label", s.transform, label);
            s.colorBase = Color.white;
            s.colorHighlighted = new Color(1f, 0.85f, 0.4f, 1f);
            s.colorClicked = new Color(0.4f, 0.8f, 1f, 1f);
            return s;
        }

        static T Row<T>(string name, Transform parent) where T : UIOptionsRow
        {
            T row = Add<T>(name, parent);
            row.image = row.gameObject.AddComponent<Image>();
            row.colorBase = new Color(1f, 1f, 1f, 0.1f);
            row.colorHighlighted = new Color(1f, 1f, 1f, 0.3f);
            return row;
        }

        static UIOptionsCheck Check(string name, Transform parent, string label)
        {
            UIOptionsCheck check = Row<UIOptionsCheck>(name, parent);
            Text("label", check.transform, label);
            check.tick = Add<Image>("tick", check.transform);
            check.tick.sprite = Asset<Sprite>("x");
            return check;
        }

        static UIOptionsToggle Toggle(string name, Transform parent)
        {
            UIOptionsToggle toggle = Row<UIOptionsToggle>(name, parent);
            toggle.label = Text(name, toggle.transform, string.Empty);
            toggle.arrowLeft = Button(name + "Left", toggle.transform, toggle.gameObject, "Left", "<");
            toggle.arrowRight = Button(name + "Right", toggle.transform, toggle.gameObject, "Right", ">");
            toggle.options = new List<UIOptionsToggle.Option>();
            return toggle;
        }
    }
}
