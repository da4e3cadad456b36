using System;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Example
{
    // The frame loop with typed commands: standard input is read on a background thread and each
    // command runs on the main thread at the start of a frame, and the next one after the frame that
    // follows it. `frames N` and `wait SECONDS` hold back the next command.
    public static class Terminal
    {
        public static void Run(bool showScreen)
        {
            Thread reader = new Thread(Read) { IsBackground = true };
            reader.Start();
            EngineLoop.RunUntil(() =>
            {
                if (showScreen)
                {
                    ScreenText.PrintIfChanged();
                }
                return false;
            }, 0.02f, int.MaxValue, true);
        }

        static void Read()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                }
                else if (words.Length == 2 && words[0] == "frames" && int.TryParse(words[1], out int frames))
                {
                    Pass(OnMain(() => Time.frameCount) + frames);
                }
                else
                {
                    Pass(OnMain(() => { Commands.Execute(line); return Time.frameCount; }) + 2);
                }
            }
        }

        // Waits until the frame count reaches frame; after a command, the frame that sees its key
        // press has run.
        static void Pass(int frame)
        {
            while (Time.frameCount < frame && !Application.quitRequested)
            {
                Thread.Sleep(2);
            }
        }

        internal static T OnMain<T>(Func<T> action)
        {
            T result = default(T);
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                EngineLoop.Post(() =>
                {
                    try
                    {
                        result = action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            return result;
        }
    }
}
