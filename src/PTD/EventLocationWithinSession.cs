namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// Where in a session an event was logged. Stored in one byte.
    /// </summary>
    public enum EventLocationWithinSession
    {
        Unknown = 0
    }
}
