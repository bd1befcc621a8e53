/*
 * Each test fills an object of an older versioned type (V3, V4 or V5), reads it back through
 * Samples.Reread as the current type, and checks the result. Fields both layouts share come back
 * unchanged, and fields the old layout lacks get fixed defaults. A V3 session info gets an empty
 * prescription, an empty model number and UndefinedOrUnknown. Older counters and data spans
 * without a variant get None. Where an old layout has a TherapyModeVariant, it becomes the
 * TherapyModeVariantFlags member of the same meaning. The day tests share FillDay and
 * AssertDayCarriedOver, so every day version is filled and checked in the same way.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using V3 = Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;
using V4 = Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;
using V5 = Zentevik.Obtedex.TherapyDataContainers.PSTD.V5;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    /// <summary>
    /// Each older layout is written as it was and read back as the current type.
    /// </summary>
    public class UpgradeTests
    {
        /// <summary>
        /// Prescription shared by the V4 and V5 tests; the checks read its Cpap entry back as the
        /// string "9".
        /// </summary>
        private static readonly Dictionary<string, string> Rx = new Dictionary<string, string> { { "Cpap", "9" } };

        [Fact]
        public void V3SessionInfoGetsAnEmptyPrescriptionAndModelAndAnUnknownVariant()
        {
            // The V3 constructor takes no prescription, model number or variant, so those are the
            // three fields whose defaults are checked below.
            var old = new V3.SessionInfoV3(TransportTypes.Unknown, TherapyModes.Other, DeviceDataSource.Unspecified, "SN3", Samples.Start, TimeSpan.FromMinutes(61), 3, true) { HasWaveForm = true };
            old.ChannelTypes.Add(PeriodicChannelTypes.OxygenFlow);

            SessionInfo read = Samples.Reread<SessionInfo>(old);

            // The read object reports Version 6, not the layout it was written with.
            Assert.Equal(6, read.Version);
            Assert.Equal(("SN3", 3u, TherapyModes.Other, DeviceDataSource.Unspecified, TransportTypes.Unknown),
                (read.DeviceSerialNumber, read.SessionID, read.TherapyMode, read.DataSource, read.Transport));
            Assert.Equal((Samples.Start, TimeSpan.FromMinutes(61), true, true), (read.StartTime, read.Duration, read.HasDetailData, read.HasWaveForm));
            Assert.Equal(new[] { PeriodicChannelTypes.OxygenFlow }, read.ChannelTypes);
            Assert.Empty(read.Prescription);
            // The missing model number becomes string.Empty, not null.
            Assert.Equal(string.Empty, read.DeviceModelNumber);
            Assert.Equal(TherapyModeVariantFlags.UndefinedOrUnknown, read.ModeVariant);
        }

        [Fact]
        public void V4SessionInfoKeepsPrescriptionAndModelAndGetsAnUnknownVariant()
        {
            // V4 already carries a prescription and a model number, so only the variant still
            // needs a default.
            var old = new V4.SessionInfoV4(TransportTypes.Unknown, TherapyModes.Other, DeviceDataSource.Unknown, "SN4", Samples.Start, TimeSpan.FromMinutes(62), 4, false, Rx, "M4");

            SessionInfo read = Samples.Reread<SessionInfo>(old);

            Assert.Equal(("SN4", "M4", "9", TimeSpan.FromMinutes(62)), (read.DeviceSerialNumber, read.DeviceModelNumber, read.Prescription["Cpap"], read.Duration));
            Assert.Equal(TherapyModeVariantFlags.UndefinedOrUnknown, read.ModeVariant);
        }

        /// <summary>
        /// NotPresent maps to UndefinedOrUnknown, the same flag that V3 and V4 session infos get
        /// when they hold no variant at all.
        /// </summary>
        [Theory]
        [InlineData(TherapyModeVariant.None, TherapyModeVariantFlags.None)]
        [InlineData(TherapyModeVariant.StandAloneCPAP, TherapyModeVariantFlags.StandAloneCPAP)]
        [InlineData(TherapyModeVariant.BipapWithVAutoSet, TherapyModeVariantFlags.BipapWithVAutoSetModeFlag)]
        [InlineData(TherapyModeVariant.NotPresent, TherapyModeVariantFlags.UndefinedOrUnknown)]
        public void V5SessionInfoVariantBecomesTheFlagOfTheSameMeaning(TherapyModeVariant variant, TherapyModeVariantFlags expected)
        {
            var old = new V5.SessionInfoV5(TransportTypes.Unknown, TherapyModes.BiLevel, DeviceDataSource.Unknown, "SN5", Samples.Start, TimeSpan.FromMinutes(63), 5, true, Rx, "M5", variant);

            SessionInfo read = Samples.Reread<SessionInfo>(old);

            Assert.Equal(("SN5", "M5", "9", TherapyModes.BiLevel), (read.DeviceSerialNumber, read.DeviceModelNumber, read.Prescription["Cpap"], read.TherapyMode));
            Assert.Equal(expected, read.ModeVariant);
            // The current constructor maps the old enum in the same way when given it directly, so
            // constructing and reading agree; the zero duration does not change the variant.
            Assert.Equal(expected, new SessionInfo(TransportTypes.Unknown, TherapyModes.BiLevel, DeviceDataSource.Unknown, "SN5", Samples.Start, TimeSpan.Zero, 5, true, Rx, "M5", variant).ModeVariant);
        }

        /// <summary>
        /// Takes dynamic so that one filler serves the V3, V4 and V5 day types, which share these
        /// member names; if a name were missing on one type, the call would fail only at run time
        /// with a binder exception.
        /// </summary>
        private static void FillDay(dynamic day)
        {
            DateTime start = Samples.Start;
            // Of the three durations, the 20-minute one is the one AssertDayCarriedOver reads back
            // as SessionDurationInDay.
            day.IntersectingSessions.Add(start, new DaySessionInfo(TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(20), Samples.Info(start), start, TimeSpan.FromMinutes(30)));
            day.ConnectTimeDuration = 11f;
            day.BlowerTimeDuration = 12f;
            day.ConnectTimePOU.Add(new AbsoluteTimeDuration { AbsoluteDateTime = start, Duration = TimeSpan.FromMinutes(10) });
            day.BlowerTimePOU.Add(new AbsoluteTimeDuration { AbsoluteDateTime = start, Duration = TimeSpan.FromMinutes(9) });
            day.AddDayStatistic(Statistics.Index_RERA, 0.25f);
            day.AddDaySetting(Settings.Flex, 2f);
            // The sample event, counter and oxygen counter supply what the checks expect: one
            // event at 42 minutes, an IPAP count of 3 for the BiLevel counter, and a count of 4 at
            // the 90 oximetry level.
            day.DayEvents[SessionEvents.Flag_Snore] = Samples.Events();
            day.DayHistograms[HistogramCounterAtMeasuredValue.TimeAt] =
                new SortedList<int, List<HistogramCounterAtPressureData>> { { 8, new List<HistogramCounterAtPressureData> { Samples.Counter(TherapyModes.BiLevel) } } };
            day.EventsAtOximetryLevelHistogram[HistogramCounterAtMeasuredValue.Apneas] =
                new SortedList<int, List<HistogramCountersAtOxygenSaturationData>> { { 90, new List<HistogramCountersAtOxygenSaturationData> { Samples.OxygenCounter() } } };
        }

        /// <summary>
        /// Checks each value FillDay set, plus the constructor's day and offsets. V3 and V4 take
        /// the time zone offset as the double 2.5 and V5 takes a float, and both read back as 2.5f.
        /// PeriodicChannels stays empty because FillDay adds none.
        /// </summary>
        private static void AssertDayCarriedOver(SummarizedDay read)
        {
            Assert.Equal((Samples.Night, TimeSpan.FromHours(11), 2.5f), (read.Day, read.SleepZoneOffset, read.TimeZoneOffset));
            Assert.Equal((11f, 12f), (read.ConnectTimeDuration, read.BlowerTimeDuration));
            Assert.Equal(TimeSpan.FromMinutes(20), read.IntersectingSessions[Samples.Start].SessionDurationInDay);
            Assert.Equal(TimeSpan.FromMinutes(10), Assert.Single(read.ConnectTimePOU).Duration);
            Assert.Equal(TimeSpan.FromMinutes(9), Assert.Single(read.BlowerTimePOU).Duration);
            Assert.Equal(0.25f, read.DayStatistics[Statistics.Index_RERA]);
            Assert.Equal(2f, read.DaySettings[Settings.Flex]);
            Assert.Equal(TimeSpan.FromMinutes(42), Assert.Single(read.DayEvents[SessionEvents.Flag_Snore]).RelativeTime);
            Assert.Equal(3f, Assert.Single(read.DayHistograms[HistogramCounterAtMeasuredValue.TimeAt][8]).IpapCounterAtPressure);
            Assert.Equal(4f, Assert.Single(read.EventsAtOximetryLevelHistogram[HistogramCounterAtMeasuredValue.Apneas][90]).CounterAtOximetryLevel);
            Assert.Empty(read.PeriodicChannels);
        }

        /// <summary>
        /// Only DuplicateType.Suspect makes Suspect true; SuperSet, a different duplicate kind,
        /// reads back as false.
        /// </summary>
        [Theory]
        [InlineData(DuplicateType.Suspect, true)]
        [InlineData(DuplicateType.SuperSet, false)]
        public void V3SummarizedDayIsSuspectOnlyWhenItsDuplicateTypeIsSuspect(DuplicateType duplicateType, bool suspect)
        {
            var old = new V3.SummarizedDayV3(Samples.Night, TimeSpan.FromHours(11), 2.5) { DuplicateType = duplicateType };
            FillDay(old);

            SummarizedDay read = Samples.Reread<SummarizedDay>(old);

            AssertDayCarriedOver(read);
            Assert.Equal(suspect, read.Suspect);
        }

        [Fact]
        public void V4SummarizedDayIsCarriedOver()
        {
            var old = new V4.SummarizedDayV4(Samples.Night, TimeSpan.FromHours(11), 2.5) { DuplicateType = DuplicateType.Suspect };
            FillDay(old);

            SummarizedDay read = Samples.Reread<SummarizedDay>(old);

            AssertDayCarriedOver(read);
            Assert.True(read.Suspect);
        }

        [Fact]
        public void V5SummarizedDayIsCarriedOver()
        {
            // V5 holds a Suspect flag itself, so it is set directly instead of through a
            // DuplicateType.
            var old = new V5.SummarizedDayV5(Samples.Night, TimeSpan.FromHours(11), 2.5f) { Suspect = true };
            FillDay(old);

            SummarizedDay read = Samples.Reread<SummarizedDay>(old);

            AssertDayCarriedOver(read);
            Assert.True(read.Suspect);
        }

        [Fact]
        public void V3SummarizedSessionIsCarriedOverAndNotSuspect()
        {
            SummarizedSession full = Samples.FullSession(Samples.Start);
            // The V3 session shares the information and dictionaries of a current sample session.
            // After reading, the only field expected to differ from the sample is Suspect.
            var old = new V3.SummarizedSessionV3(full.Information)
            {
                SessionStatistics = full.SessionStatistics, SessionSettings = full.SessionSettings, SessionEvents = full.SessionEvents,
                MaxIpapPressurePeriodic = full.MaxIpapPressurePeriodic, MinIpapPressurePeriodic = full.MinIpapPressurePeriodic,
                EventsAtPressureHistogram = full.EventsAtPressureHistogram, EventsAtOximetryLevelHistogram = full.EventsAtOximetryLevelHistogram
            };
            // Set after old is built so that full stands for the expected read result in the XML
            // comparison below.
            full.Suspect = false;

            SummarizedSession read = Samples.Reread<SummarizedSession>(old);

            Assert.False(read.Suspect);
            // Comparing whole XML dumps checks every carried-over field at once, histograms and
            // periodic data included, without asserting each one.
            Assert.Equal(Samples.Xml(full).OuterXml, Samples.Xml(read).OuterXml);
        }

        [Fact]
        public void V3PatientSummaryKeepsItsDaysAndSessions()
        {
            // DSTExactStored is set on the old summary, but nothing about it is checked after the
            // read.
            var old = new V3.PatientSummarizedTherapyDataV3 { DSTExactStored = true };
            old.AddSummarizedDay(Samples.FullDay(Samples.Night));
            old.AddSummarizedSession(Samples.FullSession(Samples.Start));

            PatientSummarizedTherapyData read = Samples.Reread<PatientSummarizedTherapyData>(old);

            Assert.Equal(Samples.Night, Assert.Single(read.SummarizedDays).Key);
            Assert.Equal(Samples.Start, Assert.Single(read.SummarizedSessions).Key);
            Assert.Equal(2.5f, read.SummarizedSessions[Samples.Start].SessionStatistics[Statistics.Index_Apnea]);
            // InteractionID is never set on the V3 summary and reads back as null.
            Assert.Null(read.InteractionID);
        }

        [Fact]
        public void V3HistogramCounterGetsNoVariant()
        {
            var old = new V3.HistogramCounterAtPressureDataV3(7.5f) { IpapCounterAtPressure = 2f, EpapCounterAtPressure = 1f, TherapyMode = TherapyModes.BiLevel, DeviceDataSource = DeviceDataSource.Unknown };

            HistogramCounterAtPressureData read = Samples.Reread<HistogramCounterAtPressureData>(old);

            Assert.Equal((7.5f, 2f, 1f, TherapyModes.BiLevel, DeviceDataSource.Unknown),
                (read.Pressure, read.IpapCounterAtPressure, read.EpapCounterAtPressure, read.TherapyMode, read.DeviceDataSource));
            // A V3 counter without a variant gets None, unlike a V3 session info, which gets
            // UndefinedOrUnknown.
            Assert.Equal(TherapyModeVariantFlags.None, read.ModeVariant);
        }

        [Theory]
        [InlineData(TherapyModeVariant.BipapWithVAutoSet, TherapyModeVariantFlags.BipapWithVAutoSetModeFlag)]
        [InlineData(TherapyModeVariant.StandAloneCPAP, TherapyModeVariantFlags.StandAloneCPAP)]
        [InlineData(TherapyModeVariant.Undefined, TherapyModeVariantFlags.UndefinedOrUnknown)]
        public void V4HistogramCounterVariantBecomesTheFlagOfTheSameMeaning(TherapyModeVariant variant, TherapyModeVariantFlags expected)
        {
            // Only the CPAP count is set here and the mode is Other, so this case covers a counter
            // that is not BiLevel.
            var old = new V4.HistogramCounterAtPressureDataV4(6f) { CpapCounterAtPressure = 5f, TherapyMode = TherapyModes.Other, ModeVariant = variant };

            HistogramCounterAtPressureData read = Samples.Reread<HistogramCounterAtPressureData>(old);

            Assert.Equal((6f, 5f, TherapyModes.Other), (read.Pressure, read.CpapCounterAtPressure, read.TherapyMode));
            Assert.Equal(expected, read.ModeVariant);
        }

        [Fact]
        public void V3DataModeSourceSpanGetsNoVariant()
        {
            // Source, mode and the three-day span come back as given; the missing variant becomes
            // None, as it does for V3 counters.
            var old = new V3.DataModeSourceSpanV3(DeviceDataSource.Invalid, TherapyModes.Other, Samples.Night, Samples.Night.AddDays(3));

            DataModeSourceSpan read = Samples.Reread<DataModeSourceSpan>(old);

            Assert.Equal((DeviceDataSource.Invalid, TherapyModes.Other, Samples.Night, Samples.Night.AddDays(3)), (read.DeviceDataSource, read.TherapyMode, read.StartDate, read.EndDate));
            Assert.Equal(TherapyModeVariantFlags.None, read.ModeVariant);
        }

        [Theory]
        [InlineData(TherapyModeVariant.BipapWithVAutoSet, TherapyModeVariantFlags.BipapWithVAutoSetModeFlag)]
        [InlineData(TherapyModeVariant.StandAloneCPAP, TherapyModeVariantFlags.StandAloneCPAP)]
        public void V4DataModeSourceSpanVariantBecomesTheFlagOfTheSameMeaning(TherapyModeVariant variant, TherapyModeVariantFlags expected)
        {
            var old = new V4.DataModeSourceSpanV4(DeviceDataSource.Unknown, TherapyModes.BiLevel, Samples.Night, Samples.Night.AddDays(1), variant);

            DataModeSourceSpan read = Samples.Reread<DataModeSourceSpan>(old);

            Assert.Equal((TherapyModes.BiLevel, Samples.Night.AddDays(1)), (read.TherapyMode, read.EndDate));
            Assert.Equal(expected, read.ModeVariant);
        }
    }
}
