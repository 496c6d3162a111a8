// The start program: plays the engine's part. It builds the scene, runs the frame loop and reads
// commands from a script or standard input.
//   dotnet run --project host -- [--data DIR] [--platform android|iphone] [SCRIPT]
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    private const string DEFAULT_DATA = "savedata";

    public static int Main(string[] _args)
    {
        string data = DEFAULT_DATA;
        string script = null;
        RuntimePlatform platform = RuntimePlatform.Android;
        // Each option that takes a value consumes the next argument, and the first non-option
        // argument becomes the script; anything else ends the run with exit code 2, such as an
        // unknown option, a second script, a missing value or a platform other than android or
        // iphone.
        for (int i = 0; i < _args.Length; i++)
        {
            if (_args[i] == "--data" && i + 1 < _args.Length)
                data = _args[++i];
            else if (_args[i] == "--platform" && i + 1 < _args.Length && (_args[i + 1] == "android" || _args[i + 1] == "iphone"))
                platform = _args[++i] == "iphone" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android;
            else if (!_args[i].StartsWith("--") && script == null)
                script = _args[i];
            else
            {
                Console.Error.WriteLine("usage: host [--data DIR] [--platform android|iphone] [SCRIPT]");
                return 2;
            }
        }

        // A missing script exits before the data directory is created.
        if (script != null && !File.Exists(script))
        {
            Console.Error.WriteLine("no such script: " + script);
            return 2;
        }
        Directory.CreateDirectory(data);
        // A relative --data is resolved here against the current directory.
        Application.persistentDataPath = Path.GetFullPath(data);
        Application.platform = platform;
        TextReader input = script != null ? new StreamReader(script) : Console.In;
        // An exception in the game's code ends the run (the engine would only log it).
        PlayerLoop.ThrowExceptions = true;

        try
        {
            // The scene is built and woken before the command reader starts, so commands run
            // against a live scene.
            SceneBuilder.Build();
            var commands = new Commands();
            commands.Start();
            string line;
            // Reading stops when the game quits, input runs out or a line is "quit"; blank lines
            // and "#" lines are skipped without an echo.
            while (!Application.HasQuit && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                try
                {
                    commands.Run(line);
                }
                catch (HostException e)
                {
                    Console.WriteLine("[Host] " + e.Message);
                }
            }
        }
        catch (Exception e)
        {
            // A reflection wrapper is unwrapped so the game's own exception is printed.
            Console.WriteLine("[Exception] " + (e is System.Reflection.TargetInvocationException ? e.InnerException : e));
            return 1;
        }
        return 0;
    }
}
