// Stand-in for a TETRA radio terminal on its serial PEI, for the example: a device these
// machines do not have. Usage: Radio.exe <far end of a pty pair> <motorola|sepura>
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace TALVARIO.Stubs
{
    static class Radio
    {
        static Stream line;
        static int messages;

        static void Main(string[] args)
        {
            // Reading and writing through one Mono FileStream would send buffered input back.
            Stream input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            line = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            bool motorola = args[1] == "motorola";

            // Each line typed on standard input goes out as an unsolicited telegram.
            new Thread(() =>
            {
                string typed;
                while ((typed = Console.ReadLine()) != null)
                    Write("\r\n" + typed + "\r\n");
            }) { IsBackground = true }.Start();

            StringBuilder received = new StringBuilder();
            bool inMessage = false;
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (inMessage && b == 26)
                {
                    // The text after AT+CMGS ends with Ctrl-Z.
                    Write("\r\n+CMGS: " + ++messages + "\r\n\r\nOK\r\n");
                    inMessage = false;
                    received.Clear();
                }
                else if (!inMessage && (b == '\r' || b == '\n'))
                {
                    string command = received.ToString().Trim().ToUpperInvariant();
                    received.Clear();
                    if (command.StartsWith("AT+CMGS="))
                        inMessage = true;
                    else if (motorola && command == "AT+GPSPOS?")
                        Write("\r\n+GPSPOS: " + DateTime.UtcNow.ToString("HH:mm:ss") + ",N,5231.2000,E,01324.3000,7\r\n\r\nOK\r\n");
                    else if (command.Length > 0)
                        Write("\r\nOK\r\n");
                }
                else
                    received.Append((char)b);
            }
        }

        static void Write(string text)
        {
            lock (line)
            {
                line.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
                line.Flush();
            }
        }
    }
}
