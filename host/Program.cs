// The start of the headless game: does the engine's part (paths, build settings, project context, frames).
// Usage: CantWaitToLearn.Host [--data DIR] [--until SCENE] [--frames N]
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CantWaitToLearn.Host
{
    /// <summary>
    /// Runs the game headlessly. It sets the data paths, applies the tables, starts the engine loop
    /// and loads the splash scene, then steps frames until the --until scene loads, the game
    /// requests quit or the --frames count runs out.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var data = Option(args, "--data") ?? Path.Combine(Path.GetTempPath(), "cantwaittolearn");
            var until = Option(args, "--until");
            // int.Parse throws on a non-numeric value. The default of -1 means there is no frame
            // limit.
            var frames = int.Parse(Option(args, "--frames") ?? "-1");
            Application.persistentDataPath = Path.Combine(data, "persistent");
            Application.temporaryCachePath = Path.Combine(data, "cache");

            GameTables.Apply();
            EngineLoop.Init();
            var reached = false;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                Console.WriteLine($"[host] scene loaded: {scene.name} ({mode})");
                // The |= keeps reached true once it is set, so a later scene load cannot clear it.
                reached |= scene.name == until;
            };
            SceneManager.LoadScene(MelvoRio.CantWaitToLearn.App.SceneHelper.Splash);

            for (var frame = 0; frames < 0 || frame < frames; frame++)
            {
                EngineLoop.Step();
                if (reached || Application.QuitRequested)
                    break;
                // 1000 / 60 is integer division, so the wait is 16 ms.
                EngineLoop.Context.WaitForWork(TimeSpan.FromMilliseconds(1000 / 60));
            }
            // The exit code is 1 only when --until was given and that scene never loaded.
            return until == null || reached ? 0 : 1;
        }

        private static string Option(string[] args, string name)
        {
            var index = Array.IndexOf(args, name);
            // A flag given as the last argument, with no value after it, yields null, the same as
            // a missing flag.
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
