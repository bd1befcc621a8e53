/*
 * Version-5 pressure histogram bucket holding IPAP and EPAP counters at one pressure, along with
 * data source, therapy mode and variant flags. CpapCounterAtPressure shares storage with
 * IpapCounterAtPressure, so single-pressure modes use the IPAP slot. After the version byte the
 * record is three 4-byte floats and three bytes, 15 bytes in all, read back in the same order.
 * Version-4 data is loaded into a HistogramCounterAtPressureDataV4 and copied over field by field.
 * Buckets sort by pressure, and ToXml labels the counters by whether the mode is bi-level.
 */
using System;
using System.IO;
using Encore.Logger;
using Encore.Utilities;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V5
{
    public class HistogramCounterAtPressureDataV5 : BinaryMappedObjectV5, IComparable<HistogramCounterAtPressureData>, IXmlDebug
    {
        public float Pressure { get; private set; }
        /// <summary>
        /// An alias rather than a separate value: setting the CPAP counter overwrites the IPAP
        /// counter, and reading it returns the IPAP value.
        /// </summary>
        public float CpapCounterAtPressure { get { return this.IpapCounterAtPressure; } set { this.IpapCounterAtPressure = value; } }
        public float IpapCounterAtPressure { get; set; }
        public float EpapCounterAtPressure { get; set; }
        public DeviceDataSource DeviceDataSource { get; set; }
        public TherapyModes TherapyMode { get; set; }
        public TherapyModeVariantFlags ModeVariant { get; set; }

        /// <summary>
        /// Leaves every field at its default, with Pressure 0 and zero-valued enums, ready for
        /// LoadFromBinaryReader; the float constructor sets the Undefined and Unknown values
        /// instead.
        /// </summary>
        public HistogramCounterAtPressureDataV5() : base() { }

        public HistogramCounterAtPressureDataV5(float pressureValue)
            : base()
        {
            this.Pressure = pressureValue;
            this.DeviceDataSource = DeviceDataSource.UndefinedSource;
            this.TherapyMode = TherapyModes.UnknownTherapyMode;
            this.ModeVariant = TherapyModeVariantFlags.UndefinedOrUnknown;
            this.IpapCounterAtPressure = 0f;
            this.EpapCounterAtPressure = 0f;
        }

        /// <summary>
        /// This can be overridden while the reader is sealed, so an override would stop round-trips
        /// matching. Enums are cast to byte, so values above 255 do not survive.
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get { return new object[] { this.Pressure, this.IpapCounterAtPressure, this.EpapCounterAtPressure, (byte)this.DeviceDataSource, (byte)this.TherapyMode, (byte)this.ModeVariant }; }
        }

        protected sealed override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.Pressure = readerToReadContentsFrom.ReadSingle();
            this.IpapCounterAtPressure = readerToReadContentsFrom.ReadSingle();
            this.EpapCounterAtPressure = readerToReadContentsFrom.ReadSingle();
            this.DeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            this.TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            this.ModeVariant = (TherapyModeVariantFlags)readerToReadContentsFrom.ReadByte();
        }

        private HistogramCounterAtPressureDataV4 previousVersion = null;
        protected sealed override BinaryMappedObject PreviousVersion
        {
            // A fresh V4 object for each read, kept so that ConvertFromPreviousVersion can copy
            // from it once it has been loaded.
            get { this.previousVersion = new HistogramCounterAtPressureDataV4(); return this.previousVersion; }
        }

        protected sealed override void ConvertFromPreviousVersion()
        {
            this.Pressure = this.previousVersion.Pressure;
            this.DeviceDataSource = this.previousVersion.DeviceDataSource;
            this.TherapyMode = this.previousVersion.TherapyMode;
            this.IpapCounterAtPressure = this.previousVersion.IpapCounterAtPressure;
            this.EpapCounterAtPressure = this.previousVersion.EpapCounterAtPressure;
            // Uses the same mapping as the span type: BipapWithVAutoSet gets its named flag, and
            // other variants keep their number.
            this.ModeVariant = this.previousVersion.ModeVariant == TherapyModeVariant.BipapWithVAutoSet
                                   ? TherapyModeVariantFlags.BipapWithVAutoSetModeFlag
                                   : (TherapyModeVariantFlags)this.previousVersion.ModeVariant;
        }

        //************************************** IComparable **************************
        public int CompareTo(HistogramCounterAtPressureData other)
        {
            // float.CompareTo places NaN below every number, so a bucket with a NaN pressure sorts
            // first.
            return this.Pressure.CompareTo(other.Pressure);
        }

        #region IXmlDebug

        public XmlNode ToXml(XmlDocument document)
        {
            XmlElement elem = document.CreateElement("HistogramCounterAtPressureData");

            elem.SetAttribute("Pressure", this.Pressure.ToString());
            elem.SetAttribute("DeviceDataSource", this.DeviceDataSource.ToString());
            elem.SetAttribute("TherapyMode", this.TherapyMode.ToString());

            // Bi-level modes show both counters; otherwise only the shared IPAP value is shown,
            // under the CPAP name.
            if (this.TherapyMode.IsBiLevelMode())
            {
                elem.SetAttribute("EpapCounterValue", EpapCounterAtPressure.ToString());
                elem.SetAttribute("IpapCounterValue", IpapCounterAtPressure.ToString());
            }
            else
            {
                elem.SetAttribute("CpapCounterValue", IpapCounterAtPressure.ToString());
            }
            elem.SetAttribute("ModeVariant", this.ModeVariant.ToString());
            return elem;
        }

        #endregion IXmlDebug
    }
}
