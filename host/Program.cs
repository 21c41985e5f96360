// Stands in for the Unity player: starts the scene, then reads one command a line, runs it and
// a frame, and prints the screen, until end of input or QUIT.
using System;
using Host;
using UnityEngine;

Scene.Start();
Console.Write(Engine.Render());
string line;
while (!Engine.quit && (line = Console.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line))
        continue;
    Console.WriteLine("> " + line);
    Scene.Run(line);
    Console.Write(Engine.Render());
}
