namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    /// <summary>
    /// Fixes Version at 3 for every container in the V3 layout.
    /// </summary>
    public abstract class BinaryMappedObjectV3 : BinaryMappedObject
    {
        private const byte VERSION = 3;

        /// <summary>
        /// Returns a byte value that represents the version of the derived type
        /// </summary>
        public sealed override byte Version { get { return VERSION; } }
    }
}
