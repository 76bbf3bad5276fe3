// The start: builds the scenes, starts the engine stand-in and runs it on typed commands, one a line.
using System;
using System.Globalization;
using UnityEngine;

Scenes.Register();
Engine.Start();
string line;
// quitRequested is checked before each read, so once it is set the loop stops without waiting for
// another line; end of input also ends the loop.
while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // Invariant culture, so a decimal point reads the same whatever the machine's locale.
    float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
    switch (words.Length == 0 ? "" : words[0])
    {
        case "": break;
        case "press": Engine.Press(words[1]); break;
        case "release": Engine.Release(words[1]); break;
        // The press and the release fall on either side of one Engine.Frame call.
        case "tap":
            Engine.Press(words[1]);
            Engine.Frame();
            Engine.Release(words[1]);
            break;
        case "look":
            Engine.Look(Number(1), Number(2));
            Engine.Frame();
            break;
        case "click":
            if (!Engine.Click(words[1])) Console.WriteLine($"no button {words[1]} on screen");
            break;
        case "wait": Engine.Wait(Number(1)); break;
        case "show": Console.Write(Engine.Show()); break;
        default: Console.WriteLine($"unknown command: {line}"); break;
    }
}
