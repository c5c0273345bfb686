/*
 * Four transmission grant outcomes coded 0 to 3. TransmissionGranted is the zero default.
 */
using System;

namespace TALVARIO.PEI.Enum
{
    public enum TxGrant
    {
        TransmissionGranted = 0x00,
        TransmissionNotGranted = 0x01,
        TransmissionQueued = 0x02,
        TransmissionGrantedToOther = 0x03
    }
}
