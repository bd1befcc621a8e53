/*
 * Holds one histogram bin at a pressure value: IPAP and EPAP counters together with the data
 * source, therapy mode and mode variant they were recorded under. The CPAP counter is an alias for
 * the IPAP counter, so both names refer to a single stored value. The six fields are written and
 * read in a fixed order, and V3 data converts by copying the five shared fields and setting the
 * variant to None. ToXml picks which counter attributes to emit based on whether the mode is
 * bi-level.
 */
using System;
using System.IO;
using System.Xml;
using Encore.Logger;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    public class HistogramCounterAtPressureDataV4 :
        BinaryMappedObjectV4,
        IComparable<HistogramCounterAtPressureData>,
        IXmlDebug
    {
        private V3.HistogramCounterAtPressureDataV3 previousVersion;

        #region Properties
        public float Pressure { get; private set; }

        /// <summary>
        /// Reads and writes the same storage as IpapCounterAtPressure, so setting either name
        /// changes both.
        /// </summary>
        public float CpapCounterAtPressure
        {
            get { return IpapCounterAtPressure; }
            set { IpapCounterAtPressure = value; }
        }

        public float IpapCounterAtPressure { get; set; }

        public float EpapCounterAtPressure { get; set; }

        public DeviceDataSource DeviceDataSource { get; set; }

        public TherapyModes TherapyMode { get; set; }

        public TherapyModeVariant ModeVariant { get; set; }
        #endregion

        public HistogramCounterAtPressureDataV4()
        {
        }

        /// <summary>
        /// Starts with Unknown source, Other mode, no variant and both counters at zero, so a new
        /// bin counts nothing until it is filled.
        /// </summary>
        public HistogramCounterAtPressureDataV4(float pressureValue)
        {
            this.Pressure = pressureValue;
            this.DeviceDataSource = DeviceDataSource.Unknown;
            this.TherapyMode = TherapyModes.Other;
            this.ModeVariant = TherapyModeVariant.None;
            this.IpapCounterAtPressure = 0;
            this.EpapCounterAtPressure = 0;
        }

        #region IComparable<HistogramCounterAtPressureData> Members

        /// <summary>
        /// Orders bins by Pressure alone, so two bins at the same pressure compare as equal even if
        /// their counters differ; other must be non-null because its Pressure is read directly.
        /// </summary>
        public int CompareTo(HistogramCounterAtPressureData other)
        {
            return this.Pressure.CompareTo(other.Pressure);
        }
        #endregion

        #region Implementation of BinaryMappedObject

        protected override object[] ValuesToSerialize
        {
            get
            {
                // Three floats (pressure, IPAP, EPAP) followed by three single-byte enums;
                // LoadFromBinaryReader reads them back in exactly this order.
                return new object[]
                    {
                        this.Pressure,
                        this.IpapCounterAtPressure,
                        this.EpapCounterAtPressure,
                        (byte)this.DeviceDataSource,
                        (byte)this.TherapyMode,
                        (byte)this.ModeVariant
                    };
            }
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.Pressure = readerToReadContentsFrom.ReadSingle();
            this.IpapCounterAtPressure = readerToReadContentsFrom.ReadSingle();
            this.EpapCounterAtPressure = readerToReadContentsFrom.ReadSingle();
            this.DeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            this.TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            this.ModeVariant = (TherapyModeVariant)readerToReadContentsFrom.ReadByte();
        }

        /// <summary>
        /// Like the span class, the getter stores a new V3 instance in the field that
        /// ConvertFromPreviousVersion later reads.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                this.previousVersion = new V3.HistogramCounterAtPressureDataV3();
                return this.previousVersion;
            }
        }

        protected override void ConvertFromPreviousVersion()
        {
            this.Pressure = this.previousVersion.Pressure;
            this.DeviceDataSource = this.previousVersion.DeviceDataSource;
            this.TherapyMode = this.previousVersion.TherapyMode;
            this.IpapCounterAtPressure = this.previousVersion.IpapCounterAtPressure;
            this.EpapCounterAtPressure = this.previousVersion.EpapCounterAtPressure;
            // V3 has no mode variant, so converted bins get None.
            this.ModeVariant = TherapyModeVariant.None;
        }
        #endregion

        #region Implementation of IXmlDebug

        public XmlNode ToXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("HistogramCounterAtPressureData");
            element.SetAttribute("Pressure", this.Pressure.ToString());
            element.SetAttribute("DeviceDataSource", this.DeviceDataSource.ToString());
            element.SetAttribute("TherapyMode", this.TherapyMode.ToString());
            // For a bi-level mode both counters are shown, for example EPAP 3 and IPAP 5. For any
            // other mode only CpapCounterValue is written, taken from the IPAP counter, and the
            // EPAP counter is left out.
            if (TherapyModeUtilities.IsBiLevelMode(this.TherapyMode))
            {
                element.SetAttribute("EpapCounterValue", this.EpapCounterAtPressure.ToString());
                element.SetAttribute("IpapCounterValue", IpapCounterAtPressure.ToString() );
            }
            else
            {
                element.SetAttribute("CpapCounterValue", IpapCounterAtPressure.ToString());
            }
            element.SetAttribute( "ModeVariant", this.ModeVariant.ToString() );
            return element;
        }
        #endregion
    }
}
