// Issue 5: SaveSystem and InputManager's key bindings as the game calls them, read back in a new run.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;
using static Game;

public class SaveTests
{
    /// <summary>
    /// The save file sits under the shared data folder, so the tests and the child process started
    /// by NewProcess read and write the same file.
    /// </summary>
    static string SaveFile => Path.Combine(DataPath, "game_data.dat");

    [Fact]
    public void SaveWritesTheGameDataEncryptedAndHashedAndANewRunReadsItBack()
    {
        Start();
        // Starting alone writes the save file, before anything calls Save.
        Assert.True(File.Exists(SaveFile));
        var data = SaveSystem.Load();
        data.highestLevelCompleted = 3;
        SaveSystem.Save(data);
        var bytes = File.ReadAllBytes(SaveFile);
        // A field name must not appear as UTF-8 text, which shows the stored data is not plain
        // serialized text.
        Assert.DoesNotContain("highestLevelCompleted", Encoding.UTF8.GetString(bytes));
        // Checks the file layout: bytes 16 to 47 must equal the SHA-256 hash of every byte from
        // offset 48 to the end.
        Assert.Equal(SHA256.HashData(bytes.Skip(48).ToArray()), bytes.Skip(16).Take(32).ToArray());
        // Restarting with clean set to false keeps the file on disk, so the value read next comes
        // from the file and not from memory.
        Start(clean: false);
        Assert.Equal(3, SaveSystem.Load().GetHighestLevelCompleted());
    }

    [Fact]
    public void AChangedSaveFileIsRefusedAndAFreshOneWritten()
    {
        Start();
        SaveSystem.Load().SetHighestLevelCompleted(2);
        var bytes = File.ReadAllBytes(SaveFile);
        // Flips the lowest bit of the last byte, which lies in the hashed part, so the stored hash
        // no longer matches.
        bytes[^1] ^= 1;
        File.WriteAllBytes(SaveFile, bytes);
        Start(clean: false);
        Assert.Contains("Save file tampered with! Aborting load.", Output);
        Assert.True(Shown("Play"));
        // The refused load at start replaced the file with fresh data, so the changed bytes are
        // written back to test Load on its own.
        File.WriteAllBytes(SaveFile, bytes);
        Assert.Equal(0, SaveSystem.Load().GetHighestLevelCompleted()); // fresh data in hand
        Assert.Equal(0, SaveSystem.Load().GetHighestLevelCompleted()); // and in the fresh file
        // Twenty bytes is shorter than the 48 bytes of prefix and hash, so even the hash is
        // incomplete; the menu must still appear.
        File.WriteAllBytes(SaveFile, bytes[..20]);
        Start(clean: false);
        Assert.True(Shown("Play"));
    }

    [Fact]
    public void SettingsAreKeptInHandAndForANewRunAndValuesOutsideZeroToOneAreRefused()
    {
        Start();
        var data = SaveSystem.Load();
        data.SetMouseSensitivity(0.5f, 0.25f);
        data.SetSoundLevels(0.1f, 0.2f, 0.3f);
        // A named argument changes only the master level, and 0 is accepted as the lower bound.
        data.SetSoundLevels(masterVolume: 0);
        Assert.Equal(0.5f, data.GetMouseSensitivity().X);
        // With one argument, 2 is outside 0 to 1 and must throw.
        Assert.Throws<ArgumentOutOfRangeException>(() => data.SetMouseSensitivity(2));
        Assert.Throws<ArgumentOutOfRangeException>(() => data.SetSoundLevels(musicVolume: 1.5f));
        Start(clean: false);
        data = SaveSystem.Load();
        Assert.Equal((0.5f, 0.25f), (data.GetMouseSensitivity().X, data.GetMouseSensitivity().Y));
        var sound = data.GetSoundLevels();
        // The first value is 0 from the later call, and the other two are kept from the earlier
        // one.
        Assert.Equal((0f, 0.2f, 0.3f), (sound.MasterVolume, sound.MusicVolume, sound.EffectsVolume));
    }

    [Fact]
    public void ProgressIsKeptForANewRunAndANegativeKillCountOrALevelOutOfRangeIsRefused()
    {
        Start();
        var data = SaveSystem.Load();
        data.SetHighestLevelCompleted(4);
        data.SetEndlessHighestKillCount(12);
        Assert.Throws<ArgumentOutOfRangeException>(() => data.SetEndlessHighestKillCount(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => data.SetHighestLevelCompleted(-1));
        // Here 4 is accepted and 7 is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => data.SetHighestLevelCompleted(7));
        Start(clean: false);
        data = SaveSystem.Load();
        Assert.Equal((4, 12), (data.GetHighestLevelCompleted(), data.GetEndlessHighestKillCount()));
    }

    /// <summary>
    /// The order is the one GetAllKeyBinds yields: index 0 is Move_Forward and index 4 is Jump.
    /// </summary>
    static string[] Paths => InputManager.GetAllKeyBinds().Values.Select(b => b.effectivePath).ToArray();
    static readonly string[] Defaults = { "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d", "<Keyboard>/space" };

    /// <summary>Runs the start in a new process on those commands; what it printed.</summary>
    static string NewProcess(string commands)
    {
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            Environment = { [Application.DataPathVariable] = DataPath }
        };
        using var process = Process.Start(start);
        // Closing standard input marks the end of the command script.
        process.StandardInput.Write(commands);
        process.StandardInput.Close();
        // The output is read to the end before waiting, so a full output pipe cannot block the
        // child.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void ARebindingTakesTheNextKeyNotAMouseButtonAndANewRunKeepsIt()
    {
        Play();
        Assert.Equal(Defaults, Paths);
        InputManager.RebindBinding(InputManager.Binding.Move_Forward);
        // A mouse button during rebinding is ignored, so the bindings stay at their defaults.
        Tap("leftButton");
        Assert.Equal(Defaults, Paths);
        // Press holds the key, unlike Tap, so thirty frames are enough for the player to move past
        // z = 1.
        Engine.Press("upArrow");
        Frames(30);
        Assert.Equal("<Keyboard>/upArrow", Paths[0]);
        Assert.True(PlayerTransform.position.z > 1);
        var line = NewProcess("click Play\nwait 0.1\npress upArrow\nwait 0.5\nshow\n").Split('\n').First(l => l.StartsWith("Player "));
        // The line looks like "Player (x, y, z)", and the third part is z, parsed with the
        // invariant culture; the line is shown on failure.
        Assert.True(float.Parse(line.TrimEnd(')').Split(", ")[2], CultureInfo.InvariantCulture) > 1, line);
    }

    [Fact]
    public void RebindingOneActionKeepsTheOthersAndRestoringBringsTheDefaultsBackSaved()
    {
        Play();
        InputManager.RebindBinding(InputManager.Binding.Move_Forward);
        Tap("upArrow");
        InputManager.RebindBinding(InputManager.Binding.Jump);
        Tap("e");
        Start(clean: false);
        Assert.Equal(new[] { "<Keyboard>/upArrow", "<Keyboard>/e" }, new[] { Paths[0], Paths[4] });
        // Restoring one action resets only that action, so Jump stays on e.
        InputManager.RestoreToDefultBinding(InputManager.Binding.Move_Forward);
        Start(clean: false);
        Assert.Equal(new[] { "<Keyboard>/w", "<Keyboard>/e" }, new[] { Paths[0], Paths[4] });
        InputManager.ResetKeyBinds();
        Start(clean: false);
        Assert.Equal(Defaults, Paths);
    }
}
