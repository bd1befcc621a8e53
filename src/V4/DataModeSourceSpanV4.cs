/*
 * Records a span from StartDate to EndDate for one device data source, therapy mode and mode
 * variant. The fields are serialized and loaded in the order source byte, mode byte, start date,
 * end date, variant byte. Data in the older V3 layout is converted by copying the shared fields
 * and setting the variant to None.
 */
using System;
using System.IO;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.Utilities;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    public class DataModeSourceSpanV4 : BinaryMappedObjectV4
    {
        private V3.DataModeSourceSpanV3 previousVersion;

        public enum DataModeSourceSpanTypes
        {
            lastOfDay = 0,
            all = 1
        }

        public DeviceDataSource DeviceDataSource { get; private set; }

        /// <summary>
        /// Computed from DeviceDataSource on every read and never stored, so it always follows the
        /// current source.
        /// </summary>
        public SourceCategories SourceCategory
        {
            get
            {
                return DeviceDataFormatType.SourceCategoryType(DeviceDataSource);
            }
        }

        public TherapyModes TherapyMode { get; private set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public TherapyModeVariant ModeVariant { get; private set; }

        public DataModeSourceSpanV4()
        {
        }

        public DataModeSourceSpanV4(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end, TherapyModeVariant modeVariant)
        {
            DeviceDataSource = source;
            TherapyMode = mode;
            StartDate = start;
            EndDate = end;
            ModeVariant = modeVariant;
        }

        protected override object[] ValuesToSerialize
        {
            get
            {
                return new object[] {
                        (byte)DeviceDataSource,
                        (byte)TherapyMode,
                        StartDate,
                        EndDate,
                        (byte)ModeVariant
                    };
            }
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            DeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            StartDate = readerToReadContentsFrom.ReadDateTime();
            EndDate = readerToReadContentsFrom.ReadDateTime();
            ModeVariant = (TherapyModeVariant)readerToReadContentsFrom.ReadByte();
        }

        /// <summary>
        /// Each read creates a new V3 instance and keeps it in the field that
        /// ConvertFromPreviousVersion reads, so this getter must run, and that instance must be
        /// filled, before conversion; otherwise conversion dereferences a null field.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                previousVersion = new V3.DataModeSourceSpanV3();
                return previousVersion;
            }
        }

        protected override void ConvertFromPreviousVersion()
        {
            DeviceDataSource = previousVersion.DeviceDataSource;
            TherapyMode = previousVersion.TherapyMode;
            StartDate = previousVersion.StartDate;
            EndDate = previousVersion.EndDate;
            // The V3 layout has no variant, so converted spans always get None.
            ModeVariant = TherapyModeVariant.None;
        }
    }
}
