/*
 * Holds the summary of one session: statistics and settings as float values keyed by enum, timed
 * occurrences grouped by event type, periodic maximum and minimum IPAP pressure samples, two
 * histograms of counters keyed by pressure or by oxygen saturation level, and a SessionInfo.
 * ValuesToSerialize flattens all of it into one object array in a fixed order, with each
 * collection preceded by its count. LoadFromBinaryReader reads that same order back through a
 * chain of private loaders, which add into the empty collections the constructor created. The Get
 * methods wrap TryGetValue, and ToXml renders the whole summary as a debug XML tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.Utilities;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    public class SummarizedSessionV3 :
        BinaryMappedObjectV3,
        IXmlDebug
    {   
        /// <summary>
        /// Creates every collection empty and a default SessionInfo, so the loaders can Add into
        /// them directly and ToXml finds no null collections; because the loaders use
        /// Dictionary.Add and SortedList.Add, loading into an instance that already holds a key
        /// throws ArgumentException for that duplicate.
        /// </summary>
        public SummarizedSessionV3()
        {
            SessionStatistics = new Dictionary<Statistics, float>(); 
            SessionSettings = new Dictionary<Settings, float>(); 
            MaxIpapPressurePeriodic = new List<RelativeTimePeriodicData>();
            MinIpapPressurePeriodic = new List<RelativeTimePeriodicData>();
            SessionEvents = new Dictionary<SessionEvents, List<RelativeTimeData>>();
            EventsAtPressureHistogram = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCounterAtPressureData>>();
            EventsAtOximetryLevelHistogram = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCountersAtOxygenSaturationData>>();
            Information = new SessionInfo();
        }

        /// <summary>
        /// Chains to the parameterless constructor so all collections exist, then replaces the
        /// default SessionInfo; info is stored as given, and ToXml calls Information.ToXml without
        /// a null check, so it needs a non-null value there.
        /// </summary>
        public SummarizedSessionV3(SessionInfo info)
            : this()
        {
            Information = info;
        }

        #region Properties

        /// <summary>
        /// The collection setters are public, but ValuesToSerialize reads Count on each collection
        /// without a null check, so each must be non-null when the object is serialized; only ToXml
        /// tolerates null collections.
        /// </summary>
        public Dictionary<Statistics, float> SessionStatistics { get; set; }

        public Dictionary<Settings, float> SessionSettings { get; set; }
        
        public List<RelativeTimePeriodicData> MaxIpapPressurePeriodic { get; set; }

        public List<RelativeTimePeriodicData> MinIpapPressurePeriodic { get; set; }

        //first SessionEvent is the type, second SessionEvent is the list of timestamps/counters for that type
        public Dictionary<SessionEvents, List<RelativeTimeData>> SessionEvents { get; set; }


        // HistogramCounterAtMeasuredValue is for the overall type of pressure value
        // the sorted list holds the counters keyed by pressure value
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCounterAtPressureData>> EventsAtPressureHistogram { get; set; }

        // HistogramCounterAtMeasuredValue is for the overall type of counter value
        // the sorted list holds the counters keyed by oximetry level
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCountersAtOxygenSaturationData>> EventsAtOximetryLevelHistogram { get; set; }

        /// <summary>
        /// Only the constructors and LoadFromBinaryReader assign this, and it is always the last
        /// value written and read.
        /// </summary>
        public SessionInfo Information { get; private set; }

        #endregion
        
        #region Methods
        //the summarized session will only allow one and only one:
        //SessionEvent, Statistic, and Settings.
        //therefore the multiple versions of get all and contains will not
        //be useful for the summarized session
        public bool GetSummarizedSessionEvent(SessionEvents sessionEvent, out List<RelativeTimeData> eventOccurances)
        {
            // The out value stays null on a miss; on a hit it is the list stored in the dictionary
            // itself, so changes the caller makes to it change this session's data.
            eventOccurances = null;
            var retVal = false;

            List<RelativeTimeData> rtd;
            if (this.SessionEvents.TryGetValue(sessionEvent, out rtd))
            {
                eventOccurances = rtd;
                retVal = true;
            }
            return retVal;
        }

        //the summarized session will only allow one and only one:
        //SessionEvent, Statistic, and Settings.
        //therefore the multiple versions of get all and contains will not
        //be useful for the summarized session
        public bool GetSummarizedSessionSetting(Settings setting, out float settingValue)
        {
            float tempValue;
            var retVal = SessionSettings.TryGetValue(setting, out tempValue);
            // A missing setting yields false and -1; because a stored value of -1 looks the same,
            // callers must check the returned bool rather than the value.
            settingValue = retVal ? tempValue : -1f;
            return retVal;
        }

        //the summarized session will only allow one and only one:
        //SessionEvent, Statistic, and Settings.
        //therefore the multiple versions of get all and contains will not
        //be useful for the summarized session
        public bool GetSummarizedSessionStatistic(Statistics statistic, out float statisticValue)
        {
            float tempValue;
            var retVal = SessionStatistics.TryGetValue(statistic, out tempValue);
            // Same -1 fallback as the settings lookup: an absent statistic returns false with
            // statisticValue -1.
            statisticValue = retVal ? tempValue : -1f;
            return retVal;
        }
            
        #endregion

        #region Implementation of BinaryMappedObject

        /// <summary>
        /// Each enum key is cast to a single byte and each count is an int, matching the ReadByte
        /// and ReadInt32 calls in the loaders. For example, with one statistic and every other
        /// collection empty, the array is {1, key byte, value, 0, 0, 0, 0, 0, 0, Information},
        /// which is ten elements.
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // size of Statistics and all it's key value pairs
                // size of Settings and all it's key value pairs
                // size of MaxIpapPressurePeriodic and all it's pressure values
                // size of MinIpapPressurePeriodic and all it's pressure values
                // size of SessionEvents key value pairs.
                // for each SessionEvents key value pair
                //      the session event type
                //      size of collection of timestamps/counters
                //      all timestamps/counters for the session event type
                // size of EventsAtPressureHistogram key value pairs
                // for each EventsAtPressureHistogram key value pair
                //      the HistorgramCounterAtMeasuredValue type
                //      size of the counters for that pressure type
                //      all counters for that pressure type
                // size of EventsAtOximetryLevelHistogram key value pairs
                // for each EventsAtOximetryLevelHistogram key value pair
                //      the HistorgramCounterAtMeasuredValue type
                //      size of the counters for that oximetry level
                //      all counters for that oximetry level
                // SessionInfo

                object[] arraySizes = { SessionStatistics.Count };
                // The chain is built lazily and enumerated only by ToArray at the end. Pairs come
                // out in dictionary enumeration order; the loaders do not depend on that order
                // because every pair carries its own key.
                IEnumerable<object> stats = arraySizes.Concat(SessionStatistics.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value }));

                IEnumerable<object> sizesAndSettings = stats.Concat(new object[] { SessionSettings.Count });
                IEnumerable<object> settings = sizesAndSettings.Concat(SessionSettings.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value }));

                // Both periodic lists are written as a count followed by each
                // RelativeTimePeriodicData object, Max before Min, which is the order of
                // LoadMaxIpapPressuresFromBinaryReader and LoadMinIpapPressuresFromBinaryReader.
                IEnumerable<object> pressures = settings.Concat(new object[] { MaxIpapPressurePeriodic.Count }).Concat(MaxIpapPressurePeriodic.Cast<object>());

                pressures = pressures.Concat(new object[] { MinIpapPressurePeriodic.Count }).Concat(MinIpapPressurePeriodic.Cast<object>());

                IEnumerable<object> sessionEvents = pressures.Concat(new object[] { this.SessionEvents.Count });

                // For each event type, writes the key byte, the number of occurrences and then
                // each RelativeTimeData, which is the nesting LoadSessionEventsFromBinaryReader
                // expects; an event type with an empty list still writes its key and a zero count.
                IEnumerable<object> sessionEventsWithCounts = sessionEvents.Concat(this.SessionEvents.SelectMany(
                              kvp => new object[] { (byte)kvp.Key, kvp.Value.Count }.Concat(kvp.Value.Cast<object>())));

                IEnumerable<object> eventAtPressure = sessionEventsWithCounts.Concat(new object[] { EventsAtPressureHistogram.Count });

                IEnumerable<object> eventAtPressureWithCounts = eventAtPressure.Concat(
                    EventsAtPressureHistogram.SelectMany(outterKvp =>
                        {
                            // Only the inner values are written, not the int keys of the sorted
                            // list; the loader rebuilds each key as (int)Pressure. A key that
                            // differs from the truncated pressure of its value therefore comes
                            // back under a different key, for example an entry holding pressure
                            // 7.5 returns under key 7.
                            object[] argsToSend = { (byte)outterKvp.Key, outterKvp.Value.Count };
                            return argsToSend.Concat(outterKvp.Value.Select(innerKvp => innerKvp.Value).Cast<object>());
                        }));
                IEnumerable<object> eventAtSpO2Level = eventAtPressureWithCounts.Concat(new object[] { EventsAtOximetryLevelHistogram.Count });

                IEnumerable<object> eventAtSpO2LevelWithCounts = eventAtSpO2Level.Concat(
                    EventsAtOximetryLevelHistogram.SelectMany(outterKvp =>
                        {
                            // Same layout as the pressure histogram; on load the keys are rebuilt
                            // from each value's OximetryLevel.
                            object[] argsToSend = { (byte)outterKvp.Key, outterKvp.Value.Count };
                            return argsToSend.Concat(outterKvp.Value.Select(innerKvp => innerKvp.Value).Cast<object>());
                        }));

                // Information goes last, after all seven counted sections, and
                // LoadFromBinaryReader reads it last as well.
                return eventAtSpO2LevelWithCounts.Concat(new object[] { Information })
                    .ToArray(); 
            }
        }

        /// <summary>
        /// V3 is the oldest layout handled here, so requesting an earlier version throws instead of
        /// returning an object.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get { throw new NotSupportedException("No internal conversion from previous version available for V3.SummarizedSession"); }
        }
 
        /// <summary>
        /// Throws for the same reason as PreviousVersion; no older data is ever converted into this
        /// type.
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            throw new NotSupportedException("No internal conversion from previous version available for V3.SummarizedSession");
        }

         
        /// <summary>
        /// Every loader first reads an Int32 count and then that many items, so this call order
        /// must match the order in ValuesToSerialize exactly; swapping or skipping one section
        /// makes each later section read the wrong bytes.
        /// </summary>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            //#NOTE - when adding/removing statistics, settings, or events,
            //most likely you must increment the version
            //and create a new version.  The safest thing to do is to create
            //a conversion and not support this version going forward.
            //The other possibility is to very carefully consider backwards
            //compatibility and continue supporting this version.
            LoadSessionStatisticsFromBinaryReader(readerToReadContentsFrom);

            LoadSessionSettingsFromBinaryReader(readerToReadContentsFrom);

            LoadMaxIpapPressuresFromBinaryReader(readerToReadContentsFrom);

            LoadMinIpapPressuresFromBinaryReader(readerToReadContentsFrom);

            LoadSessionEventsFromBinaryReader(readerToReadContentsFrom);

            LoadEventsAtPressureFromBinaryReader(readerToReadContentsFrom);
            
            LoadEventsAtOximetryLevelFromBinaryReader(readerToReadContentsFrom);

            Information = readerToReadContentsFrom.ReadBinaryMappedObject<SessionInfo>();
        }

        private void LoadSessionStatisticsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // A count of zero or less leaves the loop without adding anything; a repeated key byte
            // in the stream makes Dictionary.Add throw.
            int statisticsCount = readerToReadContentsFrom.ReadInt32();
            for (int statisticsCounter = 0; statisticsCounter < statisticsCount; statisticsCounter++)
            {
                Statistics stats = (Statistics)readerToReadContentsFrom.ReadByte();
                float statsValue = readerToReadContentsFrom.ReadSingle();
                SessionStatistics.Add(stats, statsValue);
            }
        }

        private void LoadSessionSettingsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int settingsCount = readerToReadContentsFrom.ReadInt32();
            for (int settingsCounter = 0; settingsCounter < settingsCount; settingsCounter++)
            {
                Settings settings = (Settings)readerToReadContentsFrom.ReadByte();
                float settingsValue = readerToReadContentsFrom.ReadSingle();
                SessionSettings.Add(settings, settingsValue);
            }
        }

        private void LoadMaxIpapPressuresFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int maxPrescribedPressureCount = readerToReadContentsFrom.ReadInt32();
            for (int counter = 0; counter < maxPrescribedPressureCount; counter++)
            {
                // Items are appended in stream order, so the list order matches the order the list
                // had when it was serialized.
                MaxIpapPressurePeriodic.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimePeriodicData>());
            }
        }

        private void LoadMinIpapPressuresFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int minPrescribedPressureCount = readerToReadContentsFrom.ReadInt32();
            for (int counter = 0; counter < minPrescribedPressureCount; counter++)
            {
                MinIpapPressurePeriodic.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimePeriodicData>());
            }
        }

        private void LoadSessionEventsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Reads a two-level layout: the number of event types, then for each type its key
            // byte, its occurrence count and that many RelativeTimeData objects.
            int sessionEventTypeCount = readerToReadContentsFrom.ReadInt32();
            for (int sessionEventTypeCounter = 0; sessionEventTypeCounter < sessionEventTypeCount; sessionEventTypeCounter++)
            {
                SessionEvents eventType = (SessionEvents)readerToReadContentsFrom.ReadByte();
                int timeCounterCount = readerToReadContentsFrom.ReadInt32();
                // A new list is created for each event type, even when its count is zero, so every
                // key that was serialized is present after loading.
                List<RelativeTimeData> sessionEventRtdList = new List<RelativeTimeData>();
                for (int counter = 0; counter < timeCounterCount; counter++)
                {
                    sessionEventRtdList.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimeData>());
                }
                SessionEvents.Add(eventType, sessionEventRtdList);
            }
        }

        private void LoadEventsAtPressureFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int pressureTypeCount = readerToReadContentsFrom.ReadInt32();
            for (int pressureTypeCounter = 0; pressureTypeCounter < pressureTypeCount; pressureTypeCounter++)
            {
                HistogramCounterAtMeasuredValue eventType = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int pressureCount = readerToReadContentsFrom.ReadInt32();
                SortedList<int, HistogramCounterAtPressureData> eventList = new SortedList<int, HistogramCounterAtPressureData>();
                for (int counter = 0; counter < pressureCount; counter++)
                {
                    var aPressureEvent = readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCounterAtPressureData>();
                    // The key is the pressure cast to int, which truncates toward zero: 7.8
                    // becomes 7. Two entries whose pressures truncate to the same whole number,
                    // such as 7.2 and 7.8, make SortedList.Add throw.
                    eventList.Add((int)aPressureEvent.Pressure, aPressureEvent);
                }
                this.EventsAtPressureHistogram.Add(eventType, eventList);
            }
        }

        private void LoadEventsAtOximetryLevelFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int oximetryTypeCount = readerToReadContentsFrom.ReadInt32();
            for (int oximetryTypeCounter = 0; oximetryTypeCounter < oximetryTypeCount; oximetryTypeCounter++)
            {
                HistogramCounterAtMeasuredValue eventType = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int oximetryLevelCount = readerToReadContentsFrom.ReadInt32();
                SortedList<int, HistogramCountersAtOxygenSaturationData> eventList = new SortedList<int, HistogramCountersAtOxygenSaturationData>();
                for (int counter = 0; counter < oximetryLevelCount; counter++)
                {
                    var anOximetryEvent = readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCountersAtOxygenSaturationData>();
                    // The saturation level read from each entry becomes its key, so two entries
                    // with the same level in one histogram make SortedList.Add throw.
                    eventList.Add(anOximetryEvent.OximetryLevel, anOximetryEvent);
                }
                this.EventsAtOximetryLevelHistogram.Add(eventType, eventList);
            }
        }
        #endregion
        
        #region Implementation of IXmlDebug

        /// <summary>
        /// The XML order differs from the binary order: Information comes first, then events,
        /// statistics, settings, both histograms, and then Min before Max. A null collection
        /// produces its element without a Count attribute, and float values are formatted with the
        /// current culture.
        /// </summary>
        public XmlNode ToXml(XmlDocument document)
        {
            XmlElement top = document.CreateElement("SummarizedSession");
            // first element to be added is the Information
            top.AppendChild(Information.ToXml(document));
            // session events
            XmlElement sessionEvents = document.CreateElement("SessionEvents");
            if (this.SessionEvents != null)
            {
                sessionEvents.SetAttribute("Count", this.SessionEvents.Count.ToString());
                foreach (KeyValuePair<SessionEvents, List<RelativeTimeData>> sessioneventKvp in this.SessionEvents)
                {
                    XmlElement sessioneventXml = document.CreateElement("Event");
                    sessioneventXml.SetAttribute("Type", sessioneventKvp.Key.ToString());
                    // An event type whose list is null still produces an Event element carrying
                    // only its Type.
                    if (sessioneventKvp.Value != null)
                    {
                        foreach (var aRelativeTimeData in sessioneventKvp.Value)
                        {
                            sessioneventXml.AppendChild(aRelativeTimeData.ToXml(document));
                        }
                    }
                    sessionEvents.AppendChild(sessioneventXml);
                }
            }
            top.AppendChild(sessionEvents);
            // session statistics
            XmlElement sessionStatistics = document.CreateElement("SessionStatistics");
            if (this.SessionStatistics != null)
            {
                sessionStatistics.SetAttribute("Count", this.SessionStatistics.Count.ToString());
                foreach (KeyValuePair<Statistics, float> sessionStatisticKvp in this.SessionStatistics)
                {
                    XmlElement sessionStatisticXml = document.CreateElement("Statistic");
                    sessionStatisticXml.SetAttribute("Type", sessionStatisticKvp.Key.ToString());
                    sessionStatisticXml.SetAttribute("Value", sessionStatisticKvp.Value.ToString());
                    sessionStatistics.AppendChild(sessionStatisticXml);
                }
            }
            top.AppendChild(sessionStatistics);
            // session settings
            XmlElement sessionSettings = document.CreateElement("SessionSettings");
            if (this.SessionSettings != null)
            {
                sessionSettings.SetAttribute("Count", this.SessionSettings.Count.ToString());
                foreach (KeyValuePair<Settings, float> sessionSettingKvp in this.SessionSettings)
                {
                    XmlElement sessionSettingXml = document.CreateElement("Setting");
                    sessionSettingXml.SetAttribute("Type", sessionSettingKvp.Key.ToString());
                    sessionSettingXml.SetAttribute("Value", sessionSettingKvp.Value.ToString());
                    sessionSettings.AppendChild(sessionSettingXml);
                }
            }
            top.AppendChild(sessionSettings);
            // events at pressure histogram
            XmlElement eventsAtPressureHisto = document.CreateElement("EventsAtPressureHistogram");
            if (this.EventsAtPressureHistogram != null)
            {
                eventsAtPressureHisto.SetAttribute("Count", this.EventsAtPressureHistogram.Count.ToString());
                foreach ( KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCounterAtPressureData>> eventsAtPressureKvp in 
                            this.EventsAtPressureHistogram )
                {
                    XmlElement eventsAtPressureXml = document.CreateElement("HistogramCounter");
                    eventsAtPressureXml.SetAttribute("Type", eventsAtPressureKvp.Key.ToString());
                    if (eventsAtPressureKvp.Value != null)
                    {
                        foreach ( KeyValuePair<int, HistogramCounterAtPressureData> eventsAtPressureValueKvp in eventsAtPressureKvp.Value )
                        {
                            XmlElement eventsAtPressureValueXml = document.CreateElement("Pressure");
                            // This value attribute is the sorted-list key, the truncated
                            // whole-number pressure; the nested element below carries the exact
                            // float pressure.
                            eventsAtPressureValueXml.SetAttribute(
                                "value",
                                eventsAtPressureValueKvp.Key.ToString());

                            // A null histogram entry leaves an empty Pressure element that still
                            // shows its key.
                            if (eventsAtPressureValueKvp.Value != null)
                            {
                                eventsAtPressureValueXml.AppendChild(eventsAtPressureValueKvp.Value.ToXml(document));
                            }
                            eventsAtPressureXml.AppendChild(eventsAtPressureValueXml);
                        }
                    }
                    eventsAtPressureHisto.AppendChild(eventsAtPressureXml);
                }
            }
            top.AppendChild(eventsAtPressureHisto);

            // events at SpO2 level histogram
            XmlElement eventsAtOximetryLevelHisto = document.CreateElement("EventsAtO2SaturationLevelHistogram");
            if (this.EventsAtOximetryLevelHistogram != null)
            {
                eventsAtOximetryLevelHisto.SetAttribute("Count", this.EventsAtOximetryLevelHistogram.Count.ToString());
                foreach ( KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, HistogramCountersAtOxygenSaturationData>> eventsAtOximetryLevelKvp in 
                            this.EventsAtOximetryLevelHistogram )
                {
                    XmlElement eventsAtOximetryLevelXml = document.CreateElement("HistogramCounter");
                    eventsAtOximetryLevelXml.SetAttribute("Type", eventsAtOximetryLevelKvp.Key.ToString());
                    if (eventsAtOximetryLevelKvp.Value != null)
                    {
                        foreach ( KeyValuePair<int, HistogramCountersAtOxygenSaturationData> eventsAtOximetryValueKvp in eventsAtOximetryLevelKvp.Value )
                        {
                            XmlElement eventsAtOximetryValueXml = document.CreateElement("O2Saturation");
                            // As in the pressure histogram, the attribute shows the sorted-list
                            // key, and the nested element holds the entry's own data.
                            eventsAtOximetryValueXml.SetAttribute(
                                "value",
                                eventsAtOximetryValueKvp.Key.ToString());

                            if (eventsAtOximetryValueKvp.Value != null)
                            {
                                eventsAtOximetryValueXml.AppendChild(eventsAtOximetryValueKvp.Value.ToXml(document));
                            }
                            eventsAtOximetryLevelXml.AppendChild(eventsAtOximetryValueXml);
                        }
                    }
                    eventsAtOximetryLevelHisto.AppendChild(eventsAtOximetryLevelXml);
                }
            }
            top.AppendChild(eventsAtOximetryLevelHisto);

            // MinIpapPressurePeriodic
            XmlElement minPrescribedPressurePeriodic = document.CreateElement("MinIpapPressurePeriodic");
            // Min is written before Max here, the reverse of the binary layout, so readers of this
            // XML should not assume the two orders match.
            if ( this.MinIpapPressurePeriodic != null )
            {
                minPrescribedPressurePeriodic.SetAttribute("Count", this.MinIpapPressurePeriodic.Count.ToString());
                foreach ( RelativeTimePeriodicData aPressureData in MinIpapPressurePeriodic )
                {
                    minPrescribedPressurePeriodic.AppendChild(aPressureData.ToXml(document));
                }
            }
            top.AppendChild(minPrescribedPressurePeriodic);

            // MaxIpapPressurePeriodic
            XmlElement maxPrescribedPressurePeriodic = document.CreateElement("MaxIpapPressurePeriodic");
            if ( this.MaxIpapPressurePeriodic != null )
            {
                maxPrescribedPressurePeriodic.SetAttribute("Count", this.MaxIpapPressurePeriodic.Count.ToString());
                foreach ( RelativeTimePeriodicData aPressureData in MaxIpapPressurePeriodic )
                {
                    maxPrescribedPressurePeriodic.AppendChild(aPressureData.ToXml(document));
                }
            }
            top.AppendChild(maxPrescribedPressurePeriodic);

            return top;
        }

        #endregion
    }
}
