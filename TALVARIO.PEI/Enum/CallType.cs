/*
 * Numbers call types 0x00 to 0x05: the three DMO kinds come first, then the three TMO kinds in the
 * same order.
 */
using System;

namespace TALVARIO.PEI.Enum
{
    public enum CallType
    {
        DMO_GroupCall = 0x00,
        DMO_IndividualCallSimplex = 0x01,
        DMO_IndividualCallDuplex = 0x02,
        TMO_GroupCall = 0x03,
        TMO_IndividualCallSimplex = 0x04,
        TMO_IndividualCalLDuplex = 0x05
    }
}
