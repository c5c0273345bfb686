/*
 * Each test runs against its own pseudo-terminal pair, because xUnit builds a new instance per
 * test: the constructor opens ATCommands on one end and Dispose closes it before tearing the line
 * down. The test plays the radio: Expect waits for the bytes the library wrote and Send writes the
 * reply. Every PackageReceived package lands in a list that Package(index) polls, and Answer runs
 * a blocking call on a task while this thread answers for the radio.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TALVARIO.PEI;
using TALVARIO.PEI.Enum;
using Xunit;

namespace TALVARIO.Tests
{
    /// <summary>
    /// ATCommands, PEI and Capabilities over a pseudo-terminal, the test playing the radio.
    /// </summary>
    public class ATCommandsTests : IDisposable
    {
        private readonly SerialLine radio = new SerialLine();
        private readonly ATCommands at = new ATCommands();
        private readonly List<IncomingCommand> packages = new List<IncomingCommand>();

        public ATCommandsTests()
        {
            // The list is locked here and in Package because it is read while the event may still
            // be adding to it.
            at.PackageReceived += (sender, e) => { lock (packages) packages.Add(e.Package); };
            Assert.True(at.Open(radio.Port));
        }

        public void Dispose()
        {
            at.Close();
            radio.Dispose();
        }

        private IncomingCommand Package(int index)
        {
            // Polls for up to 100 × 50 ms = 5 s; if the package still has not come, the indexer
            // throws and the test fails.
            for (int i = 0; i < 100 && packages.Count <= index; i++)
                Thread.Sleep(50);
            lock (packages)
                return packages[index];
        }

        /// <summary>
        /// Runs the call while the radio waits for the expected bytes and answers them.
        /// </summary>
        private T Answer<T>(Func<T> call, string expected, string reply)
        {
            // The call runs on a pool thread because calls such as SendCommandSync block until the
            // reply arrives, and that reply must come from this thread.
            Task<T> task = Task.Run(call);
            radio.Expect(expected);
            radio.Send(reply);
            // The 5 s bound makes a missing reply fail the test instead of hanging it.
            Assert.True(task.Wait(5000));
            return task.Result;
        }

        [Fact]
        public void OpenFailsOnAMissingPort()
        {
            Assert.False(new ATCommands().Open("/dev/ttyTALVARIOmissing"));
        }

        [Fact]
        public void EnqueuedCommandsGoOutOneAtATime()
        {
            CommandOut sms = new CommandOut("+CMGS=1234,1,0,16");
            sms.Message = "Hallo";
            at.EnqueueCommand(new CommandOut("+CGPS=20"), sms);

            radio.Expect("AT+CGPS=20\r\n");
            // Nothing more may reach the radio in 300 ms: the second command is held back until
            // the first has its OK.
            Thread.Sleep(300);
            Assert.Equal("", radio.Unread);
            radio.Send("\r\nOK\r\n");
            // The message text comes after CRLF and is ended by Ctrl-Z (0x1a), not by a line end.
            radio.Expect("AT+CMGS=1234,1,0,16\r\nHallo\x1a");
        }

        [Fact]
        public void ReplyAndUnsolicitedTelegramBecomePackages()
        {
            CommandOut cmd = new CommandOut("+X?");
            at.EnqueueCommand(cmd);
            radio.Expect("AT+X?\r\n");
            // A telegram arriving while +X? is pending must still be told apart from the reply and
            // is raised first.
            radio.Send("\r\n+CTXG: 1,2\r\n");
            radio.Send("\r\n+X: 1,2\r\ndata,line\r\n\r\nOK\r\n");

            IncomingCommand unsolicited = Package(0);
            Assert.True(unsolicited.Unsolicited);
            Assert.Equal("+CTXG", unsolicited.Command);

            IncomingCommand reply = Package(1);
            Assert.False(reply.Unsolicited);
            Assert.Same(cmd, reply.CommandOut);
            Assert.Equal("+X", reply.Command);
            Assert.Equal(new[] { "1", "2" }, reply.Parameter);
            // AdditionalData holds the parameters "1,2" as its first entry, then the data line
            // split at its comma.
            Assert.Equal(new[] { new[] { "1", "2" }, new[] { "data", "line" } }, reply.AdditionalData);
            Assert.Equal("OK", reply.ResultCode);
        }

        [Fact]
        public void RawDataEventsSeeTheLines()
        {
            List<string> sent = new List<string>(), received = new List<string>();
            at.RawDataSent += e => sent.Add(e.Data);
            at.RawDataReceived += e => received.Add(e.Data);
            at.EnqueueCommand(new CommandOut("+X?"));
            radio.Expect("AT+X?\r\n");
            radio.Send("\r\n+X: 1\r\n\r\nOK\r\n");
            Package(0);
            Assert.Equal(new[] { "AT+X?\r\n" }, sent);
            // Received lines come without CRLF and keep the empty ones, while sent data keeps the
            // "AT" prefix and the CRLF.
            Assert.Equal(new[] { "", "+X: 1", "", "OK" }, received);
        }

        [Fact]
        public void SendCommandSyncReturnsTheReply()
        {
            PEI.PEI pei = new PEI.PEI(at, Hersteller.Motorola);
            IncomingCommand reply = Answer(() => pei.SendCommandSync(new CommandOut("+GPSPOS?")), "AT+GPSPOS?\r\n", "\r\n+GPSPOS: 12:00:00,N,52,E,13,4\r\n\r\nOK\r\n");
            Assert.Equal("OK", reply.ResultCode);
            Assert.Equal("+GPSPOS", reply.Command);
            Assert.Equal(new[] { "12:00:00", "N", "52", "E", "13", "4" }, reply.Parameter);
        }

        [Fact]
        public void GPSPositionFollowsManufacturerAndResultCode()
        {
            Capabilities motorola = new Capabilities(new PEI.PEI(at, Hersteller.Motorola));
            // The Motorola query maps OK to Available, error 50 to CurrentlyNotSupported and error
            // 35 to Unavailable.
            Assert.Equal(Capabilities.ServiceAvailability.Available, Answer(() => motorola.GPSPosition, "AT+GPSPOS?\r\n", "\r\nOK\r\n"));
            Assert.Equal(Capabilities.ServiceAvailability.CurrentlyNotSupported, Answer(() => motorola.GPSPosition, "AT+GPSPOS?\r\n", "\r\n+CME ERROR: 50\r\n"));
            Assert.Equal(Capabilities.ServiceAvailability.Unavailable, Answer(() => motorola.GPSPosition, "AT+GPSPOS?\r\n", "\r\n+CME ERROR: 35\r\n"));

            Capabilities sepura = new Capabilities(new PEI.PEI(at, Hersteller.Sepura));
            Assert.Equal(Capabilities.ServiceAvailability.CurrentlyNotSupported, Answer(() => sepura.GPSPosition, "AT+CGPS=20\r\n", "\r\n+CME ERROR: 4\r\n"));

            // For Other the answer comes without any exchange: the empty Unread after 300 ms shows
            // that nothing was sent.
            Assert.Equal(Capabilities.ServiceAvailability.Unavailable, new Capabilities(new PEI.PEI(at, Hersteller.Other)).GPSPosition);
            Thread.Sleep(300);
            Assert.Equal("", radio.Unread);
        }

        [Fact]
        public void CommandsFlowAgainAfterCloseAndOpen()
        {
            // Close followed by Open on the same object and port must bring the send queue and the
            // reader back.
            at.Close();
            Assert.True(at.Open(radio.Port));
            at.EnqueueCommand(new CommandOut("+X?"));
            radio.Expect("AT+X?\r\n");
            radio.Send("\r\nOK\r\n");
            Assert.Equal("OK", Package(0).ResultCode);
        }
    }
}
