using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace serial_tests
{
    /// <summary>
    /// Runs a stand-in from stubs/ under socat on a pty of its own, until disposed.
    /// </summary>
    class device : IDisposable
    {
        public string port = "/tmp/tty" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Process socat;

        public device(string standin, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("socat");
            info.ArgumentList.Add("PTY,link=" + port + ",raw,echo=0");
            info.ArgumentList.Add("EXEC:dotnet " + Path.Combine(AppContext.BaseDirectory, standin + ".dll") + " " + args);
            socat = Process.Start(info);
            for (int i = 0; i < 100 && !File.Exists(port); i++)
            {
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            socat.Kill(true);
            socat.WaitForExit();
        }
    }
}
