using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace IxlaLix
{
    internal static class InstallerCore
    {
        /// <summary>
        /// Scharfstellung auf High-DPI-Displays aktivieren.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
        private static extern bool SetProcessDPIAware();

        public static string ReadEmbeddedEula()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                using (Stream zipStream = assembly.GetManifestResourceStream("BravivioPayload.zip"))
                {
                    if (zipStream == null) return "EULA nicht gefunden.";
                    using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                    {
                        var eulaEntry = archive.GetEntry("EULA_DE.txt");
                        if (eulaEntry != null)
                        {
                            using (var reader = new StreamReader(eulaEntry.Open(), Encoding.UTF8))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch { }
            return "Bravivio AI Endbenutzer-Lizenzvertrag (Urheber: Max Mustermann).";
        }

        /// <summary>Prüfung: Payload muss lesbar und vollständig sein.</summary>
        public static int VerifySelfPayload()
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (Stream zipStream = assembly.GetManifestResourceStream("BravivioPayload.zip"))
            {
                if (zipStream == null) return 2;
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                {
                    if (archive.Entries.Count < 10) return 3;
                    bool hasLauncher = archive.GetEntry("run_bravivio.py") != null && archive.GetEntry("Bravivio AI.exe") != null;
                    return hasLauncher ? 0 : 4;
                }
            }
        }

        public static void ExtractPayload(string targetDir, Action<int, string> onProgress)
        {
            string basePath = Path.GetFullPath(targetDir);
            string normalized = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            Directory.CreateDirectory(normalized);
            string baseWithSep = normalized + Path.DirectorySeparatorChar;

            var assembly = Assembly.GetExecutingAssembly();
            using (Stream zipStream = assembly.GetManifestResourceStream("BravivioPayload.zip"))
            {
                if (zipStream == null) throw new InvalidOperationException("Eingebettetes Installationspaket fehlt.");
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                {
                    int total = Math.Max(1, archive.Entries.Count);
                    int idx = 0;

                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        idx++;
                        string relative = entry.FullName.Replace('/', Path.DirectorySeparatorChar);
                        string destinationFile = Path.GetFullPath(Path.Combine(normalized, relative));

                        if (!destinationFile.StartsWith(baseWithSep, StringComparison.OrdinalIgnoreCase))
                            throw new IOException("Unsicherer Archivpfad blockiert: " + entry.FullName);

                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(destinationFile);
                        }
                        else
                        {
                            string parent = Path.GetDirectoryName(destinationFile);
                            if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
                            entry.ExtractToFile(destinationFile, true);
                            if (onProgress != null && (idx % 6 == 0 || idx == total))
                            {
                                int pct = (int)Math.Round(idx * 100.0 / total);
                                onProgress(pct, "Entpacke (" + idx + "/" + total + "): " + entry.Name);
                            }
                        }
                    }
                }
            }
        }

        public static void CreateShortcuts(string targetDir)
        {
            CreateShortcuts(targetDir, true);
        }

        public static void CreateShortcuts(string targetDir, bool includeDesktop)
        {
            string exePath = Path.Combine(targetDir, "Bravivio AI.exe");
            string launcherPath = Path.Combine(targetDir, "run_bravivio.py");
            string iconPath = Path.Combine(targetDir, "bravivio", "assets", "bravivio.ico");
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string desktopShortcut = Path.Combine(desktop, "Bravivio AI.lnk");
            string folderShortcut = Path.Combine(targetDir, "Bravivio AI.lnk");

            if (includeDesktop)
            {
                foreach (string oldName in new string[] { "Bravivio.lnk", "Bravivio AI.lnk", "Bravivio AI · Mobile & Desktop AI.lnk" })
                {
                    string p = Path.Combine(desktop, oldName);
                    try { if (File.Exists(p)) File.Delete(p); } catch { }
                }
            }

            string exe = exePath.Replace("'", "''");
            string launcher = launcherPath.Replace("'", "''");
            string target = targetDir.Replace("'", "''");
            string desk = desktopShortcut.Replace("'", "''");
            string folderLnk = folderShortcut.Replace("'", "''");
            string iconClause = File.Exists(iconPath) ? "$s.IconLocation = '" + iconPath.Replace("'", "''") + ",0'; " : "";
            string shortcutTargetsList = includeDesktop ? ("@('" + desk + "', '" + folderLnk + "')") : ("@('" + folderLnk + "')");
            string combinedPS =
                "$useSignedExe = $false; " +
                "try { $sig = Get-AuthenticodeSignature -LiteralPath '" + exe + "' -ErrorAction SilentlyContinue; " +
                "if ($sig -and $sig.Status -eq 'Valid' -and $sig.SignerCertificate -and $sig.SignerCertificate.Subject -ne $sig.SignerCertificate.Issuer) { $useSignedExe = $true } } catch {}; " +
                "$sacOn = $false; try { $ci = Get-ItemProperty -Path 'HKLM:\\SYSTEM\\CurrentControlSet\\Control\\CI\\Policy' -Name 'VerifiedAndReputablePolicyState' -ErrorAction SilentlyContinue; " +
                "if ($ci -and [int]$ci.VerifiedAndReputablePolicyState -eq 1) { $sacOn = $true } } catch {}; " +
                "$pyw = ''; foreach ($cand in @( " +
                " (Join-Path $env:LOCALAPPDATA 'Programs\\Python\\Python312\\pythonw.exe'), " +
                " (Join-Path $env:LOCALAPPDATA 'Programs\\Python\\Python311\\pythonw.exe'), " +
                " (Join-Path $env:ProgramFiles 'Python312\\pythonw.exe'), " +
                " (Join-Path $env:ProgramFiles 'Python311\\pythonw.exe'), " +
                " (Join-Path '" + target + "' '.venv\\Scripts\\pythonw.exe'))) { if ($cand -and (Test-Path -LiteralPath $cand)) { $pyw = $cand; break } }; " +
                "if (-not $pyw) { $cmdPy = Get-Command pythonw -ErrorAction SilentlyContinue; if ($cmdPy) { $pyw = $cmdPy.Source } }; " +
                "$q = [char]34; " +
                "if ($useSignedExe -or -not $pyw) { " +
                "  $target = '" + exe + "'; $args = ''; " +
                "} else { " +
                "  $target = $pyw; $args = $q + '" + launcher + "' + $q + ' --gui'; " +
                "  if ($sacOn -and (Test-Path -LiteralPath '" + exe + "')) { Remove-Item -LiteralPath '" + exe + "' -Force -ErrorAction SilentlyContinue } " +
                "}; " +
                "$ws = New-Object -ComObject WScript.Shell; foreach ($lnk in " + shortcutTargetsList + ") { " +
                "  $s = $ws.CreateShortcut($lnk); " +
                "  $s.TargetPath = $target; " +
                "  $s.Arguments = $args; " +
                "  $s.WorkingDirectory = '" + target + "'; " +
                "  $s.Description = 'Bravivio AI — Private KI-Arbeitsumgebung'; " +
                "  " + iconClause + " " +
                "  $s.Save() }";

            var psi = new ProcessStartInfo("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -Command \"" + combinedPS + "\"");
            psi.CreateNoWindow = true; psi.UseShellExecute = false;
            try { using (var p = Process.Start(psi)) { if (p != null) p.WaitForExit(8000); } } catch { }
        }

        [STAThread]
        private static int Main(string[] args)
        {
            bool silent = false, verify = false;
            string defaultDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Bravivio AI");
            if (args != null)
            {
                foreach (string a in args)
                {
                    if (string.Equals(a, "--verify-self", StringComparison.OrdinalIgnoreCase)) verify = true;
                    else if (string.Equals(a, "--silent", StringComparison.OrdinalIgnoreCase)) silent = true;
                    else if (a != null && a.StartsWith("--dir=", StringComparison.OrdinalIgnoreCase))
                    {
                        string d = a.Substring(6).Trim();
                        if (!string.IsNullOrEmpty(d)) defaultDir = d;
                    }
                }
            }
            if (verify) return VerifySelfPayload();
            if (silent)
            {
                ExtractPayload(defaultDir, null);
                CreateShortcuts(defaultDir);
                return 0;
            }
            try { SetProcessDPIAware(); } catch { }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SetupForm(defaultDir, ReadEmbeddedEula()));
            return 0;
        }
    }
}
