/*
 * Holds one span of device data: the data source and therapy mode that applied between a start
 * date and an end date. It maps that span to and from a binary stream through the
 * BinaryMappedObjectV3 base. ValuesToSerialize and LoadFromBinaryReader list the same four fields
 * in the same order (source byte, mode byte, start, end), so a written span reads back unchanged.
 * The previous-version hooks throw, so no older format can be upgraded into this type.
 */
using System.IO;

using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3 {
    public class DataModeSourceSpanV3 : BinaryMappedObjectV3 {
        #region Types
        
        public enum DataModeSourceSpanTypes {
            lastOfDay,
            all
        }

        #endregion Types

        #region Properties

        public DeviceDataSource DeviceDataSource { get; private set; }
        /// <summary>
        /// Derived on every read from DeviceDataSource through DeviceDataFormatType, so it is
        /// neither stored nor serialized and always follows the current source.
        /// </summary>
        public SourceCategories SourceCategory {
            get {
                return DeviceDataFormatType.SourceCategoryType(DeviceDataSource);
            }
        }
        public TherapyModes TherapyMode { get; private set; }
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Leaves every property at its default so an instance can be created empty and then filled
        /// by LoadFromBinaryReader.
        /// </summary>
        public DataModeSourceSpanV3() { }

        public DataModeSourceSpanV3(DeviceDataSource source, TherapyModes mode, System.DateTime start, System.DateTime end) {
            DeviceDataSource = source;
            TherapyMode = mode;
            StartDate = start;
            EndDate = end;
        }

        #endregion Constructors

        #region  Serialization

        protected override object[] ValuesToSerialize {
            get {
                // Each enum is written as a single byte, matching the two ReadByte calls in
                // LoadFromBinaryReader.
                return new object[] { (byte)DeviceDataSource, (byte)TherapyMode, StartDate, EndDate };
            }
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom) {
            DeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            StartDate = readerToReadContentsFrom.ReadDateTime();
            EndDate = readerToReadContentsFrom.ReadDateTime();
        }

        /// <summary>
        /// Any attempt to convert from an older serialized form ends in NotSupportedException.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion {
            get {
                throw new System.NotSupportedException("No internal conversion from previous version available for V3.DataModeSourceSpan");
            }
        }

        /// <summary>
        /// Throws for the same reason as PreviousVersion, so this type offers no upgrade path.
        /// </summary>
        protected override void ConvertFromPreviousVersion() {
            throw new System.NotSupportedException("No internal conversion from previous version available for V3.DataModeSourceSpan");
        }

        #endregion Serialization
    } // End DataModeSourceSpanV3
}
