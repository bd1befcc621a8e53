/*
 * Records the counters for one pressure value of a histogram, together with the data source and
 * therapy mode they came from. The record maps to and from a binary stream through the
 * BinaryMappedObjectV3 base. CpapCounterAtPressure is an alias that reads and writes the same
 * storage as IpapCounterAtPressure, so only the Ipap and Epap counters are serialized. Instances
 * order by Pressure through CompareTo. ToXml writes a debug element whose counter attributes
 * depend on whether the therapy mode is bi-level.
 */
using System.IO;
using System.Xml;

using Encore.Logger;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3 {
    public class HistogramCounterAtPressureDataV3 : BinaryMappedObjectV3, System.IComparable<HistogramCounterAtPressureData>, IXmlDebug {
        #region Properties
        
        public float Pressure { get; private set; }

        /// <summary>
        /// Has no storage of its own: setting CpapCounterAtPressure to 12 makes
        /// IpapCounterAtPressure read 12, and the reverse also holds.
        /// </summary>
        public float CpapCounterAtPressure {
            get {
                return IpapCounterAtPressure;
            }
            set {
                IpapCounterAtPressure = value;
            }
        }

        public float IpapCounterAtPressure { get; set; }

        public float EpapCounterAtPressure { get; set; }

        public DeviceDataSource DeviceDataSource { get; set; }
        public TherapyModes TherapyMode { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Leaves Pressure and both counters at 0 and the enums at their zero values until
        /// LoadFromBinaryReader fills them.
        /// </summary>
        public HistogramCounterAtPressureDataV3() { }

        /// <summary>
        /// Starts a bin for the given pressure with both counters at zero and the source and mode
        /// set to their "nothing" values, ready for counts to be added.
        /// </summary>
        public HistogramCounterAtPressureDataV3(float pressureValue) {
            Pressure = pressureValue;
            DeviceDataSource = DeviceDataSource.NoData;
            TherapyMode = TherapyModes.TherapyModeNothing;
            IpapCounterAtPressure = 0;
            EpapCounterAtPressure = 0;
        }

        #endregion Constructors

        #region Serialization

        protected override object[] ValuesToSerialize {
            get {
                // The order here fixes the binary layout: three floats, then source and mode as
                // one byte each. LoadFromBinaryReader reads them back in exactly this order.
                return new object[] {Pressure, IpapCounterAtPressure, EpapCounterAtPressure, (byte)DeviceDataSource, (byte)TherapyMode};
            }
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom) {
            Pressure = readerToReadContentsFrom.ReadSingle();
            IpapCounterAtPressure = readerToReadContentsFrom.ReadSingle();
            EpapCounterAtPressure = readerToReadContentsFrom.ReadSingle();
            DeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            
        }

        /// <summary>
        /// Converting from an older serialized form is not supported and throws.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion {
            get {
                throw new System.NotSupportedException("No internal conversion from previous version available for V3.HistogramCounterAtPressureData");
            }
        }

        /// <summary>
        /// Throws like PreviousVersion, so no older format can be upgraded into this type.
        /// </summary>
        protected override void ConvertFromPreviousVersion() {
            throw new System.NotSupportedException("No internal conversion from previous version available for V3.HistogramCounterAtPressureData");
        }

        #endregion Serialization

        #region Comparison

        /// <summary>
        /// Orders only by Pressure using float.CompareTo, so two entries with equal pressure
        /// compare as 0 whatever their counters hold. other must not be null because its Pressure
        /// is read directly.
        /// </summary>
        public int CompareTo(HistogramCounterAtPressureData other) {
            return this.Pressure.CompareTo(other.Pressure);
        }

        #endregion Comparison

        #region Debug

        public System.Xml.XmlNode ToXml(System.Xml.XmlDocument document) {
            XmlElement node = document.CreateElement("HistogramCounterAtPressureData");
            node.SetAttribute("Pressure", Pressure.ToString());

            node.SetAttribute("DeviceDataSource", DeviceDataSource.ToString());
            node.SetAttribute("TherapyMode", TherapyMode.ToString());
            // Bi-level modes get both counters. Any other mode gets the single stored counter as
            // CpapCounterValue, which is the value IpapCounterAtPressure holds.
            if (TherapyModeUtilities.IsBiLevelMode(this.TherapyMode)) {
                node.SetAttribute("EpapCounterValue", EpapCounterAtPressure.ToString());
                node.SetAttribute("IpapCounterValue", IpapCounterAtPressure.ToString());
            } else {
                node.SetAttribute("CpapCounterValue", IpapCounterAtPressure.ToString());
            }

            return node;
        }

        #endregion Debug
    }
}
