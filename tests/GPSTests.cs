/*
 * The tests feed NMEA lines into a pseudo-terminal that GPS.GPS opens as its receiver, and they
 * wait on an AutoResetEvent set by GPSDataUpdate before they read its properties. They cover
 * parsing, checksum rejection, zeroed values when the line goes silent or disappears, recovery
 * after either, Stop freeing the port, and port discovery under /dev/ttyUSB names. Dispose stops
 * the GPS before killing the line.
 */
using System;
using System.IO;
using System.Threading;
using TALVARIO.GPS;
using Xunit;

namespace TALVARIO.Tests
{
    /// <summary>
    /// GPS over a pseudo-terminal, the test writing NMEA lines as the receiver.
    /// </summary>
    public class GPSTests : IDisposable
    {
        /// <summary>
        /// Degrees come from ddmm.mmm: 4807.038 gives 48 + 7.038/60 = 48.1173, and 01131.000 gives
        /// 11 + 31/60 = 11.516667.
        /// </summary>
        private const string North = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n";
        /// <summary>
        /// S and W negate: 3351.500 gives -(33 + 51.5/60) = -33.858333 and 15112.600 gives -(151 +
        /// 12.6/60) = -151.21; quality field 2 is expected as Fixed_DGPS.
        /// </summary>
        private const string South = "$GPGGA,081500.50,3351.500,S,15112.600,W,2,07,1.0,12.5,M,20.0,M,,*5A\r\n";
        /// <summary>
        /// Field 7, 022.4, is the speed in knots and field 8, 084.4, is the course; the later
        /// assertions read them as Speed and Bearing.
        /// </summary>
        private const string Course = "$GPRMC,081500.50,A,3351.500,S,15112.600,W,022.4,084.4,131226,003.1,W*46\r\n";

        private readonly SerialLine receiver = new SerialLine();
        private readonly GPS.GPS gps = new GPS.GPS();
        private readonly AutoResetEvent updated = new AutoResetEvent(false);

        public GPSTests()
        {
            gps.GPSDataUpdate += () => updated.Set();
        }

        public void Dispose()
        {
            gps.Stop();
            receiver.Dispose();
        }

        [Fact]
        public void StartReportsTheSentencesValues()
        {
            Assert.True(gps.Start(receiver.Port));
            receiver.Send(North);
            Assert.True(updated.WaitOne(5000));
            Assert.Equal(48.1173, gps.Latitude, 6);
            Assert.Equal(11.516667, gps.Longitude, 6);
            Assert.Equal(545.4, gps.Altitude, 6);
            Assert.Equal(GPS.GPS.GPSQuality.Fixed_GPS, gps.Quality);
            Assert.Equal(8, gps.Satellites);
            // hhmmss 123519 becomes 12 h 35 min 19 s added to today's UTC date.
            Assert.Equal(DateTime.UtcNow.Date.Add(new TimeSpan(12, 35, 19)), gps.SatTime);

            // Both sentences go out in one write; the AutoResetEvent keeps only one signal, so the
            // wait ends on whichever update comes first.
            receiver.Send(Course + South);
            Assert.True(updated.WaitOne(5000));
            Assert.Equal(-33.858333, gps.Latitude, 6);
            Assert.Equal(-151.21, gps.Longitude, 6);
            Assert.Equal(GPS.GPS.GPSQuality.Fixed_DGPS, gps.Quality);
            // 081500.50 gives t % 100 = 0.5, hence 500 ms.
            Assert.Equal(DateTime.UtcNow.Date.Add(new TimeSpan(0, 8, 15, 0, 500)), gps.SatTime);
            Assert.Equal(22.4, gps.Speed, 6);
            Assert.Equal(84.4, gps.Bearing, 6);

            // The altered checksum no longer matches, so the line is dropped: no update comes, and
            // the latitude keeps the southern value.
            receiver.Send(North.Replace("*47", "*46"));
            Assert.False(updated.WaitOne(1000));
            Assert.Equal(-33.858333, gps.Latitude, 6);
        }

        [Fact]
        public void StartFailsOnAMissingPort()
        {
            Assert.False(gps.Start("/dev/ttyTALVARIOmissing"));
        }

        [Fact]
        public void LostSignalZeroesTheValuesUntilTheReceiverTalksAgain()
        {
            Assert.True(gps.Start(receiver.Port));
            receiver.Send(North);
            Assert.True(updated.WaitOne(5000));

            // No more input is sent, so the next update is the lost-signal one, expected to zero
            // the values.
            Assert.True(updated.WaitOne(7000));
            Assert.Equal(GPS.GPS.GPSQuality.NoSignal, gps.Quality);
            Assert.Equal(0, gps.Latitude);
            Assert.Equal(0, gps.Altitude);
            Assert.Equal(0, gps.Satellites);

            // Resends every 500 ms, for up to 15 s, until the quality leaves NoSignal.
            for (int i = 0; i < 30 && gps.Quality == GPS.GPS.GPSQuality.NoSignal; i++)
            {
                receiver.Send(North);
                Thread.Sleep(500);
            }
            Assert.Equal(GPS.GPS.GPSQuality.Fixed_GPS, gps.Quality);
            Assert.Equal(48.1173, gps.Latitude, 6);
        }

        [Fact]
        public void UnpluggedReceiverZeroesTheValuesAndIsReconnected()
        {
            // A fixed path lets a second SerialLine recreate the link under the same name after
            // the first is disposed.
            string port = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (SerialLine unplugged = new SerialLine(port))
            {
                Assert.True(gps.Start(port));
                unplugged.Send(North);
                Assert.True(updated.WaitOne(5000));
            }
            // Leaving the using block kills socat and deletes the link, which is the unplugging
            // the GPS must notice within 3 s.
            Assert.True(updated.WaitOne(3000));
            Assert.Equal(GPS.GPS.GPSQuality.NoSignal, gps.Quality);
            Assert.Equal(0, gps.Latitude);

            using (SerialLine pluggedIn = new SerialLine(port))
            {
                for (int i = 0; i < 30 && gps.Quality == GPS.GPS.GPSQuality.NoSignal; i++)
                {
                    pluggedIn.Send(North);
                    Thread.Sleep(500);
                }
                Assert.Equal(GPS.GPS.GPSQuality.Fixed_GPS, gps.Quality);
            }
        }

        [Fact]
        public void StopEndsTheUpdatesAndFreesThePort()
        {
            Assert.True(gps.Start(receiver.Port));
            receiver.Send(North);
            Assert.True(updated.WaitOne(5000));

            gps.Stop();
            receiver.Send(North);
            // Six seconds with no update after Stop; the following Start then succeeds on the same
            // port.
            Assert.False(updated.WaitOne(6000));

            Assert.True(gps.Start(receiver.Port));
            receiver.Send(North);
            Assert.True(updated.WaitOne(5000));
        }

        [Fact]
        public void FindGPSComPortFindsTheTalkingReceiverOnly()
        {
            // Takes the first free /dev/ttyUSB number, then the next free one above it, so the
            // test adds links without replacing existing devices.
            int n = 0;
            while (File.Exists("/dev/ttyUSB" + n))
                n++;
            int m = n + 1;
            while (File.Exists("/dev/ttyUSB" + m))
                m++;

            using (SerialLine talking = new SerialLine("/dev/ttyUSB" + n))
            using (SerialLine silent = new SerialLine("/dev/ttyUSB" + m))
            {
                bool talk = true;
                // The talker keeps sending every 100 ms for as long as FindGPSComPort runs, so any
                // probe of that port sees NMEA.
                Thread talker = new Thread(() =>
                {
                    while (talk)
                    {
                        talking.Send(North);
                        Thread.Sleep(100);
                    }
                });
                talker.Start();
                string[] found = GPS.GPS.FindGPSComPort();
                talk = false;
                talker.Join();

                Assert.Contains(talking.Port, found);
                Assert.DoesNotContain(silent.Port, found);
            }
        }
    }
}
