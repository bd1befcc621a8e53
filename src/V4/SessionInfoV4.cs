using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    /// <summary>
    /// Extensible storage for Therapy data
    /// </summary>
    public class SessionInfoV4 : BinaryMappedObjectV4, IXmlDebug 
    {
        #region Data Members
        /// <summary>
        /// Cached singleton instance of an empty object to serialize to and from
        /// </summary>
        private static SessionInfo _empty;

        /// <summary>
        /// The previous PSTD revision object member used to enable backwards compatibility
        /// </summary>
        private SessionInfoV3 previousVersion;
        #endregion Data Members

        #region Properties
        /// <summary>
        /// Type of Transport this data was collected over (and summarized)
        /// </summary>
        public TransportTypes Transport { get; private set; }

        /// <summary>
        /// Serial Number of Device this data was collected over
        /// </summary>
        public string DeviceSerialNumber { get; private set; }

        /// <summary>
        /// ID of the Session the Therapy data was collected in
        /// </summary>
        public uint SessionID { get; private set; }

        /// <summary>
        /// Therapy mode used during this session
        /// </summary>
        public TherapyModes TherapyMode { get; private set; }

        /// <summary>
        /// Source of the therapy data
        /// </summary>
        public DeviceDataSource DataSource { get; private set; }

        /// <summary>
        /// Date and TIme Data was Summarized
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Flag indicating if Summary data contains more details about the session
        /// </summary>
        public bool HasDetailData { get; set; }

        /// <summary>
        /// Flag indicating if Waveforms are present for the session
        /// </summary>
        public bool HasWaveForm { get; set; }

        /// <summary>
        /// Length of Session
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// The channel types contained in the session
        /// </summary>
        public IList<PeriodicChannelTypes> ChannelTypes { get; set; }

        /// <summary>
        /// <p>Gets calculated end time for session</p>
        /// </summary>
        /// <value>DateTime Encapsulating the end time of the session</value>
        public DateTime EndTime
        {
            get
            {
                // The end time is derived and never stored; a start of 22:00 with a duration of 8
                // hours gives 06:00 on the next day.
                return StartTime.Add(Duration);
            }
        }

        /// <summary>
        /// This is a cached value of the Prescription Settings so it does not need to be
        /// re-calculated or re-queried for each time we need to be able to check what several
        /// Prescription settings are
        /// </summary>
        public Dictionary<string, string> Prescription { get; set; }
        #region V4 Implementation

        /// <summary>
        /// Model number of the device this data was collected from
        /// </summary>
		public string DeviceModelNumber { get; set; }
		#endregion 

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor for this class
        /// </summary>
		#region V4 Implementation
		
        public SessionInfoV4()
        {
          // The lists start out empty and not null, because the serializer reads their Count and
          // the loader adds to them directly.
          ChannelTypes = new List<PeriodicChannelTypes>();
          DeviceSerialNumber = string.Empty;
          Prescription = new Dictionary<string, string>();
          DeviceModelNumber = string.Empty;
        }
        #endregion
     
		
		public SessionInfoV4(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc, string serialNumber, DateTime start, TimeSpan duration, uint sID, bool hasDetailData, Dictionary<string, string> prescription, string modelNumber)
        {
          // The prescription passed in is stored by reference, not copied, so later changes by the
          // caller show up in this object.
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
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Used to update SessionInfo data found during parsing
        /// </summary>
        /// <param name="newStart">New Start time</param>
        public void SetStartTime(DateTime newStart)
        {
            StartTime = newStart;
        }

        /// <summary>
        /// Used to update SessionInfo data found during parsing
        /// </summary>
        /// <param name="newDuration">New Duration</param>
        public void SetDuration(TimeSpan newDuration)
        {
            Duration = newDuration;
        }

        /// <summary>
        /// Used to generate empty sessioninfo when the need arises instead of just outright storing null
        /// </summary>
        /// <returns>An empty SessionInfo object</returns>
        public static SessionInfo GetEmptySessionInfo()
        {
            // Only one empty instance is ever built and handed out, so callers see each other's
            // changes to its settable members.
            if (_empty == null)
            {
                // The shared empty instance uses MinValue for start and duration as markers of "no
                // data"; EndTime on it adds a negative span to DateTime.MinValue and throws.
                _empty = new SessionInfo(TransportTypes.Unknown, TherapyModes.Undefined, DeviceDataSource.Unknown, string.Empty, DateTime.MinValue, TimeSpan.MinValue, 0, false, new Dictionary<string, string>(), string.Empty);
            }

            return _empty;
        }
        #endregion Methods


        #region BinaryMappedObject Overrides

        /// <summary>
        /// Mappings between the class's memebers and binary storage
        /// </summary>
        protected override object[] ValuesToSerialize
        {
          get
          {
            // Field order and types here must match the reads in LoadFromBinaryReader one for one;
            // a change to either side alone shifts every later field and corrupts the record.
            object[] values = {
				(byte)Transport, DeviceSerialNumber, SessionID, (byte)TherapyMode, (byte)DataSource, StartTime, HasDetailData, HasWaveForm, (uint)Duration.TotalSeconds, DeviceModelNumber, ChannelTypes.Count, Prescription.Count                       
            };

            // Something being up with Fixed size arrays, which variable size arrays of custom objects break, I decided to manually serialize them and throw in the values afterwards
            return (values.Concat(ChannelTypes.Select(channelType => (byte)channelType).Cast<object>())
                .Concat(Prescription.SelectMany(kvp => new object[] {kvp.Key, kvp.Value}))).ToArray();
          }
        }

        /// <summary>
        /// Populates the member values from a provided stream
        /// </summary>
        /// <param name="readerToReadContentsFrom">Reader wrapping the data we want to interpret</param>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            Transport = (TransportTypes)readerToReadContentsFrom.ReadByte();
            DeviceSerialNumber = readerToReadContentsFrom.ReadString();
            SessionID = readerToReadContentsFrom.ReadUInt32();
            TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            DataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            // The start time is read as a 32-bit value and converted, so the serializer must write
            // StartTime in that same four-byte form for the round trip to hold.
            StartTime = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
            HasDetailData = readerToReadContentsFrom.ReadBoolean();
            HasWaveForm = readerToReadContentsFrom.ReadBoolean();
            // Duration is stored as whole seconds in a uint, so fractions are dropped; 90.7
            // seconds is written as 90 and comes back as 00:01:30.
            Duration = TimeSpan.FromSeconds(readerToReadContentsFrom.ReadUInt32());

			#region V4 implementation
		   // The model number sits between the duration and the list counts; this position is the
		   // layout difference from the previous revision.
		   DeviceModelNumber = readerToReadContentsFrom.ReadString();
		   #endregion Implementation
            
            // Both counts are written ahead of either list, so both are read here before the
            // channel bytes and prescription pairs that follow them.
            int channelTypesCount = readerToReadContentsFrom.ReadInt32();
            int prescriptionCount = readerToReadContentsFrom.ReadInt32();

            for (int i = 0; i < channelTypesCount; i++)
            {
                ChannelTypes.Add((PeriodicChannelTypes)readerToReadContentsFrom.ReadByte());
            }

            // The loop reads prescription entries as key then value, the same order as the
            // flattened pairs; a repeated key throws from Dictionary.Add and stops the load.
            for (int i = 0; i < prescriptionCount; i++)
            {
                string key = readerToReadContentsFrom.ReadString();
                string value = readerToReadContentsFrom.ReadString();
                Prescription.Add(key, value);
            }
        }

        /// <summary>
        /// Defines a system to convert fields describing revision-specific structures to XML
        /// </summary>
        /// <param name="document">Document to use to generate xml</param>
        /// <returns>Xml element representaing this part of the document</returns>
        public virtual XmlNode ToXml(XmlDocument document)
        {
            XmlElement root = document.CreateElement("SessionInfo");

            root.SetAttribute("TherapyMode", TherapyMode.ToString());
            root.SetAttribute("DataSource", DataSource.ToString());
            root.SetAttribute("TransportType", Transport.ToString());
            root.SetAttribute("DeviceSerial", DeviceSerialNumber);
            // StartTime and Duration use default ToString, so the text follows the current culture
            // and is meant for reading, not for parsing back.
            root.SetAttribute("StartTime", StartTime.ToString());
            root.SetAttribute("HasDetail", HasDetailData.ToString());
            root.SetAttribute("HasWaveForm", HasWaveForm.ToString());
            root.SetAttribute("Duration", Duration.ToString());
            root.SetAttribute("SID", SessionID.ToString());
            root.SetAttribute("DeviceModel", DeviceModelNumber);
            
			

            // The ChannelTypes element is written only when there is at least one channel, so an
            // empty list leaves no node in the output.
            if (ChannelTypes != null && ChannelTypes.Count > 0)
            {
                XmlElement channelChildren = document.CreateElement("ChannelTypes");
                root.AppendChild(channelChildren);

                for (int i = 0; i <= ChannelTypes.Count - 1; i++)
                {
                    XmlElement channel = document.CreateElement("ChannelType");
                    channel.SetAttribute("Value", ChannelTypes[i].ToString());
                    channelChildren.AppendChild(channel);
                }
            }

            if (Prescription != null && Prescription.Count > 0)
            {
                XmlElement PrescriptionChildren = document.CreateElement("Prescription");
                root.AppendChild(PrescriptionChildren);

                foreach (string preKey in Prescription.Keys)
                {
                    XmlElement preSetting = document.CreateElement("PrescriptionSetting");
                    preSetting.SetAttribute("SettingType", preKey);
                    preSetting.SetAttribute("SettingValue", Prescription[preKey]);

                    PrescriptionChildren.AppendChild(preSetting);
                }
            }
            return root;
        }

        /// <summary>
        /// The previous PSTD revision object used to enable backwards compatibility
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get 
            {
                // A fresh previous-revision object is made on every read of this property and kept
                // in the field, so ConvertFromPreviousVersion converts whichever one was fetched
                // last.
                previousVersion = new SessionInfoV3();
                return previousVersion;
            }
        }
        #endregion BinaryMappedObject Overrides

        #region BinaryMappedObjectV4 Overrides        

        /// <summary>
        /// Converts from the previous object, which is of the previous revision, to this current one
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            // The channel list is taken by reference from the previous-revision object, so the two
            // objects share one list after the conversion.
            ChannelTypes = previousVersion.ChannelTypes;
            DataSource = previousVersion.DataSource;
            DeviceSerialNumber = previousVersion.DeviceSerialNumber;
            Duration = previousVersion.Duration;
            HasDetailData = previousVersion.HasDetailData;
            HasWaveForm = previousVersion.HasWaveForm;
            // The previous revision carries no prescription here, so converted records start with
            // an empty dictionary; this keeps the Count and the XML export working.
            Prescription = new Dictionary<string, string>();
            SessionID = previousVersion.SessionID;
            StartTime = previousVersion.StartTime;
            TherapyMode = previousVersion.TherapyMode;
            Transport = previousVersion.Transport;
            // Older records hold no model number, so it is set to empty instead of null; the
            // serializer and the XML attribute both expect a string.
            DeviceModelNumber = string.Empty; 
        }
        #endregion BinaryMappedObjectV4 Overrides
    }
}
