using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace TALVARIO.PEI
{
    public class ATCommands
    {
        /// <summary>
        /// The receive parser is a state machine over these modes: a blank header line, the command
        /// or result line, optional data lines up to a blank line, then the result code.
        /// </summary>
        private enum eReceivingMode { ExpectHeader, ExpectFirstLine, ExpectSecondLine, ExpectFreeLine, ExpectResultLine };
        SerialPort port;
        Thread thrRunSendQueue = null;
        Thread thrIncommingCommands = null;

        object SyncReadThread = new object();
        object SyncRawLog = new object();

        CommandOut WaitingCommand = null;
        IncomingCommand ReceivingPackage = null;
        private eReceivingMode ReceivingMode = eReceivingMode.ExpectHeader;

        /// <summary>
        /// Set when a solicited reply or result code arrives; the send thread blocks on it, so only
        /// one command is ever in flight.
        /// </summary>
        ManualResetEvent WaitForAnswer = new ManualResetEvent(false);

        /// <summary>
        /// Both queues are drained by their own threads; SyncQueue.Dequeue is used as a blocking
        /// wait in those loops.
        /// </summary>
        SyncQueue<CommandOut> CommandQueue = new SyncQueue<CommandOut>();
        SyncQueue<IncomingCommand> CommandInQueue = new SyncQueue<IncomingCommand>();

        #region Properties
        private PackageReceivedHandler m_receiver;
        /// <summary>
        /// Eventhandler für empfangene Pakete
        /// </summary>
        public event PackageReceivedHandler PackageReceived { add { m_receiver += value; } remove { m_receiver -= value; } }

        public delegate void PackageReceivedHandler(object sender, PackageReceivedEventArgs e);

        private dlgRawData m_dlgRawDataReceived;
        private dlgRawData m_dlgRawDataSent;

        public delegate void dlgRawData(RawCommandEventArgs e);

        public event dlgRawData RawDataReceived { add { m_dlgRawDataReceived += value; } remove { m_dlgRawDataReceived -= value; } }
        public event dlgRawData RawDataSent { add { m_dlgRawDataSent += value; } remove { m_dlgRawDataSent -= value; } }

        #endregion

        #region open port
        /// <summary>
        /// Port öffnen, damit COM-Verbindung aufbauen
        /// </summary>
        /// <param name="PortName">Name des Ports "COM1"</param>
        /// <param name="BaudRate">Baudrate</param>
        /// <param name="Handshake">Handshake-Verfahren - im Prinzip Flußkontrolle</param>
        /// <returns></returns>
        public bool Open(string PortName, int BaudRate = 9600, Handshake Handshake = System.IO.Ports.Handshake.RequestToSend)
        {
            // Reopening disposes the old port first, so the handler attached to it can no longer
            // fire.
            if (port != null)
            {
                port.Close();
                port.Dispose();
                port = null;
            }

            port = new SerialPort();
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
            try
            {
                port.PortName = PortName;
                port.BaudRate = BaudRate;
                port.DataBits = 8;
                port.StopBits = StopBits.One;
                port.Parity = Parity.None;
                port.Handshake = Handshake;
                // ReadLine splits on CRLF; replies from the terminal are parsed line by line.
                port.NewLine = "\r\n";
                port.Open();

                // Threads from an earlier Open are stopped and then recreated, so at most one send
                // thread and one dispatch thread run at a time.
                CloseThreads();

                if (thrRunSendQueue == null)
                {
                    this.thrRunSendQueue = new Thread(new ThreadStart(this.ThreadRunSendQueue));
                    thrRunSendQueue.Name = "AT Command Send";
                    this.thrRunSendQueue.Start();
                }

                if (thrIncommingCommands == null)
                {
                    thrIncommingCommands = new Thread(new ThreadStart(ThreadCommandIn));
                    thrIncommingCommands.Name = "AT Command In";
                    this.thrIncommingCommands.Start();
                }
                // Mono never raises DataReceived, so there a thread hands waiting bytes on until
                // this port is closed or gone.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    SerialPort polled = port;
                    Thread thrPoll = new Thread(() =>
                    {
                        try
                        {
                            while (polled.IsOpen)
                            {
                                if (polled.BytesToRead > 0)
                                    port_DataReceived(polled, null);
                                else
                                    Thread.Sleep(10);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    });
                    thrPoll.IsBackground = true;
                    thrPoll.Start();
                }
                // DTR is raised only after the threads run, so replies the terminal sends at once
                // reach a waiting parser.
                port.DtrEnable = true;
                return port.IsOpen;
            }
            catch (Exception x)
            {
                Console.WriteLine("Fehler beim Öffnen des Ports: " + x.Message);
                return false;
            }
        }
        #endregion

        #region Log
        private void LogTelegramm(string comment, string zeile)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + "\t" + ReceivingMode.ToString().PadRight(20) + "\t" + comment.PadRight(50) + "\t" + zeile);
        }

        #endregion

        /// <summary>
        /// Prüft ob es eine Result Code ist
        /// </summary>
        /// <param name="Line"></param>
        /// <returns></returns>
        private bool IsResultCode(string Line)
        {
            // The comparison ignores case. CONNECT and +CME ERROR match by prefix, because those
            // lines carry trailing text such as an error number.
            if (Line.ToUpper() == "OK" || Line.ToUpper() == "BUSY" || Line.ToUpper() == "NO DIAL TONE" || Line.ToUpper() == "NO CARRIER" || Line.ToUpper() == "ERROR" || (Line.Length >= 7 && Line.ToUpper().Substring(0, 7) == "CONNECT") || (Line.Length >= 10 && Line.ToUpper().Substring(0, 10) == "+CME ERROR"))
                return true;
            else
                return false;
        }

        private void AppendRawLog(string sLines)
        {
            // The send thread and the receive handler both log; one writer at a time.
            lock (SyncRawLog)
            {
                System.IO.StreamWriter sw = new System.IO.StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\ATRawData.log", true);
                // Trailing white space is removed, so the stored line always ends in exactly one
                // CRLF.
                sw.Write(sLines.TrimEnd() + "\r\n");
                sw.Close();
            }
        }

        /// <summary>
        /// Telegramm empfangen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // The port that raised the event is read, not the field, which Close or a reopen may
            // null or replace meanwhile.
            SerialPort sp = (SerialPort)sender;
            // The lock keeps the parse state consistent if the port raises this event again while
            // a previous call is still reading.
            lock (SyncReadThread)
            try
            {
                // ReadLine blocks until a full line arrives, so a partial line at the end of the
                // buffer holds this handler until the rest comes in.
                while (sp.BytesToRead > 0)
                {
                    string l = sp.ReadLine();
                    AppendRawLog("<- "+l);
                    // Lines are trimmed before parsing, so a line holding only white space counts
                    // as a blank line.
                    l = l.Trim();

                    RawCommandEventArgs rce = new RawCommandEventArgs();
                    rce.Data = l;
                    if (m_dlgRawDataReceived != null)
                        m_dlgRawDataReceived(rce);

                    switch (ReceivingMode)
                    {
                        case eReceivingMode.ExpectHeader:
                            if (l == "")
                            {
                                ReceivingPackage = new IncomingCommand();
                                ReceivingMode = eReceivingMode.ExpectFirstLine;
                                LogTelegramm("Header empfangen", l);
                            }
                            else
                            {
                                LogTelegramm("Erwarte Leerzeile, kam nicht!", l);
                            }
                            break;
                        case eReceivingMode.ExpectFirstLine:
                            if (l == "")
                            {
                                ReceivingPackage = new IncomingCommand();
                                // A second blank line restarts the package; the mode stays
                                // ExpectFirstLine.
                                ReceivingMode = eReceivingMode.ExpectFirstLine;
                                LogTelegramm("Leerzeile empfangen. Nicht erwartet! Eigentlich erwartet: Befehl - Kommt ein Unsolicited Telegramm dazwischen?", l);
                            }
                            else if (IsResultCode(l))
                            {
                                // A result code with no data line in front of it belongs to the
                                // command being waited on, or is dropped if none is waiting.
                                if (this.WaitingCommand != null)
                                {
                                    // Antworttelegramm kommt gar nicht. Deswegen bleibt dieser Eintrag null und es kann nur der Status des Antworttelegramms sein!
                                    ReceivingPackage.CommandOut = this.WaitingCommand;
                                    ReceivingPackage.ResultCode = l;
                                    if (!ReceivingPackage.ResultOK)
                                        ReceivingPackage.Command = WaitingCommand.CommandName;
                                    ReceivingMode = eReceivingMode.ExpectHeader;
                                    ReceivingPackage.Unsolicited = false;
                                    LogTelegramm("Erwarteter Antwortcode", l);
                                    IncommingPackage(ReceivingPackage);
                                }
                                else
                                {
                                    LogTelegramm("Nicht erwarteter Antwortcode", l);
                                    ReceivingMode = eReceivingMode.ExpectHeader;
                                    ReceivingPackage = new IncomingCommand();
                                }
                            }
                            else
                            {
                                ReceivingPackage.Command = l;
                                // A line is taken as the reply when it starts with the waiting
                                // command name, ignoring case; for example "+CGPS: 1" matches
                                // "+CGPS". Any other line is reported as unsolicited and the
                                // waiting command stays pending.
                                if (this.WaitingCommand != null && ReceivingPackage.Command.Length >= this.WaitingCommand.CommandName.Length && ReceivingPackage.Command.Substring(0, this.WaitingCommand.CommandName.Length).ToLower() == WaitingCommand.CommandName.ToLower())
                                {
                                    ReceivingPackage.CommandOut = this.WaitingCommand;
                                    ReceivingMode = eReceivingMode.ExpectFreeLine;
                                    ReceivingPackage.Unsolicited = false;
                                    LogTelegramm("Erwartetes Antworttelegramm", l);
                                }
                                else
                                {
                                    ReceivingPackage.Unsolicited = true; // Unsolicited
                                    IncommingPackage(ReceivingPackage);
                                    ReceivingPackage = null;
                                    LogTelegramm("Unsolicited Telegramm", l);
                                    ReceivingMode = eReceivingMode.ExpectHeader;
                                }
                            }

                            break;
                        case eReceivingMode.ExpectFreeLine:
                            if (l == "") // muss eigentlich vorhanden sein
                            {
                                // Packages in this mode are always solicited, because unsolicited
                                // lines go straight back to ExpectHeader.
                                if (!ReceivingPackage.Unsolicited)
                                {
                                    ReceivingMode = eReceivingMode.ExpectResultLine;
                                    LogTelegramm("Erwartete Leerzeile empfangen", l);
                                }
                            }
                            else
                            {
                                // Evtl. Daten, die gelesen werden müssen
                                ReceivingPackage.AdditionalData.Add(l.Split(','));
                                LogTelegramm("Weitere Daten empfangen", l);
                            }

                            break;
                        case eReceivingMode.ExpectResultLine:
                            LogTelegramm("Ergebniszeile empfangen", l);
                            // Whatever line follows the blank line is taken as the result code,
                            // even if it is not a known code.
                            ReceivingPackage.ResultCode = l;
                            IncommingPackage(ReceivingPackage);
                            ReceivingPackage = null;
                            ReceivingMode = eReceivingMode.ExpectHeader;
                            break;
                    }
                }
            }
            // A port that Close or a reopen shuts underneath the handler ends the reading quietly,
            // rather than with an exception on the event thread.
            catch (InvalidOperationException)
            {
            }
            catch (System.IO.IOException)
            {
            }
        }

        /// <summary>
        /// Incomming-Thread mit Parsen der Daten und evtl. wait oder PackageInformation starten
        /// </summary>
        /// <param name="cmd"></param>
        private void IncommingPackage(IncomingCommand cmd)
        {
            // Clearing WaitingCommand and setting WaitForAnswer releases the send thread to send
            // the next queued command.
            if (!cmd.Unsolicited) // Jedes empfangene, nicht unsolicited-Paket muss auch das XXX OK sein - denn es wird auf sowas und kein echtes Kommando gewartet
            {
                WaitingCommand = null;
                LogTelegramm("Wait for Answer Reset!", "");
                this.WaitForAnswer.Set();
            }

            if (cmd.Command != null)
            {
                // "NAME: a,b" is split into Command "NAME" and parameters ["a","b"], and the
                // parameters are put at the front of AdditionalData.
                if (cmd.Command.Contains(": "))
                {
                    string c = cmd.Command.Substring(0, cmd.Command.IndexOf(": "));
                    string args = cmd.Command.Substring(c.Length + 2);
                    string[] arrParameters = args.Split(',');
                    cmd.Command = c;
                    cmd.Parameter = arrParameters;
                    cmd.AdditionalData.Insert(0,arrParameters);
                }

            }
            // A caller of a synchronous send waits on WaitForCommand; the reply is attached before
            // the event is signalled, and only once it is split, so the caller finds it whole.
            if (cmd.CommandOut != null)
                if (cmd.CommandOut.WaitForCommand != null)
                {
                    cmd.CommandOut.CommandIn = cmd;
                    cmd.CommandOut.WaitForCommand.Set();
                }
            // Listeners are called from the dispatch thread, not from the serial event, so a slow
            // handler does not stall parsing.
            CommandInQueue.Enqueue(cmd);
        }
        /// <summary>
        /// Hier werden die PackageReceived - Events "gequeued" in einem eigenen Thread aufgerufen
        /// </summary>
        private void ThreadCommandIn()
        {
            // This loop ends only when the thread is aborted; CloseThreads waits for its end.
            try
            {
                while (true)
                {
                    IncomingCommand cmd = CommandInQueue.Dequeue();
                    if (m_receiver != null)
                        m_receiver(this, new PackageReceivedEventArgs(cmd));
                }

            }
            catch (ThreadAbortException ex)
            {
                Console.WriteLine("Send Command In abgebrochen!" + ex.Message);
            }

        }


        #region Close Port 
        /// <summary>
        /// Schließt den Port
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            if (port != null)
            {
                // DTR is dropped before the port closes, matching the raise in Open.
                port.DtrEnable = false;

                if (port.IsOpen)
                    port.Close();

                port = null;
            }
            CloseThreads();
            return true;
        }


        private void CloseThreads()
        {
            if (thrRunSendQueue != null)
            {
                // Abort is followed by a wait for the thread's end, so a new thread is never started
                // while the old one is still running.
                thrRunSendQueue.Abort();
                thrRunSendQueue.Join();
                this.thrRunSendQueue = null;
            }

            if (thrIncommingCommands != null)
            {
                thrIncommingCommands.Abort();
                thrIncommingCommands.Join();
                thrIncommingCommands = null;
            }
        }
        #endregion
        #region Queuing and SendQueue

        /// <summary>
        /// Sendet alle Kommandos in der Queue mit Sync zur Antwort 
        /// </summary>
        private void ThreadRunSendQueue()
        {
            try
            {
                while (true)
                {
                    CommandOut command;
                    command = CommandQueue.Dequeue();

                    // Reset comes before sending, so a reply to an earlier command cannot release
                    // the wait for this one.
                    WaitForAnswer.Reset();
                    this.WaitingCommand = command;

                    string sendCommand = "";
                    string prefix = "";

                    // Commands that are empty or start with "+" get "AT" in front, so "+GPSPOS?"
                    // goes out as "AT+GPSPOS?". Any other command is sent unchanged.
                    if (command.Command.Length == 0 || command.Command.Substring(0, 1) == "+")
                        prefix = "AT";

                    if (command.Message != null && command.Message.Length > 0)
                        sendCommand = prefix + command.Command + ("\r\n") + command.Message + (char)26;
                    else
                        sendCommand = prefix + command.Command + ("\r\n");
                    SendData(sendCommand);
                    // The thread waits without a timeout; if no reply or result code arrives, the
                    // commands behind this one are never sent.
                    this.WaitForAnswer.WaitOne();

                }
            }
            catch (ThreadAbortException ex)
            {
                Console.WriteLine("Send Queue abgebrochen!" + ex.Message);
            }
        }

        /// <summary>
        /// Reihent das Kommando mit Parameter oder mehrere Kommandos ein.
        /// </summary>
        /// <param name="cmd">Kommando und Parameter, getrennt durch Kommata bzw. mehrere Kommandos</param>
        public void EnqueueCommand(params CommandOut[] cmd)
        {
            foreach (var item in cmd)
            {
                CommandQueue.Enqueue(item);
            }
        }

        /// <summary>
        /// Sendet ein Kommando wie angegeben an die Modems
        /// </summary>
        /// <param name="data">Kommand bzw. bereits sendefertiger String</param>
        private void SendData(string data)
        {
            // When the port is closed or missing, the data is dropped and nothing is logged or
            // raised.
            if (port != null && port.IsOpen)
            {
                AppendRawLog("-> " + data);
                LogTelegramm("Befehl gesendet", data.Replace("\r\n", ""));

                RawCommandEventArgs rce = new RawCommandEventArgs();
                rce.Data = data;
                if (m_dlgRawDataSent != null)
                    m_dlgRawDataSent(rce);
                    
                port.Write(data);
            }
        }

        #endregion
    }
}
