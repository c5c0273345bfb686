/*
 * GPS coding schemes, plus an interface for SDS payloads that supply their bytes.
 */
namespace TALVARIO.PEI.SDS
{
    public enum GPSCodingScheme
    {
        NMEA, RTCM, TLP
    };


    public interface SDS_Data
    {
        byte[] GetData();
    }
}
