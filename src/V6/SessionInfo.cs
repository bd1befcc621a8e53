/*
 * Holds one therapy session's metadata (device, mode, timing, channels and prescription) and moves
 * it between binary, XML and an older V5 layout. SessionInfoV6 writes its fields through the
 * ValuesToSerialize array and reads them back in LoadFromBinaryReader, so both must list the same
 * fields in the same order and widths. Older data comes through a V5 instance created by the
 * PreviousVersion getter, whose fields ConvertFromPreviousVersion then copies across. The
 * SessionInfo subclass adds shorter constructors that fill in defaults, plus access to one cached
 * empty instance.
 */
#region Namespaces

using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.Base;

using Zentevik.Obtedex.TherapyDataContainers.PSTD.V5;

#endregion

#pragma warning disable 1591

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V6
{
    public class SessionInfoV6 : BinaryMappedObjectV6, IXmlDebug
    {
        /// <summary>
        /// Created lazily by GetEmptySessionInfo and then shared by every caller, so a change made
        /// to it through one caller is seen by all of them.
        /// </summary>
        private static SessionInfo _empty;
        /// <summary>
        /// Set only by the PreviousVersion getter. ConvertFromPreviousVersion reads the instance
        /// that getter last created, so the getter must run first and that instance must be filled
        /// before conversion.
        /// </summary>
        private V5.SessionInfoV5 previousVersion;
        #region Public Members

        public TransportTypes Transport { get; set; }
        public string DeviceSerialNumber { get; private set; }

        public uint SessionID { get; private set; }
        public TherapyModes TherapyMode { get; private set; }
        public DeviceDataSource DataSource { get; private set; }

        public DateTime StartTime { get; private set; }
        public Boolean HasDetailData { get; set; }
        public bool HasWaveForm { get; set; }
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Serialized as one byte per entry, after the header; the count is written ahead of the
        /// entries.
        /// </summary>
        public IList<PeriodicChannelTypes> ChannelTypes { get; set; }

        /// <summary>
        /// Returns the end time of the session, i.e. the start time plus the duration.
        /// The time returned has the same time zone as the session's start time.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return this.StartTime.Add(this.Duration);
            }
        }

        /// <summary>
        /// Maps a setting name to its value. ToXml writes each pair as a PrescriptionSetting
        /// element, and serialization flattens each pair to a key string and a value string.
        /// </summary>
        public Dictionary<string, string> Prescription { get; set; }

        public string DeviceModelNumber { get; set; }

        public TherapyModeVariantFlags ModeVariant { get; private set; }

        #region Constructors

        /// <summary>
        /// Creates the collections that LoadFromBinaryReader appends to and ValuesToSerialize
        /// counts. Other fields keep their defaults (session ID 0, start DateTime.MinValue, zero
        /// duration).
        /// </summary>
        public SessionInfoV6()
        {
            this.ChannelTypes = new List<PeriodicChannelTypes>();
            this.DeviceSerialNumber = String.Empty;
            this.Prescription = new Dictionary<string, string>();
            this.DeviceModelNumber = String.Empty;
            this.ModeVariant = TherapyModeVariantFlags.None;
        }

        /// <summary>
        /// Takes the non-flags TherapyModeVariant and maps it into TherapyModeVariantFlags. The
        /// prescription dictionary is stored by reference, so later changes by the caller show up
        /// here.
        /// </summary>
        public SessionInfoV6(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc,
            String serialNumber, DateTime start, TimeSpan duration, uint sID, Boolean hasDetailData,
            Dictionary<string, string> prescription, string modelNumber, TherapyModeVariant tModeVariant)
        {
            this.ChannelTypes = new List<PeriodicChannelTypes>();
            this.TherapyMode = tMode;
            this.DataSource = dataSrc;
            this.DeviceSerialNumber = serialNumber;
            this.StartTime = start;
            this.Duration = duration;
            this.SessionID = sID;
            this.Transport = tt;
            this.HasDetailData = hasDetailData;
            this.Prescription = prescription;
            this.DeviceModelNumber = modelNumber;
            // StandAloneCPAP is mapped by name; any other value is cast, keeping its underlying
            // number as the flags value.
            this.ModeVariant = tModeVariant == TherapyModeVariant.StandAloneCPAP ? TherapyModeVariantFlags.StandAloneCPAP : (TherapyModeVariantFlags)tModeVariant;
        }

        /// <summary>
        /// Same as the constructor above, but takes the flags value directly with no mapping.
        /// </summary>
        public SessionInfoV6(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc,
            String serialNumber, DateTime start, TimeSpan duration, uint sID, Boolean hasDetailData,
            Dictionary<string, string> prescription, string modelNumber, TherapyModeVariantFlags tModeVariant)
        {
            this.ChannelTypes = new List<PeriodicChannelTypes>();
            this.TherapyMode = tMode;
            this.DataSource = dataSrc;
            this.DeviceSerialNumber = serialNumber;
            this.StartTime = start;
            this.Duration = duration;
            this.SessionID = sID;
            this.Transport = tt;
            this.HasDetailData = hasDetailData;
            this.Prescription = prescription;
            this.DeviceModelNumber = modelNumber;
            this.ModeVariant = tModeVariant;
        }

        #endregion

        /// <summary>
        /// StartTime and Duration have private setters, so these two methods are the public way to
        /// change them; EndTime follows both.
        /// </summary>
        public void SetStartTime(DateTime newStart)
        {
            this.StartTime = newStart;
        }

        public void SetDuration(TimeSpan newDuration)
        {
            this.Duration = newDuration;
        }

        /// <summary>
        /// Builds the placeholder on the first call (unknown transport, unsupported mode, MinValue
        /// start and duration, ID 0) and returns that same object on later calls.
        /// </summary>
        public static SessionInfo GetEmptySessionInfo()
        {
            if (_empty == null)
            {
                _empty = new SessionInfo(TransportTypes.Unknown, TherapyModes.Unsupported,
                   DeviceDataSource.Unknown, String.Empty, DateTime.MinValue,
                    TimeSpan.MinValue, 0, false, new Dictionary<string, string>(), String.Empty, TherapyModeVariantFlags.None);
            }

            return _empty;
        }
        #endregion

        #region BinaryMappedObject Members

        /// <summary>
        /// Array of objects that will be serialized via the BMO's ToBytes method.
        /// </summary>
        /// <remarks>
        /// Element ordering corresponds to object ordering from V6
        /// </remarks>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // Header order is transport, serial, ID, mode, source, start, the detail and
                // waveform flags, whole seconds of duration, model, variant, then both counts;
                // LoadFromBinaryReader reads in exactly this order. Enums are narrowed to one byte
                // each, and the two counts are ints to match ReadInt32.
                object[] beginning = new object[] {
                                           (byte)Transport, 
                                           DeviceSerialNumber,
                                           SessionID, 
                                           (byte)TherapyMode,
                                           (byte)DataSource,
                                           StartTime,
                                           HasDetailData,
                                           HasWaveForm,
                                           (uint)Duration.TotalSeconds,
                                           DeviceModelNumber,
                                           (byte)ModeVariant,
                                           ChannelTypes.Count,
                                           Prescription.Count                                           
                                      };
                // Appends one byte per channel, then a key and a value for each prescription entry
                // in dictionary order. For example, 2 channels and 1 setting give 13 header items
                // + 2 bytes + 2 strings = 17 elements.
                return beginning.Concat(
                    ChannelTypes.Select(channelType => { return (byte)channelType; })
                    .Cast<object>())
                    .Concat(
                    Prescription.SelectMany(kvp => new object[] {kvp.Key,kvp.Value})
                    )
                    .ToArray<object>();

            }

        }


        /// <summary>
        /// Reads fields in the order ValuesToSerialize lists them, so a mismatch in order or width
        /// would misalign every later read. Entries are appended, so ChannelTypes and Prescription
        /// must already exist and be empty for a clean load.
        /// </summary>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.Transport = (TransportTypes)readerToReadContentsFrom.ReadByte();
            this.DeviceSerialNumber = readerToReadContentsFrom.ReadString();
            this.SessionID = readerToReadContentsFrom.ReadUInt32();
            this.TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            this.DataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            // The start time is read as a 32-bit value and decoded by
            // Conversions.CtimeStructureToDateTime, so the way the writer encodes the DateTime
            // must produce that same form.
            this.StartTime = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
            this.HasDetailData = readerToReadContentsFrom.ReadBoolean();
            this.HasWaveForm = readerToReadContentsFrom.ReadBoolean();
            // Duration keeps whole seconds only: a 90.7-second session was written as 90 by the
            // uint cast and comes back as 90.
            this.Duration = TimeSpan.FromSeconds(readerToReadContentsFrom.ReadUInt32());
            this.DeviceModelNumber = readerToReadContentsFrom.ReadString();
            this.ModeVariant = (TherapyModeVariantFlags)readerToReadContentsFrom.ReadByte();
            // Both counts are read before either list because the writer places both counts after
            // the header and ahead of the entries.
            int channelCount = readerToReadContentsFrom.ReadInt32();
            int prescriptionCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < channelCount; i++)
            {
                this.ChannelTypes.Add((PeriodicChannelTypes)readerToReadContentsFrom.ReadByte());
            }
            for (int i = 0; i < prescriptionCount; i++)
            {
                String key = readerToReadContentsFrom.ReadString();
                String value = readerToReadContentsFrom.ReadString();
                // Dictionary.Add throws ArgumentException if the same key appears twice in the
                // stream.
                this.Prescription.Add(key, value);
            }
        }
        #endregion


        #region IXmlDebug Members

        /// <summary>
        /// Builds a SessionInfo element with one attribute per scalar field; the StartTime text
        /// follows the current culture's DateTime.ToString format.
        /// </summary>
        public virtual XmlNode ToXml(XmlDocument document)
        {
            XmlElement sessionInfoElement = document.CreateElement("SessionInfo");
            sessionInfoElement.SetAttribute("TherapyMode", this.TherapyMode.ToString());
            sessionInfoElement.SetAttribute("DataSource", this.DataSource.ToString());
            sessionInfoElement.SetAttribute("TransportType", this.Transport.ToString());
            sessionInfoElement.SetAttribute("DeviceSerial", this.DeviceSerialNumber);
            sessionInfoElement.SetAttribute("StartTime", this.StartTime.ToString());
            sessionInfoElement.SetAttribute("HasDetail", this.HasDetailData.ToString());
            sessionInfoElement.SetAttribute("HasWaveForm", this.HasWaveForm.ToString());
            sessionInfoElement.SetAttribute("Duration", this.Duration.ToString());
            sessionInfoElement.SetAttribute("SID", this.SessionID.ToString());
            sessionInfoElement.SetAttribute("DeviceModel", this.DeviceModelNumber);
            sessionInfoElement.SetAttribute("ModeVariant", this.ModeVariant.ToString());
            // Child elements are added only for non-empty collections, so an empty list or
            // dictionary leaves no ChannelTypes or Prescription element at all.
            if (ChannelTypes != null && ChannelTypes.Count > 0)
            {
                XmlElement channelTypes = document.CreateElement("ChannelTypes");
                sessionInfoElement.AppendChild(channelTypes);
                for (int x = 0; x <= ChannelTypes.Count - 1; x++)
                {
                    XmlElement channelType = document.CreateElement("ChannelType");
                    channelType.SetAttribute("Value", this.ChannelTypes[x].ToString());
                    channelTypes.AppendChild(channelType);
                }
            }
            if (Prescription != null && Prescription.Count > 0)
            {
                XmlElement prescriptionElement = document.CreateElement("Prescription");
                sessionInfoElement.AppendChild(prescriptionElement);
                foreach (string name in Prescription.Keys)
                {
                    XmlElement prescriptionSetting = document.CreateElement("PrescriptionSetting");
                    prescriptionSetting.SetAttribute("SettingType", name);
                    prescriptionSetting.SetAttribute("SettingValue", this.Prescription[name]);
                    prescriptionElement.AppendChild(prescriptionSetting);

                }
            }
            return sessionInfoElement;

        }

        #endregion

        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                // Creates a new empty V5 object on every read and keeps it in previousVersion, so
                // the object that gets filled must come from the latest read for
                // ConvertFromPreviousVersion to see its data.
                previousVersion = new V5.SessionInfoV5();
                return previousVersion;
            }
        }

        /// <summary>
        /// Copies each V5 field across. ChannelTypes and Prescription are taken by reference, so
        /// this object and the V5 one share those collections.
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            this.ChannelTypes = previousVersion.ChannelTypes;
            this.DataSource = previousVersion.DataSource;
            this.DeviceSerialNumber = previousVersion.DeviceSerialNumber;
            this.Duration = previousVersion.Duration;
            this.HasDetailData = previousVersion.HasDetailData;
            this.HasWaveForm = previousVersion.HasWaveForm;
            this.SessionID = previousVersion.SessionID;
            this.StartTime = previousVersion.StartTime;
            this.TherapyMode = previousVersion.TherapyMode;
            this.Transport = previousVersion.Transport;
            this.Prescription = previousVersion.Prescription;
            this.DeviceModelNumber = previousVersion.DeviceModelNumber;
            // Uses the same variant mapping as the TherapyModeVariant constructor.
            this.ModeVariant = previousVersion.ModeVariant == TherapyModeVariant.StandAloneCPAP ? TherapyModeVariantFlags.StandAloneCPAP : (TherapyModeVariantFlags)previousVersion.ModeVariant;
        }
    }
}

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Version-neutral name for the V6 session type. Its constructors default a missing
    /// prescription to an empty dictionary, the model number to empty and the mode variant to None.
    /// </summary>
    public class SessionInfo : V6.SessionInfoV6
    {
        public SessionInfo() : base() { }

        public SessionInfo(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc,
    String serialNumber, DateTime start, TimeSpan duration, uint sID, Boolean hasDetailData)
            : base(tt, tMode, dataSrc, serialNumber, start, duration, sID, hasDetailData,
            new Dictionary<string, string>(), String.Empty, TherapyModeVariantFlags.None)
        { }

        /// <summary>
        /// Keeps the given prescription and model but sets the variant to None.
        /// </summary>
        public SessionInfo(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc,
            String serialNumber, DateTime start, TimeSpan duration, uint sID, Boolean hasDetailData,
            Dictionary<string, string> prescription, string modelNumber)
            : base(tt, tMode, dataSrc, serialNumber, start, duration, sID, hasDetailData, prescription, modelNumber, TherapyModeVariantFlags.None)
        { }


        /// <summary>
        /// Passes the enum variant on, so the base constructor maps StandAloneCPAP by name and
        /// casts the rest.
        /// </summary>
        public SessionInfo(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc,
           String serialNumber, DateTime start, TimeSpan duration, uint sID, Boolean hasDetailData,
           Dictionary<string, string> prescription, string modelNumber, TherapyModeVariant tModeVariant)
            : base(tt, tMode, dataSrc, serialNumber, start, duration, sID, hasDetailData, prescription, modelNumber, tModeVariant)
        { }

         public SessionInfo(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc,
           String serialNumber, DateTime start, TimeSpan duration, uint sID, Boolean hasDetailData,
           Dictionary<string, string> prescription, string modelNumber, TherapyModeVariantFlags tModeVariant)
            : base(tt, tMode, dataSrc, serialNumber, start, duration, sID, hasDetailData, prescription, modelNumber, tModeVariant)
        { }



        /// <summary>
        /// Returns the shared cached placeholder rather than a new instance, so changes to it reach
        /// every caller of Empty and GetEmptySessionInfo.
        /// </summary>
        public static SessionInfo Empty()
        {
            return GetEmptySessionInfo();
        }
    }
}
