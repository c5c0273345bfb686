using System.Threading;

namespace TALVARIO.PEI
{
    /// <summary>
    /// A command for the terminal, as ATCommands sends it and matches its reply.
    /// </summary>
    public class CommandOut
    {
        public CommandOut(string command)
        {
            this.Command = command;
        }

        /// <summary>
        /// The command; one that starts with "+" is sent after "AT".
        /// </summary>
        public string Command;

        /// <summary>
        /// Optional text, sent after CRLF and ended by Ctrl-Z.
        /// </summary>
        public string Message;

        /// <summary>
        /// Null unless a synchronous sender waits on it; set when the reply is attached.
        /// </summary>
        public ManualResetEvent WaitForCommand;

        /// <summary>
        /// The reply to this command.
        /// </summary>
        public IncomingCommand CommandIn;

        /// <summary>
        /// The name a reply line starts with: the command up to its first '=' or '?'.
        /// </summary>
        public string CommandName
        {
            get
            {
                int end = Command.IndexOfAny(new char[] { '=', '?' });
                return end < 0 ? Command : Command.Substring(0, end);
            }
        }
    }
}
