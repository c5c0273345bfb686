/*
 * Enumerations for values exchanged with the radio: call and SDS settings, identities, keys,
 * registration state and the manufacturer. Most members take their position as their value,
 * starting at zero, so the order of members is the number they stand for. Inserting or reordering
 * a member changes every value after it. Some types set explicit values where the numbering has
 * gaps.
 */
using System;
using TALVARIO.PEI.SDS;

namespace TALVARIO.PEI.Enum
{
    /// <summary>
    /// Priority_not_defined is 0, so each Priority_n has the value n, up to Priority_15 = 15.
    /// </summary>
    public enum Priority
    {
        Priority_not_defined, Priority_1, Priority_2, Priority_3, Priority_4, Priority_5, Priority_6, Priority_7, Priority_8, Priority_9, Priority_10, Priority_11, Priority_12, Priority_13, Priority_14, Priority_15
    };
    public enum CommsType
    {
        IndividualCall, GroupCall, PointToMultipoint_TMO, Broadcast_TMO, IndividualCallWithoutPresenceCheckDMO, AcknowledgedSMS, UnacknowledgedSDS
    };
    public enum RqTx
    {
        RequestToTx, NoRequestToTx_TMO
    };
    /// <summary>
    /// AreaNotDefined is 0, Area1 to Area14 are 1 to 14, and AllAreas is 15.
    /// </summary>
    public enum Area
    {
        AreaNotDefined, Area1, Area2, Area3, Area4, Area5, Area6, Area7, Area8, Area9, Area10, Area11, Area12, Area13, Area14, AllAreas
    };
    public enum AIService
    {
        Speech, UnprotectedData, Low4800byte_depth1, Low4800byte_depth4, Low4800byte_depth8, High2400byte_depth1, High2400byte_depth4, High2400byte_depth8, PacketData,
        SDSType1, SDSType2, SDSType3, SDSType4, Status
    };

    public enum AccessPriority
    {
        LowPriority, HighPriority, EmergencyPriority
    };
    public enum IdentitiyType
    {
        SSI, TSI, SNA, PABX, PSTN, ExtendedTSI
    };
    public enum CalloutTextControl
    {
        TextIncluded, PreCodedStatus
    };
    public enum CallOutFunction
    {
        Reserved, AlertPDU, TestPDU, InfoPDU, ClearPDU, AvailabilityPDU
    };
    public enum AvailabilityInformation
    {
        /// <summary>
        /// Only 0 and 15 are named; any other number cast to this type has no member name.
        /// </summary>
        NotAvailable = 0, Available = 15
    };
    public enum CallOutGroupControl
    {
        NotUsed, ChangeWhenAlertReceive, ChangeUponNonRejection, Reserved
    };
    public enum Data_Slots
    {
        OneSlot, TwoSlots_TMO, ThreeSlots_TMO, FourSlots_TMO
    };
    public enum Speech_Codec
    {
        /// <summary>
        /// Numbering starts at 1, so Proprietary_EncodedSpeech is 4 and the value 0 has no member.
        /// </summary>
        TETRA_EncodedSpeech = 1, Reserved1, Reserved2, Proprietary_EncodedSpeech
    };
    public enum Hook
    {
        HookSignalling, Direct
    };
    public enum Simplex
    {
        Duplex, Simplex
    };
    public enum CLIR_Control
    {
        UseDefaultMode, Reserved, PresentationNotRestricted, PresentationRestricted
    };

    public enum tRegStat
    {
        Registering_Searching, Registered, NoNetworkAvailable, SystemReject, Unknown, RegisteredVisited
    };

    public enum tAImode { TMO, DMO, TMOwithDMO, DMOwithTMO, TMOandDMO };

    public enum PriorityLevel
    {
        NormalPriority, HighPriority, PreEmptivePriority, Emergency_PreEmptivePriority
    };
    public enum EndToEndEncryption
    {
        Clear, Encrypted
    };

    public enum DeliveryReportRequest
    {
        Disabled, MessageReceived, MessageConsumed, MessageReceivedAndConsumed
    };
    public enum ProtocolIdentifier
    {
        /// <summary>
        /// Every member has an explicit, non-consecutive value, so the declaration order does not
        /// decide them.
        /// </summary>
        SimpleTextMessaging = 2, TextMessaging = 130, GPS = 131, WAP = 132, WCMP = 133, MDMO = 134, E2EMessage = 135, ImmediateMessage = 136,
        CallOut = 195
    };
    public enum ForwardAddressType
    {
        /// <summary>
        /// Counting from SNA = 0, NoForwardAddressPresent is 7.
        /// </summary>
        SNA, SSI, TSI, ExternalSubscriberNumber, Reserved1, Reserved2, Reserved3,
        NoForwardAddressPresent
    };
    public enum TextCodingScheme
    {
        SevenBit, Latin1, Latin2, Latin3, Latin4, LatinCyrillic
    };
    public enum DeliveryStatus
    {
        DestinationACK, ReportACK, DestinationConsumed, ReportConsumedACK, Forwarded, SentToGroup
    };
    public enum DeliveryStatusGlobal
    {
        TransferSuccess, TemporaryError, TransferFailed, FlowControlMessage, EndToEndControlMessage, Reserved
    };
    public enum MessageType
    {
        SDS_Transfer, SDS_Report, SDS_ACK
    };
    public enum KeyName
    {
        /// <summary>
        /// PTT, HookSwitch and EmergencyKey are 0, 1 and 2. SoftKey1 restarts at 101, so SoftKey10
        /// is 110, Proprietary1 is 111 and Proprietary20 is 130.
        /// </summary>
        PTT, HookSwitch, EmergencyKey, SoftKey1 = 101, SoftKey2, SoftKey3, SoftKey4, SoftKey5, SoftKey6, SoftKey7, SoftKey8, SoftKey9, SoftKey10,
        Proprietary1, Proprietary2, Proprietary3, Proprietary4, Proprietary5, Proprietary6, Proprietary7, Proprietary8, Proprietary9, Proprietary10,
        Proprietary11, Proprietary12, Proprietary13, Proprietary14, Proprietary15, Proprietary16, Proprietary17, Proprietary18, Proprietary19, Proprietary20
    };
    public enum KeyStatus
    {
        KeyReleased, KeyPressed, KeyPressedAndRelease
    };

    /// <summary>
    /// Capabilities.GPSPosition switches on this value and sends a query only for Motorola and
    /// Sepura.
    /// </summary>
    public enum Hersteller
    {
        Motorola, Sepura, Other
    }
}
