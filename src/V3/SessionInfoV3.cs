/*
 * Describes one therapy session: transport, device serial number, session id, therapy mode, data
 * source, start time, duration, detail and waveform flags, and the periodic channel types it
 * carries. It maps these to and from a binary stream through the BinaryMappedObjectV3 base. Start
 * time and duration are set by the full constructor or LoadFromBinaryReader, and afterwards change
 * only through SetStartTime and SetDuration; EndTime is derived from both. GetEmptySessionInfo
 * hands out one shared placeholder created on first use, and ToXml renders the same fields for
 * debugging.
 */
using System.IO;
using System.Linq;
using System.Xml;

using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3 {
    public class SessionInfoV3 : BinaryMappedObjectV3, IXmlDebug {
        #region Statics
        /// <summary>
        /// Cached placeholder returned by GetEmptySessionInfo; once created, the same object is
        /// shared by every caller.
        /// </summary>
        static SessionInfo _empty;

        #endregion Statics

        #region Constructors

        /// <summary>
        /// Starts with an empty channel list and an empty serial number, so LoadFromBinaryReader
        /// can append channel types and ToXml can call ToString on the serial.
        /// </summary>
        public SessionInfoV3() {
            this.ChannelTypes = new System.Collections.Generic.List<PeriodicChannelTypes>();
            this.DeviceSerialNumber = System.String.Empty;
        }

        /// <summary>
        /// Creates an empty ChannelTypes list and leaves HasWaveForm false; channel types are added
        /// afterwards through the list.
        /// </summary>
        public SessionInfoV3(TransportTypes tt, TherapyModes tMode, DeviceDataSource dataSrc, string serialNumber, System.DateTime start, System.TimeSpan duration, uint sID, bool hasDetailData) {
            this.ChannelTypes = new System.Collections.Generic.List<PeriodicChannelTypes>();
            TherapyMode = tMode;
            DataSource = dataSrc;
            DeviceSerialNumber = serialNumber;
            StartTime = start;
            Duration = duration;
            SessionID = sID;
            Transport = tt;
            HasDetailData = hasDetailData;
        }

        #endregion Constructors

        #region Properties

        public TransportTypes Transport { get; private set; }
        public string DeviceSerialNumber { get; private set; }
        public uint SessionID { get; private set; }
        public TherapyModes TherapyMode { get; private set; }
        public DeviceDataSource DataSource { get; private set; }
        public System.DateTime StartTime { get; private set; }
        /// <summary>
        /// Computed, not stored: for example, a 23:30 start with a 1 hour 15 minute duration gives
        /// 00:45 on the next day.
        /// </summary>
        public System.DateTime EndTime {
            get {
                return this.StartTime.Add(this.Duration);
            }
        }
        public bool HasDetailData { get; set; }
        public bool HasWaveForm { get; set; }
        public System.TimeSpan Duration { get; private set; }
        public System.Collections.Generic.IList<PeriodicChannelTypes> ChannelTypes { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Used to update the start time which is necessary when merging adjacent sessions
        /// </summary>
        public void SetStartTime(System.DateTime newStart) {
            this.StartTime = newStart;
        }

        /// <summary>
        /// Used to update the duration which is necessary when merging adjacent sessions
        /// </summary>
        public void SetDuration(System.TimeSpan newDuration) {
            this.Duration = newDuration;
        }

        /// <summary>
        /// Builds a SessionInfo with "nothing" enum values, an empty serial, MinValue start and
        /// duration, and id 0 on the first call, then returns that same object. Changes made to it
        /// through its setters are seen by every later caller.
        /// </summary>
        public static SessionInfo GetEmptySessionInfo() {
            if (_empty == null) {
                _empty = new SessionInfo(TransportTypes.TransportTypeNothing, TherapyModes.TherapyModeNothing, DeviceDataSource.NoData, System.String.Empty, System.DateTime.MinValue, System.TimeSpan.MinValue, 0, false);
            }

            return _empty;

        }
        #endregion

        #region Serialization
        protected override object[] ValuesToSerialize {
            get {
                // Produces this layout: transport byte, serial string, id, mode byte, source byte,
                // start, detail flag, waveform flag, duration, channel count, then one byte per
                // channel type. The count tells LoadFromBinaryReader how many channel bytes
                // follow.
                object[] introValues = {
                                           (byte)this.Transport,
                                           this.DeviceSerialNumber,
                                           this.SessionID,
                                           (byte)this.TherapyMode,
                                           (byte)this.DataSource,
                                           this.StartTime,
                                           this.HasDetailData,
                                           this.HasWaveForm,
                                           this.Duration,
                                           this.ChannelTypes.Count
                                       };

                // For example, two channel types give the ten intro values plus two bytes, twelve
                // values in all.
                return introValues.Concat<object>(this.ChannelTypes.Select(channelType => (byte)channelType).Cast<object>()).ToArray<object>();
            }
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom) {
            this.Transport = (TransportTypes)readerToReadContentsFrom.ReadByte();
            this.DeviceSerialNumber = readerToReadContentsFrom.ReadString();
            this.SessionID = readerToReadContentsFrom.ReadUInt32();
            this.TherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            this.DataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            // The start time is read as a 32-bit ctime value and converted through
            // Conversions.CtimeStructureToDateTime.
            this.StartTime = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
            this.HasDetailData = readerToReadContentsFrom.ReadBoolean();
            this.HasWaveForm = readerToReadContentsFrom.ReadBoolean();
            this.Duration = readerToReadContentsFrom.ReadTimeSpan();

            // Channel types are appended to the list already held; an instance built by the
            // parameterless constructor starts from an empty list.
            int channelTypeCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < channelTypeCount; i++) {
                this.ChannelTypes.Add((PeriodicChannelTypes)readerToReadContentsFrom.ReadByte());
            }
        }

        #endregion Serialization

        #region Debug

        public virtual System.Xml.XmlNode ToXml(System.Xml.XmlDocument document) {
            XmlElement node = document.CreateElement("SessionInfo");

            node.SetAttribute("TherapyMode", this.TherapyMode.ToString());
            node.SetAttribute("DataSource", this.DataSource.ToString());
            node.SetAttribute("TransportType", this.Transport.ToString());
            node.SetAttribute("DeviceSerial", this.DeviceSerialNumber.ToString());
            node.SetAttribute("StartTime", this.StartTime.ToString());
            node.SetAttribute("HasDetail", this.HasDetailData.ToString());
            node.SetAttribute("HasWaveForm", this.HasWaveForm.ToString());
            node.SetAttribute("Duration", this.Duration.ToString());
            node.SetAttribute("SID", this.SessionID.ToString());

            // The ChannelTypes element is added only when there is at least one channel type; a
            // null or empty list leaves it out.
            if (this.ChannelTypes != null && this.ChannelTypes.Count > 0) {
                XmlElement channelNode = document.CreateElement("ChannelTypes");
                node.AppendChild(channelNode);

                for (int i = 0; i <= this.ChannelTypes.Count - 1; i++) {
                    XmlElement childNode = document.CreateElement("ChannelType");
                    childNode.SetAttribute("Value", this.ChannelTypes[i].ToString());
                    channelNode.AppendChild(childNode);
                }
            }

            return node;
        }

        #endregion Debug

        #region Conversions to previous versions
        /// <summary>
        /// Converting from an older serialized form is not supported and throws.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion {
            get {
                throw new System.NotSupportedException("No internal conversion from previous version available for V3.SessionInfo");
            }
        }

        /// <summary>
        /// Throws like PreviousVersion, so no older format can be upgraded into this type.
        /// </summary>
        protected override void ConvertFromPreviousVersion() {
            throw new System.NotSupportedException("No internal conversion from previous version available for V3.SessionInfo");
        }
        #endregion Conversions to previous versions
    }
}
