namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// How the data reached us. Stored in one byte; 0xFF marks an unpopulated object.
    /// </summary>
    public enum TransportTypes
    {
        TransportTypeNothing = 0,
        Unknown = 1,
        Unknown255 = 0xFF
    }
}
