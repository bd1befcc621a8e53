namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V5
{
    /// <summary>
    /// Fixes Version at 5 for every container in the V5 layout.
    /// </summary>
    public abstract class BinaryMappedObjectV5 : BinaryMappedObject
    {
        private const byte VERSION = 5;

        /// <summary>
        /// Returns a byte value that represents the version of the derived type
        /// </summary>
        public sealed override byte Version { get { return VERSION; } }
    }
}
