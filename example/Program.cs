using System;
using System.Text;
using UnityEngine;

// Builds the scene, plays one frame, shows it, then takes one command a line until input ends.
Console.OutputEncoding = Encoding.UTF8;
var scene = new BoidsScene();
SceneHost.Play();
SceneHost.Frame();
var commands = new Commands(scene, Console.Out);
commands.Run("show");
string line;
while ((line = Console.ReadLine()) != null)
    commands.Run(line);
