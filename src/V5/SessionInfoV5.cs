/*
 * Holds the header of one therapy session (device identity, therapy mode, data source, timing,
 * flags, periodic channel types and prescription settings) and maps it to and from a binary record
 * and an XML debug element. ValuesToSerialize and LoadFromBinaryReader must keep the same field
 * order: eleven fixed fields, then the channel and prescription counts, then one byte per channel
 * type and a key/value string pair per setting. When an older record is met, PreviousVersion
 * supplies a SessionInfoV4 and ConvertFromPreviousVersion copies its fields across, so the getter
 * has to run before the conversion. GetEmptySessionInfo hands out one lazily built unpopulated
 * instance shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyDataContainers.Utilities;
using Encore.Utilities;
using Encore.Logger;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V5
{
    public class SessionInfoV5 : BinaryMappedObjectV5, IXmlDebug
    {
        /// <summary>
        /// Cached result of GetEmptySessionInfo; built on the first call and then returned to every
        /// caller, which is why its summary asks callers to clone before modifying.
        /// </summary>
        private static SessionInfo _empty;

        /// <summary>
        /// Set by each read of PreviousVersion and read by ConvertFromPreviousVersion; it stays
        /// null until that getter has run.
        /// </summary>
        private SessionInfoV4 previousVersion;

        public TransportTypes Transport { get; set; }
        public string DeviceSerialNumber { get; private set; }
        public uint SessionID { get; private set; }
        public TherapyModes TherapyMode { get; private set; }
        public DeviceDataSource DataSource { get; private set; }
        public DateTime StartTime { get; private set; }
        public bool HasDetailData { get; set; }
        public bool HasWaveForm { get; set; }

        public TimeSpan Duration { get; private set; }

        public IList<PeriodicChannelTypes> ChannelTypes { get; set; }

        public DateTime EndTime
        {
            get
            {
                // Derived rather than stored: a start of 08:00 with a Duration of 1:30:00 gives
                // 09:30, and calling SetStartTime or SetDuration moves it.
                return StartTime.Add(Duration);
            }
        }

        public Dictionary<string, string> Prescription { get; set; }


        public string DeviceModelNumber { get; set; }

        public TherapyModeVariant ModeVariant { get; private set; }

        /// <summary>
        /// Starts with an empty list and dictionary so LoadFromBinaryReader can append to them, and
        /// marks the mode variant as NotPresent until a record supplies one.
        /// </summary>
        public SessionInfoV5()
        {
            ChannelTypes = new List<PeriodicChannelTypes>();
            DeviceSerialNumber = String.Empty;
            Prescription = new Dictionary<string, string>();
            DeviceModelNumber = string.Empty;
            ModeVariant = TherapyModeVariant.NotPresent;
        }

        /// <summary>
        /// Keeps the caller's prescription dictionary by reference, so later changes made through
        /// it show up here; ChannelTypes starts empty and is filled by the caller.
        /// </summary>
        public SessionInfoV5(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc, string serialNumber, DateTime start, TimeSpan duration, 
            uint sID, bool hasDetailData, Dictionary<string, string> prescription, string modelNumber, TherapyModeVariant tModeVariant)
        {
            ChannelTypes = new List<PeriodicChannelTypes>();
            TherapyMode = tMode;
            DataSource = dataSrc;
            DeviceSerialNumber = serialNumber;
            StartTime = start;
            Duration = duration;
            SessionID = sID;
            Transport = tt;
            HasDetailData = hasDetailData;
            Prescription = prescription;
            DeviceModelNumber = modelNumber;
            ModeVariant = tModeVariant;
        }

        public void SetStartTime(DateTime newStart)
        {
            StartTime = newStart;
        }

        public void SetDuration(TimeSpan newDuration)
        {
            Duration = newDuration;
        }

        /// <summary>
        /// Be sure to clone this instance before modifying it.
        /// </summary>
        public static SessionInfo GetEmptySessionInfo()
        {
            if (_empty == null)
            {
                // The transport type of 0xFF is what indicates that the object is unpopulated.
                _empty = new SessionInfo(TransportTypes.Unknown255, TherapyModes.OxygenTherapyMode, DeviceDataSource.Unknown255, string.Empty, DateTime.MinValue, TimeSpan.MinValue, 0, false, 
                    new Dictionary<string, string>(), string.Empty, TherapyModeVariant.NotPresent);
            }
            return _empty;
        }

        #region methods

        protected override object[] ValuesToSerialize
        {
            get
            {
                // Order here must match the reads in LoadFromBinaryReader. Enums go out as single
                // bytes, and Duration is cut to whole seconds, so 90.7 s is written as 90 and
                // reads back as 90.
                object[] allValues = { (byte)Transport
                                     , DeviceSerialNumber
                                     , SessionID
                                     , (byte)TherapyMode
                                     , (byte)DataSource
                                     , StartTime
                                     , HasDetailData
                                     , HasWaveForm
                                     , (uint)Duration.TotalSeconds
                                     , DeviceModelNumber
                                     , (byte)ModeVariant
                                     , ChannelTypes.Count
                                     , Prescription.Count
                                     };

                // After the fixed values come one byte per channel type, then each prescription
                // pair as key followed by value; with two channels and one setting the array grows
                // from 13 to 17 entries.
                return (allValues.Concat(ChannelTypes.Select(channelType => (byte)channelType).Cast<Object>())
                                 .Concat(Prescription.SelectMany(kvp => new Object[] { kvp.Key, kvp.Value })).ToArray());
            }
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            Transport = (TransportTypes)readerToReadContentsFrom.ReadByte();
            DeviceSerialNumber = readerToReadContentsFrom.ReadString();
            SessionID = readerToReadContentsFrom.ReadUInt32();
            TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            DataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            // Start time is read as a 32-bit value and turned into a DateTime by
            // Conversions.CtimeStructureToDateTime.
            StartTime = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
            HasDetailData = readerToReadContentsFrom.ReadBoolean();
            HasWaveForm = readerToReadContentsFrom.ReadBoolean();
            Duration = TimeSpan.FromSeconds(readerToReadContentsFrom.ReadUInt32());
            DeviceModelNumber = readerToReadContentsFrom.ReadString();
            ModeVariant = (TherapyModeVariant)readerToReadContentsFrom.ReadByte();

            // Both counts are read before any list item because the writer places them ahead of
            // the channel bytes and prescription pairs.
            int channelTypesCount = readerToReadContentsFrom.ReadInt32();
            int prescriptionCount = readerToReadContentsFrom.ReadInt32();
            // Appends rather than replaces, so loading into an instance that already holds
            // channels or settings adds to them.
            for (int i = 0; i < channelTypesCount; i++) ChannelTypes.Add((PeriodicChannelTypes)readerToReadContentsFrom.ReadByte());
            for (int j = 0; j < prescriptionCount; j++)
            {
                string settingType = readerToReadContentsFrom.ReadString();
                string settingValue = readerToReadContentsFrom.ReadString();
                // Dictionary.Add throws on a key already present, so a record with a repeated
                // setting type, or a load into an instance already holding that key, stops here
                // with an exception.
                Prescription.Add(settingType, settingValue);
            }
        }

        public virtual XmlNode ToXml(XmlDocument document)
        {
            XmlElement toReturn = document.CreateElement("SessionInfo");
            toReturn.SetAttribute("TherapyMode", TherapyMode.ToString());
            toReturn.SetAttribute("DataSource", DataSource.ToString());
            toReturn.SetAttribute("TransportType", Transport.ToString());
            toReturn.SetAttribute("DeviceSerial", DeviceSerialNumber);
            // StartTime and Duration use the default ToString, so the start text follows the
            // current culture while a duration of 90 minutes appears as 01:30:00.
            toReturn.SetAttribute("StartTime", StartTime.ToString());
            toReturn.SetAttribute("HasDetail", HasDetailData.ToString());
            toReturn.SetAttribute("HasWaveForm", HasWaveForm.ToString());
            toReturn.SetAttribute("Duration", Duration.ToString());
            toReturn.SetAttribute("SID", SessionID.ToString());
            toReturn.SetAttribute("DeviceModel", DeviceModelNumber);
            toReturn.SetAttribute("ModeVariant", ModeVariant.ToString());

            // Child elements are added only when there is something to list, so a null or empty
            // collection leaves no ChannelTypes element at all.
            if (ChannelTypes != null && ChannelTypes.Count > 0)
            {
                XmlElement channelTypes = document.CreateElement("ChannelTypes");
                toReturn.AppendChild(channelTypes);
                for (int i = 0; i <= ChannelTypes.Count - 1; i++)
                {
                    XmlElement channelType = document.CreateElement("ChannelType");
                    channelType.SetAttribute("Value", ChannelTypes[i].ToString());
                    channelTypes.AppendChild(channelType);
                }
            }

            if (Prescription != null && Prescription.Count > 0)
            {
                XmlElement prescriptionXml = document.CreateElement("Prescription");
                toReturn.AppendChild(prescriptionXml);
                // Settings come out in the dictionary's enumeration order, each as one element
                // holding its type and value.
                foreach (var settingType in Prescription.Keys)
                {
                    XmlElement prescriptionSetting = document.CreateElement("PrescriptionSetting");
                    prescriptionSetting.SetAttribute("SettingType", settingType);
                    prescriptionSetting.SetAttribute("SettingValue", Prescription[settingType]);
                    prescriptionXml.AppendChild(prescriptionSetting);
                }
            }

            return toReturn;
        }

        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                // A fresh V4 object is made on every read and kept in the field, giving
                // ConvertFromPreviousVersion the instance to copy from.
                previousVersion = new SessionInfoV4();
                return previousVersion;
            }
        }

        protected override void ConvertFromPreviousVersion()
        {
            // The list and dictionary are taken by reference, so this object and the V4 instance
            // share them afterwards.
            ChannelTypes = previousVersion.ChannelTypes;
            DataSource = previousVersion.DataSource;
            DeviceSerialNumber = previousVersion.DeviceSerialNumber;
            Duration = previousVersion.Duration;
            HasDetailData = previousVersion.HasDetailData;
            HasWaveForm = previousVersion.HasWaveForm;
            SessionID = previousVersion.SessionID;
            StartTime = previousVersion.StartTime;
            TherapyMode = previousVersion.TherapyMode;
            Transport = previousVersion.Transport;
            Prescription = previousVersion.Prescription;
            DeviceModelNumber = previousVersion.DeviceModelNumber;
            // Mode variant is not copied from the older object; converted records always report
            // NotPresent.
            ModeVariant = TherapyModeVariant.NotPresent;
        }
        #endregion
    }
}
