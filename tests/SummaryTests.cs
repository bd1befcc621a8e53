/*
 * Exercises PatientSummarizedTherapyData as a store of summarized days keyed by their day and
 * sessions keyed by their start time. Its start and end properties follow the entries it holds
 * through adds and removes, whatever order the entries arrive in. With nothing held, those
 * properties fall back to DateTime.MinValue and MaxValue. Adding under a key already held replaces
 * the entry instead of failing, and null input gives failure_bad_input in both the current
 * container and the V3 one.
 */
using System;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class SummaryTests
    {
        [Fact]
        public void DaysAndSessionsAreAddedRemovedAndBoundTheSummary()
        {
            var pstd = new PatientSummarizedTherapyData();
            // The later session and the later day are each added first, so the bounds checked
            // below cannot simply follow insertion order.
            SummarizedSession late = Samples.FullSession(Samples.Start.AddDays(1));
            Assert.Equal(PSTDOp_Status.success, pstd.AddSummarizedSession(late));
            Assert.Equal(PSTDOp_Status.success, pstd.AddSummarizedSession(Samples.FullSession(Samples.Start)));
            Assert.Equal(PSTDOp_Status.success, pstd.AddSummarizedDay(Samples.FullDay(Samples.Night.AddDays(1))));
            Assert.Equal(PSTDOp_Status.success, pstd.AddSummarizedDay(Samples.FullDay(Samples.Night)));

            Assert.Equal(Samples.Night, pstd.SummaryStartDay);
            Assert.Equal(Samples.Night.AddDays(1), pstd.SummaryEndDay);
            Assert.Equal(Samples.Start, pstd.SummaryStartSession);
            // The expected end adds 400 minutes to the later session's start, so the session bound
            // reaches past the last start instead of stopping at it.
            Assert.Equal(Samples.Start.AddDays(1).AddMinutes(400), pstd.SummaryEndSession);

            Assert.True(pstd.RemoveSummarizedDay(Samples.Night.AddDays(1)));
            Assert.True(pstd.RemoveSummarizedSession(Samples.Start.AddDays(1)));
            // A second removal of the same key returns false, so the result tells whether anything
            // was held under the key.
            Assert.False(pstd.RemoveSummarizedSession(Samples.Start.AddDays(1)));
            Assert.Equal(Samples.Night, pstd.SummaryEndDay);
            Assert.Equal(Samples.Start.AddMinutes(400), pstd.SummaryEndSession);
        }

        [Fact]
        public void AnEmptySummarySpansFromMinToMax()
        {
            var pstd = new PatientSummarizedTherapyData();

            // With nothing held, both spans are the widest possible range rather than
            // default(DateTime) at both ends.
            Assert.Equal((DateTime.MinValue, DateTime.MaxValue), (pstd.SummaryStartDay, pstd.SummaryEndDay));
            Assert.Equal((DateTime.MinValue, DateTime.MaxValue), (pstd.SummaryStartSession, pstd.SummaryEndSession));
            Assert.False(pstd.RemoveSummarizedDay(Samples.Night));
        }

        [Fact]
        public void ADayOrSessionUnderAKeyAlreadyHeldReplacesIt()
        {
            var pstd = new PatientSummarizedTherapyData();
            pstd.AddSummarizedDay(Samples.FullDay(Samples.Night));
            pstd.AddSummarizedSession(Samples.FullSession(Samples.Start));
            SummarizedDay newerDay = Samples.FullDay(Samples.Night);
            SummarizedSession newerSession = Samples.FullSession(Samples.Start);

            Assert.Equal(PSTDOp_Status.success, pstd.AddSummarizedDay(newerDay));
            Assert.Equal(PSTDOp_Status.success, pstd.AddSummarizedSession(newerSession));

            // Assert.Single shows the replacement still leaves one entry, and Assert.Same shows
            // that entry is the newer object.
            Assert.Same(newerDay, Assert.Single(pstd.SummarizedDays).Value);
            Assert.Same(newerSession, Assert.Single(pstd.SummarizedSessions).Value);
        }

        [Fact]
        public void NullIsBadInputAndAddsNothing()
        {
            var pstd = new PatientSummarizedTherapyData();
            var old = new PSTD.V3.PatientSummarizedTherapyDataV3();

            Assert.Equal(PSTDOp_Status.failure_bad_input, pstd.AddSummarizedDay(null));
            Assert.Equal(PSTDOp_Status.failure_bad_input, pstd.AddSummarizedSession(null));
            Assert.Equal(PSTDOp_Status.failure_bad_input, old.AddSummarizedDay(null));
            Assert.Equal(PSTDOp_Status.failure_bad_input, old.AddSummarizedSession(null));
            Assert.Empty(pstd.SummarizedDays);
            Assert.Empty(pstd.SummarizedSessions);
        }
    }
}
