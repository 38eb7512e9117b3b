// The host's start: `dotnet run --project example -- [--data DIR] [scene]`, then one command a line.
using System;
using System.IO;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var scene = "splash";
            Application.persistentDataPath = Path.GetFullPath("data");
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data") Application.persistentDataPath = Path.GetFullPath(args[++i]);
                else scene = args[i];
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            Scenes.Register();
            var host = new Host(Console.Out);
            host.Start(scene);
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                try
                {
                    host.Execute(line);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            AudioSource.WriteOutput();
            Engine.Reset();
            return 0;
        }
    }
}
