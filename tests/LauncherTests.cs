/*
 * These tests copy the stubs directory and the built launcher into a fresh temporary bundle, then
 * run the launcher under mono with its standard output captured. One test checks the lines the
 * stub app prints. The other breaks a bundle file, waits for an error window, dismisses it with
 * Return, and checks that nothing was printed and the exit code is 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// Runs the built launcher as a user does, `mono CustomerLauncher.exe ...`, in a temporary bundle
// made of the exe and stubs/.
public class LauncherTests
{
    private static Process Start(string file, string arguments)
    {
        ProcessStartInfo psi = new ProcessStartInfo(file, arguments);
        // Output redirection needs UseShellExecute off.
        psi.UseShellExecute = false;
        psi.RedirectStandardOutput = true;
        return Process.Start(psi);
    }

    private static string Run(string file, string arguments)
    {
        using (Process p = Start(file, arguments))
        {
            // Reading everything before WaitForExit stops a child from blocking on a full output
            // pipe.
            string output = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return output;
        }
    }

    // Mono splits the Arguments string by shell-like rules.
    private static string Quote(string arg)
    {
        // Backslashes are doubled before quotes are escaped, so say "hi" becomes "say \"hi\"" and
        // dir\ becomes "dir\\".
        return "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    private static string MakeBundle()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the test output directory to the first ancestor that contains stubs.
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
        {
            dir = Path.GetDirectoryName(dir);
        }
        string bundle = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // The random bundle path does not exist yet, so cp -r creates it as a copy of stubs.
        Run("cp", "-r " + Quote(Path.Combine(dir, "stubs")) + " " + Quote(bundle));
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomerLauncher.exe"), Path.Combine(bundle, "CustomerLauncher.exe"));
        return bundle;
    }

    private static Process Launch(string bundle, params string[] args)
    {
        string arguments = Quote(Path.Combine(bundle, "CustomerLauncher.exe"));
        foreach (string arg in args)
        {
            arguments += " " + Quote(arg);
        }
        return Start("mono", arguments);
    }

    [Fact]
    public void StartsTheAppWithTheUserArguments()
    {
        string bundle = MakeBundle();
        using (Process launcher = Launch(bundle, "two words", "say \"hi\"", "dir\\", " ", "second"))
        {
            launcher.WaitForExit();
            Assert.Equal(0, launcher.ExitCode);
            string app = Path.Combine(bundle, "app");
            // There is no line for the single-space argument, so the launcher must not pass it on.
            string expected = String.Join("\n",
                "arg: two words", "arg: say \"hi\"", "arg: dir\\", "arg: second",
                "cwd: " + app,
                "OPERATIONAL_BASE=" + app,
                "OPERATIONAL_OUTPUT_DIR=" + Path.Combine(app, "outputs", "operational_engine_20260513"),
                "OPERATIONAL_BUNDLE_ROOT=" + bundle,
                "OPERATIONAL_CONFIG_PATH=" + Path.Combine(bundle, "operational_engine_config.json"),
                "PYTHONDONTWRITEBYTECODE=1");
            Assert.Equal(expected, launcher.StandardOutput.ReadToEnd().Trim());
        }
        Directory.Delete(bundle, true);
    }

    [Theory]
    [InlineData("rm", "runtime/python/pythonw.exe")]
    [InlineData("rm", "app/customer_launcher_qt.py")]
    [InlineData("chmod -x", "runtime/python/pythonw.exe")]
    public void ReportsABrokenBundleInADialog(string command, string file)
    {
        string bundle = MakeBundle();
        // Runs through sh so that a command with a flag, such as chmod -x, is split into words.
        Run("sh", "-c " + Quote(command + " " + Path.Combine(bundle, file)));
        using (Process launcher = Launch(bundle, "first"))
        {
            string window = "";
            // Polls every half second, up to 60 times (about 30 seconds), until xdotool prints a
            // window id.
            for (int i = 0; i < 60 && window == ""; i++)
            {
                Thread.Sleep(500);
                // The full title is not matched here: Mono sets WM_NAME in a form xdotool's search misreads.
                window = Run("xdotool", "search --name \"^melrovik \"");
            }
            Assert.Equal("melrovik 로또센터", Run("xdotool", "getwindowname " + window));
            Run("xdotool", "windowfocus --sync " + window + " key Return");
            // The broken bundle must produce no standard output before the launcher exits with
            // code 1.
            Assert.Equal("", launcher.StandardOutput.ReadToEnd());
            launcher.WaitForExit();
            Assert.Equal(1, launcher.ExitCode);
        }
        Directory.Delete(bundle, true);
    }
}
