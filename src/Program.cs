/*
 * Starts the app if a local Python virtual environment with four required packages is present, and
 * otherwise runs a PowerShell installer script with a hidden window. Both child processes start in
 * the executable's folder, with its bin subfolder put ahead of PATH. The launcher does not wait
 * for the child: it returns 0 once the start succeeds, or shows an error dialog and returns 1.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        string pythonw = Path.Combine(baseDir, @"venv\Scripts\pythonw.exe");
        string sitePackages = Path.Combine(baseDir, @"venv\Lib\site-packages");
        // Any missing piece, whether pythonw or one of the four package folders, sends control to
        // the installer.
        bool instalado = File.Exists(pythonw)
            && Directory.Exists(Path.Combine(sitePackages, "faster_whisper"))
            && Directory.Exists(Path.Combine(sitePackages, "pyannote"))
            && Directory.Exists(Path.Combine(sitePackages, "torch"))
            && Directory.Exists(Path.Combine(sitePackages, "Cryptodome"));

        try {
            ProcessStartInfo psi;
            if (instalado) {
                string argumentos = "\"" + Path.Combine(baseDir, "transcriptor_gui.py") + "\"";
                foreach (string a in args) {
                    // Quoting keeps an argument containing spaces as one argument; quotes are escaped and the
                    // backslashes before them or the closing quote doubled, so the child gets each argument as given.
                    string escapado = Regex.Replace(a, @"(\\*)""", @"$1$1\""");
                    // For example, an argument ending in a backslash, such as C:\x\, is passed as
                    // "C:\x\\", so the child still receives C:\x\.
                    argumentos += " \"" + Regex.Replace(escapado, @"(\\+)\z", "$1$1") + "\"";
                }
                psi = new ProcessStartInfo(pythonw, argumentos);
            } else {
                string powershell = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.System),
                    @"WindowsPowerShell\v1.0\powershell.exe");
                psi = new ProcessStartInfo(powershell,
                    "-NoProfile -ExecutionPolicy Bypass -STA -WindowStyle Hidden -File \""
                    + Path.Combine(baseDir, "instalador.ps1") + "\" -DesdeExe");
                psi.CreateNoWindow = true;
            }
            psi.WorkingDirectory = baseDir;
            // Setting EnvironmentVariables requires shell execution to be off, and CreateNoWindow
            // only takes effect when it is off.
            psi.UseShellExecute = false;
            // Putting bin first makes programs in it win over same-named ones elsewhere on PATH,
            // for the child only.
            psi.EnvironmentVariables["PATH"] = Path.Combine(baseDir, "bin") + ";" + Environment.GetEnvironmentVariable("PATH");
            Process.Start(psi);
            return 0;
        } catch (Exception e) {
            MessageBox.Show("No se pudo abrir TorviVik:\n" + e.Message
                + "\n\nVuelve a ejecutar TorviVik-Setup.exe.", "TorviVik",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }
}
