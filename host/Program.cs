// The host's start: dotnet run --project host -- local | online [NAME [ROOM]]; then one command a line.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        // With no arguments the host runs a local world. An empty name makes a guest, and the room
        // defaults to room1.
        string worldtype = args.Length > 0 ? args[0] : "local";
        Game.Build(worldtype, args.Length > 1 ? args[1] : "", args.Length > 2 ? args[2] : "room1");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output = Game.Command(line);
            if (output.Length > 0) Console.Write(output.EndsWith("\n") ? output : output + "\n");
            // Loading a scene ends the host, because the objects that its commands address have
            // been destroyed.
            if (SceneManager.loadedScene != null)
            {
                Console.WriteLine("Scene \"" + SceneManager.loadedScene + "\" loaded; the host ends.");
                return 0;
            }
        }
        Engine.Quit();
        return 0;
    }
}
