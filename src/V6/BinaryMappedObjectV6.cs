/*
 * Abstract base whose Version property reports 6 for every binary-mapped object deriving from it.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V6
{
    public abstract class BinaryMappedObjectV6 : BinaryMappedObject
    {
        private const byte VERSION = 6;

        public override byte Version
        {
            get
            {
                return VERSION;
            }
        }
    }
}
