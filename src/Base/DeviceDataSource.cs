namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// Where the therapy data came from. Stored in one byte; 0xFF marks an unpopulated object.
    /// </summary>
    public enum DeviceDataSource
    {
        NoData = 0,
        None = 1,
        Invalid = 2,
        Unknown = 3,
        UndefinedSource = 4,
        Unspecified = 5,
        Unknown255 = 0xFF
    }
}
