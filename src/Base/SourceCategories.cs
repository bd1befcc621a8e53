namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// Broad kind of a DeviceDataSource, as DeviceDataFormatType.SourceCategoryType gives it.
    /// </summary>
    public enum SourceCategories
    {
        NoData = 0,
        DeviceData = 1
    }
}
