// Runs both libraries against a radio and a GPS receiver (stubs/run-example.sh starts stand-ins).
// Usage: Example.exe <radio port> <motorola|sepura|other>
using System;
using System.Threading;
using TALVARIO.PEI;
using TALVARIO.PEI.Enum;

namespace TALVARIO.Example
{
    static class Example
    {
        static int Main(string[] args)
        {
            ATCommands at = new ATCommands();
            at.PackageReceived += (sender, e) => Console.WriteLine("PACKAGE " + Describe(e.Package));
            // A port that cannot be opened ends the run with exit code 1.
            if (!at.Open(args[0]))
                return 1;

            // Hersteller names are matched ignoring case, so "sepura" selects Sepura.
            PEI.PEI pei = new PEI.PEI(at, (Hersteller)System.Enum.Parse(typeof(Hersteller), args[1], true));
            Console.WriteLine("GPS POSITION " + new Capabilities(pei).GPSPosition);

            CommandOut sms = new CommandOut("+CMGS=1001,1,0,40");
            sms.Message = "Hallo";
            // EnqueueCommand returns at once; the replies arrive later through PackageReceived.
            at.EnqueueCommand(new CommandOut("+CTSP=1,3,130"), sms, new CommandOut("+CNUM?"));
            Console.WriteLine("SYNC " + Describe(pei.SendCommandSync(new CommandOut("+CSQ?"))));

            string[] ports = GPS.GPS.FindGPSComPort();
            Console.WriteLine("GPS PORTS " + string.Join(", ", ports));
            if (ports.Length > 0)
            {
                GPS.GPS gps = new GPS.GPS();
                gps.GPSDataUpdate += () => Console.WriteLine("GPS {0:F5} {1:F5} alt {2} {3} sats {4} speed {5} bearing {6}", gps.Latitude, gps.Longitude, gps.Altitude, gps.Quality, gps.Satellites, gps.Speed, gps.Bearing);
                gps.Start(ports[0]);
                Thread.Sleep(3000);
                gps.Stop();
            }
            at.Close();
            return 0;
        }

        static string Describe(IncomingCommand p)
        {
            // Parameter can be null, and the empty array keeps string.Join working.
            return p.Command + " [" + string.Join(",", p.Parameter ?? new string[0]) + "] " + p.ResultCode + (p.Unsolicited ? " unsolicited" : "");
        }
    }
}
