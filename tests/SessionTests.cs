/*
 * Checks the three lookups of a summarized session, for events, settings and statistics, against a
 * sample session from the shared Samples helper. A key that is held returns true and hands back
 * the stored value. A key that is not held returns false and hands back null for events and -1 for
 * settings and statistics.
 */
using System.Collections.Generic;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class SessionTests
    {
        [Fact]
        public void EventsSettingsAndStatisticsAreLookedUp()
        {
            SummarizedSession session = Samples.FullSession(Samples.Start);

            Assert.True(session.GetSummarizedSessionEvent(SessionEvents.Flag_Apnea, out List<RelativeTimeData> events));
            // Assert.Same shows the out list is the instance stored in SessionEvents and not a
            // copy, so a change made through it changes the session.
            Assert.Same(session.SessionEvents[SessionEvents.Flag_Apnea], events);
            Assert.True(session.GetSummarizedSessionSetting(Settings.Epap, out float setting));
            Assert.Equal(6f, setting);
            Assert.True(session.GetSummarizedSessionStatistic(Statistics.Index_Apnea, out float statistic));
            Assert.Equal(2.5f, statistic);
        }

        [Fact]
        public void MissingEntriesGiveFalseAndNullOrMinusOne()
        {
            SummarizedSession session = Samples.FullSession(Samples.Start);

            Assert.False(session.GetSummarizedSessionEvent(SessionEvents.Flag_RERA, out List<RelativeTimeData> events));
            Assert.Null(events);
            Assert.False(session.GetSummarizedSessionSetting(Settings.Cpap, out float setting));
            Assert.Equal(-1f, setting);
            Assert.False(session.GetSummarizedSessionStatistic(Statistics.Index_RERA, out float statistic));
            Assert.Equal(-1f, statistic);
        }
    }
}
