using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxlaLix;
using Xunit;

public class InstallerTests
{
    /// <summary>
    /// The test output folder holds the stub tools. It goes first on PATH so a stub wins over any
    /// installed tool with the same name.
    /// </summary>
    private static readonly string ToolsDir = AppDomain.CurrentDomain.BaseDirectory;

    private static string NewTempDir()
    {
        // A random name gives each test its own empty folder. These folders are never deleted.
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static ZipArchive Payload()
    {
        // The resource name must match the one embedded in the InstallerCore assembly. A missing
        // resource gives a null stream, and ZipArchive throws on it.
        return new ZipArchive(typeof(InstallerCore).Assembly.GetManifestResourceStream("BravivioPayload.zip"));
    }

    // Runs BravivioSetup.exe under Mono as a user does, with stubs/powershell.exe on PATH.
    private static int RunSetup(string home, string args)
    {
        var psi = new ProcessStartInfo("mono", "\"" + typeof(InstallerCore).Assembly.Location + "\" " + args);
        psi.UseShellExecute = false;
        // Overriding HOME puts the programs and desktop folders under the temp folder.
        psi.EnvironmentVariables["HOME"] = home;
        psi.EnvironmentVariables["PATH"] = ToolsDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        using (var p = Process.Start(psi))
        {
            // ExitCode throws until the process has exited.
            p.WaitForExit();
            return p.ExitCode;
        }
    }

    [Fact]
    public void VerifySelfAcceptsTheEmbeddedPayload()
    {
        Assert.Equal(0, RunSetup(NewTempDir(), "--verify-self"));
    }

    [Fact]
    public void SilentInstallUnpacksEveryEntryAndMakesBothShortcuts()
    {
        string home = NewTempDir();
        string dir = Path.Combine(home, "Programs", "Bravivio AI");
        // The path contains a space, so the whole --dir argument is quoted.
        Assert.Equal(0, RunSetup(home, "--silent \"--dir=" + dir + "\""));
        using (var payload = Payload())
            foreach (var entry in payload.Entries)
                Assert.True(File.Exists(Path.Combine(dir, entry.FullName)), entry.FullName);
        foreach (string link in new[] { Path.Combine(dir, "Bravivio AI.lnk"), Path.Combine(home, "Desktop", "Bravivio AI.lnk") })
            Assert.Contains("TargetPath=" + Path.Combine(dir, "Bravivio AI.exe"), File.ReadAllText(link));
    }

    [Fact]
    public void ShortcutsWithoutDesktopLeaveTheDesktopAlone()
    {
        string dir = NewTempDir(), desktop = NewTempDir();
        File.WriteAllText(Path.Combine(desktop, "Bravivio.lnk"), "older link");
        // These settings stay on the whole test process after this test ends.
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
        Environment.SetEnvironmentVariable("PATH", ToolsDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        InstallerCore.CreateShortcuts(dir, false);
        Assert.True(File.Exists(Path.Combine(dir, "Bravivio AI.lnk")));
        // Passing false must neither add nor remove a desktop file.
        Assert.Equal(new[] { Path.Combine(desktop, "Bravivio.lnk") }, Directory.GetFiles(desktop));
    }

    [Fact]
    public void ExtractionProgressOnlyMovesUpTo100()
    {
        var seen = new List<int>();
        InstallerCore.ExtractPayload(NewTempDir(), delegate(int pct, string msg) { seen.Add(pct); });
        // The list matches its sorted copy only if the percentages never go down. Repeated values
        // still pass.
        Assert.Equal(seen.OrderBy(p => p), seen);
        Assert.Equal(100, seen.Last());
    }

    [Fact]
    public void WizardShowsThePayloadEulaAndInstallsOnlyOnceItIsAccepted()
    {
        string eula;
        using (var payload = Payload())
        using (var reader = new StreamReader(payload.GetEntry("EULA_DE.txt").Open()))
            eula = reader.ReadToEnd();
        using (var form = new SetupForm(NewTempDir(), InstallerCore.ReadEmbeddedEula()))
        {
            // This reads private fields by name. Renaming one in SetupForm makes GetField return
            // null, and this line then throws.
            Func<string, Control> field = name => (Control)typeof(SetupForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            var accept = (CheckBox)field("acceptEulaBox");
            Assert.Equal(eula, field("eulaBox").Text);
            Assert.False(field("installBtn").Enabled);
            accept.Checked = true;
            Assert.True(field("installBtn").Enabled);
            Assert.Equal("Bereit zur lokalen Installation.", field("statusLabel").Text);
            accept.Checked = false;
            Assert.False(field("installBtn").Enabled);
        }
    }
}
