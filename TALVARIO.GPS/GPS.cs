/*
 * Reads NMEA sentences from a GPS receiver on a serial port at 4800 baud, 8N1. Start opens the
 * port and starts a background thread that reads lines and passes them to an NmeaInterpreter,
 * whose events copy position, time, quality, satellites, speed and bearing into fields read
 * through the properties. When a read times out, or fails with an I/O error outside a stop, the
 * thread zeroes the values, raises GPSDataUpdate and starts a 4-second timer that calls Start
 * again on the same port. Stop turns that retry off. The static FindGPSComPort probes all ports in
 * parallel and returns those whose lines begin with "$GP".
 */
using System;
using System.Collections.Generic;

namespace TALVARIO.GPS
{
    using System.IO.Ports;
    using System.Threading;
    using System.Timers;

    public class GPS
    {
        private SerialPort _sPort;
        private Thread readThread;
        /// <summary>
        /// StopConnection clears this flag, which ends the read loop and keeps a line read after a
        /// stop from being parsed.
        /// </summary>
        private bool RunReadThread;   
        private string _comPort = "COM1";        
        private double _Latitude;
        private double _Longitude;
        private double _Altitude;
        private double _speed;
        private double _bearing;
        private DateTime _time;
        private GPSQuality _Quality;
        private int _sats;
        /// <summary>
        /// Only the read-failure path sets this flag, and only Stop clears it. While it is true, a
        /// failed Start restarts the timer, so retries go on until Stop.
        /// </summary>
        private bool _ReconnectOnFailure = false;
        private string _PreCom;

        /// <summary>
        /// This static state is shared by the probe threads of FindGPSComPort. RunningThreads
        /// counts the probes that have not finished.
        /// </summary>
        private static List<string> PortsFound = new List<string>();
        private static int RunningThreads = 0;
        private static object LockRunningThreads = new object();

        public double Bearing
        {
            get { return _bearing; }
        }
        public double Speed
        {
            get { return _speed; }
        }
        public double Latitude
        {
            get { return _Latitude; }
        }
        public double Longitude
        {
            get { return _Longitude; }
        }
        public double Altitude
        {
            get { return _Altitude; }
        }

        public DateTime SatTime
        {
            get { return _time; }
        }
        public GPSQuality Quality
        {
            get { return _Quality; }
        }
        public int Satellites
        {
            get { return _sats; }
        }        

        public delegate void GPSDataUpdateHandler();
        public event GPSDataUpdateHandler GPSDataUpdate;

        /// <summary>
        /// The GGA quality number is cast straight to this enum, so a number not listed here is
        /// kept as an unnamed value.
        /// </summary>
        public enum GPSQuality
        {
            NoSignal =0,
            Fixed_GPS = 1,
            Fixed_DGPS =2,
            Appreciated =6
        }

        System.Timers.Timer tmrReconnect = new System.Timers.Timer(4000);

        /// <summary>
        /// Constructor
        /// </summary>
        public GPS()
        {
            // Field initializers run before the constructor body, so Interpreter already exists
            // here even though it is declared further down.
            tmrReconnect.Elapsed += new ElapsedEventHandler(tmrReconnect_Elapsed);
            Interpreter.ParsedGPGGA += new NmeaInterpreter.ParsedGPGGAEventHandler(Interpreter_ParsedGPGGA);
            Interpreter.SpeedReceived += new NmeaInterpreter.SpeedReceivedEventHandler(Interpreter_SpeedReceived);
            Interpreter.BearingReceived+=new NmeaInterpreter.BearingReceivedEventHandler(Interpreter_BearingReceived);
        }

        void tmrReconnect_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped before Start runs, so a failing Start restarts it itself. This
            // gives one attempt every 4 seconds rather than repeated overlapping attempts.
            tmrReconnect.Stop();
            this.Start(_PreCom);
        }          
      
        void Interpreter_BearingReceived(double bearing)
        {
            _bearing = bearing;
        }

        void Interpreter_SpeedReceived(double speed)
        {
            _speed = speed;
        }

        /// <summary>
        /// Of the interpreter's events, only this one raises GPSDataUpdate. Speed and bearing are
        /// stored without notice, so subscribers read whatever values arrived last.
        /// </summary>
        void Interpreter_ParsedGPGGA(DateTime time,double Latitude, double Longitude, int Quality, int Satellites, double Altitude)
        {
            _Latitude = Latitude;
            _Longitude = Longitude;
            _Altitude = Altitude;
            _time = time;

            // For example, a Quality of 2 becomes Fixed_DGPS.
            _Quality = (GPSQuality)Quality;
            _sats = Satellites;

            // The event is raised on the read thread, so a slow handler delays the reading of the
            // next line.
            if (GPSDataUpdate != null)
                GPSDataUpdate();
        }

        NmeaInterpreter Interpreter = new NmeaInterpreter();

        /// <summary>
        /// Start the gps connection and datareception thread
        /// </summary>
        /// <param name="ComPort">serial port to connect to</param>
        /// <returns></returns>
        public bool Start(string ComPort)
        {
            // The previous port is closed and the values are cleared first, so calling Start twice
            // does not leave two readers running.
            StopConnection();

            _comPort = ComPort;
     
            // NewLine is set to CRLF below so that ReadLine splits the input at the end of each
            // NMEA sentence.
            _sPort = new SerialPort(_comPort, 4800, System.IO.Ports.Parity.None, 8, StopBits.One);
            _sPort.NewLine = "\r\n";
           
            try
            {
                _sPort.Open();
                RunReadThread = true;
                readThread = new Thread(new ThreadStart(DataReceiveThread));
                readThread.Start();
                return true;
            }
            catch
            {
                // The caller gets false. A retry is scheduled only after an earlier read failure
                // has turned reconnecting on.
                if (_ReconnectOnFailure)
                {
                    tmrReconnect.Start();
                }
                return false;
            }
        }
        /// <summary>
        /// Receives data from serialport in a thread
        /// </summary>
        private void DataReceiveThread()
        {                    
            try
            {
                // A receiver that stays silent for 5 seconds raises TimeoutException, which takes
                // the reconnect path.
                _sPort.ReadTimeout = 5000;

                while (RunReadThread)
                {
                    string s = _sPort.ReadLine();
                    // Under Mono a port whose receiver is gone reads as empty lines at once;
                    // BytesToRead then raises the I/O error that starts the reconnect path.
                    if (s.Length == 0 && _sPort.BytesToRead == 0)
                        continue;

                    // The flag is checked again because StopConnection may clear it while ReadLine
                    // is blocked.
                    if (RunReadThread)
                        Interpreter.Parse(s);
                }
            }
            catch (Exception e) when (e is TimeoutException || (e is System.IO.IOException && RunReadThread))
            {
                // execute when connection fails with timeout exception, or with an I/O error such
                // as an unplugged receiver while no Stop is under way
                _PreCom = this._comPort;
                // Called from this thread, StopConnection closes the port but skips Abort because
                // readThread is the current thread.
                StopConnection();
                _ReconnectOnFailure = true;
                
                // The event is raised after the values are zeroed, so subscribers see NoSignal and
                // zero satellites.
                if (GPSDataUpdate != null)
                    GPSDataUpdate();

                tmrReconnect.Start();
                

            }
            catch (Exception e)
            {
                // Other exceptions, such as the I/O error that follows a Stop, end the thread with
                // no reconnect.
                System.Console.WriteLine(e.Message);
            }
            finally 
            {
                // A thread that a later Start has already replaced leaves the new one's field alone.
                if (readThread == Thread.CurrentThread)
                    readThread = null;
            }
        }

        /// <summary>
        /// Stop the gps connection
        /// </summary>
        public void Stop()
        {
            _ReconnectOnFailure = false;
            StopConnection();
        }

        private void StopConnection()
        {
            // The flag is cleared before the port is closed, so the read thread's resulting
            // IOException falls to the general catch rather than the reconnect path.
            RunReadThread = false;

            this._Quality = GPSQuality.NoSignal;
            this._sats = 0;
            this._speed = 0;
            this._Latitude = 0;
            this._Longitude = 0;
            this._Altitude = 0;
            this._bearing = 0;
            
            if (_sPort != null)
            {
                try
                {
                    if (_sPort.IsOpen)
                    {
                        // Closing the port makes a blocked ReadLine in the read thread return with
                        // an exception, so the thread is ended before Abort is tried. The read
                        // thread itself, on its reconnect path, is not aborted, so that path goes on.
                        _sPort.Close();
                        if (readThread != null)
                            if (readThread.IsAlive && readThread != Thread.CurrentThread)
                                readThread.Abort();
                    }

                    // Setting the port to null lets a later call skip the close.
                    _sPort = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The probe opens the port, discards one line and tests the next one. Any exception,
        /// including the 500 ms read timeout, means no GPS. The counter is decremented after the
        /// try, so it drops whatever the outcome.
        /// </summary>
        private static void CheckGPSComPort(object Port)
        {
            string p = (string)Port;

            try
            {
                using (SerialPort sPort = new SerialPort())
                {
                    sPort.PortName = p;
                    sPort.BaudRate = 4800;
                    sPort.DataBits = 8;
                    sPort.StopBits = StopBits.One;
                    sPort.Parity = Parity.None;
                    sPort.Open();

                    sPort.ReadTimeout = 500;
                    // first ReadLine's sometimes return null
                    sPort.ReadLine();
                    // sometimes it is not a gga message
                    string s = sPort.ReadLine();
                    // Substring throws on a line shorter than three characters, and the catch
                    // treats that as no GPS.
                    if (s.Substring(0,3) == "$GP")
                    {
                        lock (PortsFound)
                        {
                            PortsFound.Add(p);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            lock (LockRunningThreads)
            {
                RunningThreads--;
            }
        }

        /// <summary>
        /// This method blocks the caller and polls every 200 ms until every probe has decremented
        /// RunningThreads.
        /// </summary>
        public static string[] FindGPSComPort()
        {
            lock (PortsFound)
            {
                PortsFound.Clear();
            }
            string[] Ports = System.IO.Ports.SerialPort.GetPortNames();

            for (int i = 0; i <= Ports.Length -1; i++)
            {
                lock (LockRunningThreads)
                {
                    // The counter is raised before the thread starts, so the wait loop cannot see
                    // zero before a probe has begun.
                    RunningThreads++;
                }
                Thread t = new Thread(new ParameterizedThreadStart(CheckGPSComPort));
                t.Start(Ports[i]);
            }
                        
            //wait 
            while (true)
            {
                if (RunningThreads == 0)
                    break;
                Thread.Sleep(200);
            }

            string[] PortsReturn;
            lock (PortsFound)
            {
                // The copy is taken under the lock. Ports appear in the order their probes
                // succeeded, not in the order of GetPortNames.
                PortsReturn = PortsFound.ToArray();
            }
            return PortsReturn;
           
        }
    }

}
