/*
 * Ranks transmit demand priority by number, from Low (0) up to Emergency (3).
 */
using System;

namespace TALVARIO.PEI.Enum
{
    public enum TXDemandPriority
    {
        Low = 0x00,
        High = 0x01,
        PreEmptive = 0x02,
        Emergency = 0x03
    }
}
