namespace Zentevik.Obtedex.TherapyDataContainers.PTD
{
    /// <summary>
    /// Kind of a periodic channel. Stored in one byte.
    /// </summary>
    public enum PeriodicChannelTypes
    {
        Unknown = 0,
        NotAssigned = 1,
        OxygenFlow = 2,
        BloodOxygen = 3
    }
}
