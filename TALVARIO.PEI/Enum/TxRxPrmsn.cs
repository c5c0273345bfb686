/*
 * Two-valued permission code where 0 means Allowed, which is also the default.
 */
using System;

namespace TALVARIO.PEI.Enum
{
    public enum TxRxPrmsn
    {
        Allowed = 0x00,
        NotAllowed = 0x01
    }
}
