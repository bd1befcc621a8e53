/*
 * Pairs a serialized buffer with its record-type tag; a new instance starts as Invalid and holds
 * no data.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public class ImEncoreBinarySerialized
    {
        public EncoreBinarySerializedTypes VersionedType { get; set; }
        public byte[] SerializedData { get; set; }

        public ImEncoreBinarySerialized()
        {
            this.VersionedType = EncoreBinarySerializedTypes.Invalid;
            this.SerializedData = null;
        }
    }
}
