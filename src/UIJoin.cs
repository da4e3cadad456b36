/*
 * Server-join window kept in a static instance. Escape closes it only when it is the focused
 * window, and closing returns to the game menu. The Refresh, Create and Join actions only print a
 * log line.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIJoin : UIWindow
{
    private static UIJoin inst;

    public static UIJoin instance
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

    public static void Show()
    {
        instance.show();
    }

    private void RunFunction(string func)
    {
        switch (func)
        {
            case "Hide": hide(delegate { GameMenu.Show(); }); break; //back to menu
            case "Refresh":
                print("Refresh server list"); break;
            case "Create":
                print("Create server"); break;
            case "Join":
                print("Join server"); break;
        }
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape) && UIWindow.FocusedWindow == this)
        {
            RunFunction("Hide");
        }

        base.Update();
    }



}
