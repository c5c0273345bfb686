/*
 * Reports whether the radio can deliver GPS positions. It sends a command chosen by the PEI's
 * manufacturer through its SendCommandSync and turns the returned reply into one of three
 * availability values. The PEI given to the constructor is kept and used for every query, so each
 * read of GPSPosition sends a fresh command. Manufacturers other than Motorola and Sepura get
 * Unavailable without any command being sent.
 */
using System;
using TALVARIO.PEI.Enum;
using TALVARIO.PEI.Container;

namespace TALVARIO.PEI
{
    public class Capabilities
    {
        public Capabilities(PEI pei)
        {
            this.myPEI = pei;
        }

        public enum ServiceAvailability
        {
            /// <summary>
            /// Terminal Anbindung x ist definitiv weg. 
            /// </summary>
            Unavailable,
            /// <summary>
            /// Gerät ist grundsätzlich in der Lage, aber der Service wird (anders) verwendet
            /// </summary>
            Available,

            /// <summary>
            /// Grundsätzlich vorhanden aber noch nicht nutzbar - z.B. Teilnehmer nicht angemeldet oder kein Roaming.
            /// </summary>
            CurrentlyNotSupported
        }

        private PEI myPEI;
        
        /// <summary>
        /// The getter holds no cached value: every read sends a command to the device and waits for
        /// the reply that SendCommandSync returns, so reading it twice means two exchanges.
        /// </summary>
        public ServiceAvailability GPSPosition
        {
            get
            {
                switch (myPEI.Hersteller)
                {
                    case Enum.Hersteller.Motorola:
                        CommandOut CMD = new CommandOut("+GPSPOS?");
                        IncomingCommand Return = myPEI.SendCommandSync(CMD);

                        // An OK reply means Available, error code 50 means the service exists but
                        // cannot be used yet, and any other failing reply means Unavailable.
                        if (Return.ResultOK)
                            return ServiceAvailability.Available;
                        else if (Return.ErrorCode == 50)
                            return ServiceAvailability.CurrentlyNotSupported;
                        else
                            return ServiceAvailability.Unavailable;

                    case Enum.Hersteller.Sepura:
                        // Sepura radios are queried with a different command, and there error code
                        // 4, not 50, means currently not supported.
                        CommandOut c2 = new CommandOut("+CGPS=20");
                        IncomingCommand r2 = myPEI.SendCommandSync(c2);
                        if (r2.ResultOK)
                            return ServiceAvailability.Available;
                        else if (r2.ErrorCode == 4)
                            return ServiceAvailability.CurrentlyNotSupported;
                        else
                            return ServiceAvailability.Unavailable;

                    // Other, and any value without a case, gives Unavailable without contacting
                    // the device.
                    default:
                        return ServiceAvailability.Unavailable;
                }
            }
        }

    }
}
