using System;
using System.Globalization;

namespace TALVARIO.GPS
{
    /// <summary>
    /// Reads NMEA 0183 sentences and raises the values of $GPGGA and $GPRMC.
    /// </summary>
    public class NmeaInterpreter
    {
        public delegate void ParsedGPGGAEventHandler(DateTime time, double Latitude, double Longitude, int Quality, int Satellites, double Altitude);
        public delegate void SpeedReceivedEventHandler(double speed);
        public delegate void BearingReceivedEventHandler(double bearing);

        public event ParsedGPGGAEventHandler ParsedGPGGA;
        public event SpeedReceivedEventHandler SpeedReceived;
        public event BearingReceivedEventHandler BearingReceived;

        /// <summary>
        /// Parses one line. A line without a matching "*hh" checksum, a cut-off line and any
        /// other sentence are ignored.
        /// </summary>
        public void Parse(string sentence)
        {
            sentence = sentence.Trim();
            int star = sentence.IndexOf('*');
            if (!sentence.StartsWith("$") || star < 0 || !HasValidChecksum(sentence, star))
                return;

            string[] Words = sentence.Substring(1, star - 1).Split(',');
            if (Words[0] == "GPGGA" && Words.Length > 9)
            {
                // hhmmss.ss is the time of day in UTC.
                double t = Number(Words[1]);
                DateTime time = DateTime.UtcNow.Date.AddHours((int)t / 10000).AddMinutes((int)t / 100 % 100).AddSeconds(t % 100);
                if (ParsedGPGGA != null)
                    ParsedGPGGA(time, Degrees(Words[2], Words[3]), Degrees(Words[4], Words[5]), (int)Number(Words[6]), (int)Number(Words[7]), Number(Words[9]));
            }
            else if (Words[0] == "GPRMC" && Words.Length > 8)
            {
                // Speed over ground in knots, course over ground in degrees.
                if (SpeedReceived != null)
                    SpeedReceived(Number(Words[7]));
                if (BearingReceived != null)
                    BearingReceived(Number(Words[8]));
            }
        }

        private static bool HasValidChecksum(string sentence, int star)
        {
            int sum = 0;
            for (int i = 1; i < star; i++)
                sum ^= sentence[i];
            int given;
            return int.TryParse(sentence.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out given) && given == sum;
        }

        /// <summary>
        /// An empty field, or one that is no number, reads as 0.
        /// </summary>
        private static double Number(string field)
        {
            double value;
            return double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// ddmm.mmmm or dddmm.mmmm to decimal degrees, negative for S and W.
        /// </summary>
        private static double Degrees(string field, string hemisphere)
        {
            double v = Number(field);
            double degrees = Math.Floor(v / 100);
            degrees += (v - degrees * 100) / 60;
            return hemisphere == "S" || hemisphere == "W" ? -degrees : degrees;
        }
    }
}
