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
        readonly StringBuilder output = new StringBuilder();

        public string DataFolder { get; }

        /// <summary>
        /// What the last command printed, up to the next prompt.
        /// </summary>
        public string Screen { get; private set; }

        public PhoneSession(string apiUrl, string dataFolder = null, string lang = "en_GB.UTF-8")
        {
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
            process = Process.Start(start);
            process.ErrorDataReceived += (s, e) => { lock (output) output.Append(e.Data == null ? "" : e.Data + "\n"); };
            process.BeginErrorReadLine();
            new Thread(Read) { IsBackground = true }.Start();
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
                    int prompt = text.StartsWith("> ") ? 0 : text.IndexOf("\n> ", StringComparison.Ordinal);
                    if (prompt >= 0)
                        return text.Substring(0, prompt);
                    if (process.HasExited)
                        return text;
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException("The phone gave no prompt:\n" + output);
        }

        public string Send(string command)
        {
            int from;
            lock (output)
                from = output.Length;
            process.StandardInput.WriteLine(command);
            return Screen = Wait(from).TrimStart('>', ' ');
        }

        /// <summary>
        /// The number the screen gives the element whose line holds the text, or -1.
        /// </summary>
        public int Number(string text, int occurrence = 1)
        {
            foreach (var line in Screen.Split('\n'))
                if (line.StartsWith("(") && line.Contains(text) && --occurrence == 0)
                    return int.Parse(line.Substring(1, line.IndexOf(')') - 1));
            return -1;
        }

        public string Tap(string text, int occurrence = 1)
        {
            int number = Number(text, occurrence);
            if (number < 0)
                throw new InvalidOperationException("No element with \"" + text + "\" on the screen:\n" + Screen);
            return Send(number.ToString());
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(30000))
                    process.Kill();
            }
            process.Dispose();
        }
    }
}
