using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace serial_tests
{
    /// <summary>
    /// Runs a stand-in from stubs/ under socat on a pty of its own, until disposed, and keeps what
    /// it logs.
    /// </summary>
    public class device : IDisposable
    {
        public string port = "/tmp/tty" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Process socat;
        List<string> log = new List<string>();

        public device(string standin, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("socat");
            info.ArgumentList.Add("PTY,link=" + port + ",raw,echo=0");
            info.ArgumentList.Add("EXEC:dotnet " + Path.Combine(AppContext.BaseDirectory, standin + ".dll") + " " + args);
            info.RedirectStandardError = true;
            socat = Process.Start(info);
            socat.ErrorDataReceived += (sender, e) => { lock (log) log.Add(e.Data); };
            socat.BeginErrorReadLine();
            // The stand-in logs a first line once it reads its input.
            for (int i = 0; i < 200 && log.Count == 0; i++)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits up to two seconds for a logged line that ends with text.
        /// </summary>
        public bool logged(string text)
        {
            for (int i = 0; i < 40; i++, Thread.Sleep(50))
            {
                lock (log)
                {
                    if (log.Exists(line => line != null && line.EndsWith(text)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void Dispose()
        {
            socat.Kill(true);
            socat.WaitForExit();
        }
    }
}
