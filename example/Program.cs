// The start: loads Logo, then plays the commands typed on standard input (see README).
using System;
using System.Globalization;
using UnityEngine;

Engine.scenes = SceneList.All();
Engine.Load("Logo");
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith("#")) continue;
    // Splitting into at most two parts keeps the rest of the line as one argument, so a path with
    // a space, such as Main Camera, stays whole.
    string[] parts = line.Split(' ', 2);
    string arg = parts.Length > 1 ? parts[1] : "";
    switch (parts[0])
    {
        // Invariant culture makes 0.5 parse the same under any locale.
        case "wait": Engine.Run(float.Parse(arg, CultureInfo.InvariantCulture)); break;
        case "click": Engine.Click(arg); break;
        case "key": Engine.Press(Enum.Parse<KeyCode>(arg)); break;
        case "show": Console.WriteLine(SceneList.Show(arg)); break;
        // Only the argument pause sends true; any other argument sends false.
        case "app": Engine.ApplicationPause(arg == "pause"); break;
        default: Console.WriteLine("unknown command: " + line); break;
    }
}
