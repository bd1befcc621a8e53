/*
 * Version-5 record of a time span in which one data source ran one therapy mode, with variant
 * flags. After the version byte it writes source, mode, start, end and flags, and
 * LoadFromBinaryReader reads them back in that order. A stored version-4 record is loaded into a
 * DataModeSourceSpanV4 held in previousVersion and then converted, mapping its variant into the
 * flags type.
 */
using System;
using System.IO;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V5
{
    public class DataModeSourceSpanV5 : BinaryMappedObjectV5
    {
        public DeviceDataSource DeviceDataSource { get; private set; }
        /// <summary>
        /// Computed from DeviceDataSource on every read and not serialized.
        /// </summary>
        public SourceCategories SourceCategory { get { return DeviceDataFormatType.SourceCategoryType(this.DeviceDataSource); } }
        public TherapyModes TherapyMode { get; private set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TherapyModeVariantFlags ModeVariant { get; private set; }

        public DataModeSourceSpanV5 ()
        {
        }

        public DataModeSourceSpanV5(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end, TherapyModeVariantFlags modeVariant)
        {
            this.DeviceDataSource = source;
            this.TherapyMode = mode;
            this.StartDate = start;
            this.EndDate = end;
            this.ModeVariant = modeVariant;
        }

        protected sealed override object[] ValuesToSerialize
        {
            // Enums are written as single bytes, so their values must lie within 0 to 255 to
            // round-trip.
            get { return new object[] { (byte)this.DeviceDataSource, (byte)this.TherapyMode, this.StartDate, this.EndDate, (byte)ModeVariant }; }
        }

        protected sealed override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.DeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            this.TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            this.StartDate = readerToReadContentsFrom.ReadDateTime();
            this.EndDate = readerToReadContentsFrom.ReadDateTime();
            this.ModeVariant = (TherapyModeVariantFlags)readerToReadContentsFrom.ReadByte();
        }

        private DataModeSourceSpanV4 previousVersion;
        protected sealed override BinaryMappedObject PreviousVersion
        {
            // Each read creates a fresh V4 object and replaces the field;
            // LoadPreviousVersionFromBinaryReader loads it before ConvertFromPreviousVersion reads
            // it, and converting without that step finds the field null.
            get { this.previousVersion = new DataModeSourceSpanV4(); return this.previousVersion; }
        }

        protected sealed override void ConvertFromPreviousVersion()
        {
            this.DeviceDataSource = this.previousVersion.DeviceDataSource;
            this.TherapyMode = this.previousVersion.TherapyMode;
            this.StartDate = this.previousVersion.StartDate;
            this.EndDate = this.previousVersion.EndDate;
            // BipapWithVAutoSet has its own named flag, while every other variant keeps its
            // numeric value under the flags type.
            this.ModeVariant = this.previousVersion.ModeVariant == TherapyModeVariant.BipapWithVAutoSet
                                   ? TherapyModeVariantFlags.BipapWithVAutoSetModeFlag
                                   : (TherapyModeVariantFlags)this.previousVersion.ModeVariant;
        }

        public enum DataModeSourceSpanTypes
        {
            lastOfDay = 0, all = 1
        };
    }
}
