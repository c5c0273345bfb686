using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace TALVARIO.Tests
{
    /// <summary>
    /// A serial line made by socat: the code under test opens Port, the test plays the device on
    /// the far end.
    /// </summary>
    sealed class SerialLine : IDisposable
    {
        public readonly string Port;
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly FileStream farEnd;
        private readonly StringBuilder received = new StringBuilder();
        private int consumed;

        public SerialLine(string port = null)
        {
            Directory.CreateDirectory(folder);
            Port = port ?? Path.Combine(folder, "A");
            string far = Path.Combine(folder, "B");
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + far) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(far)); i++)
                Thread.Sleep(50);
            farEnd = new FileStream(far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            new Thread(() =>
            {
                byte[] buffer = new byte[256];
                int n;
                try
                {
                    while ((n = farEnd.Read(buffer, 0, buffer.Length)) > 0)
                        lock (received)
                            received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                }
                catch (IOException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// What reached the far end since the last Expect.
        /// </summary>
        public string Unread
        {
            get { lock (received) return received.ToString().Substring(consumed); }
        }

        /// <summary>
        /// Waits up to 5 s for the text to reach the far end, and takes it.
        /// </summary>
        public void Expect(string text)
        {
            for (int i = 0; i < 100 && !Unread.Contains(text); i++)
                Thread.Sleep(50);
            Assert.Contains(text, Unread);
            consumed += Unread.IndexOf(text) + text.Length;
        }

        public void Send(string text)
        {
            farEnd.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
            farEnd.Flush();
        }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
            File.Delete(Port);
            Directory.Delete(folder, true);
        }
    }
}
