/*
 * Starts the bundled pythonw.exe on the app script, passing on user arguments, and returns 0, or
 * shows an error dialog and returns 1 if a file is missing or the start fails. Main builds the
 * command line, escaping each argument with QuoteArgument. It then passes the app, output,
 * bundle-root and config paths to the child through environment variables. Main does not wait for
 * the child to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        string appDir = Path.Combine(root, "app");
        string pythonw = Path.Combine(root, "runtime", "python", "pythonw.exe");
        string script = Path.Combine(appDir, "customer_launcher_qt.py");
        if (!File.Exists(pythonw))
        {
            MessageBox.Show("실행 런타임을 찾지 못했습니다.\n\n" + pythonw, "melrovik 로또센터", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        if (!File.Exists(script))
        {
            MessageBox.Show("실행 파일을 찾지 못했습니다.\n\n" + script, "melrovik 로또센터", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }

        // BaseDirectory normally ends with a separator, so trimming it keeps the bundle-root
        // variable free of a trailing slash.
        string bundleRoot = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string arguments = "-B \"" + script + "\"";
        if (args != null && args.Length > 0)
        {
            foreach (string arg in args)
            {
                // Blank or whitespace-only arguments are dropped, so an empty argument never
                // reaches the script.
                if (!String.IsNullOrWhiteSpace(arg))
                {
                    arguments += " " + QuoteArgument(arg);
                }
            }
        }

        ProcessStartInfo psi = new ProcessStartInfo();
        psi.FileName = pythonw;
        psi.Arguments = arguments;
        psi.WorkingDirectory = appDir;
        // Must be false for the EnvironmentVariables below to apply to the child.
        psi.UseShellExecute = false;
        psi.CreateNoWindow = true;
        psi.EnvironmentVariables["OPERATIONAL_BASE"] = appDir;
        psi.EnvironmentVariables["OPERATIONAL_OUTPUT_DIR"] = Path.Combine(appDir, "outputs", "operational_engine_20260513");
        psi.EnvironmentVariables["OPERATIONAL_BUNDLE_ROOT"] = bundleRoot;
        psi.EnvironmentVariables["OPERATIONAL_CONFIG_PATH"] = Path.Combine(bundleRoot, "operational_engine_config.json");
        psi.EnvironmentVariables["PYTHONDONTWRITEBYTECODE"] = "1";
        try
        {
            Process.Start(psi);
            return 0;
        }
        catch (Exception ex)
        {
            MessageBox.Show("프로그램을 시작하지 못했습니다.\n\n" + ex.Message, "melrovik 로또센터", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }

    /// <summary>
    /// Quotes one argument under Windows command-line parsing rules, so the child reads back the
    /// exact text.
    /// </summary>
    private static string QuoteArgument(string arg)
    {
        StringBuilder sb = new StringBuilder("\"");
        int backslashes = 0;
        foreach (char ch in arg)
        {
            if (ch == '\\')
            {
                backslashes++;
                continue;
            }
            if (ch == '"')
            {
                // Pending backslashes are doubled and one more escapes the quote: a\" becomes
                // a\\\".
                sb.Append('\\', backslashes * 2 + 1);
            }
            else
            {
                sb.Append('\\', backslashes);
            }
            backslashes = 0;
            sb.Append(ch);
        }
        // Trailing backslashes are doubled so the closing quote stays unescaped: C:\dir\ becomes
        // "C:\dir\\".
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }
}
