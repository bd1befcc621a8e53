using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Encore.Logger;
using System.Xml;
using Encore.Utilities;

using V3 = Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// A class that represents a summarized therapy day.
    /// </summary>
    public sealed class SummarizedDay : V6.SummarizedDayV6
    {
        /// <summary>
        /// C.tor
        /// </summary>
        public SummarizedDay()
        {
        }

        /// <summary>
        /// C.tor
        /// </summary>
        /// <param name="day">the summarized day</param>
        /// <param name="sleepZone">the sleep zone of the day</param>
        /// <param name="timeZone">the time zone of the day</param>
        public SummarizedDay(DateTime day, TimeSpan sleepZone, float timeZone) : base(day, sleepZone, timeZone)
        {
        }

        /// <summary>
        /// C.tor
        /// </summary>
        /// <param name="day">the summarized day</param>
        /// <param name="sleepZone">the sleep zone of the day</param>
        /// <param name="timeZone">the time zone of the day</param>
        public SummarizedDay(DateTime day, TimeSpan sleepZone, double timeZone) : base(day, sleepZone, (float)timeZone)
        {
        }
    }
}

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    /// <summary>
    /// V3 version of the DaySessionInfo class.
    /// <remarks>
    /// This class was specificly developed for usage with SQL Server. It represents a Session Information 
    /// as belonging to a day. SQL cannot just keep DateTime we need to maintain information about the 
    /// day, so later when querying the database for sessions information belonging to days 
    /// we could compare the days and said if the given session doesn't belong to 
    /// Midnight session of this day. 
    /// </remarks>
    /// </summary>
    public class DaySessionInfoV3 : BinaryMappedObjectV3, IXmlDebug
    {
        /// <summary>
        /// Session information
        /// </summary>
        public SessionInfo SessionInfo { get; private set; }

        /// <summary>
        /// Session duration start time relative to the day 
        /// </summary>
        public DateTime DayRelativeStartTime { get; private set; }

        /// <summary>
        /// the total session DURING ITS DAY duration 
        /// </summary>
        public TimeSpan SessionDurationInDay { get; private set; }

        /// <summary>
        /// the total session connect time during the day
        /// </summary>
        public TimeSpan SessionConnectDurationInDay { get; private set; }

        /// <summary>
        /// total connect time per session
        /// </summary>
        public TimeSpan TotalConnect { get; private set; }

        /// <summary>
        /// C.tor
        /// </summary>
        public DaySessionInfoV3()
        {
        }

        /// <summary>
        /// C.Tor
        /// </summary>
        /// <param name="connectDuration">the total session connect time during the day</param>
        /// <param name="dayDuration">the total session DURING ITS DAY duration</param>
        /// <param name="sessionInfo">session information</param>
        /// <param name="dayRelativeStart">Session duration start time relative to the day</param>
        /// <param name="totalConnect">total connect time per session</param>
        public DaySessionInfoV3(TimeSpan connectDuration, TimeSpan dayDuration, SessionInfo sessionInfo, DateTime dayRelativeStart, TimeSpan totalConnect)
        {
            // The constructor stores its arguments without checks. A null sessionInfo later makes
            // ToXml throw at the SessionInfo.ToXml call.
            SessionConnectDurationInDay = connectDuration;
            SessionDurationInDay = dayDuration;
            DayRelativeStartTime = dayRelativeStart;
            SessionInfo = sessionInfo;
            TotalConnect = totalConnect;
        }

        /// <summary>
        /// Values to serialize array getter
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // The order of this array is the binary layout, and LoadFromBinaryReader reads the
                // same five values in the same order. Adding, removing or reordering a value here
                // without making the same change there shifts every later read.
                return new object[] {SessionConnectDurationInDay, SessionDurationInDay, DayRelativeStartTime, SessionInfo, TotalConnect};
            }
        }

        /// <summary>
        /// Load object from binary reader
        /// </summary>
        /// <param name="readerToReadContentsFrom">focused binary reader</param>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Reads must stay in the order ValuesToSerialize writes: connect duration, day
            // duration, start time, session info, then total connect.
            SessionConnectDurationInDay = readerToReadContentsFrom.ReadTimeSpan();
            SessionDurationInDay = readerToReadContentsFrom.ReadTimeSpan();
            DayRelativeStartTime = readerToReadContentsFrom.ReadDateTime();
            SessionInfo = readerToReadContentsFrom.ReadBinaryMappedObject<SessionInfo>();
            TotalConnect = readerToReadContentsFrom.ReadTimeSpan();
        }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            // V3 is the oldest layout this class handles. Data stored in an earlier layout cannot
            // be upgraded through this path and fails with NotSupportedException.
            get { throw new NotSupportedException("No internal conversion from previous version available for V3.DaySessionInfo"); }
        }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            // This throws for the same reason as PreviousVersion: there is no earlier layout to
            // convert from.
            throw new NotSupportedException("No internal conversion from previous version available for V3.DaySessionInfo");
        }

        /// <summary>
        /// Is used to write this object as XML
        /// </summary>
        /// <param name="document">the XML document </param>
        /// <returns>The XML node containing the DaySessionInfo in XML format.</returns>
        public XmlNode ToXml(XmlDocument document)
        {
            // The XML holds the same data as the binary form, but its attribute order has no link
            // to the binary layout. Reordering attributes here does not affect saved data.
            XmlElement root = document.CreateElement("DaySessionInfo");
            root.SetAttribute("SessionConnectDurationInDay", SessionConnectDurationInDay.ToString());
            root.SetAttribute("SessionDurationInDay", SessionDurationInDay.ToString());
            // DateTime.ToString and TimeSpan.ToString use the current culture, so this debug text
            // can differ between machines.
            root.SetAttribute("DayRelativeStartTime", DayRelativeStartTime.ToString());         
            root.SetAttribute("TotalConnect", TotalConnect.ToString());            
            // The session info is written as a child element, not an attribute, and it is written
            // last.
            root.AppendChild(SessionInfo.ToXml(document));

                        
            return root;
        }
    }
}

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// This class was specificly developed for usage with SQL Server. It represents a Session Information as belonging to a day. 
    /// SQL cannot just keep DateTime we need to maintain information about the day, so later when querying the database 
    /// for sessions information belonging to days we could compare the days and said 
    /// if the given session doesn't belong to Midnight session of this day. 
    /// </summary>
    public class DaySessionInfo : V3.DaySessionInfoV3
    {
        /// <summary>
        /// C.tor
        /// </summary>
        public DaySessionInfo()
        {
        }

        /// <summary>
        /// C.tor
        /// </summary>
        /// <param name="connectDuration">the total session connect time during the day</param>
        /// <param name="dayDuration">the total session DURING ITS DAY duration</param>
        /// <param name="sessionInfo">session information</param>
        /// <param name="dayRelativeStart">Session duration start time relative to the day</param>
        /// <param name="totalConnect">total connect time per session</param>
        public DaySessionInfo(TimeSpan connectDuration, TimeSpan dayDuration, SessionInfo sessionInfo, DateTime dayRelativeStart, TimeSpan totalConnect) : base(connectDuration,dayDuration, sessionInfo, dayRelativeStart, totalConnect)
        {
        }

    }
}


namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Description of SummarizeDetailedDaysReturnStatus.
    /// </summary>
    public class SummarizeDetailedDaysReturnStatus
    {
        /// <summary>
        /// summarization by PTD/PSTD details return status.
        /// </summary>
        public PTDSummarizationStatus Status {get;set;}

        /// <summary>
        /// List of the produced Summarized Days
        /// </summary>
        public SortedList<DateTime,SummarizedDay> SummarizedDays {get;set;}

        /// <summary>
        /// Stores the suspect PTD/Days/Session invalidated due to set restrictions during PSTD/Days building
        /// </summary>
        public SuspectTherapyData SuspectData {get;set;}

        ///<summary>
        /// C.tor
        /// </summary>
        public SummarizeDetailedDaysReturnStatus()
        {
            // The status starts as Unknown and both collections start empty. Callers can add
            // results without null checks, and a result that never sets Status reads as Unknown.
            Status = PTDSummarizationStatus.Unknown;
            SummarizedDays = new SortedList<DateTime, SummarizedDay>();
            // The suspect container is created up front, so the days, downloads and sessions
            // marked suspect during building always have a list to go into.
            SuspectData = new SuspectTherapyData();
        }
    }
}


namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    /// <summary>
    /// A class that represents a summarized therapy session.
    /// </summary>
    public class SummarizedSessionV4 : BinaryMappedObjectV4, IXmlDebug
    {
        #region private fields
        

        V3.SummarizedSessionV3 previousVersion;
        #endregion

        #region object properties

        /// <summary>
        /// A dictionary of statistical summarization; key = SessionStatistics, value = summarized value e.g. min, max, avg.
        /// </summary>
        public Dictionary<Statistics,float> SessionStatistics { get; set; }

        /// <summary>
        /// A dictionary of session settings
        /// </summary>
        public Dictionary<Settings,float> SessionSettings { get; set; }
        
        /// <summary>
        /// A list of all periodic IPAP max pressures
        /// </summary>
        public List<RelativeTimePeriodicData> MaxIpapPressurePeriodic { get; set; }

        /// <summary>
        /// a list of all periodic IPAP min pressures
        /// </summary>
        public List<RelativeTimePeriodicData> MinIpapPressurePeriodic { get; set; }

        /// <summary>
        /// A dictionary of session events. 
        /// This dictionary holds all the events occured and recorded by the device during the session.
        /// key = event type, 
        /// value = the relative time and duration of each event
        /// </summary>
        public Dictionary<SessionEvents, List<RelativeTimeData>> SessionEvents { get; set; }

        /// <summary>
        /// A dictionary that holds the histogram counters data at pressure key=event type,
        /// value= time and duration of event occurance at the different pressures
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCounterAtPressureData>> EventsAtPressureHistogram { get; set; }

        /// <summary>
        /// A dictionary that holds the histogram counters at oximetry level data key=event type,
        /// value=time and duration of event occurance at the different oximetry levels
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCountersAtOxygenSaturationData>> EventsAtOximetryLevelHistogram { get; set; }

        /// <summary>
        /// Refers to the summarized session.
        /// </summary>
        public SessionInfo Information {get; private set;}

        /// <summary>
        /// marks if summarized session data is suspect or not
        /// </summary>
        public bool Suspect { get; set; }

        #endregion
        #region c-tors
        /// <summary>
        /// SummarizedSession c'tor.
        /// </summary>
        public SummarizedSessionV4()
        {
            // Every collection starts empty and non-null. The binary loaders depend on this
            // because they call Add without creating the collections.
            SessionStatistics = new Dictionary<Statistics, float>();
            SessionSettings = new Dictionary<Settings, float>();
            MaxIpapPressurePeriodic = new List<RelativeTimePeriodicData>();
            MinIpapPressurePeriodic = new List<RelativeTimePeriodicData>();
            SessionEvents = new Dictionary<SessionEvents, List<RelativeTimeData>>();
            EventsAtPressureHistogram = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCounterAtPressureData>>();
            EventsAtOximetryLevelHistogram = new Dictionary<HistogramCounterAtMeasuredValue,SortedList<int,HistogramCountersAtOxygenSaturationData>>();
            // A default session gets an empty SessionInfo rather than null, so serialization and
            // ToXml have an object to write.
            Information = new SessionInfo();
            Suspect = false;
        }

        /// <summary>
        ///  SummarizedSession c'tor.
        /// </summary>
        /// <param name="info">SessionInformation reference</param>
        public SummarizedSessionV4(SessionInfo info) : this()
        {
            // The given info replaces the default one. Passing null leaves Information null.
            Information = info;
        }
        #endregion

        #region public interface

        /// <summary>
        /// get the summarized session event.
        /// </summary>
        /// <param name="sessionEvent"> SessionEvent to look for</param>
        /// <param name="eventOccurances">event occurrences ifFound</param>
        /// <returns>event reccurances as a list of RelativeTimeData </returns>
        public bool GetSummarizedSessionEvent(SessionEvents sessionEvent,out List<RelativeTimeData> eventOccurances)
        {
            // The out value is null when the event is absent, so callers must check the return
            // value before using it.
            List<RelativeTimeData> timeDataList;
            eventOccurances = null;
            bool found = false;

            if (SessionEvents.TryGetValue(sessionEvent, out timeDataList))
            {
                // This hands out the stored list itself, not a copy. Changes the caller makes to
                // it change this session's events.
                eventOccurances = timeDataList;
                found = true;
            }

            return found;
        }

        /// <summary>
        /// gets the summarized setting.
        /// </summary>
        /// <param name="setting">requested setting</param>
        /// <param name="settingValue">setting value to return</param>
        /// <returns>boolean value if setting was found.</returns>
        public bool GetSummarizedSessionSetting(Settings setting, out float settingValue)
        {
            float value;
            bool found = SessionSettings.TryGetValue(setting, out value);
            // -1 is a fallback when the setting is missing. A stored value of -1 looks the same,
            // so only the return value tells the two apart.
            settingValue = found ? value : -1;
            return found;
        }

        /// <summary>
        /// gets the summarized statistic.
        /// </summary>
        /// <param name="statistic">statistic to look for</param>
        /// <param name="statisticValue">session's summarized statistic</param>
        /// <returns>boolean value if setting was found.</returns>
        public bool GetSummarizedSessionStatistic(Statistics statistic, out float statisticValue)
        {
            float value;
            bool found = SessionStatistics.TryGetValue(statistic, out value);
            // As with settings, -1 signals a missing statistic only together with a false return.
            statisticValue = found ? value : -1;
            return found;
        }

        #endregion

        #region BinaryMappedObject Interface
        
        /// <summary>
        /// Values to serialize array getter
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // The layout is a chain of sections. Each starts with an int count followed by
                // that many entries, and the order of the sections must match LoadFromBinaryReader
                // exactly. For example, two statistics are written as the count 2 and then (byte
                // key, float value) twice. The reader consumes this as 4 + 2 × (1 + 4) = 14 bytes.
                return new object[]
                           {
                               // Session Statistics
                               SessionStatistics.Count
                           }
                           .Concat(SessionStatistics.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value }))

                           // Session Settings
                           .Concat(new object[] { SessionSettings.Count })
                           .Concat(SessionSettings.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value }))

                           // MaxIpapPressurePeriodic
                           .Concat(new object[] { MaxIpapPressurePeriodic.Count })
                           .Concat(MaxIpapPressurePeriodic.Cast<object>())

                           // MinIpapPressurePeriodic
                           .Concat(new object[] { MinIpapPressurePeriodic.Count })
                           .Concat(MinIpapPressurePeriodic.Cast<object>())

                           // Session Events
                           .Concat(new object[] { SessionEvents.Count })
                           .Concat(SessionEvents.SelectMany( kvp =>  new object[] { (byte)kvp.Key, kvp.Value.Count }.Concat(kvp.Value.Cast<object>()) ))

                           // Session Events at Pressure Histogram
                           .Concat(new object[] { EventsAtPressureHistogram.Count })
                           .Concat(EventsAtPressureHistogram.SelectMany(outterKvp => 
                           {   
                               // Only the enum key cast to byte and the inner count are written.
                               // The inner SortedList keys are not stored; the loader rebuilds
                               // them from each data item.
                               object[] keyAndCount = new object[] { (byte)outterKvp.Key, outterKvp.Value.Count };
                               return keyAndCount.Concat(outterKvp.Value.Select(innerKvp => innerKvp.Value).Cast<object>());
                           }))
          

                           // Session Events at Oximetry Histogram
                           .Concat(new object[] { EventsAtOximetryLevelHistogram.Count })
                           .Concat(EventsAtOximetryLevelHistogram.SelectMany(outterKvp => 
                           { 
                                // The inner keys are dropped here as well. On load they are
                                // rebuilt from OximetryLevel, so a key that differs from its
                                // item's OximetryLevel does not survive a round trip.
                                object[] keyAndCount = new object[] { (byte)outterKvp.Key, outterKvp.Value.Count };
                                return keyAndCount.Concat(outterKvp.Value.Select(innerKvp => innerKvp.Value).Cast<object>());
                           }))

                           .Concat(new object[] { Information, Suspect })
                           .ToArray();
            }
        }

        /// <summary>
        /// DO NOT USE
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            // The getter creates a fresh V3 object and also stores it in previousVersion.
            // ConvertFromPreviousVersion reads that field, so the getter must run first; otherwise
            // the field is null.
            get { return (previousVersion = new V3.SummarizedSessionV3()); }
        }
        /// <summary>
        /// DO NOT USE
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            // The collections are taken over by reference, not copied. After conversion, this
            // object and the V3 object share the same dictionaries and lists.
            SessionStatistics = previousVersion.SessionStatistics;
            SessionSettings = previousVersion.SessionSettings;
            MaxIpapPressurePeriodic = previousVersion.MaxIpapPressurePeriodic;  
            MinIpapPressurePeriodic = previousVersion.MinIpapPressurePeriodic;
            SessionEvents = previousVersion.SessionEvents;
            EventsAtPressureHistogram = previousVersion.EventsAtPressureHistogram;
            EventsAtOximetryLevelHistogram = previousVersion.EventsAtOximetryLevelHistogram;
            Information = previousVersion.Information;
            // Suspect is always reset to false during conversion, whatever the earlier data held.
            Suspect = false;
        }

        /// <summary>
        /// Load object from binary reader
        /// </summary>
        /// <param name="readerToReadContentsFrom">focused binary reader</param>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // The section order must match ValuesToSerialize. Each loader appends to the
            // collections the constructor created, so loading into an object that already holds
            // data adds to it, or throws on a duplicate key.
            LoadSessionStatisticsFromBinaryReader(readerToReadContentsFrom);
            LoadSessionSettingsFromBinaryReader(readerToReadContentsFrom);
            LoadMaxIpapPressuresFromBinaryReader(readerToReadContentsFrom);
            LoadMinIpapPressuresFromBinaryReader(readerToReadContentsFrom);
            LoadSessionEventsFromBinaryReader(readerToReadContentsFrom);
            LoadEventsAtPressureFromBinaryReader(readerToReadContentsFrom);
            LoadEventsAtOximetryLevelFromBinaryReader(readerToReadContentsFrom);
            Information = readerToReadContentsFrom.ReadBinaryMappedObject<SessionInfo>();
            Suspect = readerToReadContentsFrom.ReadBoolean();
        }

        /// <summary>
        /// Each key is read as a single byte and cast to the enum, matching the (byte) cast on
        /// write.
        /// </summary>
        private void LoadSessionStatisticsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int decodedPairsCount = readerToReadContentsFrom.ReadInt32();
            
            for (int i = 0; i < decodedPairsCount; i++)
            {
                var stat = (Statistics)readerToReadContentsFrom.ReadByte();
                var val = readerToReadContentsFrom.ReadSingle();
                // Dictionary.Add throws ArgumentException if the same statistic appears twice in
                // the stream.
                SessionStatistics.Add(stat, val);
            };
        }

        private void LoadSessionSettingsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int decodedPairsCount = readerToReadContentsFrom.ReadInt32();
            
            for (int i = 0; i < decodedPairsCount; i++)
            {
                var setting = (Settings)readerToReadContentsFrom.ReadByte();
                var val = readerToReadContentsFrom.ReadSingle();
                // A repeated setting key in the stream throws here, as it does for statistics.
                SessionSettings.Add(setting, val);
            };
        }

        /// <summary>
        /// The count is read first, then that many nested objects. A count of zero leaves the list
        /// empty.
        /// </summary>
        private void LoadMaxIpapPressuresFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int decodedEntriesCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < decodedEntriesCount; i++)
            {
                MaxIpapPressurePeriodic.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimePeriodicData>());
            }
        }

        private void LoadMinIpapPressuresFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int decodedEntriesCount = readerToReadContentsFrom.ReadInt32();
            
            for (int i = 0; i < decodedEntriesCount; i++)
            {
                MinIpapPressurePeriodic.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimePeriodicData>());
            }
        }

        /// <summary>
        /// Each event entry is a byte key, an int count, then that many RelativeTimeData objects.
        /// An event with a count of zero still gets an empty list.
        /// </summary>
        private void LoadSessionEventsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // sessionEvents
            int decodedPairsCount = readerToReadContentsFrom.ReadInt32();
            
            for (int i = 0; i < decodedPairsCount; i++)
            {
                var evnt = (SessionEvents)readerToReadContentsFrom.ReadByte();
                var evntCount = readerToReadContentsFrom.ReadInt32();
                var data = new List<RelativeTimeData>();

                //read the list of session events data for each event
                for (int j = 0; j < evntCount; j++)
                {
                    data.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimeData>());
                }

                // A repeated event key in the stream throws ArgumentException.
                SessionEvents.Add(evnt, data);
            };
        }

        private void LoadEventsAtPressureFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // eventsAtPressure

            int decodedMasterPairsCount = readerToReadContentsFrom.ReadInt32();
            
            for (int i = 0; i < decodedMasterPairsCount; i++)
            {
                var eventType = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int decodedSecondLevelPairsCount = readerToReadContentsFrom.ReadInt32();
                
                var sortedDataByPressure = new SortedList<int, HistogramCounterAtPressureData>();

                for (int j = 0; j < decodedSecondLevelPairsCount; j++)
                {
                    var data = readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCounterAtPressureData>();
                    // The inner key is not read from the stream but rebuilt from the item's
                    // Pressure, and the int cast drops any fraction. Two items whose Pressure
                    // truncates to the same int, such as 7.2 and 7.8, both map to key 7.
                    // SortedList.Add then throws ArgumentException.
                    sortedDataByPressure.Add((int)data.Pressure, data);
                }

                // Each histogram type may appear only once; a repeat throws here.
                EventsAtPressureHistogram.Add(eventType, sortedDataByPressure);
            }
        }

        private void LoadEventsAtOximetryLevelFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // eventsAtOxyminetry
            int decodedMasterPairsCount = readerToReadContentsFrom.ReadInt32();
            
            for (int i = 0; i < decodedMasterPairsCount; i++)
            {
                var eventType = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int decodedSecondLevelPairsCount = readerToReadContentsFrom.ReadInt32();
                
                var sortedDataByO2 = new SortedList<int, HistogramCountersAtOxygenSaturationData>();

                for (int j = 0; j < decodedSecondLevelPairsCount; j++)
                {
                    var data = readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCountersAtOxygenSaturationData>();
                    // The key comes from OximetryLevel. Two items with the same level make
                    // SortedList.Add throw.
                    sortedDataByO2.Add(data.OximetryLevel, data);
                }

                EventsAtOximetryLevelHistogram.Add(eventType, sortedDataByO2);
            }
        }
        #endregion

        #region Xml Debug

        /// <summary>
        /// Is used to write this object as XML
        /// </summary>
        /// <param name="document">the XML document </param>
        /// <returns>The XML node containing the summarized session in XML format.</returns>
        public XmlNode ToXml(XmlDocument document)
        {
            XmlElement rootElement = document.CreateElement("SummarizedSession");

            // Information is written before the collections. Its ToXml is called directly, with no
            // null check here.
            rootElement.AppendChild(Information.ToXml(document));

            XmlElement attributesElement = document.CreateElement("Attributes");
            // Suspect.ToString() gives "True" or "False".
            BinaryMappedObject.AddChildNode(document, attributesElement, "Suspect", "Value", Suspect.ToString());
            rootElement.AppendChild(attributesElement);

            XmlElement eventsElement = document.CreateElement("SessionEvents");
            // Each collection section is always emitted. When the collection is null, the element
            // appears without a Count attribute and with no children.
            if (SessionEvents != null)
            {
                eventsElement.SetAttribute("Count", SessionEvents.Count.ToString());
                foreach (KeyValuePair<SessionEvents, List<RelativeTimeData>> kvp in SessionEvents)
                {
                    var outerElement = document.CreateElement("Event");
                    outerElement.SetAttribute("Type", kvp.Key.ToString());

                    if (kvp.Value != null)
                    {
                        foreach (RelativeTimeData data in kvp.Value)
                        {
                            outerElement.AppendChild(data.ToXml(document));
                        }
                    }
                    eventsElement.AppendChild(outerElement);
                }
            }
            rootElement.AppendChild(eventsElement);

            XmlElement statisticsElement = document.CreateElement("SessionStatistics");
            if (SessionStatistics != null)
            {
                statisticsElement.SetAttribute("Count", SessionStatistics.Count.ToString());
                foreach (KeyValuePair<Statistics, float> kvp in SessionStatistics)
                {
                    var outerElement = document.CreateElement("Statistic");
                    outerElement.SetAttribute("Type", kvp.Key.ToString());
                    // float.ToString uses the current culture, so the decimal separator in this
                    // debug output depends on the machine.
                    outerElement.SetAttribute("Value", kvp.Value.ToString());
                    statisticsElement.AppendChild(outerElement);
                }
            }
            rootElement.AppendChild(statisticsElement);

            XmlElement settingsElement = document.CreateElement("SessionSettings");
            if (SessionSettings != null)
            {
                settingsElement.SetAttribute("Count", SessionSettings.Count.ToString());
                foreach (KeyValuePair<Settings, float> kvp in SessionSettings)
                {
                    var outerElement = document.CreateElement("Setting");
                    outerElement.SetAttribute("Type", kvp.Key.ToString());
                    outerElement.SetAttribute("Value", kvp.Value.ToString());
                    settingsElement.AppendChild(outerElement);
                }
            }
            rootElement.AppendChild(settingsElement);


            XmlElement pressureEventsElement = document.CreateElement("EventsAtPressureHistogram");
            if (EventsAtPressureHistogram != null)
            {
                pressureEventsElement.SetAttribute("Count", EventsAtPressureHistogram.Count.ToString());
                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCounterAtPressureData>> kvp in EventsAtPressureHistogram)
                {
                    var outerElement = document.CreateElement("HistogramCounter");
                    outerElement.SetAttribute("Type", kvp.Key.ToString());

                    if (kvp.Value != null)
                    {
                        foreach (KeyValuePair<int, HistogramCounterAtPressureData> innerKvp in kvp.Value)
                        {
                            var innerElement = document.CreateElement("Pressure");
                            // The element's value is the SortedList key, which is the truncated
                            // pressure, not necessarily the exact value inside the data item.
                            innerElement.SetAttribute("value", innerKvp.Key.ToString());
                            // Null entries still produce a Pressure element, just without a child.
                            if (innerKvp.Value != null)
                            {
                                innerElement.AppendChild(innerKvp.Value.ToXml(document));
                            }

                            outerElement.AppendChild(innerElement);
                        }
                    }

                    pressureEventsElement.AppendChild(outerElement);
                }
            }
            rootElement.AppendChild(pressureEventsElement);


            XmlElement oximetryEventsElement = document.CreateElement("EventsAtO2SaturationLevelHistogram");
            if (EventsAtOximetryLevelHistogram != null)
            {
                oximetryEventsElement.SetAttribute("Count", EventsAtOximetryLevelHistogram.Count.ToString());
                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCountersAtOxygenSaturationData>> kvp in EventsAtOximetryLevelHistogram)
                {
                    var outerElement = document.CreateElement("HistogramCounter");
                    outerElement.SetAttribute("Type", kvp.Key.ToString());

                    if (kvp.Value != null)
                    {
                        foreach (KeyValuePair<int, HistogramCountersAtOxygenSaturationData> innerKvp in kvp.Value)
                        {
                            var innerElement = document.CreateElement("O2Saturation");
                            innerElement.SetAttribute("value", innerKvp.Key.ToString());
                            // Null entries still produce an O2Saturation element, just without a
                            // child.
                            if (innerKvp.Value != null)
                            {
                                innerElement.AppendChild(innerKvp.Value.ToXml(document));
                            }

                            outerElement.AppendChild(innerElement);
                        }
                    }

                    oximetryEventsElement.AppendChild(outerElement);
                }
            }
            rootElement.AppendChild(oximetryEventsElement);
            
            // The min list is written before the max list here, the reverse of the binary order;
            // XML order is independent.
            XmlElement pressureMinPeriodicsElement = document.CreateElement("MinIpapPressurePeriodic");
            if (MinIpapPressurePeriodic != null)
            {
                pressureMinPeriodicsElement.SetAttribute("Count", MinIpapPressurePeriodic.Count.ToString());
                foreach (RelativeTimePeriodicData data in MinIpapPressurePeriodic)
                {
                    pressureMinPeriodicsElement.AppendChild(data.ToXml(document));
                }
            }
            rootElement.AppendChild(pressureMinPeriodicsElement);

            XmlElement pressureMaxPeriodicsElement = document.CreateElement("MaxIpapPressurePeriodic");
            if (MaxIpapPressurePeriodic != null)
            {
                pressureMaxPeriodicsElement.SetAttribute("Count", MaxIpapPressurePeriodic.Count.ToString());
                foreach (RelativeTimePeriodicData data in MaxIpapPressurePeriodic)
                {
                    pressureMaxPeriodicsElement.AppendChild(data.ToXml(document));
                }
            }
            rootElement.AppendChild(pressureMaxPeriodicsElement);

            return rootElement;
        }

        #endregion
    }
}

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// A class that represents a summarized therapy session.
    /// </summary>
    public sealed class SummarizedSession : V4.SummarizedSessionV4
    {
        
        #region c-tors
        /// <summary>
        /// SummarizedSession c'tor.
        /// </summary>
        public SummarizedSession()
        {
        }

        /// <summary>
        ///  SummarizedSession c'tor.
        /// </summary>
        /// <param name="info">SessionInformation reference</param>
        public SummarizedSession(SessionInfo info) : base(info)
        {
           
        }
        #endregion

    }
}

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Object for holding per type detailed data structures - Therapy, Sessions, Days
    /// Holds (per type of PSTD structure - PTD, Sessions, Days) IDs of suspect InvalidDetailedData
    /// </summary>
    public class SuspectTherapyData
    {
        /// <summary>
        /// list of suspect PTDs
        /// </summary>
        public IList<Int32> SuspectDownloads {get;set;}

        /// <summary>
        /// This list of days marked suspect starts empty, never null, through the constructor. A
        /// setter can still replace it with null.
        /// </summary>
        public IList<DateTime> SuspectDays {get;set;}
        
        /// <summary>
        /// This list of sessions marked suspect starts empty in the same way.
        /// </summary>
        public IList<SessionInfo> SuspectSessions {get;set;}
       
        /// <summary>
        /// c-tor
        /// </summary>
        public SuspectTherapyData()
        {
            // All three lists start empty so results can be added without null checks.
            SuspectDownloads =new List<Int32>();
            SuspectDays =new List<DateTime>();
            SuspectSessions = new List<SessionInfo>();
            
        }
    }
}
