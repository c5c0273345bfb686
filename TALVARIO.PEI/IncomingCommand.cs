using System;
using System.Collections.Generic;

namespace TALVARIO.PEI
{
    /// <summary>
    /// A package from the terminal: a reply with its result code, or an unsolicited telegram.
    /// </summary>
    public class IncomingCommand
    {
        /// <summary>
        /// The command this package answers; null for unsolicited telegrams.
        /// </summary>
        public CommandOut CommandOut;
        public string Command;
        public string[] Parameter;

        /// <summary>
        /// The parameters and every data line, each split at the commas.
        /// </summary>
        public List<string[]> AdditionalData = new List<string[]>();
        public string ResultCode;
        public bool Unsolicited;

        public bool ResultOK
        {
            get { return string.Equals(ResultCode, "OK", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// The number in a "+CME ERROR: n" result code; -1 for any result code without one.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                int code;
                if (ResultCode != null && ResultCode.Contains(":") && int.TryParse(ResultCode.Substring(ResultCode.IndexOf(':') + 1), out code))
                    return code;
                return -1;
            }
        }
    }
}
