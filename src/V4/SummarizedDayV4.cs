/*
 * Holds one day's summarized therapy data and moves it between three forms: the binary record, a
 * debug XML tree, and a conversion from the V3 day record. The constructors create every
 * collection empty, and the Add and Get helpers read and write the statistic and setting
 * dictionaries. ValuesToSerialize flattens all members into one ordered object array, writing a
 * count before each collection. LoadFromBinaryReader reads the same layout back in the same order
 * through one private loader per collection. The PreviousVersion getter stores a new
 * SummarizedDayV3 in a field, and ConvertFromPreviousVersion later copies from that same field, so
 * the getter must run first.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;

#endregion

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    /// <summary>
    /// This class holds the summarized therapy data of a single day: the intersecting sessions,
    /// usage times, statistics, settings, events and histograms.
    /// </summary>
    public class SummarizedDayV4 : BinaryMappedObjectV4, IXmlDebug
    {
        /// <summary>
        /// Set only by the PreviousVersion getter and read only by ConvertFromPreviousVersion, so
        /// it is the one piece of state those two overrides share; it stays null until the getter
        /// runs.
        /// </summary>
        private SummarizedDayV3 previousVersion;
        #region public Properties


        /// <summary>
        /// Private setter, so only the constructor, the binary loader and the V3 conversion can
        /// change the date; after the parameterless constructor it stays at default(DateTime).
        /// </summary>
        public DateTime Day { get; private set; }
        public DuplicateType DuplicateType { get; set; }
        /// <summary>
        /// Written into the XML as total hours, so an offset of 90 minutes shows as "1.5".
        /// </summary>
        public TimeSpan SleepZoneOffset { get; private set; }
        /// <summary>
        /// Kept as a plain double, unlike SleepZoneOffset, and written and read as eight bytes with
        /// ReadDouble.
        /// </summary>
        public double TimeZoneOffset { get; private set; }
        /// <summary>
        /// Keyed by DateTime and kept sorted by that key, so serialization and XML output list
        /// sessions in ascending key order; a duplicate key is rejected by Add when loading.
        /// </summary>
        public SortedList<DateTime, DaySessionInfo> IntersectingSessions { get; set; }
        public float ConnectTimeDuration { get; set; }
        public float BlowerTimeDuration { get; set; }
        /// <summary>
        /// Each entry is one AbsoluteTimeDuration; the binary form writes the list count first,
        /// then the entries in list order.
        /// </summary>
        public List<AbsoluteTimeDuration> ConnectTimePOU { get; set; }
        public List<AbsoluteTimeDuration> BlowerTimePOU { get; set; }
        public TherapyModes LastOfDayTherapyMode { get; set; }
        public DeviceDataSource LastOfDayDeviceDataSource { get; set; }
        /// <summary>
        /// Enum keys are stored as one byte each in the binary form, so only enum values from 0 to
        /// 255 survive a round trip.
        /// </summary>
        public Dictionary<Statistics, float> DayStatistics { get; set; }
        public Dictionary<Settings, float> DaySettings { get; set; }
        /// <summary>
        /// Each event type maps to its own list of time entries; an event type with an empty list
        /// is still written, as its key followed by a zero count.
        /// </summary>
        public Dictionary<SessionEvents, List<RelativeTimeData>> DayEvents { get; set; }
        /// <summary>
        /// Two levels: the outer key is the histogram type, and the inner sorted key is an integer
        /// pressure bin that holds a list of counter records.
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>> DayHistograms { get; set; }
        /// <summary>
        /// Same nesting as DayHistograms, but the inner integer key is an oxygen saturation level
        /// and the records are oximetry counters.
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>> EventsAtOximetryLevelHistogram { get; set; }
        /// <summary>
        /// Written last in the binary record, after both histograms, and read back last by
        /// LoadFromBinaryReader.
        /// </summary>
        public TherapyModeVariant LastOfDayModeVariant { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The default constructor
        /// </summary>
        public SummarizedDayV4()
        {
            // Every collection is created here, so a new instance never has a null collection and
            // the serializer can read Count on each without checks.
            IntersectingSessions = new SortedList<DateTime, DaySessionInfo>();
            DayStatistics = new Dictionary<Statistics, float>();
            DaySettings = new Dictionary<Settings, float>();
            // The last-of-day mode, source and variant start at their Unlocalized, Unspecified and
            // Undefined values until a loader or caller sets them.
            LastOfDayTherapyMode = TherapyModes.Unlocalized;
            LastOfDayDeviceDataSource = DeviceDataSource.Unspecified;
            DayEvents = new Dictionary<SessionEvents, List<RelativeTimeData>>();
            ConnectTimePOU = new List<AbsoluteTimeDuration>();
            BlowerTimePOU = new List<AbsoluteTimeDuration>();
            DayHistograms = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>>();
            EventsAtOximetryLevelHistogram = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>>();
            LastOfDayModeVariant = TherapyModeVariant.Undefined;
        }

        /// <summary>
        /// Parameterize constructor that also initilizes the date of the summarized day
        /// </summary>
        /// <param name="day"></param>
        /// <param name="sleepZone"></param>
        /// <param name="timeZone"></param>
        public SummarizedDayV4(DateTime day, TimeSpan sleepZone, double timeZone): this()
        {
            // Chains to the parameterless constructor first, so the collections already exist
            // before these fields are assigned.
            SleepZoneOffset = sleepZone;
            TimeZoneOffset = timeZone;
            Day = day;
            // Only this constructor sets DuplicateType explicitly; the parameterless one leaves it
            // at the enum's zero value.
            DuplicateType = DuplicateType.Not;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This method adds a setting to the List
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddDaySetting( Settings setting, float value )
        {
            // The indexer inserts or overwrites, so adding the same setting twice keeps the last
            // value, and the method always returns true.
            DaySettings[setting] = value;
            return true;
        }

        /// <summary>
        /// This method adds an statistic to the List
        /// </summary>
        /// <param name="statistic"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddDayStatistic(Statistics statistic, float value)
        {
            // As with settings, a repeated statistic replaces the earlier value and the result is
            // always true; the binary loader uses Add instead, which throws on a repeated key.
            DayStatistics[statistic] = value;
            return true;
        }
        /// <summary>
        /// This method returns a specified type of summarized day statistic.
        /// Returns true if the statistic was found; otherwise the value is -1.
        /// </summary>
        /// <param name="statistic"></param>
        /// <param name="statisticValue"></param>
        /// <returns></returns>
        public bool GetSummarizedDayStatistic(Statistics statistic, out float statisticValue)
        {
            // Needed only as the out target of TryGetValue; its starting value is never returned.
            float summarizedDayStatistic = 0;

            bool result = DayStatistics.TryGetValue(statistic, out summarizedDayStatistic);

            // A missing statistic yields -1. A stored value of -1 also yields -1, so callers must
            // check the returned bool rather than the value.
            statisticValue = result ? summarizedDayStatistic : -1;

            return result;
        }

        /// <summary>
        /// This method returns the specified type of summarized day setting.
        /// Returns true if the setting was found; otherwise the value is -1.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="settingValue"></param>
        /// <returns></returns>
        public bool GetSummarizedDaySetting(Settings setting, out float settingValue)
        {
            float summarizedDaySetting = 0;

            // Same lookup as GetSummarizedDayStatistic: on a miss, TryGetValue leaves the default
            // 0, and the next line replaces it with -1.
            bool result = DaySettings.TryGetValue(setting, out summarizedDaySetting);

            settingValue = result ? summarizedDaySetting : -1;

            return result;
        }

        /// <summary>
        /// This method checks if a session has waveform.
        /// </summary>
        /// <returns></returns>
        public bool HasWaveForm()
        {
            // Stops at the first session whose info reports a waveform; with no intersecting
            // sessions the loop never runs and the result is false.
            foreach(DaySessionInfo dayInfo in IntersectingSessions.Values)
            {
                if (dayInfo.SessionInfo.HasWaveForm)
                    return true;
            }
            return false;
        }

        #endregion

        #region Overriden TDC methods
        /// <summary>
        /// This property specifies the object written to the file
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // Header of the record: date, duplicate type as one byte, the two offsets, and the
                // session count that tells the reader how many key/value pairs follow.
                object[] day = new object[]
                                  {
                                      Day,
                                      (byte)DuplicateType,
                                      SleepZoneOffset,
                                      TimeZoneOffset,
                                      IntersectingSessions.Count
                                  };

                // Flattens each session into key then value, so two sessions give [key1, info1,
                // key2, info2] in ascending key order.
                object[] intersectingSessions = (from kvp in IntersectingSessions
                                                 from element in new object[] { kvp.Key, kvp.Value }
                                                 select element).ToArray();

                // The connect list count sits here, after the two durations, because the loader
                // reads both floats before it reads the count of the first list.
                object[] time = new object[]
                                    {
                                        ConnectTimeDuration,
                                        BlowerTimeDuration,
                                        ConnectTimePOU.Count
                                    };

                // The entries follow their count directly; the blower count and entries come after
                // them, matching the two back-to-back calls to
                // LoadPOUTimeDurationsFromBinaryReader.
                object[] connectTimes = ConnectTimePOU.Cast<object>().ToArray();

                object[] blowerTimesCount = new object[]
                                {
                                    BlowerTimePOU.Count
                                };

                object[] blowerTimes = BlowerTimePOU.Cast<object>().ToArray();

                // Mode and data source are single bytes followed by the statistics count, matching
                // the two ReadByte calls before LoadDayStatisticsFromBinaryReader.
                object[] lastOfDayAndStatisticsCount = new object[]
                                {
                                    (byte)LastOfDayTherapyMode,
                                    (byte)LastOfDayDeviceDataSource,
                                    DayStatistics.Count
                                };

                // Each statistic becomes a byte key followed by its float, which is the pair read
                // by ReadByte and ReadSingle in the loader. Dictionary order is not sorted, but
                // the loader does not depend on order.
                object[] dayStatistics = (from kvp in DayStatistics
                                          from element in new object[] { (byte)kvp.Key, kvp.Value }
                                          select element).ToArray();

                object[] daySettingsCount = new object[]
                                 {
                                     DaySettings.Count
                                 };

                // Same byte-key and float pairs as the statistics, read back by
                // LoadDaySettingsFromBinaryReader.
                object[] daySettings = (from kvp in DaySettings
                                        from element in new object[] { (byte)kvp.Key, kvp.Value }
                                        select element).ToArray();

                object[] dayEventsCount = new object[]
                                {
                                    DayEvents.Count
                                };

                // Each event type writes its byte key, its list count, then its entries; one type
                // with two entries gives [key, 2, e1, e2].
                object[] dayEvents = (from kvp in DayEvents
                                      from element in new object[] { (byte)kvp.Key, kvp.Value.Count }.Concat(kvp.Value.Cast<object>())
                                      select element).ToArray();

                object[] histogramCounterCount = new object[]
                                {
                                    DayHistograms.Count
                                };

                // Nested flattening of the pressure histograms: type byte, number of pressure
                // bins, then for each bin its key, its record count and its records. One type with
                // bin 4 holding a and bin 6 holding b and c gives [type, 2, 4, 1, a, 6, 2, b, c].
                object[] histogramCounters = (from outterKvp in DayHistograms
                                         from outterElement in new object[] { (byte)outterKvp.Key, outterKvp.Value.Count }.Concat(from innerKvp in outterKvp.Value from element in new object[] { innerKvp.Key, innerKvp.Value.Count }.Concat(innerKvp.Value.Cast<object>()) select element)
                                         select outterElement).ToArray();

                object[] eventsAtOximetryLevelHistogramCount = new object[]
                                {
                                    EventsAtOximetryLevelHistogram.Count
                                };

                // Same nesting as the pressure histograms, with oxygen saturation levels as the
                // inner keys; it is consumed by LoadOximetryHistogramsFromBinaryReader.
                object[] eventsAtOximetryLevelHistogram =
                    (from outterKvp in EventsAtOximetryLevelHistogram
                     from outterElement in new object[] { (byte)outterKvp.Key, outterKvp.Value.Count }.Concat(from innerKvp in outterKvp.Value from element in new object[] { innerKvp.Key, innerKvp.Value.Count }.Concat(innerKvp.Value.Cast<object>()) select element)
                     select outterElement).ToArray();
                // Written as the final byte, so the variant is the last value of the record.
                object[] lastOfDayModeVariant = new object[] { (byte)LastOfDayModeVariant };
                // The concatenation order is the binary layout; reordering any part here without
                // the same change in LoadFromBinaryReader makes every later read land on the wrong
                // bytes.
                return day.Concat(intersectingSessions).Concat(time).Concat(connectTimes).Concat(blowerTimesCount).Concat(blowerTimes).Concat(lastOfDayAndStatisticsCount).Concat(
                    dayStatistics).Concat(daySettingsCount).Concat(daySettings).Concat(dayEventsCount).Concat(dayEvents).Concat(histogramCounterCount).Concat(histogramCounters).Concat(eventsAtOximetryLevelHistogramCount).Concat(eventsAtOximetryLevelHistogram).Concat(lastOfDayModeVariant).ToArray();
            }
        }

        /// <summary>
        /// This Object de-serializes itself from the actual binary object
        /// </summary>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Get the day from the summarized day
            this.Day = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());

            // Get the duplicate type
            this.DuplicateType = (DuplicateType)readerToReadContentsFrom.ReadByte();

            // Get sleep zone from the summarized day
            this.SleepZoneOffset = readerToReadContentsFrom.ReadTimeSpan();

            // Get time zone from the summarized day
            this.TimeZoneOffset = readerToReadContentsFrom.ReadDouble();

            // Get the intersecting sessions
            this.LoadIntersectingSessionsFromBinaryReader(readerToReadContentsFrom);

            // Get the connect time
            this.ConnectTimeDuration = readerToReadContentsFrom.ReadSingle();

            // Get the blower time
            this.BlowerTimeDuration = readerToReadContentsFrom.ReadSingle();

            // Get the connectTimeList
            this.ConnectTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);

            // Get the blowerTimeList
            this.BlowerTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);

            // Get the last therapy mode of the day
            this.LastOfDayTherapyMode = (TherapyModes)readerToReadContentsFrom.ReadByte();

            // Get the last data source of the day from the summarized day
            this.LastOfDayDeviceDataSource = (DeviceDataSource)readerToReadContentsFrom.ReadByte();

            // Get the statistics within the summarized day
            this.LoadDayStatisticsFromBinaryReader(readerToReadContentsFrom);

            // Get the settings from within the summarized day
            this.LoadDaySettingsFromBinaryReader(readerToReadContentsFrom);

            // Get the events within the summarized day
            this.LoadDayEventsFromBinaryReader(readerToReadContentsFrom);

            // Get the histogram counters within the summarized day
            this.LoadDayHistogramsFromBinaryReader(readerToReadContentsFrom);


            // Get the oximetry histogram counters within the summarized day
            this.LoadOximetryHistogramsFromBinaryReader(readerToReadContentsFrom);

            // This last ReadByte is what the trailing single-element array in ValuesToSerialize
            // produces.
            LastOfDayModeVariant = (TherapyModeVariant)readerToReadContentsFrom.ReadByte();
        }

        /// <summary>
        /// Reads a 32-bit count, then that many date keys each followed by a DaySessionInfo. Items
        /// are added to the existing list, so it expects the empty list made by the constructor.
        /// </summary>
        private void LoadIntersectingSessionsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int intersectingSessionsCount = readerToReadContentsFrom.ReadInt32();
            // A count of zero or less skips the loop and leaves the sessions empty.
            for (int counter = 0; counter < intersectingSessionsCount; counter++)
            {
                DateTime key = readerToReadContentsFrom.ReadDateTime();
                DaySessionInfo dayInfo = readerToReadContentsFrom.ReadBinaryMappedObject<DaySessionInfo>();
                // SortedList.Add throws on a repeated date key, so a record with two sessions
                // under one key fails to load.
                IntersectingSessions.Add(key, dayInfo);
            }
        }

        /// <summary>
        /// Static because it builds and returns a new list instead of filling a member. The caller
        /// assigns the result, which replaces the lists made by the constructor.
        /// </summary>
        private static List<AbsoluteTimeDuration> LoadPOUTimeDurationsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // The count is read before the list is built; a count of zero or less returns an empty
            // list.
            int POUTimeCount = readerToReadContentsFrom.ReadInt32();
            var POUTimes = new List<AbsoluteTimeDuration>();
            for (int counter = 0; counter < POUTimeCount; counter++)
            {
                POUTimes.Add(readerToReadContentsFrom.ReadBinaryMappedObject<AbsoluteTimeDuration>());
            }
            return POUTimes;
        }
        /// <summary>
        /// Reads the count, then byte-key and float pairs, into the DayStatistics dictionary that
        /// already exists.
        /// </summary>
        private void LoadDayStatisticsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int dayStatisticsCounter = readerToReadContentsFrom.ReadInt32();
            for (int counter = 0; counter < dayStatisticsCounter; counter++)
            {
                Statistics key = (Statistics)readerToReadContentsFrom.ReadByte();
                float value = readerToReadContentsFrom.ReadSingle();
                // Dictionary.Add throws ArgumentException if the same statistic byte appears twice
                // in the record.
                this.DayStatistics.Add(key, value);
            }
        }

        private void LoadDaySettingsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Reads the settings block in the same count-then-pairs layout as the statistics,
            // right after it.
            int daySettingsCounter = readerToReadContentsFrom.ReadInt32();
            for (int counter = 0; counter < daySettingsCounter; counter++)
            {
                Settings key = (Settings)readerToReadContentsFrom.ReadByte();
                float value = readerToReadContentsFrom.ReadSingle();
                // As with statistics, a repeated setting key throws here instead of overwriting.
                this.DaySettings.Add(key, value);
            }
        }

        private void LoadDayEventsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Number of distinct event types that follow; each one carries its own inner count.
            int eventsCount = readerToReadContentsFrom.ReadInt32();
            for (int counter = 0; counter < eventsCount; counter++)
            {
                SessionEvents key = (SessionEvents)readerToReadContentsFrom.ReadByte();
                int timeDataCount = readerToReadContentsFrom.ReadInt32();
                // The count is used as the initial capacity, so a negative inner count throws
                // ArgumentOutOfRangeException before any entry is read.
                var value = new List<RelativeTimeData>(timeDataCount);
                for (int jCounter = 0; jCounter < timeDataCount; jCounter++)
                {
                    value.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimeData>());
                }
                // The list is added only after all of its entries are read, so a failure partway
                // leaves that event type absent.
                this.DayEvents.Add(key, value);
            }
        }

        private void LoadDayHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Outer count: how many histogram types follow, each with its own bin table.
            int histogramsCounter = readerToReadContentsFrom.ReadInt32();
            for (int histogramCounter = 0; histogramCounter < histogramsCounter; histogramCounter++)
            {
                HistogramCounterAtMeasuredValue key = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int outterListLength = readerToReadContentsFrom.ReadInt32();
                // The bin count is passed as the capacity, so a negative value throws here; zero
                // gives an empty table, and the type is still added.
                SortedList<int, List<HistogramCounterAtPressureData>> value = new SortedList<int, List<HistogramCounterAtPressureData>>(outterListLength);

                for (int outterCounter = 0; outterCounter < outterListLength; outterCounter++)
                {
                    // Each bin starts with its integer pressure key and then its record count, the
                    // order produced by the flattening in ValuesToSerialize.
                    int pressureKey = readerToReadContentsFrom.ReadInt32();

                    int innerListLength = readerToReadContentsFrom.ReadInt32();
                    List<HistogramCounterAtPressureData> listOfCounters = new List<HistogramCounterAtPressureData>(innerListLength);
                    for (int innerCounter = 0; innerCounter < innerListLength; innerCounter++)
                    {
                        listOfCounters.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCounterAtPressureData>());
                    }
                    // SortedList.Add throws on a repeated pressure key within one histogram type.
                    value.Add(pressureKey, listOfCounters);
                }

                // Dictionary.Add throws if the same histogram type appears twice.
                this.DayHistograms.Add(key, value);
            }
        }
        private void LoadOximetryHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Mirrors LoadDayHistogramsFromBinaryReader step for step; only the inner record type
            // and the meaning of the inner key differ.
            int oximetryHistogramsCounter = readerToReadContentsFrom.ReadInt32();

            for (int histogramCounter = 0; histogramCounter < oximetryHistogramsCounter; histogramCounter++)
            {
                HistogramCounterAtMeasuredValue key = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();

                int outterListLength = readerToReadContentsFrom.ReadInt32();
                SortedList<int, List<HistogramCountersAtOxygenSaturationData>> value = new SortedList<int, List<HistogramCountersAtOxygenSaturationData>>(outterListLength);

                for (int outterCounter = 0; outterCounter < outterListLength; outterCounter++)
                {
                    // The inner key is an oxygen saturation level rather than a pressure.
                    int oximetryLevelKey = readerToReadContentsFrom.ReadInt32();

                    int innerListLength = readerToReadContentsFrom.ReadInt32();
                    List<HistogramCountersAtOxygenSaturationData> listOfCounters = new List<HistogramCountersAtOxygenSaturationData>(innerListLength);
                    for (int innerCounter = 0; innerCounter < innerListLength; innerCounter++)
                    {
                        listOfCounters.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCountersAtOxygenSaturationData>());
                    }
                    value.Add(oximetryLevelKey, listOfCounters);
                }

                // Same failure on a repeated type as the pressure histograms: Dictionary.Add
                // throws.
                this.EventsAtOximetryLevelHistogram.Add(key, value);
            }

        }

        /// <summary>
        /// Each read builds a fresh, empty SummarizedDayV3 and replaces the stored field, so
        /// ConvertFromPreviousVersion sees whichever instance was handed out last.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                previousVersion = new SummarizedDayV3();
                return previousVersion;
            }
        }

        /// <summary>
        /// Copies every member from the V3 instance held in previousVersion; if the PreviousVersion
        /// getter has not run, that field is null and the first line throws NullReferenceException.
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            
            // The collections are assigned by reference, not copied, so this object and the V3
            // instance share the same lists and dictionaries afterwards.
            this.IntersectingSessions = this.previousVersion.IntersectingSessions;
            this.DayStatistics = this.previousVersion.DayStatistics;
            this.DaySettings = this.previousVersion.DaySettings;
            this.LastOfDayTherapyMode = this.previousVersion.LastOfDayTherapyMode;
            this.LastOfDayDeviceDataSource = this.previousVersion.LastOfDayDeviceDataSource;
            this.DayEvents = this.previousVersion.DayEvents;
            this.ConnectTimePOU = this.previousVersion.ConnectTimePOU;
            this.BlowerTimePOU = this.previousVersion.BlowerTimePOU;
            this.DayHistograms = this.previousVersion.DayHistograms;
            this.EventsAtOximetryLevelHistogram = this.previousVersion.EventsAtOximetryLevelHistogram;
            // Not copied from V3. It is set to Undefined, the same value the constructor uses, so
            // a converted day reports no mode variant.
            this.LastOfDayModeVariant = TherapyModeVariant.Undefined;
            this.SleepZoneOffset = this.previousVersion.SleepZoneOffset;
            this.TimeZoneOffset = this.previousVersion.TimeZoneOffset;
            this.Day = this.previousVersion.Day;
            this.DuplicateType = this.previousVersion.DuplicateType;
            this.ConnectTimeDuration = this.previousVersion.ConnectTimeDuration;
            this.BlowerTimeDuration = this.previousVersion.BlowerTimeDuration;
        }



        #endregion

        #region IXmlDebug Members

        /// <summary>
        /// Builds a detached SummarizedDay element; the caller must append the result to the
        /// document. Values are written with ToString and the current culture, so dates and
        /// decimals can differ between machines.
        /// </summary>
        public XmlNode ToXml(XmlDocument document)
        {
            XmlElement objectSummarizedDay = document.CreateElement("SummarizedDay");
            #region Summarized Day Attributes
            XmlElement objectAttributes = document.CreateElement("Attributes");
            // Each attribute goes through AddChildNode, so every one becomes a child element with
            // a Value attribute.
            AddChildNode(document, objectAttributes, "Date", "Value", Day.ToString());
            AddChildNode(document, objectAttributes, "SleepZoneOffset", "Value", SleepZoneOffset.TotalHours.ToString());
            AddChildNode(document, objectAttributes, "TimeZoneOffset", "Value", TimeZoneOffset.ToString());
            AddChildNode(document, objectAttributes, "ConnectTimeDuration", "Value", ConnectTimeDuration.ToString());
            AddChildNode(document, objectAttributes, "BlowerTimeDuration", "Value", BlowerTimeDuration.ToString());
            AddChildNode(document, objectAttributes, "LastOfDayTherapyMode", "Value", LastOfDayTherapyMode.ToString());
            AddChildNode(document, objectAttributes, "LastOfDayModeVariant", "Value", LastOfDayModeVariant.ToString());
            AddChildNode(document, objectAttributes, "LastOfDayDataSource", "Value", LastOfDayDeviceDataSource.ToString());
            AddChildNode(document, objectAttributes, "DuplicateType", "Value", DuplicateType.ToString());
            #endregion
            objectSummarizedDay.AppendChild(objectAttributes);
            #region Sessions intersecting the day
            XmlElement objectIntersectingSessions = document.CreateElement("SessionsIntersectingDay");
            objectSummarizedDay.AppendChild(objectIntersectingSessions);
            // Walks the keys in sorted order and looks each one up again, so every lookup finds
            // its key.
            foreach (DateTime intersectingSessionDate in this.IntersectingSessions.Keys)
            {
                XmlElement objectIntersectingSession = document.CreateElement("IntersectingSession");
                // The session date is written as an attribute on each IntersectingSession element,
                // and the session's own XML is nested inside it.
                objectIntersectingSession.SetAttribute("IntersectingSessionDate", intersectingSessionDate.ToString());
                objectIntersectingSessions.AppendChild(objectIntersectingSession);
                DaySessionInfo specificSession = null;
                this.IntersectingSessions.TryGetValue(intersectingSessionDate, out specificSession);
                objectIntersectingSession.AppendChild(specificSession.ToXml(document));
            }
            #endregion
            #region Day Statistics Information
            XmlElement objectDayStatistics = document.CreateElement("DayStatistics");
            // Each collection section is created and appended even when its collection is null;
            // only the Count attribute and the children are skipped in that case.
            if (this.DayStatistics != null)
            {
                objectDayStatistics.SetAttribute("Count", this.DayStatistics.Count.ToString());

                foreach (KeyValuePair<Statistics, float> statDAy in this.DayStatistics)
                {
                    XmlElement objectStatistic = document.CreateElement("Statistic");
                    objectStatistic.SetAttribute("Type", statDAy.Key.ToString());
                    objectStatistic.SetAttribute("Value", statDAy.Value.ToString());
                    objectDayStatistics.AppendChild(objectStatistic);
                }
            }
            objectSummarizedDay.AppendChild(objectDayStatistics);
            #endregion
            #region DaySettings Information
            XmlElement objectDaySettings = document.CreateElement("DaySettings");
            if (this.DaySettings != null)
            {
                objectDaySettings.SetAttribute("Count", this.DaySettings.Count.ToString());

                foreach (KeyValuePair<Settings, float> settingDay in this.DaySettings)
                {
                    XmlElement objectSetting = document.CreateElement("Setting");
                    objectSetting.SetAttribute("Type", settingDay.Key.ToString());
                    objectSetting.SetAttribute("Value", settingDay.Value.ToString());
                    objectDaySettings.AppendChild(objectSetting);
                }
            }
            objectSummarizedDay.AppendChild(objectDaySettings);
            #endregion
            #region ConnectTime Information
            XmlElement objectConnectTimePOU = document.CreateElement("ConnectTimePOU");
            if (this.ConnectTimePOU != null)
            {
                objectConnectTimePOU.SetAttribute("Count", this.ConnectTimePOU.Count.ToString());

                foreach (AbsoluteTimeDuration connectTime in this.ConnectTimePOU)
                {
                    XmlElement absoluteTimeDuration = document.CreateElement("AbsoluteTimeDuration");
                    absoluteTimeDuration.SetAttribute("AbsoluteDateTime", connectTime.AbsoluteDateTime.ToString());
                    absoluteTimeDuration.SetAttribute("Duration", connectTime.Duration.ToString());
                    objectConnectTimePOU.AppendChild(absoluteTimeDuration);
                }
            }
            objectSummarizedDay.AppendChild(objectConnectTimePOU);
            #endregion
            #region BlowerTime Information
            XmlElement objectBlowerTimePOU = document.CreateElement("BlowerTimePOU");
            if (this.BlowerTimePOU != null)
            {
                objectBlowerTimePOU.SetAttribute("Count", this.BlowerTimePOU.Count.ToString());

                foreach (AbsoluteTimeDuration blowerTime in this.BlowerTimePOU)
                {
                    XmlElement absoluteTimeDuration = document.CreateElement("AbsoluteTimeDuration");
                    absoluteTimeDuration.SetAttribute("AbsoluteDateTime", blowerTime.AbsoluteDateTime.ToString());
                    absoluteTimeDuration.SetAttribute("Duration", blowerTime.Duration.ToString());
                    objectBlowerTimePOU.AppendChild(absoluteTimeDuration);
                }
            }
            objectSummarizedDay.AppendChild(objectBlowerTimePOU);
            #endregion
            #region Day Events Information
            // Unlike the statistics and settings sections, each Event element carries no count of
            // its own; its entries appear only as child elements.
            XmlElement objectDayEvents = document.CreateElement("DayEvents");
            if (this.DayEvents != null)
            {
                objectDayEvents.SetAttribute("Count", this.DayEvents.Count.ToString());
                foreach (KeyValuePair<SessionEvents, List<RelativeTimeData>> eventDay in this.DayEvents)
                {
                    XmlElement objectEvent = document.CreateElement("Event");
                    objectEvent.SetAttribute("Type", eventDay.Key.ToString());
                    // A null entry list still produces an empty Event element with its Type, so
                    // the event type stays visible in the output.
                    if (eventDay.Value != null)
                    {
                        foreach (RelativeTimeData eventTimeData in eventDay.Value)
                        {
                            objectEvent.AppendChild(eventTimeData.ToXml(document));
                        }
                    }
                    objectDayEvents.AppendChild(objectEvent);
                }
            }
            objectSummarizedDay.AppendChild(objectDayEvents);
            #endregion
            #region Events At Pressure Histogram
            // Output of DayHistograms: each HistogramCounter holds one Pressure element per bin,
            // and each bin holds that bin's counter records.
            XmlElement objectEventsAtPressureHistogram = document.CreateElement("EventsAtPressureHistogram");
            if (this.DayHistograms != null)
            {
                objectEventsAtPressureHistogram.SetAttribute("Count", this.DayHistograms.Count.ToString());

                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>>
                    HistogramsAtDay in this.DayHistograms)
                {
                    XmlElement objectHistogramCounter = document.CreateElement("HistogramCounter");
                    objectHistogramCounter.SetAttribute("Type", HistogramsAtDay.Key.ToString());
                    if (HistogramsAtDay.Value != null)
                    {
                        foreach (KeyValuePair<int, List<HistogramCounterAtPressureData>> valuePairEvent in HistogramsAtDay.Value)
                        {
                            XmlElement objectPressure = document.CreateElement("Pressure");
                            objectPressure.SetAttribute("value", valuePairEvent.Key.ToString());
                            if (valuePairEvent.Value != null)
                            {
                                foreach (HistogramCounterAtPressureData eventData in valuePairEvent.Value)
                                {
                                    objectPressure.AppendChild(eventData.ToXml(document));
                                }
                            }
                            objectHistogramCounter.AppendChild(objectPressure);
                        }
                    }
                    objectEventsAtPressureHistogram.AppendChild(objectHistogramCounter);
                }
            }
            objectSummarizedDay.AppendChild(objectEventsAtPressureHistogram);
            #endregion
            #region Oximetry Events At Pressure Histogram
            // Output of EventsAtOximetryLevelHistogram, nested like the pressure section but with
            // one O2Saturation element per level.
            XmlElement objectOximetryEventsAtPressureHistogram = document.CreateElement("OximetryEventsAtPressureHistogram");
            if (this.EventsAtOximetryLevelHistogram != null)
            {
                objectOximetryEventsAtPressureHistogram.SetAttribute("Count", this.EventsAtOximetryLevelHistogram.Count.ToString());

                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>>
                    OximetryHistogramsAtDay in this.EventsAtOximetryLevelHistogram)
                {
                    XmlElement objectHistogramCounter = document.CreateElement("HistogramCounter");
                    objectHistogramCounter.SetAttribute("Type", OximetryHistogramsAtDay.Key.ToString());
                    if (OximetryHistogramsAtDay.Value != null)
                    {
                        foreach (KeyValuePair<int, List<HistogramCountersAtOxygenSaturationData>> valuePairEvent in OximetryHistogramsAtDay.Value)
                        {
                            // The integer key is written as a lowercase "value" attribute, as in
                            // the pressure section.
                            XmlElement objectO2Saturation = document.CreateElement("O2Saturation");
                            objectO2Saturation.SetAttribute("value", valuePairEvent.Key.ToString());
                            if (valuePairEvent.Value != null)
                            {
                                foreach (HistogramCountersAtOxygenSaturationData O2SaturationData in valuePairEvent.Value)
                                {
                                    objectO2Saturation.AppendChild(O2SaturationData.ToXml(document));
                                }
                            }
                            objectHistogramCounter.AppendChild(objectO2Saturation);
                        }
                    }
                    objectOximetryEventsAtPressureHistogram.AppendChild(objectHistogramCounter);
                }
            }
            objectSummarizedDay.AppendChild(objectOximetryEventsAtPressureHistogram);
            #endregion
            // The sections appear in a fixed order: Attributes, SessionsIntersectingDay,
            // DayStatistics, DaySettings, ConnectTimePOU, BlowerTimePOU, DayEvents, then the two
            // histograms.
            return objectSummarizedDay;
        }
        #endregion
    }
}
