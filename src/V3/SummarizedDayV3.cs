/*
 * Holds one day of summarized therapy data and moves it between memory, a binary stream and a
 * debug XML tree. The day's scalars sit beside the sessions that intersect it, statistics and
 * settings keyed by enum, event lists, and two three-level histograms. ValuesToSerialize flattens
 * everything into one ordered object array with an Int32 count before each collection.
 * LoadFromBinaryReader walks the same order through private helper loaders that fill the
 * collections created by the parameterless constructor. ToXml renders the same fields for
 * debugging, and neither previous-version conversion member supports any conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.Utilities;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    /// <summary>
    /// A struct class for hold values of SummarizedDay
    /// </summary>
    public class SummarizedDayV3 : BinaryMappedObjectV3, IXmlDebug
    {
        /// <summary>
        /// Set only by the dated constructor or by LoadFromBinaryReader, which reads it as a UInt32
        /// passed through Conversions.CtimeStructureToDateTime.
        /// </summary>
        public DateTime Day { get; private set; }

        /// <summary>
        /// Cast to a byte when serialized and read back from a single byte, so only the low eight
        /// bits of the enum value survive a round trip.
        /// </summary>
        public DuplicateType DuplicateType { get; set; }

        /// <summary>
        /// Read with ReadTimeSpan; ToXml shows it as TotalHours, so an offset of 90 minutes appears
        /// as 1.5.
        /// </summary>
        public TimeSpan SleepZoneOffset { get; private set; }

        public double TimeZoneOffset { get; private set; }

        /// <summary>
        /// Sorted by its DateTime key, so serialization and ToXml emit sessions in ascending key
        /// order; a repeated key read from a stream makes SortedList.Add throw.
        /// </summary>
        public SortedList<DateTime, DaySessionInfo> IntersectingSessions { get; set; }

        /// <summary>
        /// Read with ReadSingle straight after the intersecting sessions and before
        /// BlowerTimeDuration.
        /// </summary>
        public float ConnectTimeDuration { get; set; }

        public float BlowerTimeDuration { get; set; }

        /// <summary>
        /// Serialized as an Int32 count followed by each AbsoluteTimeDuration in list order, and
        /// rebuilt as a new list on load.
        /// </summary>
        public List<AbsoluteTimeDuration> ConnectTimePOU { get; set; }

        public List<AbsoluteTimeDuration> BlowerTimePOU { get; set; } 

        /// <summary>
        /// Starts as UndefinedTherapyMode until a load or caller sets it; stored as one byte.
        /// </summary>
        public TherapyModes LastOfDayTherapyMode { get; set; }

        public DeviceDataSource LastOfDayDeviceDataSource { get; set; }

        /// <summary>
        /// Each entry is written as a byte key and a float value; Dictionary enumeration order is
        /// unspecified, but the loader rebuilds by key, so order does not matter on read.
        /// </summary>
        public Dictionary<Statistics, float> DayStatistics { get; set; }

        public Dictionary<Settings, float> DaySettings { get; set; }

        /// <summary>
        /// Each event type maps to its own list, written as a byte key, an Int32 list length, then
        /// the items.
        /// </summary>
        public Dictionary<SessionEvents, List<RelativeTimeData>> DayEvents { get; set; }

        /// <summary>
        /// Three levels: measured-value type, then an Int32 bin key in ascending order, then the
        /// counters for that bin.
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>> DayHistograms { get; set; }

        /// <summary>
        /// Same three-level shape as DayHistograms, but the inner items are oxygen-saturation
        /// counters.
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>> EventsAtOximetryLevelHistogram { get; set; }

        /// <summary>
        /// Gives every collection an empty instance so the loaders can add into them and ToXml can
        /// enumerate without first checking for null.
        /// </summary>
        public SummarizedDayV3()
        {
            IntersectingSessions = new SortedList<DateTime, DaySessionInfo>();
            DayStatistics = new Dictionary<Statistics, float>();
            DaySettings = new Dictionary<Settings, float>();
            LastOfDayTherapyMode = TherapyModes.UndefinedTherapyMode;
            LastOfDayDeviceDataSource = DeviceDataSource.Invalid;
            DayEvents = new Dictionary<SessionEvents, List<RelativeTimeData>>();
            ConnectTimePOU = new List<AbsoluteTimeDuration>();
            BlowerTimePOU = new List<AbsoluteTimeDuration>();
            DayHistograms = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>>();
            EventsAtOximetryLevelHistogram = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>>();
        }

        /// <summary>
        /// Chains to this() so the collections exist before the day, offsets and DuplicateType.Not
        /// are assigned.
        /// </summary>
        public SummarizedDayV3(DateTime day, TimeSpan sleepZone, double timeZone) : this()
        {
            SleepZoneOffset = sleepZone;
            TimeZoneOffset = timeZone;
            Day = day;
            DuplicateType = DuplicateType.Not;
        }

        /// <summary>
        /// Adds or sets a SummarizedDay day setting to the list of settings.
        /// </summary>
        /// <param name="setting">the setting</param>
        /// <param name="value">the value of the setting</param>
        /// <returns>true, when the operation was successful, otherwise false</returns>
        public bool AddDaySetting(Settings setting, float value)
        {
            // The indexer inserts a new key or overwrites an existing one, so a repeated setting
            // never throws and the method always returns true.
            this.DaySettings[setting] = value;
            return true;
        }

        /// <summary>
        /// Adds or sets a SummarizedDay day statistic to the list of statistics.
        /// </summary>
        /// <param name="statistic">the statistic</param>
        /// <param name="value">the value of the statistic</param>
        /// <returns>true, when the operation was successful, otherwise false</returns>
        public bool AddDayStatistic(Statistics statistic, float value)
        {
            // Same overwrite-or-insert behaviour as AddDaySetting; the return value is always
            // true.
            DayStatistics[statistic] = value;
            return true;
        }

        /// <summary>
        /// Retrieves the value of a SummarizedDay day statistic.
        /// </summary>
        /// <param name="statistic">the statistic</param>
        /// <param name="statisticValue">the value of the statistic</param>
        /// <returns>true, when the retrieval was successful, otherwise false</returns>
        public bool GetSummarizedDayStatistic(Statistics statistic, out float statisticValue)
        {
            // A missing key yields false and -1.0f; because -1.0f could also be a stored value,
            // callers must test the return value rather than the output.
            float outValue = 0.0f;
            bool retVal = DayStatistics.TryGetValue(statistic, out outValue);
            statisticValue = retVal ? outValue : -1.0f;
            return retVal;
        }

        /// <summary>
        /// Retrieves the value of a SummarizedDay day setting.
        /// </summary>
        /// <param name="setting">the setting</param>
        /// <param name="settingValue">the value of the setting</param>
        /// <returns>true, when the retrieval was successful, otherwise false</returns>
        public bool GetSummarizedDaySetting(Settings setting, out float settingValue)
        {
            // Mirrors GetSummarizedDayStatistic: an absent setting reports false with -1.0f as the
            // output value.
            float outValue = 0.0f;
            bool retval = DaySettings.TryGetValue(setting, out outValue);
            settingValue = retval ? outValue : -1.0f;
            return retval;
        }

        /// <summary>
        /// Stops at the first intersecting session whose SessionInfo reports a waveform; with no
        /// sessions it returns false.
        /// </summary>
        public bool HasWaveForm()
        {
            foreach (DaySessionInfo value in IntersectingSessions.Values)
            {
                if (value.SessionInfo.HasWaveForm) return true;
            }
            return false;
        }

        #region Serialization
        /// <summary>
        /// The order here is the binary layout that LoadFromBinaryReader expects: counts are Int32
        /// values and enum keys are bytes, matching its ReadInt32 and ReadByte calls, so any change
        /// must be made in both places. For one session, empty POU lists, two statistics and all
        /// other collections empty, the array holds 22 items: four scalars, a count of 1, the key
        /// and session, two durations, two zero counts, two enum bytes, a count of 2, two key/value
        /// pairs, and then four zero counts.
        /// </summary>
        protected override object[] ValuesToSerialize =>

            new object[] { Day, (byte)DuplicateType, SleepZoneOffset, TimeZoneOffset, IntersectingSessions.Count }
                .Concat(IntersectingSessions.SelectMany(kvp => new object[] { kvp.Key, kvp.Value }))
                .Concat(new object[] { ConnectTimeDuration, BlowerTimeDuration, ConnectTimePOU.Count })
                .Concat(ConnectTimePOU.Cast<object>())
                .Concat(new object[] { BlowerTimePOU.Count })
                .Concat(BlowerTimePOU.Cast<object>())
                .Concat(new object[] { (byte)LastOfDayTherapyMode, (byte)LastOfDayDeviceDataSource, DayStatistics.Count })
                .Concat(DayStatistics.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value }))
                .Concat(new object[] { DaySettings.Count })
                .Concat(DaySettings.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value }))
                .Concat(new object[] { DayEvents.Count })
                .Concat(DayEvents.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value.Count }.Concat(kvp.Value.Cast<object>())))
                .Concat(new object[] { DayHistograms.Count })
                .Concat(DayHistograms.SelectMany(outterKvp => new object[] {(byte)outterKvp.Key, outterKvp.Value.Count}
                                        .Concat(outterKvp.Value.SelectMany(innerKvp => new object[] {innerKvp.Key, innerKvp.Value.Count}.Concat(innerKvp.Value.Cast<object>())))))
                .Concat(new object[] {EventsAtOximetryLevelHistogram.Count})
                .Concat(EventsAtOximetryLevelHistogram.SelectMany(outterKvp => new object[] { (byte)outterKvp.Key, outterKvp.Value.Count }
                                        .Concat(outterKvp.Value.SelectMany(innerKvp => new object[] { innerKvp.Key, innerKvp.Value.Count }.Concat(innerKvp.Value.Cast<object>())))))
                .ToArray();

        /// <summary>
        /// Reads fields in exactly the order ValuesToSerialize lists them; there are no markers
        /// between sections, so one field read out of place shifts every later value.
        /// </summary>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            Day = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
            DuplicateType = (DuplicateType)readerToReadContentsFrom.ReadByte();
            SleepZoneOffset = readerToReadContentsFrom.ReadTimeSpan();
            TimeZoneOffset = readerToReadContentsFrom.ReadDouble();
            // Sessions come before the durations because the session count and entries precede
            // them in the layout.
            LoadIntersectingSessionsFromBinaryReader(readerToReadContentsFrom);
            ConnectTimeDuration = readerToReadContentsFrom.ReadSingle();
            BlowerTimeDuration = readerToReadContentsFrom.ReadSingle();
            // The POU helper returns a fresh list and replaces the current one, while the other
            // helpers add into the existing collections and therefore expect them to be empty.
            ConnectTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);
            BlowerTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);
            LastOfDayTherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();
            LastOfDayDeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();
            LoadDayStatisticsFromBinaryReader(readerToReadContentsFrom);
            LoadDaySettingsFromBinaryReader(readerToReadContentsFrom);
            LoadDayEventsFromBinaryReader(readerToReadContentsFrom);
            LoadDayHistogramsFromBinaryReader(readerToReadContentsFrom);
            LoadOximetryHistogramsFromBinaryReader(readerToReadContentsFrom);
        }

        /// <summary>
        /// Reads an Int32 count and then that many key/session pairs; a count of zero or below
        /// reads nothing further.
        /// </summary>
        private void LoadIntersectingSessionsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int intersectingSessionCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < intersectingSessionCount; i++)
            {
                DateTime sessionDateTime = readerToReadContentsFrom.ReadDateTime();
                // Session keys use ReadDateTime here, while Day at the top of the layout is read
                // through the UInt32 conversion.
                DaySessionInfo daySessionInfo = readerToReadContentsFrom.ReadBinaryMappedObject<DaySessionInfo>();
                IntersectingSessions.Add(sessionDateTime, daySessionInfo);
            }
        }

        /// <summary>
        /// Static because it only builds and returns a list; with a count of zero it returns an
        /// empty list rather than null.
        /// </summary>
        private static List<AbsoluteTimeDuration> LoadPOUTimeDurationsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int count = readerToReadContentsFrom.ReadInt32();
            List<AbsoluteTimeDuration> loaded = new List<AbsoluteTimeDuration>();
            for (int i = 0; i < count; i++)
            {
                loaded.Add(readerToReadContentsFrom.ReadBinaryMappedObject<AbsoluteTimeDuration>());
            }
            return loaded;
        }

        /// <summary>
        /// Each entry is one byte for the statistic and a single for its value; Dictionary.Add
        /// throws if the stream repeats a statistic.
        /// </summary>
        private void LoadDayStatisticsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int dayStatisticsCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < dayStatisticsCount; i++)
            {
                Statistics statistic = (Statistics)readerToReadContentsFrom.ReadByte();
                float value = readerToReadContentsFrom.ReadSingle();
                DayStatistics.Add(statistic, value);
            }
        }

        /// <summary>
        /// Same byte-plus-single layout as the statistics section, with the same throw on a
        /// repeated setting.
        /// </summary>
        private void LoadDaySettingsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int daySettingsCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < daySettingsCount; i++)
            {
                Settings setting = (Settings)readerToReadContentsFrom.ReadByte();
                float value = readerToReadContentsFrom.ReadSingle();
                DaySettings.Add(setting, value);
            }
        }

        /// <summary>
        /// For each event type the inner Int32 gives the number of RelativeTimeData objects that
        /// follow before the next type byte.
        /// </summary>
        private void LoadDayEventsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int dayEventsCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < dayEventsCount; i++)
            {
                SessionEvents events = (SessionEvents)readerToReadContentsFrom.ReadByte();
                int eventsCount = readerToReadContentsFrom.ReadInt32();
                List<RelativeTimeData> eventsList = new List<RelativeTimeData>();
                for (int j = 0; j < eventsCount; j++)
                {
                    eventsList.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimeData>());
                }
                DayEvents.Add(events, eventsList);
            }
        }
        /// <summary>
        /// Nested counts drive the read: type byte, number of bins, then for each bin its Int32
        /// key, a counter count and that many counter objects. For example, one type with two bins
        /// holding three and zero counters reads a byte, 2, key, 3, three objects, key, 0.
        /// </summary>
        private void LoadDayHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            var daysHistogramsCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < daysHistogramsCount; i++)
            {
                HistogramCounterAtMeasuredValue histType = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int histogramsCount = readerToReadContentsFrom.ReadInt32();
                SortedList<int, List<HistogramCounterAtPressureData>> eventsHistogram = new SortedList<int, List<HistogramCounterAtPressureData>>();
                for (int j = 0; j < histogramsCount; j++)
                {
                    int pressureKey = readerToReadContentsFrom.ReadInt32();
                    int countersCount = readerToReadContentsFrom.ReadInt32();
                    var eventsList = new List<HistogramCounterAtPressureData>();
                    for (int k = 0; k < countersCount; k++)
                    {
                        eventsList.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCounterAtPressureData>());
                    }
                    // SortedList.Add throws on a repeated bin key within one histogram type.
                    eventsHistogram.Add(pressureKey, eventsList);
                }
                DayHistograms.Add(histType, eventsHistogram);
            }
        }
        /// <summary>
        /// Identical structure to the pressure histogram loader, differing only in the item type
        /// read at the innermost level.
        /// </summary>
        private void LoadOximetryHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int daysOximetryHistogramsCount = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < daysOximetryHistogramsCount; i++)
            {
                HistogramCounterAtMeasuredValue histType = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int histogramsCount = readerToReadContentsFrom.ReadInt32();
                SortedList<int, List<HistogramCountersAtOxygenSaturationData>> eventsHistogram = new SortedList<int, List<HistogramCountersAtOxygenSaturationData>>();
                for (int j = 0; j < histogramsCount; j++)
                {
                    int oximetryLevelKey = readerToReadContentsFrom.ReadInt32();
                    int countersCount = readerToReadContentsFrom.ReadInt32();
                    var eventsList = new List<HistogramCountersAtOxygenSaturationData>();
                    for (int k = 0; k < countersCount; k++)
                    {
                        eventsList.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCountersAtOxygenSaturationData>());
                    }
                    eventsHistogram.Add(oximetryLevelKey, eventsList);
                }
                EventsAtOximetryLevelHistogram.Add(histType, eventsHistogram);
            }
        }

        #region Version and Conversion Handling
        /// <summary>
        /// V3 exposes no earlier version to convert from, so any request for one throws
        /// NotSupportedException.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get { throw new NotSupportedException("No internal conversion from previous version available for V3.SummarizedDay"); }
        }

        /// <summary>
        /// Throws the same NotSupportedException as PreviousVersion; no conversion path into V3
        /// exists in this class.
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            throw new NotSupportedException("No internal conversion from previous version available for V3.SummarizedDay");
        }

        #endregion
        #endregion

        #region Debug Helpers
        /// <summary>
        /// Generates an xml representation of this object to facilitate debugging.
        /// </summary>
        /// <param name="document">the xml document for this object.</param>
        public XmlNode ToXml(System.Xml.XmlDocument document)
        {
            // Builds the tree from nodes created by the supplied document, but returns the root
            // without attaching it, so the caller must append it. Numbers and dates are formatted
            // with the current culture's ToString.
            XmlElement sumDayNode = document.CreateElement("SummarizedDay");
            XmlElement attributesNode = document.CreateElement("Attributes");

            AddChildNode(document, attributesNode, "Date", "Value", Day.ToString());
            AddChildNode(document, attributesNode, "SleepZoneOffset", "Value", SleepZoneOffset.TotalHours.ToString());
            AddChildNode(document, attributesNode, "TimeZoneOffset", "Value", TimeZoneOffset.ToString());
            AddChildNode(document, attributesNode, "ConnectTimeDuration", "Value", ConnectTimeDuration.ToString());
            AddChildNode(document, attributesNode, "BlowerTimeDuration", "Value", BlowerTimeDuration.ToString());
            AddChildNode(document, attributesNode, "LastOfDayTherapyMode", "Value", LastOfDayTherapyMode.ToString());
            // The element is named LastOfDayDataSource while the property is
            // LastOfDayDeviceDataSource.
            AddChildNode(document, attributesNode, "LastOfDayDataSource", "Value", LastOfDayDeviceDataSource.ToString());
            AddChildNode(document, attributesNode, "DuplicateType", "Value", DuplicateType.ToString());
            sumDayNode.AppendChild(attributesNode);

            XmlElement intersectingSessionsNode = document.CreateElement("SessionsIntersectingDay");
            // Appended before it is filled; children added afterwards still appear because the
            // node is held by reference.
            sumDayNode.AppendChild(intersectingSessionsNode);
            foreach (DateTime key in this.IntersectingSessions.Keys)
            {
                XmlElement sessionNode = document.CreateElement("IntersectingSession");
                sessionNode.SetAttribute("IntersectingSessionDate", key.ToString());
                intersectingSessionsNode.AppendChild(sessionNode);
                // The key comes from the list's own Keys, so TryGetValue finds it and nightlyInfo
                // is whatever session object was stored there.
                DaySessionInfo nightlyInfo = null;
                IntersectingSessions.TryGetValue(key, out nightlyInfo);
                sessionNode.AppendChild(nightlyInfo.ToXml(document));
            }
            XmlElement dayStatisticsNode = document.CreateElement("DayStatistics");
            // The collection properties have public setters, so ToXml checks each one for null
            // before enumerating.
            if (DayStatistics != null)
            {
                dayStatisticsNode.SetAttribute("Count", DayStatistics.Count.ToString());
                foreach (KeyValuePair<Statistics, float> pair in DayStatistics)
                {
                    XmlElement statisticNode = document.CreateElement("Statistic");
                    statisticNode.SetAttribute("Type", pair.Key.ToString());
                    statisticNode.SetAttribute("Value", pair.Value.ToString());
                    dayStatisticsNode.AppendChild(statisticNode);
                }
            }
            sumDayNode.AppendChild(dayStatisticsNode);

            XmlElement daySettingsNode = document.CreateElement("DaySettings");
            // Same layout as the statistics node: a Count attribute and one child per entry
            // carrying Type and Value attributes.
            if (DaySettings != null)
            {
                daySettingsNode.SetAttribute("Count", DaySettings.Count.ToString());
                foreach (KeyValuePair<Settings, float> pair in DaySettings)
                {
                    XmlElement settingNode = document.CreateElement("Setting");
                    settingNode.SetAttribute("Type", pair.Key.ToString());
                    settingNode.SetAttribute("Value", pair.Value.ToString());
                    daySettingsNode.AppendChild(settingNode);
                }
            }
            sumDayNode.AppendChild(daySettingsNode);

            XmlElement connectTimePOUsNode = document.CreateElement("ConnectTimePOU");
            // Each POU interval becomes an AbsoluteTimeDuration element with its start and
            // duration as attributes.
            if (ConnectTimePOU != null)
            {
                connectTimePOUsNode.SetAttribute("Count", ConnectTimePOU.Count.ToString());
                foreach (var connectTimePOU in ConnectTimePOU)
                {
                    XmlElement pouNode = document.CreateElement("AbsoluteTimeDuration");
                    pouNode.SetAttribute("AbsoluteDateTime", connectTimePOU.AbsoluteDateTime.ToString());
                    pouNode.SetAttribute("Duration", connectTimePOU.Duration.ToString());
                    connectTimePOUsNode.AppendChild(pouNode);
                }
            }
            sumDayNode.AppendChild(connectTimePOUsNode);

            XmlElement blowerTimePOUsNode = document.CreateElement("BlowerTimePOU");
            // Blower intervals use the same element shape as the connect-time intervals above.
            if (BlowerTimePOU != null)
            {
                blowerTimePOUsNode.SetAttribute("Count", BlowerTimePOU.Count.ToString());
                foreach (var blowerTimePOU in BlowerTimePOU)
                {
                    XmlElement pouNode = document.CreateElement("AbsoluteTimeDuration");
                    pouNode.SetAttribute("AbsoluteDateTime", blowerTimePOU.AbsoluteDateTime.ToString());
                    pouNode.SetAttribute("Duration", blowerTimePOU.Duration.ToString());
                    blowerTimePOUsNode.AppendChild(pouNode);
                }
            }
            sumDayNode.AppendChild(blowerTimePOUsNode);

            XmlElement dayEventsNode = document.CreateElement("DayEvents");
            // The Event element carries no Count of its items; only the outer DayEvents node has a
            // Count, equal to the number of event types.
            if (DayEvents != null)
            {
                dayEventsNode.SetAttribute("Count", DayEvents.Count.ToString());
                foreach (KeyValuePair<SessionEvents, List<RelativeTimeData>> pair in DayEvents)
                {
                    XmlElement eventNode = document.CreateElement("Event");
                    eventNode.SetAttribute("Type", pair.Key.ToString());
                    // An event type whose list is null still gets an empty Event element.
                    if (pair.Value != null)
                    {
                        foreach (RelativeTimeData data in pair.Value)
                        {
                            eventNode.AppendChild(data.ToXml(document));
                        }
                    }
                    dayEventsNode.AppendChild(eventNode);
                }
            }
            sumDayNode.AppendChild(dayEventsNode);

            // DayHistograms is rendered under the name EventsAtPressureHistogram, one
            // HistogramCounter child per measured-value type.
            XmlElement counterAtMeasuredValueNode = document.CreateElement("EventsAtPressureHistogram");
            if (DayHistograms != null)
            {
                counterAtMeasuredValueNode.SetAttribute("Count", DayHistograms.Count.ToString());
                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>> pair in DayHistograms)
                {
                    XmlElement counterNode = document.CreateElement("HistogramCounter");
                    counterNode.SetAttribute("Type", pair.Key.ToString());
                    if (pair.Value != null)
                    {
                        foreach (KeyValuePair<int, List<HistogramCounterAtPressureData>> counter in pair.Value)
                        {
                            // The element is named Pressure and carries the bin key, the same
                            // Int32 that is written before each counter list.
                            XmlElement pressureNode = document.CreateElement("Pressure");
                            pressureNode.SetAttribute("value", counter.Key.ToString());
                            if (counter.Value != null)
                            {
                                foreach (var histogramData in counter.Value)
                                {
                                    pressureNode.AppendChild(histogramData.ToXml(document));
                                }
                            }
                            counterNode.AppendChild(pressureNode);
                        }
                    }
                    counterAtMeasuredValueNode.AppendChild(counterNode);
                }
            }
            sumDayNode.AppendChild(counterAtMeasuredValueNode);

            // The oximetry histogram is rendered as OximetryEventsAtPressureHistogram, with one
            // O2Saturation element per Int32 bin key.
            XmlElement counterAtOximetryValueNode = document.CreateElement("OximetryEventsAtPressureHistogram");
            if (EventsAtOximetryLevelHistogram != null)
            {
                counterAtOximetryValueNode.SetAttribute("Count", EventsAtOximetryLevelHistogram.Count.ToString());
                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>> pair in EventsAtOximetryLevelHistogram)
                {
                    XmlElement counterNode = document.CreateElement("HistogramCounter");
                    counterNode.SetAttribute("Type", pair.Key.ToString());
                    if (pair.Value != null)
                    {
                        foreach (KeyValuePair<int, List<HistogramCountersAtOxygenSaturationData>> counter in pair.Value)
                        {
                            // The value attribute is the bin key exactly as stored, not a value
                            // converted from it.
                            XmlElement o2SaturationNode = document.CreateElement("O2Saturation");
                            o2SaturationNode.SetAttribute("value", counter.Key.ToString());
                            if (counter.Value != null)
                            {
                                foreach (var histogramData in counter.Value)
                                {
                                    o2SaturationNode.AppendChild(histogramData.ToXml(document));
                                }
                            }
                            counterNode.AppendChild(o2SaturationNode);
                        }
                    }
                    counterAtOximetryValueNode.AppendChild(counterNode);
                }
            }
            sumDayNode.AppendChild(counterAtOximetryValueNode);

            // The tree follows the serialization order except that the POU intervals come after
            // the settings, whereas in the binary layout they come after the durations.
            return sumDayNode;
        }

        #endregion
    }
}
