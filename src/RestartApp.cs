using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

/// <summary>
/// Restarts the game after the patcher has updated it: the same program with the same arguments, then this one quits.
/// </summary>
public class RestartApp : MonoBehaviour
{
    public static RestartApp instance;

    // Starts the new process; tests replace it so that nothing is started.
    public static Func<ProcessStartInfo, Process> startProcess = Process.Start;

    private void Awake()
    {
        instance = this;
    }

    public void GameWasUpdated()
    {
        ProcessStartInfo start = new ProcessStartInfo(Environment.ProcessPath);
        string[] args = Environment.GetCommandLineArgs();
        // args[0] is the program's dll: the dotnet host needs it again, the program's own executable does not.
        int first = Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? 0 : 1;
        for (int i = first; i < args.Length; i++)
        {
            start.ArgumentList.Add(args[i]);
        }
        startProcess(start);
        Application.Quit();
    }
}
