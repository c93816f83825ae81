/*
 * Runs Phone.dll from the test output folder as a child process and talks to it over redirected
 * standard streams. The data folder, API URL, locale and an optional time zone are passed through
 * environment variables. A background thread reading stdout and the stderr event both append to
 * one buffer. Wait scans that buffer from an offset until a "> " prompt appears, which is how Send
 * knows a command's reply is complete. Number and Tap find numbered "(n) ..." elements on the
 * latest Screen. Dispose sends quit and fails the test if the output reported an app error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace NorsaLia.Tests
{
    /// <summary>
    /// Runs the app on the phone (stubs/Phone) as its start command does, and types commands.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Shared by the reader thread, the stderr handler and the calling thread, and locked on
        /// itself while the process may still write.
        /// </summary>
        readonly StringBuilder output = new StringBuilder();

        public string DataFolder { get; }

        /// <summary>
        /// What the last command printed, up to the next prompt.
        /// </summary>
        public string Screen { get; private set; }

        public PhoneSession(string apiUrl, string dataFolder = null, string lang = "C.UTF-8", string timeZone = null)
        {
            // By default each session gets a new empty folder, so no state carries over between
            // sessions.
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory().FullName;
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.Environment["XDG_DATA_HOME"] = DataFolder;
            start.Environment["NORSALIA_API_URL"] = apiUrl;
            start.Environment["LANG"] = lang;
            if (timeZone != null)
                start.Environment["TZ"] = timeZone;
            process = Process.Start(start);
            // A null Data marks the end of the stream and appends nothing.
            process.ErrorDataReceived += (s, e) => { lock (output) output.Append(e.Data == null ? "" : e.Data + "\n"); };
            process.BeginErrorReadLine();
            new Thread(Read) { IsBackground = true }.Start();
            // The startup screen is everything up to the first prompt.
            Screen = Wait(0);
        }

        void Read()
        {
            var buffer = new char[4096];
            int n;
            while ((n = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                lock (output)
                    output.Append(buffer, 0, n);
        }

        string Wait(int from)
        {
            var deadline = DateTime.Now.AddSeconds(90);
            while (DateTime.Now < deadline)
            {
                lock (output)
                {
                    var text = output.ToString(from, output.Length - from);
                    // A prompt counts only at the very start or right after a newline, so a "> "
                    // inside the text is not taken for one. For example, "abc\n> " yields "abc".
                    int prompt = text.StartsWith("> ") ? 0 : text.IndexOf("\n> ", StringComparison.Ordinal);
                    if (prompt >= 0)
                        return text.Substring(0, prompt);
                    // If the app has exited without a prompt, whatever it printed is returned.
                    if (process.HasExited)
                        return text;
                }
                Thread.Sleep(20);
            }
            // After 90 seconds without a prompt the whole output goes into the exception.
            throw new TimeoutException("The phone gave no prompt:\n" + output);
        }

        public string Send(string command)
        {
            int from;
            // The offset is taken before the command is written, so the reply lies entirely after
            // it.
            lock (output)
                from = output.Length;
            process.StandardInput.WriteLine(command);
            // Screen is replaced on every Send, so Number and Tap always read the latest reply.
            return Screen = Wait(from).TrimStart('>', ' ');
        }

        /// <summary>
        /// The number the screen gives the first element whose line holds the text, after the line
        /// that holds `after` when given; -1 when there is none.
        /// </summary>
        public int Number(string text, string after = null)
        {
            var lines = Screen.Split('\n');
            // If `after` is not on any line, FindIndex gives -1 and the loop condition fails at
            // once, so the result is -1. The search starts at the line holding `after` itself. For
            // example, "(12) Reload" yields 12, parsed between "(" and ")".
            int start = after == null ? 0 : Array.FindIndex(lines, l => l.Contains(after));
            for (int i = Math.Max(start, 0); i < lines.Length && start >= 0; i++)
                if (lines[i].StartsWith("(") && lines[i].Contains(text))
                    return int.Parse(lines[i].Substring(1, lines[i].IndexOf(')') - 1));
            return -1;
        }

        public string Tap(string text, string after = null)
        {
            int number = Number(text, after);
            if (number < 0)
                throw new InvalidOperationException("No element with \"" + text + "\" on the screen:\n" + Screen);
            return Send(number.ToString());
        }

        public void Dispose()
        {
            // Asks the app to quit and kills it if it has not exited within 30 seconds.
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(30000))
                    process.Kill();
            }
            process.Dispose();
            // Any "[phone] app error" in the output fails the test at disposal, even if its
            // assertions passed.
            if (output.ToString().Contains("[phone] app error"))
                throw new InvalidOperationException("The app threw on the phone:\n" + output);
        }
    }
}
