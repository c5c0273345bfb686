/*
 * Holds one neighbour cell's values as public fields: seven integers and one boolean, all zero or
 * false until set.
 */
namespace TALVARIO.PEI.Container
{
    public class NeighbourCell
    {
        public int LocationArea;
        public bool ReverseOperation;
        public int DuplexSpacing;
        public int Offset;
        public int FrequencyBand;
        public int CarrierNumber;
        public int RSSI;
        public int Cx;
    }
}
