using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

// Each test runs the example as a user does, in a fresh folder, and reads what it prints.
public class AshbringerTests
{
    private readonly string folder = Directory.CreateTempSubdirectory("ashbringer").FullName;

    private string ConfigFile => Path.Combine(folder, "BepInEx", "config", "com.calrarix.Ashbringer.cfg");

    private string Run(params string[] serverConfigs)
    {
        var start = new ProcessStartInfo("dotnet", serverConfigs.Prepend(Path.Combine(AppContext.BaseDirectory, "Example.dll")))
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
        };
        using var process = Process.Start(start)!;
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
        Run();
        var lines = File.ReadAllLines(ConfigFile);
        Assert.Equal("[Ashbringer Sword]", lines[0].Trim('\uFEFF'));
        Assert.Equal(30, lines.Count(line => line.Contains(" = ")));
        Assert.Contains("Enable = True", lines);
        Assert.Contains("Obsidian Ashbringer = 20", lines);
        Assert.Contains("Slash Damage = 300", lines);
        Assert.Contains("Poison Damage Per Level = 50", lines);
        Assert.Contains("Emission Color of AOE = 00CC001A", lines);

        Edit("Obsidian Ashbringer = 1", "Iron Ashbringer = 60", "Guck = plenty");
        Run();
        lines = File.ReadAllLines(ConfigFile);
        Assert.Contains("Obsidian Ashbringer = 5", lines);
        Assert.Contains("Iron Ashbringer = 60", lines);
        Assert.Contains("Guck = 25", lines);
    }
}
