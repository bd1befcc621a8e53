/*
 * Exercises SummarizedDay through its public members. The tests cover day statistics and settings,
 * the waveform and oxymetry queries over intersecting sessions, the current prescription, and the
 * last-of-day mode, source and variant. They also cover the rule for InteractionID and how
 * periodic channels are added or merged. Each test builds its own day and fills
 * IntersectingSessions directly, keyed by session start time.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class DayTests
    {
        /// <summary>
        /// Uses the session's own duration for both in-day spans and its own start time, as if the
        /// whole session fell inside the day.
        /// </summary>
        private static DaySessionInfo Intersecting(SessionInfo info)
        {
            return new DaySessionInfo(info.Duration, info.Duration, info, info.StartTime, info.Duration);
        }

        /// <summary>
        /// Starts from Samples.Info, then clears the waveform flag and replaces the channel list,
        /// dropping the BloodOxygen channel that Samples.Info adds, so each test sets exactly the
        /// channels it needs.
        /// </summary>
        private static SessionInfo Info(DateTime start, TherapyModes mode, string rx, params PeriodicChannelTypes[] channels)
        {
            SessionInfo info = Samples.Info(start, mode, rx);
            info.HasWaveForm = false;
            info.ChannelTypes = new List<PeriodicChannelTypes>(channels);
            return info;
        }

        [Fact]
        public void StatisticsAndSettingsAreSetReplacedAndLookedUp()
        {
            var day = new SummarizedDay(Samples.Night, TimeSpan.Zero, 0f);

            // Adding a statistic that is already present still returns true and replaces the
            // value, as the later lookup of 2 shows.
            Assert.True(day.AddDayStatistic(Statistics.Index_Apnea, 1f));
            Assert.True(day.AddDayStatistic(Statistics.Index_Apnea, 2f));
            Assert.True(day.AddDaySetting(Settings.Cpap, 9f));

            Assert.True(day.GetSummarizedDayStatistic(Statistics.Index_Apnea, out float statistic));
            Assert.Equal(2f, statistic);
            Assert.True(day.GetSummarizedDaySetting(Settings.Cpap, out float setting));
            Assert.Equal(9f, setting);
            // A missing key makes either lookup return false and set its out value to -1.
            Assert.False(day.GetSummarizedDayStatistic(Statistics.Index_RERA, out statistic));
            Assert.Equal(-1f, statistic);
            Assert.False(day.GetSummarizedDaySetting(Settings.Epap, out setting));
            Assert.Equal(-1f, setting);
        }

        [Fact]
        public void SessionsOfTheDayAnswerTheWaveformAndOxymetryQueries()
        {
            var day = new SummarizedDay(Samples.Night, TimeSpan.Zero, 0f);
            // A day with no sessions answers false to all three queries.
            Assert.False(day.HasWaveForm() || day.HasOxymetry() || day.HasNonOxymetryWaveform());

            // With HasWaveForm cleared, BloodOxygen and NotAssigned channels give oxymetry but
            // neither waveform answer.
            SessionInfo oxymetry = Info(Samples.Start, TherapyModes.Other, "10", PeriodicChannelTypes.BloodOxygen, PeriodicChannelTypes.NotAssigned);
            day.IntersectingSessions.Add(oxymetry.StartTime, Intersecting(oxymetry));
            Assert.True(day.HasOxymetry());
            Assert.False(day.HasWaveForm());
            Assert.False(day.HasNonOxymetryWaveform());

            // A second session with HasWaveForm set and an Unknown channel makes both waveform
            // queries true.
            SessionInfo flow = Info(Samples.Start.AddHours(1), TherapyModes.Other, "10", PeriodicChannelTypes.Unknown);
            flow.HasWaveForm = true;
            day.IntersectingSessions.Add(flow.StartTime, Intersecting(flow));
            Assert.True(day.HasWaveForm());
            Assert.True(day.HasNonOxymetryWaveform());
        }

        [Fact]
        public void TheCurrentPrescriptionIsTheLatestNonEmptyOne()
        {
            var day = new SummarizedDay(Samples.Night, TimeSpan.Zero, 0f);
            // With no sessions GetCurrentRx gives an empty collection.
            Assert.Empty(day.GetCurrentRx());

            // Sessions at 0, 1 and 2 hours carry prescriptions "10", "11" and none; the null makes
            // Samples.Info leave the dictionary empty, so the latest session is passed over and
            // "11" is returned.
            foreach (var (hours, rx) in new[] { (0, "10"), (1, "11"), (2, (string)null) })
            {
                SessionInfo info = Info(Samples.Start.AddHours(hours), TherapyModes.Other, rx);
                day.IntersectingSessions.Add(info.StartTime, Intersecting(info));
            }

            Assert.Equal("11", day.GetCurrentRx()["Ipap"]);
        }

        [Fact]
        public void LastOfDayComesFromTheLatestSessionOrDefaults()
        {
            var day = new SummarizedDay(Samples.Night, TimeSpan.Zero, 0f);
            // With no sessions the last-of-day values fall back to STANDBY, None and the empty
            // variant set.
            Assert.Equal((TherapyModes.STANDBY, DeviceDataSource.None, TherapyModeVariantFlags.None),
                (day.LastOfDayTherapyMode, day.LastOfDayDeviceDataSource, day.LastOfDayModeVariant));

            SessionInfo later = Info(Samples.Start.AddHours(3), TherapyModes.BiLevel, "10");
            SessionInfo earlier = Info(Samples.Start, TherapyModes.Other, "10");
            // The later session is added first, and its BiLevel mode is still the one reported, so
            // the choice follows start time and not insertion order.
            day.IntersectingSessions.Add(later.StartTime, Intersecting(later));
            day.IntersectingSessions.Add(earlier.StartTime, Intersecting(earlier));

            Assert.Equal((TherapyModes.BiLevel, DeviceDataSource.Unknown, TherapyModeVariantFlags.StandAloneCPAP),
                (day.LastOfDayTherapyMode, day.LastOfDayDeviceDataSource, day.LastOfDayModeVariant));
        }

        [Fact]
        public void InteractionIDOnlyGrows()
        {
            var day = new SummarizedDay();

            // A smaller value and null are both ignored; only a larger value replaces the stored
            // ID.
            day.InteractionID = 5;
            day.InteractionID = 3;
            Assert.Equal(5, day.InteractionID);
            day.InteractionID = null;
            Assert.Equal(5, day.InteractionID);
            day.InteractionID = 7;
            Assert.Equal(7, day.InteractionID);
        }

        [Fact]
        public void PeriodicChannelsAreAddedOrMergedIntoAMatchingOne()
        {
            var day = new SummarizedDay(Samples.Night, TimeSpan.Zero, 0f);
            Assert.False(day.HasPeriodicData());
            // Wavelet keys join the start in seconds and the session ID, so this one at minute 0
            // of session 1 is "0_1".
            RelativeTimePeriodicChannel first = Samples.Channel(1000, Samples.Wavelet(0, 1, 1f));

            Assert.True(day.AddPeriodicChannel(first));
            Assert.True(day.HasPeriodicData());
            // A channel with the same period is merged into first and returns true: its minute-5
            // wavelet is added, and its second "0_1" wavelet is refused, so first keeps the value
            // 1.
            Assert.True(day.AddPeriodicChannel(Samples.Channel(1000, Samples.Wavelet(5, 1, 2f), Samples.Wavelet(0, 1, 9f))));
            // A matching channel that brings no wavelets, or only ones already present, changes
            // nothing and returns false.
            Assert.False(day.AddPeriodicChannel(Samples.Channel(1000)));
            Assert.False(day.AddPeriodicChannel(Samples.Channel(1000, Samples.Wavelet(0, 1, 9f))));
            // A channel with another period finds no match and is appended, even though it holds
            // no wavelets.
            Assert.True(day.AddPeriodicChannel(Samples.Channel(2000)));

            Assert.Equal(2, day.PeriodicChannels.Count);
            // Merging changes the stored channel in place instead of replacing it.
            Assert.Same(first, day.PeriodicChannels[0]);
            Assert.Equal(2, first.Wavelets.Count);
            Assert.Equal(new[] { 1f }, first.Wavelets["0_1"].PeriodicData);
            Assert.Throws<ArgumentNullException>(() => day.AddPeriodicChannel(null));
        }
    }
}
