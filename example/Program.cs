// The start: builds the scene and runs frames on commands read from standard input.
using System;
using System.Linq;

public static class Program
{
    public static void Main(string[] args)
    {
        var scene = SceneBuilder.Build(args.Contains("--editor"));
        var host = new Host(scene);
        host.Frames(1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!host.Run(line, Console.WriteLine)) break;
        }
    }
}
