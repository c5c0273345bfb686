using System;

namespace TALVARIO.PEI
{
    public class PackageReceivedEventArgs : EventArgs
    {
        public PackageReceivedEventArgs(IncomingCommand package)
        {
            this.Package = package;
        }

        public IncomingCommand Package { get; private set; }
    }

    /// <summary>
    /// A line as it was sent to or received from the terminal.
    /// </summary>
    public class RawCommandEventArgs : EventArgs
    {
        public string Data;
    }
}
