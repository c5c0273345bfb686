using TALVARIO.PEI.Enum;
using System.Threading;

namespace TALVARIO.PEI
{
    /// <summary>
    /// A terminal on the PEI: sends through ATCommands and knows its manufacturer.
    /// </summary>
    public class PEI
    {
        private ATCommands myATCommands;

        public PEI(ATCommands atCommands, Hersteller hersteller)
        {
            this.myATCommands = atCommands;
            this.Hersteller = hersteller;
        }

        public Hersteller Hersteller { get; private set; }

        /// <summary>
        /// Queues the command and blocks until its reply arrives; waits for ever if none comes.
        /// </summary>
        public IncomingCommand SendCommandSync(CommandOut cmd)
        {
            cmd.WaitForCommand = new ManualResetEvent(false);
            myATCommands.EnqueueCommand(cmd);
            cmd.WaitForCommand.WaitOne();
            return cmd.CommandIn;
        }
    }
}
