/*
 * Version-3 histogram bucket that holds a counter at one oximetry level for one data source. After
 * the version byte it writes a 4-byte Int32 level, a 1-byte source and a 4-byte float counter, 10
 * bytes in all, and LoadFromBinaryReader reads them back in that order. Buckets sort by level
 * through CompareTo, and ToXml renders the same three values for debugging.
 */
using System;
using System.IO;
using Encore.Logger;
using Encore.Utilities;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    public class HistogramCountersAtOxygenSaturationDataV3 : BinaryMappedObjectV3, IComparable<HistogramCountersAtOxygenSaturationData>, IXmlDebug
    {
        /// <summary>
        /// Private setter, so the value comes only from the constructor or from loading.
        /// </summary>
        public int OximetryLevel { get; private set; }
        public DeviceDataSource DeviceDataSource { get; set; }
        public float CounterAtOximetryLevel { get; set; }


        /// <summary>
        /// Not sealed, unlike LoadFromBinaryReader, so an override here would no longer match what
        /// is read back.
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get { return new object[] { this.OximetryLevel, (byte)this.DeviceDataSource, this.CounterAtOximetryLevel }; }
        }

        /// <summary>
        /// Leaves OximetryLevel at 0 and DeviceDataSource at its default enum value, unlike the int
        /// constructor; ReadBinaryMappedObject uses it before loading.
        /// </summary>
        public HistogramCountersAtOxygenSaturationDataV3() : base() { }

        public HistogramCountersAtOxygenSaturationDataV3(int oximetryValue)
            : base()
        {
            this.DeviceDataSource = DeviceDataSource.UndefinedSource;
            this.OximetryLevel = oximetryValue;
        }

        protected sealed override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.OximetryLevel = readerToReadContentsFrom.ReadInt32();
            this.DeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            this.CounterAtOximetryLevel = readerToReadContentsFrom.ReadSingle();
        }

        //************************************** IComparable **************************
        public int CompareTo(HistogramCountersAtOxygenSaturationData other)
        {
            // Only levels are compared; source and counter do not affect order, so two buckets
            // with the same level compare as 0.
            return this.OximetryLevel.CompareTo(other.OximetryLevel);
        }

        #region IXmlDebug

        public XmlNode ToXml(XmlDocument document)
        {
            XmlElement elem = document.CreateElement("HistogramCountersAtOxygenSaturationLevel");
            elem.SetAttribute("OximetryLevel", this.OximetryLevel.ToString());
            elem.SetAttribute("DeviceDataSource", this.DeviceDataSource.ToString());
            elem.SetAttribute("CounterAtOximetryLevel", this.CounterAtOximetryLevel.ToString());
            return elem;
        }

        #endregion IXmlDebug

        /// <summary>
        /// Stored versions below 3 end here with NotSupportedException.
        /// </summary>
        protected sealed override BinaryMappedObject PreviousVersion
        {
            get { throw new NotSupportedException("No internal conversion from previous version available for V3.HistogramCountersAtOxygenSaturationData"); }
        }

        protected sealed override void ConvertFromPreviousVersion()
        {
                throw new NotSupportedException("No internal conversion from previous version available for V3.HistogramCountersAtOxygenSaturationData"); 
        }
    }
}
