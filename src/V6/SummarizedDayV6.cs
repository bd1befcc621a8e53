/*
 * Holds one day's summary of therapy data: the sessions that intersect the day, keyed by DateTime;
 * connect and blower totals with their POU interval lists; statistics; settings; events; two
 * nested histograms; and periodic channels. ValuesToSerialize flattens all of this into one object
 * array in a fixed order, where each collection is a count followed by its items.
 * LoadFromBinaryReader and its Load helpers read that order back, so the two must change together.
 * The PreviousVersion getter hands out a fresh V5 instance kept in a field, and
 * ConvertFromPreviousVersion copies that instance's members into this one. Query helpers derive
 * the latest mode, data source and prescription from the sorted session list, and ToXml renders
 * the whole day as a debug XML tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V5;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V6
{
    /// <summary>
    /// Class to hold all the summarized information about a given day
    /// </summary>
    public class SummarizedDayV6 : BinaryMappedObjectV6, IXmlDebug
    {
        #region Previous Version
        /// <summary>
        /// each class has to keep track of the previous version of the class
        /// it is real multiple version needs to be considered
        /// </summary>
        private SummarizedDayV5 previousVersion;

        /// <summary>
        /// stick to conventional way in case of some unknown problem
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                // Each read replaces the field with a new empty V5 object.
                // ConvertFromPreviousVersion later reads this same field, so the instance handed
                // out here is the one whose values get copied, and reading the getter again in
                // between would discard them.
                previousVersion = new SummarizedDayV5();
                return previousVersion;
            }
        }
        #endregion
        #region Members

        /// <summary>
        /// Per histogram type, a list sorted by integer pressure key, each key holding its
        /// counters. The pressure keys are written and read back as Int32 values, and the type key
        /// as a single byte.
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>> DayHistograms { get; set; }
        /// <summary>
        /// SortedList keeps the DateTime keys in ascending order, which LastSessionInfo and
        /// GetCurrentRx rely on to find the latest session. A repeated key makes Add throw while
        /// loading.
        /// </summary>
        public SortedList<DateTime, DaySessionInfo> IntersectingSessions { get; set; }
        /// <summary>
        /// The private setter means the value is assigned only by the three-argument constructor,
        /// the binary loader or the V5 conversion.
        /// </summary>
        public float TimeZoneOffset { get; private set; }
        /// <summary>
        /// Written and read as a single-precision float right after ConnectTimeDuration, so the two
        /// cannot swap places in one method without the other.
        /// </summary>
        public float BlowerTimeDuration { get; set; }
        /// <summary>
        /// Interval list written as a count followed by each AbsoluteTimeDuration, and read back by
        /// LoadPOUTimeDurationsFromBinaryReader.
        /// </summary>
        public List<AbsoluteTimeDuration> BlowerTimePOU { get; set; }
        public float ConnectTimeDuration { get; set; }
        public List<AbsoluteTimeDuration> ConnectTimePOU { get; set; }
        /// <summary>
        /// Keys are cast to Byte when written and read back with ReadByte, so only enum values from
        /// 0 to 255 keep their identity across a round trip.
        /// </summary>
        public Dictionary<Statistics, float> DayStatistics { get; set; }
        /// <summary>
        /// Same byte-key, float-value layout as DayStatistics; the loader adds entries with
        /// Dictionary.Add, so a repeated key in the stream throws.
        /// </summary>
        public Dictionary<Settings, float> DaySettings { get; set; }
        /// <summary>
        /// Per event type, the list of events; written as type byte, event count and then each
        /// RelativeTimeData.
        /// </summary>
        public Dictionary<SessionEvents, List<RelativeTimeData>> DayEvents { get; set; }
        /// <summary>
        /// Histogram contains pairs of &lt;Oxygen saturation, Events per day Lists&gt; pairs for each event type
        /// </summary>
        public Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>> EventsAtOximetryLevelHistogram { get; set; }
        /// <summary>
        /// Private setter; ToXml renders it in total hours rather than as a TimeSpan string.
        /// </summary>
        public TimeSpan SleepZoneOffset { get; private set; }
        /// <summary>
        /// Private setter; stays at DateTime's default value when the parameterless constructor is
        /// used and nothing is loaded.
        /// </summary>
        public DateTime Day { get; private set; }
        /// <summary>
        /// This property calculates the latest device data source. This is used by referencing the
        /// last day session info object stored in the intersecting sessions list.
        /// </summary>
        public DeviceDataSource LastOfDayDeviceDataSource
        {
            get
            {
                // Falls back to None when no session intersects the day.
                if (LastSessionInfo != null)
                    return LastSessionInfo.SessionInfo.DataSource;
                else
                    return DeviceDataSource.None;
            }
        }
        /// <summary>
        /// This property calculates the latest mode variant. This is used by referencing the
        /// last day session info object stored in the intersecting sessions list.
        /// </summary>
        public TherapyModeVariantFlags LastOfDayModeVariant
        {
            get
            {
                // Falls back to None when no session intersects the day.
                if (LastSessionInfo != null)
                    return LastSessionInfo.SessionInfo.ModeVariant;
                else
                    return TherapyModeVariantFlags.None;
            }
        }
        /// <summary>
        /// This property calculates the latest therapy mode. This is used by referencing the
        /// last day session info object stored in the intersecting sessions list.
        /// </summary>
        public TherapyModes LastOfDayTherapyMode
        {
            get
            {
                // STANDBY is the fallback when no session intersects the day, so callers cannot
                // tell an empty day from a standby session by this value alone.
                if (LastSessionInfo != null)
                    return LastSessionInfo.SessionInfo.TherapyMode;
                else
                    return TherapyModes.STANDBY;
            }
        }


        /// <summary>
        /// Starts as null and is not written by ValuesToSerialize or read by the loader, so it is
        /// not part of the binary layout.
        /// </summary>
        private int? _interactionID = null;
        public int? InteractionID
        {
            get { return _interactionID; }
            set
            {
                // The first assignment is taken as is, even null; after that, only a larger
                // non-null value replaces it. E.g. setting 5, then 3, then 7, then null leaves 7.
                if (_interactionID == null || (value!= null && value > _interactionID))
                {
                    _interactionID = value;
                }
            }
        }

        /// <summary>
        /// Stores all data for the periodic 2 minute intervals of the day
        /// </summary>
        public List<RelativeTimePeriodicChannel> PeriodicChannels { get; set; }

        /// <summary>
        /// Written as one boolean after the oximetry histograms and before the periodic channels.
        /// </summary>
        public bool Suspect { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Every collection is created empty here, and the binary loaders add into these instances
        /// rather than creating their own, except the two POU lists.
        /// </summary>
        public SummarizedDayV6()
        {
            //This is to initialize all empty members. Use outside the DLL should not require.
            IntersectingSessions = new SortedList<DateTime, DaySessionInfo>();
            DayStatistics = new Dictionary<Statistics, float>();
            DaySettings = new Dictionary<Settings, float>();
            DayEvents = new Dictionary<SessionEvents, List<RelativeTimeData>>();
            ConnectTimePOU = new List<AbsoluteTimeDuration>();
            BlowerTimePOU = new List<AbsoluteTimeDuration>();
            DayHistograms = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>>();
            EventsAtOximetryLevelHistogram = new Dictionary<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>>();
            Suspect = false;
            PeriodicChannels = new List<RelativeTimePeriodicChannel>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the collections exist before the day,
        /// sleep-zone and time-zone values are set.
        /// </summary>
        public SummarizedDayV6(DateTime day,TimeSpan sleepZone,float timeZone)
            : this()
        {
            SleepZoneOffset = sleepZone;
            TimeZoneOffset = timeZone;
            Day = day;
        }

        #endregion


        /// <summary>
        /// Adds a day setting to the collection
        /// </summary>
        public bool AddDaySetting(Settings setting, float value)
        {
            // Indexer assignment overwrites any earlier value for the same setting, so the method
            // always returns true.
            DaySettings[setting] = value;
            return true;
        }

        /// <summary>
        /// Adds a day statistic to the collection
        /// </summary>
        public bool AddDayStatistic(Statistics statistic, float value)
        {
            // Indexer assignment overwrites any earlier value for the same statistic, so the
            // method always returns true.
            DayStatistics[statistic] = value;
            return true;
        }

        /// <summary>
        /// Used to add a 2 minute periodic channel
        /// </summary>
        /// <param name="channel">Channel that is to be added</param>
        /// <returns>true if this succeeds</returns>
        public bool AddPeriodicChannel(RelativeTimePeriodicChannel channel)
        {
            // Exception for null input
            if (channel == null)
            {
                // A null channel is rejected before the collection is touched, so PeriodicChannels
                // is left unchanged.
                throw new ArgumentNullException("channel");
            }

            // Make sure we have an existing collection
            if (PeriodicChannels == null)
            {
                // Recreated here because PeriodicChannels has a public setter and may have been
                // set to null.
                PeriodicChannels = new List<RelativeTimePeriodicChannel>();
            }

            // Look for an existing compatible channel in our collection
            RelativeTimePeriodicChannel existingPeriodicChannel = PeriodicChannels.FirstOrDefault(P => 
                P.ChannelType == channel.ChannelType &&
                P.MaxOfRange == channel.MaxOfRange &&
                P.MinOfRange == channel.MinOfRange &&
                P.PeriodInMilliseconds == channel.PeriodInMilliseconds);

            // When a match is found, the call returns false if no wavelet was merged, because the
            // incoming channel has none or every one is already there.
            bool added = false;
            // If we found a compatible channel, just add the wavelets to that to prevent duplicate
            // channels from ending up in the chart
            if (existingPeriodicChannel != null)
            {
                // Only the first channel that matches on type, range and period receives the
                // wavelets. In this branch the incoming channel object itself is not stored.
                foreach (RelativeTimePeriodicWavelet wavelet in channel.Wavelets.Values)
                {
                    // The |= operator does not short-circuit, so every wavelet is offered to
                    // AddWavelet even after one has been accepted, and the result is true if at
                    // least one was.
                    added |= existingPeriodicChannel.AddWavelet(wavelet);
                }
            }
            // Otherwise just add the whole channel to our collection
            else
            {
                // No compatible channel exists, so the whole incoming channel is stored as a new
                // entry, and the call reports success.
                PeriodicChannels.Add(channel);
                added = true;
            }

            // A false result means a matching channel was found but none of the incoming wavelets
            // were added to it.
            return added;
        }

        /// <summary>
        /// Gets a day setting value
        /// </summary>
        public bool GetSummarizedDaySetting(Settings setting, out float settingValue)
        {
            float value = 0.0f;
            // On a miss the out value is set to -1, so a stored -1 can only be told apart from a
            // missing setting by the bool result.
            bool returnVal = DaySettings.TryGetValue(setting, out value);
            //Adding modifications so that a false return doesn't leave the value undefined
            settingValue = returnVal ? value : -1.0f;
            return returnVal;
        }

        /// <summary>
        /// Gets a day statistic value
        /// </summary>
        public bool GetSummarizedDayStatistic(Statistics statistic, out float statisticValue)
        {
            float value = 0.0f;
            // On a miss the out value is set to -1, so a stored -1 can only be told apart from a
            // missing statistic by the bool result.
            bool returnVal = DayStatistics.TryGetValue(statistic, out value);

            //Adding modifications so that a false return doesn't leave the value undefined
            statisticValue = returnVal ? value : -1.0f;
            return returnVal;
        }

        /// <summary>
        /// Test for existing any periodic data
        /// </summary>
        /// <returns>True if any periodic data</returns>
        public bool HasPeriodicData()
        {
            // A null or empty PeriodicChannels both count as having no periodic data.
            if (PeriodicChannels != null && PeriodicChannels.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check all sessions to see if we have a waveform
        /// </summary>
        /// <returns></returns>
        public bool HasWaveForm()
        {
            // Stops at the first session whose SessionInfo reports HasWaveForm; false for a day
            // with no sessions.
            return (IntersectingSessions.Values.FirstOrDefault(I => I.SessionInfo.HasWaveForm) != null);
        }

        /// <summary>
        /// Check all sessions to see if we have oxymetry data
        /// </summary>
        /// <returns></returns>
        public bool HasOxymetry()
        {
            // True when at least one session lists an OxygenFlow or BloodOxygen channel type.
            // Unlike HasWaveForm, Count() walks all sessions before the comparison.
            return IntersectingSessions.Values.Where(I => 
                I.SessionInfo.ChannelTypes.Contains(PeriodicChannelTypes.OxygenFlow) ||
                I.SessionInfo.ChannelTypes.Contains(PeriodicChannelTypes.BloodOxygen)).Count() > 0;
        }

        /// <summary>
        /// Check all sessions to see if we have a non oxymetry PeriodicWaveform
        /// </summary>
        /// <returns></returns>
        public bool HasNonOxymetryWaveform()
        {
            // A session qualifies if it lists at least one channel type other than OxygenFlow,
            // BloodOxygen and NotAssigned, so a session holding only oximetry or unassigned
            // channels does not count.
            return (IntersectingSessions.Values.FirstOrDefault(I => 
                I.SessionInfo.ChannelTypes.Where(
                    C => C != PeriodicChannelTypes.OxygenFlow && 
                    C != PeriodicChannelTypes.BloodOxygen &&
                    C != PeriodicChannelTypes.NotAssigned
                ).Count() > 0) != null);
        }

        /// <summary>
        /// Find the most recent prescription
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetCurrentRx()
        {
            // Reverses the ascending key order so the newest session is checked first. E.g. with
            // sessions keyed 21:00 and 23:30, the 23:30 prescription is returned unless it is null
            // or empty, in which case the 21:00 one is used.
            List<DaySessionInfo> values = IntersectingSessions.OrderByDescending(kp => kp.Key).Select(kp => kp.Value).ToList<DaySessionInfo>();
            foreach (DaySessionInfo dsi in values)
            {
                if (dsi.SessionInfo.Prescription != null && dsi.SessionInfo.Prescription.Count > 0)
        	    {
                    // Returns the session's own dictionary reference, so changes made by the
                    // caller show up in that session.
                    return dsi.SessionInfo.Prescription;
        	    }
            }
            // A new empty dictionary, never null, when no session carries a prescription.
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// This property returns the latest day session info object.
        /// </summary>
        private DaySessionInfo LastSessionInfo
        {
            get
            {
                // Last() on the SortedList yields the entry with the greatest DateTime key; null,
                // not an exception, when there are no sessions.
                return IntersectingSessions.Count > 0 ? IntersectingSessions.Last().Value : null;
            }
        }

        /// <summary>
        /// The array of values to serialize for this version is built here. Therefore a previous
        /// version can read these same values.
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // The order of this array must match the read order in LoadFromBinaryReader. Each
                // collection is a count followed by its entries, so moving or inserting one item
                // here without the same change there misaligns every later read.
                object[] firstArray = {
                    Day,                            //DateTime
                    SleepZoneOffset, 
                    TimeZoneOffset, 
                    IntersectingSessions.Count
                };
                // Each dictionary contributes its Count, then key/value pairs: two statistics give
                // 2, (byte)k1, v1, (byte)k2, v2. DayEvents adds a per-type event count before its
                // items. Every collection is dereferenced here, so none may be null when this
                // runs.
                var result = firstArray.Concat(IntersectingSessions.SelectMany(kvp => new object[]{kvp.Key,kvp.Value}))
                    .Concat(new object[]{
                            ConnectTimeDuration,
                            BlowerTimeDuration,
                            ConnectTimePOU.Count
                    }).Concat(ConnectTimePOU.Cast<object>())
                    .Concat(new object[]{
                            BlowerTimePOU.Count
                    }).Concat(BlowerTimePOU.Cast<object>()).Concat(new object[]{
                            DayStatistics.Count,
                    }).Concat(DayStatistics.SelectMany(kvp => new object[]{(Byte)kvp.Key,kvp.Value })).Concat(new object[]{
                             DaySettings.Count
                    }).Concat(DaySettings.SelectMany(kvp => new object[]{(Byte)kvp.Key, kvp.Value })).Concat(new object[]{
                             DayEvents.Count
                    }).Concat(DayEvents.SelectMany(kvp => new object[]{(Byte)kvp.Key,kvp.Value.Count}.Concat(kvp.Value.Cast<object>()))
                            ).Concat(new object[]{
                            DayHistograms.Count
                    }).Concat(DayHistograms.SelectMany(
                            outterKvp => {
                                // One histogram type becomes its type byte, its pressure count,
                                // then per pressure the key, item count and items. E.g. one type
                                // with pressures 8 and 10 holding 2 and 1 items gives type, 2, 8,
                                // 2, a, b, 10, 1, c.
                                object[] values = { (Byte)outterKvp.Key, outterKvp.Value.Count };
                                return values.Concat(outterKvp.Value.SelectMany(
                                    innerKvp => new object[] { innerKvp.Key, innerKvp.Value.Count}
                                    .Concat(innerKvp.Value))
                                ); // concat total count of histogram
                            }
                        )).Concat(new object[]{
                            EventsAtOximetryLevelHistogram.Count
                    }).Concat(EventsAtOximetryLevelHistogram.SelectMany(
                            outterKvp => {
                                // Same nested layout as DayHistograms, with oxygen saturation
                                // levels as the integer keys.
                                object[] values = { (Byte)outterKvp.Key, outterKvp.Value.Count };
                                return values.Concat(outterKvp.Value.SelectMany(
                                    innerKvp => new object[] { innerKvp.Key, innerKvp.Value.Count}
                                    .Concat(innerKvp.Value))
                                ); // concat total count of histogram
                            }
                        )).Concat(new object[]{
                            Suspect
                    }).Concat(new object[]{
                            PeriodicChannels.Count
                    }).Concat(PeriodicChannels.Cast<object>());
                // Materializes the lazy Concat chain, so the collections are enumerated only at
                // this point.
                return result.ToArray();
            }
        }

        /// <summary>
        /// This conversion method will be called in the SummarizedDay class when it requested a version
        /// of the object that is not the current one.
        /// </summary>
        protected override void ConvertFromPreviousVersion()
        {
            // Reads the previousVersion field filled through the PreviousVersion getter; nothing
            // here reads the binary stream.
            IntersectingSessions = previousVersion.IntersectingSessions;
            DayStatistics = previousVersion.DayStatistics;
            DaySettings = previousVersion.DaySettings;
            DayEvents = previousVersion.DayEvents;
            ConnectTimePOU = previousVersion.ConnectTimePOU;
            BlowerTimePOU = previousVersion.BlowerTimePOU;
            DayHistograms = previousVersion.DayHistograms;
            EventsAtOximetryLevelHistogram = previousVersion.EventsAtOximetryLevelHistogram;
            SleepZoneOffset = previousVersion.SleepZoneOffset;
            // The explicit cast converts whatever type V5 uses for TimeZoneOffset into this
            // class's float.
            TimeZoneOffset = (float)previousVersion.TimeZoneOffset;
            Day = previousVersion.Day;
            ConnectTimeDuration = previousVersion.ConnectTimeDuration;
            BlowerTimeDuration = previousVersion.BlowerTimeDuration;
            Suspect = previousVersion.Suspect;
            // Periodic channels start empty after conversion, since no V5 member is read for them;
            // InteractionID is also left at its current value.
            PeriodicChannels = new List<RelativeTimePeriodicChannel>();
        }
        #region BinaryMappedObject Implementation
        /// <summary>
        /// This method reads the binary data and populates the object, it is assumed that the caller has
        /// already opened a file / memory stream and obtained a BinaryReader object.
        /// </summary>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Day is read as a 32-bit value and converted with CtimeStructureToDateTime. The
            // remaining reads follow the order in which ValuesToSerialize lists the members.
            Day = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
            SleepZoneOffset = readerToReadContentsFrom.ReadTimeSpan();
            TimeZoneOffset = readerToReadContentsFrom.ReadSingle();            
            // The loaders below add into the collections made by the default constructor, so
            // loading twice into one object throws on the first repeated dictionary or SortedList
            // key.
            LoadIntersectingSessionsFromBinaryReader(readerToReadContentsFrom);
            ConnectTimeDuration = readerToReadContentsFrom.ReadSingle();
            BlowerTimeDuration = readerToReadContentsFrom.ReadSingle();
            // Connect comes before blower here and in ValuesToSerialize; the helper returns a new
            // list, which replaces the constructor's empty one.
            ConnectTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);
            BlowerTimePOU = LoadPOUTimeDurationsFromBinaryReader(readerToReadContentsFrom);
            LoadDayStatisticsFromBinaryReader(readerToReadContentsFrom);
            LoadDaySettingsFromBinaryReader(readerToReadContentsFrom);
            LoadDayEventsFromBinaryReader(readerToReadContentsFrom);
            LoadDayHistogramsFromBinaryReader(readerToReadContentsFrom);
            LoadOximetryHistogramsFromBinaryReader(readerToReadContentsFrom);
            // Suspect sits between the oximetry histograms and the periodic channels; its place
            // must match ValuesToSerialize.
            Suspect = readerToReadContentsFrom.ReadBoolean();
            LoadPeriodicChannels(readerToReadContentsFrom);
        }

        /// <summary>
        /// Helper that reads POU time durations from a binary reader
        /// </summary>
        /// <param name="readerToReadContentsFrom"></param>
        /// <returns>list of pou time durations</returns>
        private static List<AbsoluteTimeDuration> LoadPOUTimeDurationsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Returns a new list rather than filling a field, so the same helper serves both POU
            // lists. A count of zero or less yields an empty list.
            int numElements = readerToReadContentsFrom.ReadInt32();

            List<AbsoluteTimeDuration> result = new List<AbsoluteTimeDuration>();
            for (int i = 0; i < numElements; i++)
            {
                result.Add(readerToReadContentsFrom.ReadBinaryMappedObject<AbsoluteTimeDuration>());
            }
            return result;
        }

        /// <summary>
        /// Helper that reads events that happened in this day from a reader
        /// </summary>
        private void LoadDayEventsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Each entry is a type byte, an Int32 event count and that many RelativeTimeData
            // objects; a repeated type byte makes Dictionary.Add throw.
            int numEvents = readerToReadContentsFrom.ReadInt32();
            for (int count = 0; count < numEvents; count++)
            {
                SessionEvents type = (SessionEvents)readerToReadContentsFrom.ReadByte();
                int eventCount = readerToReadContentsFrom.ReadInt32();
                List<RelativeTimeData> eventList = new List<RelativeTimeData>();
                for (int j = 0; j < eventCount; j++)
                {
                    eventList.Add(readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimeData>());
                }
                DayEvents.Add(type, eventList);
            }
        }

        /// <summary>
        /// Helper that reads the resulting Histograms from a reader
        /// </summary>
        private void LoadDayHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Three-level read: a type count, then per type a byte and a pressure count, then per
            // pressure its Int32 key, an item count and the items.
            int numHistogramTypes = readerToReadContentsFrom.ReadInt32();
            for (int countEvent = 0; countEvent < numHistogramTypes; countEvent++)
            {
                HistogramCounterAtMeasuredValue type = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int numPressures = readerToReadContentsFrom.ReadInt32();
                SortedList<int, List<HistogramCounterAtPressureData>> histogramPerType = new SortedList<int, List<HistogramCounterAtPressureData>>();
                for (int i = 0; i < numPressures; i++)
                {
                    int pressure = readerToReadContentsFrom.ReadInt32();
                    int eventCounts = readerToReadContentsFrom.ReadInt32();
                    List<HistogramCounterAtPressureData> histogramPerPressure = new List<HistogramCounterAtPressureData>();
                    for (int j = 0; j < eventCounts; j++)
                    {
                        histogramPerPressure.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCounterAtPressureData>());
                    }
                    // SortedList.Add throws on a repeated pressure key within one type, and keeps
                    // the pressures in ascending order whatever order they were read in.
                    histogramPerType.Add(pressure, histogramPerPressure);
                }
                DayHistograms.Add(type, histogramPerType);
            }
        }

        /// <summary>
        /// Helper that reads settings of this day from a reader
        /// </summary>
        private void LoadDaySettingsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Each setting is a type byte followed by a single-precision value, matching the pairs
            // written by ValuesToSerialize.
            int numSettingElements = readerToReadContentsFrom.ReadInt32();
            for (int j = 0; j < numSettingElements; j++)
            {
                Settings setting = (Settings)readerToReadContentsFrom.ReadByte();
                float settingValue = readerToReadContentsFrom.ReadSingle();
                DaySettings.Add(setting, settingValue);
            }
        }

        /// <summary>
        /// Helper that reads statistics of this day from a reader
        /// </summary>
        private void LoadDayStatisticsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Each statistic is a type byte followed by a single-precision value; statistics are
            // read before settings, as they are written.
            int numElements = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < numElements; i++)
            {
                Statistics statistic = (Statistics)readerToReadContentsFrom.ReadByte();
                float statisticValue = readerToReadContentsFrom.ReadSingle();
                DayStatistics.Add(statistic, statisticValue);
            }
        }

        /// <summary>
        /// Helper that reads the sessions intersecting from a reader
        /// </summary>
        private void LoadIntersectingSessionsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Each key is read with ReadDateTime, unlike Day, which is read as a UInt32 and
            // converted.
            int numberOfSessions = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < numberOfSessions; i++)
            {
                DateTime key = readerToReadContentsFrom.ReadDateTime();
                DaySessionInfo value = readerToReadContentsFrom.ReadBinaryMappedObject<DaySessionInfo>();

                // SortedList.Add places each session by key, so the list ends up ascending even if
                // the stream is not.
                IntersectingSessions.Add(key, value);
            }
        }

        /// <summary>
        /// Helper that reads the oximetry events histograms from a reader
        /// </summary>
        private void LoadOximetryHistogramsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Same three-level layout as the pressure histograms, with oxygen saturation levels as
            // the integer keys.
            int numHistogramTypes = readerToReadContentsFrom.ReadInt32();
            for (int countEvent = 0; countEvent < numHistogramTypes; countEvent++)
            {
                HistogramCounterAtMeasuredValue type = (HistogramCounterAtMeasuredValue)readerToReadContentsFrom.ReadByte();
                int numOximetryLevels = readerToReadContentsFrom.ReadInt32();
                SortedList<int, List<HistogramCountersAtOxygenSaturationData>> histogramPerType = new SortedList<int, List<HistogramCountersAtOxygenSaturationData>>();
                for (int i = 0; i < numOximetryLevels; i++)
                {
                    int oximetryLevel = readerToReadContentsFrom.ReadInt32();
                    int eventCounts = readerToReadContentsFrom.ReadInt32();
                    List<HistogramCountersAtOxygenSaturationData> histogramPerOximetryLevel = new List<HistogramCountersAtOxygenSaturationData>();
                    for (int j = 0; j < eventCounts; j++)
                    {
                        histogramPerOximetryLevel.Add(readerToReadContentsFrom.ReadBinaryMappedObject<HistogramCountersAtOxygenSaturationData>());
                    }
                    histogramPerType.Add(oximetryLevel, histogramPerOximetryLevel);
                }
                // A repeated histogram type byte makes Dictionary.Add throw here.
                EventsAtOximetryLevelHistogram.Add(type, histogramPerType);
            }
        }
        #endregion

        /// <summary>
        /// Helper that reads the list of periodic channels for the day
        /// </summary>
        private void LoadPeriodicChannels(BinaryReader readerToReadContentsFrom)
        {
            // Appends to PeriodicChannels, which the default constructor set to an empty list, so
            // any channels already present are kept ahead of the loaded ones.
            int periodicChannelCount = readerToReadContentsFrom.ReadInt32();
            for (int count = 0; count < periodicChannelCount; count++)
            {
                RelativeTimePeriodicChannel periodicChannel = readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimePeriodicChannel>();
                PeriodicChannels.Add(periodicChannel);
            }
        }

        #region IXmlDebug Implementation
        /// <summary>
        /// Builds a debug tree under a SummarizedDay element. Values use ToString with the current
        /// culture, so decimal separators and date formats vary with the machine's settings.
        /// </summary>
        public System.Xml.XmlNode ToXml(XmlDocument document)
        {
            // create the root tag
            XmlElement root = document.CreateElement("SummarizedDay");
            XmlElement attrElement = document.CreateElement("Attributes");
            BinaryMappedObject.AddChildNode(document, attrElement, "Date", "Value", Day.ToString());
            // Written in hours, e.g. a 90-minute offset appears as 1.5.
            BinaryMappedObject.AddChildNode(document, attrElement, "SleepZoneOffset", "Value", SleepZoneOffset.TotalHours.ToString());
            BinaryMappedObject.AddChildNode(document, attrElement, "TimeZoneOffset", "Value", TimeZoneOffset.ToString());
            BinaryMappedObject.AddChildNode(document, attrElement, "ConnectTimeDuration", "Value", ConnectTimeDuration.ToString());
            BinaryMappedObject.AddChildNode(document, attrElement, "BlowerTimeDuration", "Value", BlowerTimeDuration.ToString());
            // These three use the LastOfDay properties, so a day with no sessions shows STANDBY
            // and None.
            BinaryMappedObject.AddChildNode(document, attrElement, "LastOfDayTherapyMode", "Value", LastOfDayTherapyMode.ToString());
            BinaryMappedObject.AddChildNode(document, attrElement, "LastOfDayModeVariant", "Value", LastOfDayModeVariant.ToString());
            BinaryMappedObject.AddChildNode(document, attrElement, "LastOfDayDataSource", "Value", LastOfDayDeviceDataSource.ToString());
            BinaryMappedObject.AddChildNode(document, attrElement, "Suspect", "Value", Suspect.ToString());
            root.AppendChild(attrElement);

            XmlElement intersectingSessionElement = document.CreateElement("SessionsIntersectingDay");
            root.AppendChild(intersectingSessionElement);
            // Iterates keys in ascending order; each value is fetched again with TryGetValue and
            // rendered by its own ToXml.
            foreach (DateTime intersectDateTime in IntersectingSessions.Keys)
            {
                XmlElement interSessionElem = document.CreateElement("IntersectingSession");
                interSessionElem.SetAttribute("IntersectingSessionDate", intersectDateTime.ToString());
                intersectingSessionElement.AppendChild(interSessionElem);
                DaySessionInfo dsi = null;
                IntersectingSessions.TryGetValue(intersectDateTime, out dsi);
                interSessionElem.AppendChild(dsi.ToXml(document));
            }
            XmlElement daystatisticsfElement = document.CreateElement("DayStatistics");
            // This and the following sections are appended even when their collection is null;
            // then only the Count attribute and the children are left out.
            if (DayStatistics != null)
            {
                daystatisticsfElement.SetAttribute("Count", DayStatistics.Count.ToString());
                foreach (KeyValuePair<Statistics, float> kp in DayStatistics)
                {
                    XmlElement statisticElem = document.CreateElement("Statistic");
                    statisticElem.SetAttribute("Type", kp.Key.ToString());
                    statisticElem.SetAttribute("Value", kp.Value.ToString());
                    daystatisticsfElement.AppendChild(statisticElem);
                }
            }
            root.AppendChild(daystatisticsfElement);

            XmlElement daySettingsElement = document.CreateElement("DaySettings");
            if (DaySettings != null)
            {
                daySettingsElement.SetAttribute("Count", DaySettings.Count.ToString());
                foreach (KeyValuePair<Settings, float> kp in DaySettings)
                {
                    XmlElement settingElem = document.CreateElement("Setting");
                    settingElem.SetAttribute("Type", kp.Key.ToString());
                    settingElem.SetAttribute("Value", kp.Value.ToString());
                    daySettingsElement.AppendChild(settingElem);
                }
            }
            root.AppendChild(daySettingsElement);

            XmlElement connTimeElement = document.CreateElement("ConnectTimePOU");
            if (ConnectTimePOU != null)
            {
                connTimeElement.SetAttribute("Count", ConnectTimePOU.Count.ToString());
                foreach (AbsoluteTimeDuration pou in ConnectTimePOU)
                {
                    XmlElement pouElem = document.CreateElement("AbsoluteTimeDuration");
                    pouElem.SetAttribute("AbsoluteDateTime", pou.AbsoluteDateTime.ToString());
                    pouElem.SetAttribute("Duration", pou.Duration.ToString());
                    connTimeElement.AppendChild(pouElem);
                }
            }
            root.AppendChild(connTimeElement);

            XmlElement blowerTimeElement = document.CreateElement("BlowerTimePOU");
            if (BlowerTimePOU != null)
            {
                blowerTimeElement.SetAttribute("Count", BlowerTimePOU.Count.ToString());
                foreach (AbsoluteTimeDuration pou in BlowerTimePOU)
                {
                    XmlElement pouElem = document.CreateElement("AbsoluteTimeDuration");
                    pouElem.SetAttribute("AbsoluteDateTime", pou.AbsoluteDateTime.ToString());
                    pouElem.SetAttribute("Duration", pou.Duration.ToString());
                    blowerTimeElement.AppendChild(pouElem);
                }
            }
            root.AppendChild(blowerTimeElement);


            XmlElement dayEventElem = document.CreateElement("DayEvents");
            if (DayEvents != null)
            {
                dayEventElem.SetAttribute("Count", DayEvents.Count.ToString());
                foreach (KeyValuePair<SessionEvents, List<RelativeTimeData>> kp in DayEvents)
                {
                    XmlElement eventElem = document.CreateElement("Event");
                    eventElem.SetAttribute("Type", kp.Key.ToString());
                    // A null event list still yields an Event element with its Type attribute but
                    // no children.
                    if (kp.Value != null)
                    {
                        foreach (RelativeTimeData dayEvent in kp.Value)
                        {
                            eventElem.AppendChild(dayEvent.ToXml(document));
                        }
                    }
                    dayEventElem.AppendChild(eventElem);
                }
            }
            root.AppendChild(dayEventElem);

            // The following part is newly added as Histogram bar chart for codes of APP-385
            XmlElement histogramElem = document.CreateElement("EventsAtPressureHistogram");
            if (DayHistograms != null)
            {
                histogramElem.SetAttribute("Count", DayHistograms.Count.ToString());
                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCounterAtPressureData>>> kp in DayHistograms)
                {
                    XmlElement histCounterElem = document.CreateElement("HistogramCounter");
                    histCounterElem.SetAttribute("Type", kp.Key.ToString());
                    // A null pressure map still yields a HistogramCounter element with only its
                    // Type attribute.
                    if (kp.Value != null)
                    {
                        foreach (KeyValuePair<int, List<HistogramCounterAtPressureData>> innerKp in kp.Value)
                        {
                            XmlElement pressureElem = document.CreateElement("Pressure");
                            pressureElem.SetAttribute("value", innerKp.Key.ToString());
                            if (innerKp.Value != null)
                            {
                                // Pressures come out in ascending order because the inner
                                // collection is a SortedList.
                                foreach (HistogramCounterAtPressureData hData in innerKp.Value)
                                {
                                    pressureElem.AppendChild(hData.ToXml(document));
                                }
                            }
                            histCounterElem.AppendChild(pressureElem);
                        }
                    }
                    histogramElem.AppendChild(histCounterElem);
                }
            }
            root.AppendChild(histogramElem);

            //Added for oximetry APP-763
            XmlElement oximetryEventElem = document.CreateElement("OximetryEventsAtPressureHistogram");
            if (EventsAtOximetryLevelHistogram != null)
            {
                oximetryEventElem.SetAttribute("Count", EventsAtOximetryLevelHistogram.Count.ToString());
                foreach (KeyValuePair<HistogramCounterAtMeasuredValue, SortedList<int, List<HistogramCountersAtOxygenSaturationData>>> kp in EventsAtOximetryLevelHistogram)
                {
                    XmlElement histCounterElem = document.CreateElement("HistogramCounter");
                    histCounterElem.SetAttribute("Type", kp.Key.ToString());
                    if (kp.Value != null)
                    {
                        foreach (KeyValuePair<int, List<HistogramCountersAtOxygenSaturationData>> innerKp in kp.Value)
                        {
                        XmlElement o2SaturationElem = document.CreateElement("O2Saturation");
                        o2SaturationElem.SetAttribute("value", innerKp.Key.ToString());

                        // A null item list leaves an O2Saturation element with only its value
                        // attribute.
                        if (innerKp.Value != null)
                        {
                            foreach (HistogramCountersAtOxygenSaturationData hData in innerKp.Value)
                            {
                                o2SaturationElem.AppendChild(hData.ToXml(document));
                            }
                        }
                        histCounterElem.AppendChild(o2SaturationElem);
                        }
                    }
                    oximetryEventElem.AppendChild(histCounterElem);
                }
            }
            root.AppendChild(oximetryEventElem);

            // If we have any periodic channel data, serialize it
            if (PeriodicChannels != null && PeriodicChannels.Count > 0)
            {
                XmlElement periodicChannelsParent = document.CreateElement("PeriodicChannels");
                root.AppendChild(periodicChannelsParent);
                foreach (RelativeTimePeriodicChannel channel in PeriodicChannels)
                {
                    XmlElement periodicChannelElem = document.CreateElement("PeriodicChannel");
                    periodicChannelsParent.AppendChild(periodicChannelElem);
                    // Each channel gets its own PeriodicChannel wrapper holding the channel's own
                    // XML.
                    periodicChannelElem.AppendChild(channel.ToXml(document));
                }
            }

            return root;
        }

        #endregion
    }
}
