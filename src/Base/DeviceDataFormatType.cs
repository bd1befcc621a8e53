namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    public static class DeviceDataFormatType
    {
        /// <summary>
        /// The sources that name no data (none, invalid, unknown, unspecified or unpopulated) are
        /// NoData; any other source is DeviceData.
        /// </summary>
        public static SourceCategories SourceCategoryType(DeviceDataSource source)
        {
            switch (source)
            {
                case DeviceDataSource.NoData:
                case DeviceDataSource.None:
                case DeviceDataSource.Invalid:
                case DeviceDataSource.Unknown:
                case DeviceDataSource.UndefinedSource:
                case DeviceDataSource.Unspecified:
                case DeviceDataSource.Unknown255:
                    return SourceCategories.NoData;
                default:
                    return SourceCategories.DeviceData;
            }
        }
    }
}
