using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using System.IO;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;
using Encore.Logger;
using Encore.Utilities;
using System.Xml;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V5
{
    /// <summary>
    /// Primary data structure for PSTD
    /// </summary>
    public class SummarizedDayV5 : BinaryMappedObjectV5, IXmlDebug
    {
        /// <summary>
        /// Filled only when the base class asks for PreviousVersion during a load, and read back in
        /// ConvertFromPreviousVersion, so those two calls must happen on the same instance and in
        /// that order.
        /// </summary>
        SummarizedDayV4 previousVersion = null;

        private int? _interactionID = null;

        #region get/set

        /// <summary>
        /// Date of summarized day
        /// </summary>
        public DateTime Day { get; private set; }

        /// <summary>
        /// Sleep zone offset
        /// </summary>
        public TimeSpan SleepZoneOffset { get; private set; }

        /// <summary>
        /// Time zone offset
        /// </summary>
        public float TimeZoneOffset { get; private set; }

        /// <summary>
        /// Sessions that intersect
        /// </summary>
        public SortedList<DateTime, DaySessionInfo> IntersectingSessions { get; set; }

        /// <summary>
        /// Total duration that the device spent connected on this day
        /// </summary>
        public float ConnectTimeDuration { get; set; }

        /// <summary>
        /// Total duration that the blower spent on this day
        /// </summary>
        public float BlowerTimeDuration { get; set; }

        /// <summary>
        /// POU distribution for connect-time duration
        /// </summary>
        public List<AbsoluteTimeDuration> ConnectTimePOU { get; set; }

        /// <summary>
        /// POU distribution for blower-time duration
        /// </summary>
        public List<AbsoluteTimeDuration> BlowerTimePOU { get; set; }

        /// <summary>
        /// Statistics for the day
        /// </summary>
        public Dictionary<Statistics, float> DayStatistics { get; set; }

        /// <summary>
        /// Settings for the day
        /// </summary>
        public Dictionary<Settings, float> DaySettings { get; set; }

        /// <summary>
        /// Events for the day
        /// </summary>
        public Dictionary<SessionEvents, List<RelativeTimeData>> DayEvents { get; set; }

        /// <summary>
        /// Histogram data for the day
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>> DayHistograms { get; set; }

        /// <summary>
        /// Histogram counters at Oximetry Spo2 level histogram data for the day
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>> EventsAtOximetryLevelHistogram { get; set; }

        /// <summary>
        /// Holds the last summarized data's interaction ID, so that we can track "newer" data between versions
        /// </summary>
        public int? InteractionID
        {
            get { return _interactionID; }
            set
            {
                // The ID only moves forward. A null value is ignored, a first non-null value is
                // taken, and after that only a strictly greater value replaces it. Example: with 7
                // stored, setting 5 or null keeps 7, while setting 9 stores 9.
                if ((_interactionID == null && value != null) || ((_interactionID != null && value != null) && (value.Value > _interactionID.Value)))
                    _interactionID = value;
            }
        }

        /// <summary>
        /// Returns the last session's info (or null if there isn't one).
        /// </summary>
        private DaySessionInfo LastSessionInfo
        {
            get
            {
                // SortedList keeps keys ascending, so Last() is the session with the latest
                // DateTime key, not the one added most recently.
                return IntersectingSessions.Count > 0 ? IntersectingSessions.Last().Value : null;
            }
        }

        /// <summary>
        /// Returns mode of last session on this day
        /// </summary>
        public TherapyModes LastOfDayTherapyMode
        {
            get
            {
                DaySessionInfo sessionInfo = LastSessionInfo;
                // With no sessions this falls back to Unknown rather than throwing, so callers
                // always get a value.
                return sessionInfo != null ? sessionInfo.SessionInfo.TherapyMode : TherapyModes.Unknown;
            }
        }

        /// <summary>
        /// Returns datasource of last session on this day
        /// </summary>
        public DeviceDataSource LastOfDayDeviceDataSource
        {
            get
            {
                DaySessionInfo sessionInfo = LastSessionInfo;
                // Same fallback as the mode: an empty day reports Unknown.
                return sessionInfo != null ? sessionInfo.SessionInfo.DataSource : DeviceDataSource.Unknown;
            }
        }

        /// <summary>
        /// Returns mode variant of last session on this day
        /// </summary>
        public TherapyModeVariantFlags LastOfDayModeVariant
        {
            get
            {
                DaySessionInfo sessionInfo = LastSessionInfo;
                // An empty day reports None, the empty flag set.
                return sessionInfo != null ? sessionInfo.SessionInfo.ModeVariant : TherapyModeVariantFlags.None;
            }
        }

        /// <summary>
        /// If true, flagging the day as being suspect
        /// </summary>
        public bool Suspect { get; set; }

        #endregion

        #region instantiation

        /// <summary>
        /// Basic Constructor
        /// </summary>
        public SummarizedDayV5()
        {
            // initialize stuff
            IntersectingSessions = new SortedList<DateTime, DaySessionInfo>();
            // Every collection starts empty, never null, so serialization can read Count on each
            // one without a null check.
            DayStatistics = new Dictionary<Statistics, float>();
            DaySettings = new Dictionary<Settings, float>();
            DayEvents = new Dictionary<SessionEvents, List<RelativeTimeData>>();
            ConnectTimePOU = new List<AbsoluteTimeDuration>();
            BlowerTimePOU = new List<AbsoluteTimeDuration>();
            DayHistograms = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>>();
            EventsAtOximetryLevelHistogram = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>>();
            // Records of version 4 and below set this from DuplicateType during conversion instead
            // of reading it from the stream.
            Suspect = false;
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="day"></param>
        /// <param name="sleepZone"></param>
        /// <param name="timeZone"></param>
        public SummarizedDayV5(DateTime day, TimeSpan sleepZone, float timeZone)
            : this()
        {
            // Day, SleepZoneOffset and TimeZoneOffset have private setters, so this constructor
            // and loading are the only ways to set them.
            SleepZoneOffset = sleepZone;
            TimeZoneOffset = timeZone;
            Day = day;
        }

        #endregion

        #region summarized day methods

        /// <summary>
        /// Adds a summarized-day setting to this day
        /// </summary>
        /// <param name="setting">Setting</param>
        /// <param name="value">Value for that setting</param>
        /// <returns>True, if add succeeded</returns>
        public bool AddDaySetting(Settings setting, float value)
        {
            // The indexer overwrites any existing value, so a duplicate setting replaces the old
            // one and the method always returns true.
            DaySettings[setting] = value;
            return true;
        }

        /// <summary>
        /// Adds summarized-day statistic to this day
        /// </summary>
        /// <param name="statistic">Statistic</param>
        /// <param name="value">Value for that statistic</param>
        /// <returns>True, if add succeeded</returns>
        public bool AddDayStatistic(Statistics statistic, float value)
        {
            // Overwrites on duplicate, like AddDaySetting, and always returns true.
            DayStatistics[statistic] = value;
            return true;
        }

        /// <summary>
        /// Returns requested statistic
        /// </summary>
        /// <param name="statistic">Statistic</param>
        /// <param name="statisticValue">Holder for statistic (default -1)</param>
        /// <returns>Stastistic's value</returns>
        public bool GetSummarizedDayStatistic(Statistics statistic, out float statisticValue)
        {
            // TryGetValue sets the out value to 0 when the key is absent. The next line changes
            // that to -1, so a missing statistic reads as -1, not 0.
            bool keyExists = DayStatistics.TryGetValue(statistic, out statisticValue);
            statisticValue = keyExists ? statisticValue : -1;
            return keyExists;
        }

        /// <summary>
        /// Returns requested setting
        /// </summary>
        /// <param name="setting">Setting</param>
        /// <param name="settingValue">Holder for setting</param>
        /// <returns>Setting's value</returns>
        public bool GetSummarizedDaySetting(Settings setting, out float settingValue)
        {
            // A missing setting reads as -1, so a real stored value of -1 can only be told apart
            // by the return value.
            bool keyExists = DaySettings.TryGetValue(setting, out settingValue);
            settingValue = keyExists ? settingValue : -1;
            return keyExists;
        }

        /// <summary>
        /// Returns whether is has waveform data
        /// </summary>
        /// <returns>True, if it has waveform data</returns>
        public bool HasWaveForm()
        {
            // True as soon as any one session has waveform data. A day with no sessions gives
            // false.
            foreach (DaySessionInfo sessionInfo in IntersectingSessions.Values)
            {
                if (sessionInfo.SessionInfo.HasWaveForm)
                    return true;
            }
            return false;
        }

        #endregion

        #region serialization

        /// <summary>Collects the values to serialize.</summary>
        /// <returns>
        /// An array of objects to serialize to disk
        /// </returns>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // This array sets the on-disk layout. Its order and element types must match
                // LoadFromBinaryReader exactly, because each section is only a count followed by
                // that many entries, with no tags. Example: 2 sessions write the count 2, then
                // key, value, key, value.
                var storedData = new object[]
            {
                // 0 - Day
                Day, 

                // 1 - Sleep Zone Offset
                SleepZoneOffset,

                // 2 - Time Zone Offset
                TimeZoneOffset,

                // 3 - Count of Sessions
                IntersectingSessions.Count
            }
                    // Add all of the sessions
                    .Concat(IntersectingSessions.SelectMany(kvp => new object[] { kvp.Key, kvp.Value }))

                    // Add all of the data with the ConnectTime[list]
                    .Concat(new object[]
                {
                    // ... = ConnectTimeDuration
                    ConnectTimeDuration, 
                    // ... = BlowerTimeDuration
                    BlowerTimeDuration,

                    // ... = ConnectTimePOU.Count
                    ConnectTimePOU.Count
                })

                    // Add all of the ConnectTimePOU's data
                    .Concat(ConnectTimePOU.Cast<object>())

                    // Add all of the data with the BlowerTime[list]
                    .Concat(new object[]
                {
                    // ... = BlowerTimePOU.Count
                    BlowerTimePOU.Count
                })

                    // Add all of the data from BlowerTimePOU
                    .Concat(BlowerTimePOU.Cast<object>())

                    // Add all of the data with the DayStatistics
                    .Concat(new object[]
                {
                    // ... = DayStatistics.Count
                    DayStatistics.Count
                })

                    // Add all of the data in the DayStatistics
                    .Concat(DayStatistics.SelectMany(kvp => new object[]
                {
                    (byte)kvp.Key,
                    kvp.Value
                }))

                    // Add all of the data with the DaySettings
                    .Concat(new object[]
                {
                    // ... = DaySettings.Count
                    DaySettings.Count
                })

                    // Add all of the data in the DaySettings
                    .Concat(DaySettings.SelectMany(kvp => new object[]
                {
                    (byte)kvp.Key,
                    kvp.Value
                }))

                    // Add all of the data with the DayEvents
                    .Concat(new object[]
                {
                    DayEvents.Count
                })

                    // Add all of the data that compises DayEvents
                    .Concat(DayEvents.SelectMany(kvp => new object[]
                        {
                            (byte)kvp.Key,
                            kvp.Value.Count
                        }.Concat(kvp.Value.Cast<object>())))

                    // Add all of the data with the DayHistograms
                    .Concat(new object[]
                {
                    DayHistograms.Count
                })

                    // Add all of the data that compises DayHistograms
                    .Concat(DayHistograms.SelectMany(
                        outterKvp => new object[] { 
                           (byte)outterKvp.Key,
                           outterKvp.Value.Count
                        }.Concat(
                            // Add all of the data of the inner-dictionary
                            outterKvp.Value.SelectMany(
                            innerKvp => new object[] { 
                                        innerKvp.Key, 
                                        innerKvp.Value.Count 
                                    }.Concat(innerKvp.Value.Cast<object>()))

                            // Finished concatenating inner-dictionary
                             )))

                    // Add all of the data with the DayOximetryHistograms
                    .Concat(new object[]
                {
                    EventsAtOximetryLevelHistogram.Count
                })

                    // Add all of the data that compises DayOximetryHistograms
                    .Concat(EventsAtOximetryLevelHistogram.SelectMany(
                        outterKvp => new object[] { 
                           (byte)outterKvp.Key,
                           outterKvp.Value.Count
                        }.Concat(
                            // Add all of the data of the inner-dictionary
                            outterKvp.Value.SelectMany(
                            innerKvp => new object[] {
                                        innerKvp.Key,
                                        innerKvp.Value.Count
                                    }.Concat(innerKvp.Value.Cast<object>()))

                            // Finished concatenating inner-dictionary
                             )))

                    // Add the last data item(s)
                    .Concat(new object[]
                {
                    Suspect
                });

                // Dictionary enumeration order is not guaranteed, so the order of statistics,
                // settings, events and histograms can differ between saves. Loading rebuilds them
                // by key, so the order does not matter there.
                return storedData.ToArray();
            }
        }

        /// <summary>In derived classes, restores the state of the member variables from the specified reader.</summary>
        /// <param name="readerToReadContentsFrom">The reader to get data from.</param>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // 0 - Day
            Day = readerToReadContentsFrom.ReadUInt32().CtimeStructureToDateTime();

            // 1 - Sleep Zone Offset
            SleepZoneOffset = readerToReadContentsFrom.ReadTimeSpan();

            // 2 - Time Zone Offset
            TimeZoneOffset = readerToReadContentsFrom.ReadSingle();

            // 3 - Count of Sessions
            LoadIntersectingSessionsFromBinaryReader(readerToReadContentsFrom);

            // ... = Connect Time Duration
            ConnectTimeDuration = readerToReadContentsFrom.ReadSingle();

            // ... = Blower Time Duration
            BlowerTimeDuration = readerToReadContentsFrom.ReadSingle();

            // ... = Load connect time pou
            ConnectTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);

            // ... = Load blower time pou
            BlowerTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);

            // ... = ReadInt32 (Count for Day Statistics)
            LoadDayStatisticsFromBinaryReader(readerToReadContentsFrom);

            // ... = ReadInt32 (Count for Day Settings)
            LoadDaySettingsFromBinaryReader(readerToReadContentsFrom);

            // ... = ReadInt32 (Count for Day Events)
            LoadDayEventsFromBinaryReader(readerToReadContentsFrom);

            // ... = ReadInt32 (Count for Histograms)
            LoadDayHistogramsFromBinaryReader(readerToReadContentsFrom);

            // ... = ReadInt32 (Count for Oximetry Histograms)
            LoadOximetryHistogramsFromBinaryReader(readerToReadContentsFrom);

            // Final item
            Suspect = readerToReadContentsFrom.ReadBoolean();
        }

        /// <summary>
        /// Helper load routine
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        private void LoadIntersectingSessionsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Sessions are read back as DateTime key and DaySessionInfo value pairs, matching the
            // write order. A repeated key makes SortedList.Add throw.
            int intersectSessionCount = readerToReadContentsFrom.ReadInt32();
            for (int index = 0; index < intersectSessionCount; index++)
                IntersectingSessions.Add(readerToReadContentsFrom.ReadDateTime(), readerToReadContentsFrom.ReadBinaryMappedObject<DaySessionInfo>());
        }

        /// <summary>
        /// Helper load routine
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        private static List<AbsoluteTimeDuration> LoadPOUTimeDurationsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // A count of 0 gives an empty list, never null, which keeps ToXml and later saves
            // working.
            int POUTimeCount = readerToReadContentsFrom.ReadInt32();
            // Connect-time and blower-time POU lists share this layout, an Int32 count followed by
            // the entries, so both loads use this helper.
            var POUTimes = new List<AbsoluteTimeDuration>();
            for (int index = 0; index < POUTimeCount; index++)
                POUTimes.Add(readerToReadContentsFrom.ReadBinaryMappedObject<AbsoluteTimeDuration>());
            return POUTimes;
        }

        /// <summary>
        /// Helper load routine
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        private void LoadDayStatisticsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Keys were written as a single byte, so each enum value must fit in 0 to 255 to
            // survive the round trip. A duplicate key in the stream makes Dictionary.Add throw.
            int daySetStatisticCount = readerToReadContentsFrom.ReadInt32();
            for (int index = 0; index < daySetStatisticCount; index++)
                DayStatistics.Add((Statistics)readerToReadContentsFrom.ReadByte(), readerToReadContentsFrom.ReadSingle());
        }

        /// <summary>
        /// Helper load routine
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        private void LoadDaySettingsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Same byte-key-then-float layout as the statistics. Values over 255 would have been
            // cut off when written.
            int daySetSettingCount = readerToReadContentsFrom.ReadInt32();
            for (int index = 0; index < daySetSettingCount; index++)
                DaySettings.Add((Settings)readerToReadContentsFrom.ReadByte(), readerToReadContentsFrom.ReadSingle());
        }

        /// <summary>
        /// Helper load routine
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        private void LoadDayEventsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Each event type is followed by its own Int32 count of RelativeTimeData entries. A
            // type with a count of 0 still loads as an empty list.
            int dayEventCount = readerToReadContentsFrom.ReadInt32();
            for (int sessIndex = 0; sessIndex < dayEventCount; sessIndex++)
            {
                var key = (SessionEvents)readerToReadContentsFrom.ReadByte();
                int innerCount = readerToReadContentsFrom.ReadInt32();
                // Sizing the list with the stored count skips regrowth. A negative count in a
                // damaged stream makes this constructor throw.
                var value = new List<RelativeTimeData>(innerCount);
                for (int timeIndex = 0; timeIndex < innerCount; timeIndex++)
                    value.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimeData>());
                DayEvents.Add(key, value);
            }
        }

        /// <summary>
        /// Helper load routine
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        private void LoadDayHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // There are two nested count levels: histogram types, then pressure keys per type,
            // then counters per key. These must mirror the nested SelectMany in ValuesToSerialize.
            int dayHistogramCount = readerToReadContentsFrom.ReadInt32();

            for (int histigramIndex = 0; histigramIndex < dayHistogramCount; histigramIndex++)
            {
                // Create the 'outer' loaded information
                var histogramCounter = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int innerSortedListSize = readerToReadContentsFrom.ReadInt32();
                // The inner list is ordered by its int key, so XML output and later saves list
                // pressures in ascending order whatever order they arrived in.
                var innerSortedList = new SortedList<int, List<HistogramCounterAtPressureData>>(innerSortedListSize);
                // Emplace the 'inner' loaded information
                for (int innerSortedListIndex = 0; innerSortedListIndex < innerSortedListSize; innerSortedListIndex++)
                {
                    // The key is read as Int32 because it was written from an int key.
                    int pressureValueAtCounter = readerToReadContentsFrom.ReadInt32();
                    int histogramCounterListSize = readerToReadContentsFrom.ReadInt32();
                    var histogramCounterList = new List<HistogramCounterAtPressureData>(histogramCounterListSize);
                    for (int index = 0; index < histogramCounterListSize; index++)
                        histogramCounterList.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCounterAtPressureData>());
                    // A repeated pressure key in the stream throws here.
                    innerSortedList.Add(pressureValueAtCounter, histogramCounterList);
                }
                DayHistograms.Add(histogramCounter, innerSortedList);
            }
        }

        /// <summary>
        /// Helper load routine
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        private void LoadOximetryHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Same layout as the pressure histograms, but the entries are
            // HistogramCountersAtOxygenSaturationData.
            int dayOximetryHistogramCount = readerToReadContentsFrom.ReadInt32();

            for (int histigramIndex = 0; histigramIndex < dayOximetryHistogramCount; histigramIndex++)
            {
                // Create the 'outer' loaded information
                var histogramCounter = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int innerSortedListSize = readerToReadContentsFrom.ReadInt32();
                var innerSortedList = new SortedList<int, List<HistogramCountersAtOxygenSaturationData>>(innerSortedListSize);
                // Emplace the 'inner' loaded information
                for (int innerSortedListIndex = 0; innerSortedListIndex < innerSortedListSize; innerSortedListIndex++)
                {
                    int oximetryLevelAtCounter = readerToReadContentsFrom.ReadInt32();
                    int histogramCounterListSize = readerToReadContentsFrom.ReadInt32();
                    var histogramCounterList = new List<HistogramCountersAtOxygenSaturationData>(histogramCounterListSize);
                    for (int index = 0; index < histogramCounterListSize; index++)
                        histogramCounterList.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCountersAtOxygenSaturationData>());
                    innerSortedList.Add(oximetryLevelAtCounter, histogramCounterList);
                }
                EventsAtOximetryLevelHistogram.Add(histogramCounter, innerSortedList);
            }
        }

        /// <summary>
        /// Gets the previous version of this object.
        /// </summary>
        /// <value>The previous version.</value>
        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                // A new V4 instance is made on each call and saved in the field, so
                // ConvertFromPreviousVersion works on the most recently created one.
                previousVersion = new SummarizedDayV4();
                return previousVersion;
            }
        }

        /// <summary>Converts from previous version.</summary>
        protected override void ConvertFromPreviousVersion()
        {
            // The collections are assigned by reference from the V4 object, not copied, so this
            // day and the previousVersion field share the same instances.
            IntersectingSessions = previousVersion.IntersectingSessions;
            DayStatistics = previousVersion.DayStatistics;
            DaySettings = previousVersion.DaySettings;
            DayEvents = previousVersion.DayEvents;
            ConnectTimePOU = previousVersion.ConnectTimePOU;
            BlowerTimePOU = previousVersion.BlowerTimePOU;
            DayHistograms = previousVersion.DayHistograms;
            EventsAtOximetryLevelHistogram = previousVersion.EventsAtOximetryLevelHistogram;
            SleepZoneOffset = previousVersion.SleepZoneOffset;
            // V4's TimeZoneOffset needs a cast to float here. Any precision beyond float is lost.
            TimeZoneOffset = (float)previousVersion.TimeZoneOffset;
            Day = previousVersion.Day;
            ConnectTimeDuration = previousVersion.ConnectTimeDuration;
            // Conversion leaves InteractionID at its current value, which is null on a newly
            // loaded object.
            BlowerTimeDuration = previousVersion.BlowerTimeDuration;
            // Compatibility: The 'suspect' value isn't directly persisted as well, it had always been previously detected via the 'DuplicateType'
            Suspect = previousVersion.DuplicateType == DuplicateType.Suspect;
        }

        #endregion serialization

        #region XmlEnabler Members

        /// <summary>Converts to XML.</summary>
        /// <returns></returns>
        public XmlNode ToXml(XmlDocument document)
        {
            // This XML is a debug view for IXmlDebug and is never read back. The values use the
            // current culture's ToString, so the text differs between locales.
            XmlElement element = document.CreateElement(@"SummarizedDay");

            XmlElement attributeElement = document.CreateElement(@"Attributes");

            AddChildNode(document, attributeElement, @"Date", @"Value", Day.ToString());
            // Written in hours, for example a 7 hour 30 minute offset gives 7.5, while the binary
            // form stores a TimeSpan.
            AddChildNode(document, attributeElement, @"SleepZoneOffset", @"Value", SleepZoneOffset.TotalHours.ToString());
            AddChildNode(document, attributeElement, @"TimeZoneOffset", @"Value", TimeZoneOffset.ToString());
            AddChildNode(document, attributeElement, @"ConnectTimeDuration", @"Value", ConnectTimeDuration.ToString());
            AddChildNode(document, attributeElement, @"BlowerTimeDuration", @"Value", BlowerTimeDuration.ToString());
            // These three go through the LastOfDay properties, so a day with no sessions shows
            // Unknown, None and Unknown.
            AddChildNode(document, attributeElement, @"LastOfDayTherapyMode", @"Value", LastOfDayTherapyMode.ToString());
            AddChildNode(document, attributeElement, @"LastOfDayModeVariant", @"Value", LastOfDayModeVariant.ToString());
            AddChildNode(document, attributeElement, @"LastOfDayDataSource", @"Value", LastOfDayDeviceDataSource.ToString());
            AddChildNode(document, attributeElement, @"Suspect", @"Value", Suspect.ToString());
            element.AppendChild(attributeElement);

            XmlElement intersectingSessionsElement = document.CreateElement(@"SessionsIntersectingDay");
            element.AppendChild(intersectingSessionsElement);
            // Keys come out in ascending date order because IntersectingSessions is a SortedList.
            foreach (DateTime dateInformation in IntersectingSessions.Keys)
            {
                XmlElement intersectingSessionElement = document.CreateElement(@"IntersectingSession");
                intersectingSessionElement.SetAttribute(@"IntersectingSessionDate", dateInformation.ToString());
                intersectingSessionsElement.AppendChild(intersectingSessionElement);
                DaySessionInfo dayInfo = null;
                // The key comes from the same collection, so the lookup always succeeds and
                // dayInfo is set. A null stored value would still throw on ToXml.
                IntersectingSessions.TryGetValue(dateInformation, out dayInfo);
                intersectingSessionElement.AppendChild(dayInfo.ToXml(document));
            }

            XmlElement dayStatisticsElement = document.CreateElement(@"DayStatistics");
            // The constructor and the loader never leave these collections null, but the setters
            // are public, so a caller may have set one to null. In that case the element is
            // written empty with no Count attribute.
            if (null != DayStatistics)
            {
                dayStatisticsElement.SetAttribute(@"Count", DayStatistics.Count.ToString());
                foreach (var statisticKVP in DayStatistics)
                {
                    XmlElement statisticElement = document.CreateElement(@"Statistic");
                    statisticElement.SetAttribute(@"Type", statisticKVP.Key.ToString());
                    statisticElement.SetAttribute(@"Value", statisticKVP.Value.ToString());
                    dayStatisticsElement.AppendChild(statisticElement);
                }
            }
            element.AppendChild(dayStatisticsElement);

            XmlElement daySettingsElement = document.CreateElement(@"DaySettings");
            if (null != DaySettings)
            {
                daySettingsElement.SetAttribute(@"Count", DaySettings.Count.ToString());
                foreach (var settingKVP in DaySettings)
                {
                    XmlElement settingElement = document.CreateElement(@"Setting");
                    settingElement.SetAttribute(@"Type", settingKVP.Key.ToString());
                    settingElement.SetAttribute(@"Value", settingKVP.Value.ToString());
                    daySettingsElement.AppendChild(settingElement);
                }
            }
            element.AppendChild(daySettingsElement);

            XmlElement connectTimePOUElement = document.CreateElement(@"ConnectTimePOU");
            if (null != ConnectTimePOU)
            {
                connectTimePOUElement.SetAttribute(@"Count", ConnectTimePOU.Count.ToString());
                foreach (var connectTimeDuration in ConnectTimePOU)
                {
                    XmlElement timeDurationElement = document.CreateElement(@"AbsoluteTimeDuration");
                    timeDurationElement.SetAttribute(@"AbsoluteDateTime", connectTimeDuration.AbsoluteDateTime.ToString());
                    timeDurationElement.SetAttribute(@"Duration", connectTimeDuration.Duration.ToString());
                    connectTimePOUElement.AppendChild(timeDurationElement);
                }
            }
            element.AppendChild(connectTimePOUElement);

            XmlElement blowerTimePOUElement = document.CreateElement(@"BlowerTimePOU");
            if (null != BlowerTimePOU)
            {
                blowerTimePOUElement.SetAttribute(@"Count", BlowerTimePOU.Count.ToString());
                foreach (var blowerTimeDuration in BlowerTimePOU)
                {
                    XmlElement timeDurationElement = document.CreateElement(@"AbsoluteTimeDuration");
                    timeDurationElement.SetAttribute(@"AbsoluteDateTime", blowerTimeDuration.AbsoluteDateTime.ToString());
                    timeDurationElement.SetAttribute(@"Duration", blowerTimeDuration.Duration.ToString());
                    blowerTimePOUElement.AppendChild(timeDurationElement);
                }
            }
            element.AppendChild(blowerTimePOUElement);

            XmlElement dayEventsElement = document.CreateElement(@"DayEvents");
            if (null != DayEvents)
            {
                dayEventsElement.SetAttribute(@"Count", DayEvents.Count.ToString());
                foreach (var dayEvent in DayEvents)
                {
                    XmlElement eventElement = document.CreateElement(@"Event");
                    eventElement.SetAttribute(@"Type", dayEvent.Key.ToString());
                    // Null event lists are skipped, so the Event element is written with no
                    // children.
                    if (null != dayEvent.Value)
                    {
                        foreach (var relativeTimeInformation in dayEvent.Value)
                            eventElement.AppendChild(relativeTimeInformation.ToXml(document));
                    }
                    dayEventsElement.AppendChild(eventElement);
                }
            }
            element.AppendChild(dayEventsElement);

            // The element name differs from the property name DayHistograms. This holds the
            // pressure-keyed histograms.
            XmlElement dayHistogramsElement = document.CreateElement("EventsAtPressureHistogram");
            if (null != DayHistograms)
            {
                dayHistogramsElement.SetAttribute("Count", this.DayHistograms.Count.ToString());
                foreach (var histogramCounterInfo in DayHistograms)
                {
                    XmlElement histogramElement = document.CreateElement("HistogramCounter");
                    histogramElement.SetAttribute("Type", histogramCounterInfo.Key.ToString());
                    if (null != histogramCounterInfo.Value)
                    {
                        foreach (var histogramPressureList in histogramCounterInfo.Value)
                        {
                            XmlElement pressureElement = document.CreateElement("Pressure");
                            pressureElement.SetAttribute("value", histogramPressureList.Key.ToString());
                            if (null != histogramPressureList.Value)
                            {
                                foreach (var histogramPressureCounters in histogramPressureList.Value)
                                    pressureElement.AppendChild(histogramPressureCounters.ToXml(document));
                            }
                            histogramElement.AppendChild(pressureElement);
                        }
                    }
                    dayHistogramsElement.AppendChild(histogramElement);
                }
            }
            element.AppendChild(dayHistogramsElement);

            // Holds the oxygen-saturation histograms. Each inner key becomes an O2Saturation
            // element.
            XmlElement dayOximetryHistogramsElement = document.CreateElement("OximetryEventsAtPressureHistogram");
            if (null != EventsAtOximetryLevelHistogram)
            {
                dayOximetryHistogramsElement.SetAttribute("Count", this.EventsAtOximetryLevelHistogram.Count.ToString());
                foreach (var histogramCounterInfo in EventsAtOximetryLevelHistogram)
                {
                    XmlElement histogramElement = document.CreateElement("HistogramCounter");
                    histogramElement.SetAttribute("Type", histogramCounterInfo.Key.ToString());
                    if (null != histogramCounterInfo.Value)
                    {
                        foreach (var histogramOximetryList in histogramCounterInfo.Value)
                        {
                            XmlElement o2SaturationElement = document.CreateElement("O2Saturation");
                            o2SaturationElement.SetAttribute("value", histogramOximetryList.Key.ToString());
                            if (null != histogramOximetryList.Value)
                            {
                                foreach (var histogramOximetryCounters in histogramOximetryList.Value)
                                    o2SaturationElement.AppendChild(histogramOximetryCounters.ToXml(document));
                            }
                            histogramElement.AppendChild(o2SaturationElement);
                        }
                    }
                    dayOximetryHistogramsElement.AppendChild(histogramElement);
                }
            }
            element.AppendChild(dayOximetryHistogramsElement);

            return element;
        }

        #endregion
    }
}
