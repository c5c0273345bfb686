/*
 * Gives a name to each disconnect reason code. Codes 0 to 22 have no gaps, then the numbering
 * jumps to 31 for the DM gateway block, which runs to 40.
 */
using System;

namespace TALVARIO.PEI.Enum
{
    public enum DisconnectReason
    {
        /// <summary>
        /// Unknown is 0, so a default or unset DisconnectReason reads as Unknown.
        /// </summary>
        Unknown = 0,
        UserRequest = 1,
        CalledPartyBusy = 2,
        CalledPartyNotReachable = 3,
        CalledPartyNotSupportE2EE = 4,
        NetworkCongestion = 5,
        NotAllowedTraffic = 6,
        IncompatibleTraffic = 7,
        ServiceNotAvailable = 8,
        PreEmption = 9,
        InvalidCallIdentifier = 10,
        CalledPartyRejection = 11,
        NoCCEntity = 12,
        TimerExpiry = 13,
        SwMIDisconnect = 14,
        NoACK = 15,
        UnknownTETRAIdentity = 16,
        SupplementaryServiceDependent = 17,
        UnkownSubscriberNumber = 18,
        CallRestorationFailed = 19,
        CalledPartyRequiresE2EE = 20,
        ConcurrentSetupNotSupported = 21,
        /// <summary>
        /// No member has a code from 23 to 30. Casting such a number still gives a
        /// DisconnectReason, just one without a name.
        /// </summary>
        SameDMgate = 22,
        // DM Gateway specific values
        CalledPartyOfferedUnacceptableService = 31,
        PreEmptionByGateway = 32,
        LinkToRepeaterFailed = 33,
        LinkToGatewayFailed = 34,
        CallRejectedByGateway = 35,
        TMOCallSetupFailed = 36,
        TMOResourceLost = 37,
        TransmitAuthorizationLost = 38,
        ChannelOccupiedByOtherUser = 39,
        SecurityParameterMismatch = 40
    }
}
