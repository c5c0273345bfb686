// Stand-in for an NMEA GPS receiver, for the example: a device these machines do not have.
// Writes $GPGGA and $GPRMC four times a second for a position moving from a start point at a
// set speed and course. Usage: GpsReceiver.exe <far end of a pty pair> [lat lon knots course]
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace TALVARIO.Stubs
{
    static class GpsReceiver
    {
        static void Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            double latitude = args.Length > 4 ? double.Parse(args[1]) : 52.52;
            double longitude = args.Length > 4 ? double.Parse(args[2]) : 13.405;
            double knots = args.Length > 4 ? double.Parse(args[3]) : 30;
            double course = args.Length > 4 ? double.Parse(args[4]) : 45;

            using (Stream line = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
            {
                while (true)
                {
                    // One knot is one arc minute of latitude an hour.
                    double minutes = knots / 3600 / 4;
                    latitude += minutes * Math.Cos(course * Math.PI / 180) / 60;
                    longitude += minutes * Math.Sin(course * Math.PI / 180) / 60 / Math.Cos(latitude * Math.PI / 180);

                    string time = DateTime.UtcNow.ToString("HHmmss.ff");
                    string position = Angle(latitude, 2, "N", "S") + "," + Angle(longitude, 3, "E", "W");
                    string text = Sentence("GPGGA," + time + "," + position + ",1,08,0.9,34.0,M,46.9,M,,")
                        + Sentence("GPRMC," + time + ",A," + position + "," + knots.ToString("0.0") + "," + course.ToString("0.0") + "," + DateTime.UtcNow.ToString("ddMMyy") + ",,");
                    line.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
                    line.Flush();
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// Decimal degrees as (d)ddmm.mmmm and the hemisphere.
        /// </summary>
        static string Angle(double degrees, int digits, string positive, string negative)
        {
            double a = Math.Abs(degrees);
            return Math.Floor(a).ToString(new string('0', digits)) + ((a - Math.Floor(a)) * 60).ToString("00.0000") + "," + (degrees < 0 ? negative : positive);
        }

        /// <summary>
        /// "$body*hh" with the XOR of the body's characters, and CRLF.
        /// </summary>
        static string Sentence(string body)
        {
            int sum = 0;
            foreach (char c in body)
                sum ^= c;
            return "$" + body + "*" + sum.ToString("X2") + "\r\n";
        }
    }
}
