/*
 * Drives the built Example.dll through dotnet in a separate process whose working folder is a new
 * temporary directory, so the plug-in's settings land in that folder's BepInEx/config. Run
 * forwards server .cfg paths as arguments and returns what was printed. Edit changes chosen keys
 * in the saved file between runs. The tests check the defaults written on a first start, the
 * clamping and fallback of edited values, how settings reach the sword, and that a server's values
 * apply at the first synchronization but not at a later one.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

// Each test runs the example as a user does, in a fresh folder, and reads what it prints.
public class AshbringerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with its own empty folder
    /// and no saved settings.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("ashbringer").FullName;

    /// <summary>
    /// Matches BaseUnityPlugin's BepInEx/config/&lt;GUID&gt;.cfg, resolved against the process's
    /// working folder.
    /// </summary>
    private string ConfigFile => Path.Combine(folder, "BepInEx", "config", "com.calrarix.Ashbringer.cfg");

    private string Run(params string[] serverConfigs)
    {
        // Example.dll goes first, so the server config paths become the program's args.
        var start = new ProcessStartInfo("dotnet", serverConfigs.Prepend(Path.Combine(AppContext.BaseDirectory, "Example.dll")))
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
        };
        using var process = Process.Start(start)!;
        // Output is read to the end before waiting, so a full output pipe cannot block the child
        // while the test waits for it to exit.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    private void Edit(params string[] settings)
    {
        var text = File.ReadAllText(ConfigFile);
        foreach (var setting in settings)
            text = Regex.Replace(text, $"(?m)^{setting.Split(" = ")[0]} = .*$", setting);
        File.WriteAllText(ConfigFile, text);
    }

    [Fact]
    public void FirstStartWritesDefaults_NextStartKeepsEditsClampsAndFallsBack()
    {
        // No file exists yet, so every Bind keeps its default and writes it out with its comments.
        Run();
        var lines = File.ReadAllLines(ConfigFile);
        // Trim removes a byte order mark, if the writer put one before the first section header.
        Assert.Equal("[Ashbringer Sword]", lines[0].Trim('\uFEFF'));
        // Counts the "key = value" lines, that is, the number of bound settings.
        Assert.Equal(30, lines.Count(line => line.Contains(" = ")));
        Assert.Contains("Enable = True", lines);
        Assert.Contains("Obsidian Ashbringer = 20", lines);
        Assert.Contains("Slash Damage = 300", lines);
        Assert.Contains("Poison Damage Per Level = 50", lines);
        Assert.Contains("Emission Color of AOE = 00CC001A", lines);

        Edit("Obsidian Ashbringer = 1", "Iron Ashbringer = 60", "Guck = plenty");
        Run();
        lines = File.ReadAllLines(ConfigFile);
        // Traced: the next Bind reads "1", which is below the range, so the setter clamps it to
        // the minimum 5 and Bind writes 5 back. "plenty" fails conversion, so the entry falls back
        // to its default 25. The in-range 60 is kept.
        Assert.Contains("Obsidian Ashbringer = 5", lines);
        Assert.Contains("Iron Ashbringer = 60", lines);
        Assert.Contains("Guck = 25", lines);
    }

    [Fact]
    public void DefaultSettingsRegisterTheSwordAndItsRecipe()
    {
        var output = Run();
        Assert.Contains("In m_items: 1", output);
        Assert.Contains("Item: Corrupted Ashbringer (prefab Ashbringer)", output);
        Assert.Contains("Recipe: crafted at piece_artisanstation, repaired at piece_artisanstation, station level 2, amount 1, enabled True", output);
        Assert.Contains("Cost: Obsidian 20 (+5 per level)", output);
        Assert.Contains("Cost: Iron 50 (+25 per level)", output);
        Assert.Contains("Cost: Guck 25 (+10 per level)", output);
        Assert.Contains("Cost: Ooze 10 (+5 per level)", output);
        Assert.Contains("Damages: damage 0, blunt 0, slash 300, pierce 135, chop 0, pickaxe 0, fire 0, frost 0, lightning 0, poison 100, spirit 100", output);
        Assert.Contains("Damages per level: damage 0, blunt 0, slash 25, pierce 25, chop 0, pickaxe 0, fire 0, frost 0, lightning 0, poison 50, spirit 25", output);
        Assert.Contains("Tool tier: 5, attack force: 30, max quality: 10", output);
        Assert.Contains("Hit effects: vfx_HitSparks, sfx_sword_hit, fx_hit_camshake; block effects: sfx_metal_blocked, vfx_blocked, fx_block_camshake; " +
            "trigger effects: fx_hit_camshake; trail effects: sfx_sword_swing", output);
        Assert.Contains("Secondary attack hit: blobaoe; terrain hit: blobaoe", output);
        // On this first run the colour is the in-memory default, with alpha 0.1. The saved 1A
        // would read back as 26/255, which prints as 0.102.
        Assert.Contains("blobaoe: hits characters False, colour RGBA(0.000, 0.800, 0.000, 0.100)", output);
        // The vanilla prefab's material has no colour set and Aoe keeps its default true, which
        // shows that the clone was changed and not the original.
        Assert.Contains("blob_aoe: hits characters True, colour RGBA(0.000, 0.000, 0.000, 0.000)", output);
    }

    [Fact]
    public void EditedSettingsReachTheSword_EnableOffDisablesTheRecipe()
    {
        Run();
        // "false" converts despite its case. 0000FFFF decodes to blue 1 and alpha 1, as the last
        // assertion expects.
        Edit("Enable = false", "Ooze = 40", "Fire Damage = 70", "Spirit Damage Per Level = 9", "Emission Color of AOE = 0000FFFF");
        var output = Run();
        Assert.Contains("station level 2, amount 1, enabled False", output);
        Assert.Contains("Cost: Ooze 40 (+5 per level)", output);
        Assert.Contains("fire 70,", output);
        // This is the per-level line, where poison is 50; the base line has poison 100 and spirit
        // 100.
        Assert.Contains("poison 50, spirit 9", output);
        Assert.Contains("blobaoe: hits characters False, colour RGBA(0.000, 0.000, 1.000, 1.000)", output);
    }

    [Fact]
    public void InitialSyncAppliesServerValues_LaterSyncOnlyLogs()
    {
        var server = Path.Combine(folder, "server.cfg");
        File.WriteAllText(server, "[Ashbringer Sword]\nSlash Damage = 999\nSpirit Damage Per Level = 7\nAttack Force = 60\nTool Tier = 9\nObsidian Ashbringer = 100\n");
        var later = Path.Combine(folder, "later.cfg");
        File.WriteAllText(later, "[Ashbringer Sword]\nSlash Damage = 1\nAttack Force = 2\n");
        // Part 0 is printed before any join, part 1 after the first server and part 2 after the
        // later one.
        var output = Run(server, later).Split("Joining a server with ");
        Assert.Contains("Initial Config sync event received", output[1]);
        Assert.Contains("In m_items: 1", output[1]);
        Assert.Contains("slash 999,", output[1]);
        Assert.Contains("poison 50, spirit 7", output[1]);
        Assert.Contains("Tool tier: 9, attack force: 60,", output[1]);
        Assert.Contains("Cost: Obsidian 100 (+5 per level)", output[1]);
        Assert.Contains("Config sync event received", output[2]);
        Assert.DoesNotContain("Initial", output[2]);
        // Skipping two lines drops the ones that name the file and report the event. Equality of
        // the rest shows the later server's Slash Damage 1 and Attack Force 2 changed nothing
        // printed.
        Assert.Equal(output[1].Split('\n').Skip(2), output[2].Split('\n').Skip(2));
    }
}
