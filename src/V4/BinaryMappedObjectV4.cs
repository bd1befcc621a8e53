namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    /// <summary>
    /// Fixes Version at 4 for every container in the V4 layout.
    /// </summary>
    public abstract class BinaryMappedObjectV4 : BinaryMappedObject
    {
        private const byte VERSION = 4;

        /// <summary>
        /// Returns a byte value that represents the version of the derived type
        /// </summary>
        public sealed override byte Version { get { return VERSION; } }
    }
}
