/*
 * Round-trips each of the four container kinds through the serializer and checks the failure
 * paths. Success cases compare chosen fields and also the whole XML dump of the original against
 * the copy read back. Failure cases corrupt the version byte, cut the buffer short, pass null or
 * pass a container that cannot be written. Each one checks the returned status and, where the
 * serializer logs, the text sent to standard error, which CapturedError collects. A last case
 * shows that times keep only whole seconds.
 */
using System;
using System.IO;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class SerializerTests
    {
        [Fact]
        public void PatientSummaryComesBackThroughTheSerializer()
        {
            var pstd = new PatientSummarizedTherapyData();
            // Two days and two sessions one day apart check that each map keeps every entry and
            // comes back in key order.
            pstd.AddSummarizedDay(Samples.FullDay(Samples.Night));
            pstd.AddSummarizedDay(Samples.FullDay(Samples.Night.AddDays(1)));
            pstd.AddSummarizedSession(Samples.FullSession(Samples.Start));
            pstd.AddSummarizedSession(Samples.FullSession(Samples.Start.AddDays(1)));

            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.Serialize(pstd, out ImEncoreBinarySerialized stored));
            // VersionedType records which container kind the bytes hold, so the matching
            // DeSerialize method can be chosen.
            Assert.Equal(EncoreBinarySerializedTypes.SerializedPatientSummarizedTherapyData, stored.VersionedType);
            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.DeSerializePSTD(stored, out PatientSummarizedTherapyData read));

            Assert.Equal(new[] { Samples.Start, Samples.Start.AddDays(1) }, read.SummarizedSessions.Keys);
            Assert.Equal(new[] { Samples.Night, Samples.Night.AddDays(1) }, read.SummarizedDays.Keys);
            Assert.Equal(2.5f, read.SummarizedSessions[Samples.Start].SessionStatistics[Statistics.Index_Apnea]);
            Assert.Equal(3f, read.SummarizedDays[Samples.Night].DayStatistics[Statistics.Index_Hypopnea]);
            // Equal XML dumps, both made under the invariant culture, show that no part of the
            // summary was lost or changed on the way.
            Assert.Equal(Samples.Xml(pstd).OuterXml, Samples.Xml(read).OuterXml);
        }

        [Fact]
        public void SummarizedDayComesBackThroughTheSerializer()
        {
            SummarizedDay day = Samples.FullDay(Samples.Night);

            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.Serialize(day, out ImEncoreBinarySerialized stored));
            Assert.Equal(EncoreBinarySerializedTypes.SerializedSummarizedDay, stored.VersionedType);
            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.DeSerializeDaySummarization(stored, out SummarizedDay read));

            Assert.Equal(Samples.Night, read.Day);
            Assert.True(read.Suspect);
            // 105 minutes is the second DaySessionInfo argument in FullDay, unlike the 100 before
            // it, so this shows the two values kept their places.
            Assert.Equal(TimeSpan.FromMinutes(105), read.IntersectingSessions[Samples.Start].SessionDurationInDay);
            Assert.Equal(TimeSpan.FromMinutes(99), read.BlowerTimePOU[0].Duration);
            Assert.Equal(3f, read.DayHistograms[HistogramCounterAtMeasuredValue.TimeAt][8][0].IpapCounterAtPressure);
            Assert.Equal(4f, read.EventsAtOximetryLevelHistogram[HistogramCounterAtMeasuredValue.Apneas][90][0].CounterAtOximetryLevel);
            // The nested Single calls require exactly one channel holding exactly one wavelet
            // before its samples are compared.
            Assert.Equal(new[] { 1.5f, 2.5f }, Assert.Single(Assert.Single(read.PeriodicChannels).Wavelets.Values).PeriodicData);
            Assert.Equal(Samples.Xml(day).OuterXml, Samples.Xml(read).OuterXml);
        }

        [Fact]
        public void SummarizedSessionComesBackThroughTheSerializer()
        {
            SummarizedSession session = Samples.FullSession(Samples.Start);

            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.Serialize(session, out ImEncoreBinarySerialized stored));
            Assert.Equal(EncoreBinarySerializedTypes.SerializedSummarizedSession, stored.VersionedType);
            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.DeSerializeSessionSummarization(stored, out SummarizedSession read));

            Assert.True(read.Suspect);
            Assert.Equal(Samples.Start, read.Information.StartTime);
            Assert.Equal(new[] { 14, 15 }, Assert.Single(read.MaxIpapPressurePeriodic).PeriodicData);
            Assert.Equal(1f, read.EventsAtPressureHistogram[HistogramCounterAtMeasuredValue.Apneas][8].EpapCounterAtPressure);
            Assert.Equal(Samples.Xml(session).OuterXml, Samples.Xml(read).OuterXml);
        }

        [Fact]
        public void HealthStatsComeBackThroughTheSerializerAndGiveTheAHI()
        {
            var stats = new HealthStats(Samples.Night);
            stats.AddStatistic(HealthNotificationStatistics.ApneaIndex, 2.04f);
            stats.AddStatistic(HealthNotificationStatistics.HypopneaIndex, 1.26f);
            stats.AddStatistic(HealthNotificationStatistics.SecondsOfLargeLeak, 60f);

            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.Serialize(stats, out ImEncoreBinarySerialized stored));
            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.DeSerializeHealthStats(stored, out HealthStats read));

            Assert.Equal(Samples.Night, read.Date);
            Assert.Equal(60f, read.GetStatistic(HealthNotificationStatistics.SecondsOfLargeLeak));
            // 2.04 plus 1.26 gives 3.3, compared to five decimal places because float sums are not
            // exact; the leak seconds are not part of it.
            Assert.Equal(3.3f, read.getAHI(), 5);
        }

        [Fact]
        public void AHISkipsMissingAndNegativeIndicesAndIsMinusOneWhenNoneIsThere()
        {
            var stats = new HealthStats(Samples.Night);
            // Without statistics both getAHI and GetStatistic give -1.
            Assert.Equal(-1f, stats.getAHI());
            Assert.Equal(-1f, stats.GetStatistic(HealthNotificationStatistics.ApneaIndex));

            stats.AddStatistic(HealthNotificationStatistics.ClearAirwayApneaIndex, 0.5f);
            stats.AddStatistic(HealthNotificationStatistics.ObstructedAirwayApneaIndex, -3f);
            stats.AddStatistic(HealthNotificationStatistics.HypopneaIndex, 1f);
            // 0.5 plus 1 is 1.5: the -3 obstructed index is skipped, not subtracted.
            Assert.Equal(1.5f, stats.getAHI(), 5);

            // Adding HypopneaIndex again replaces 1 with 2, so the sum is 2.5 and not 3.5.
            stats.AddStatistic(HealthNotificationStatistics.HypopneaIndex, 2f);
            Assert.Equal(2.5f, stats.getAHI(), 5);
        }

        [Fact]
        public void NullContainersAreBadInputData()
        {
            // Each Serialize overload answers a null container with Failure_BadInputData and
            // leaves the out value null.
            Assert.Equal(EncoreBinarySerializationStatus.Failure_BadInputData, EncoreBinarySerializer.Serialize((PatientSummarizedTherapyData)null, out ImEncoreBinarySerialized stored));
            Assert.Null(stored);
            Assert.Equal(EncoreBinarySerializationStatus.Failure_BadInputData, EncoreBinarySerializer.Serialize((SummarizedDay)null, out _));
            Assert.Equal(EncoreBinarySerializationStatus.Failure_BadInputData, EncoreBinarySerializer.Serialize((SummarizedSession)null, out _));
            Assert.Equal(EncoreBinarySerializationStatus.Failure_BadInputData, EncoreBinarySerializer.Serialize((HealthStats)null, out _));
        }

        [Theory]
        [InlineData(4)] // newer than HealthStats' layout V3
        [InlineData(2)] // older than any layout it can upgrade
        public void AnUnreadableVersionByteFailsAndIsLogged(byte version)
        {
            EncoreBinarySerializer.Serialize(new HealthStats(Samples.Night), out ImEncoreBinarySerialized stored);
            // Overwriting the first byte changes the stored layout version, so the deserializer
            // fails and logs from its DeSerialize step.
            stored.SerializedData[0] = version;

            string log = CapturedError(() =>
                Assert.Equal(EncoreBinarySerializationStatus.Failure_Deserializing, EncoreBinarySerializer.DeSerializeHealthStats(stored, out HealthStats read)));

            Assert.Contains("EncoreBinarySerializer:DeSerialize", log);
        }

        [Fact]
        public void ATruncatedBufferFailsWithANullResultAndIsLogged()
        {
            var pstd = new PatientSummarizedTherapyData();
            pstd.AddSummarizedSession(Samples.FullSession(Samples.Start));
            EncoreBinarySerializer.Serialize(pstd, out ImEncoreBinarySerialized stored);
            // Dropping the last three bytes makes reading run out of data, and the logged text
            // names EndOfStreamException.
            stored.SerializedData = stored.SerializedData[..^3];
            PatientSummarizedTherapyData read = new PatientSummarizedTherapyData();

            string log = CapturedError(() =>
                Assert.Equal(EncoreBinarySerializationStatus.Failure_Deserializing, EncoreBinarySerializer.DeSerializePSTD(stored, out read)));

            // On failure the out value is null, not a partly read summary.
            Assert.Null(read);
            Assert.Contains("EndOfStreamException", log);
        }

        [Fact]
        public void AContainerThatCannotBeWrittenFailsSerializing()
        {
            // Built with null in place of the prescription dictionary, this session cannot be
            // written, and Serialize reports Failure_Serializing and logs the failure instead of
            // throwing.
            var info = new SessionInfo(TransportTypes.Unknown, TherapyModes.Other, DeviceDataSource.Unknown, "SN1",
                Samples.Start, TimeSpan.FromHours(1), 1, false, null, "M1");

            string log = CapturedError(() =>
                Assert.Equal(EncoreBinarySerializationStatus.Failure_Serializing, EncoreBinarySerializer.Serialize(new SummarizedSession(info), out _)));

            Assert.Contains("EncoreBinarySerializer:Serialize", log);
        }

        [Fact]
        public void TimesKeepOnlyWholeSeconds()
        {
            // The extra 900 milliseconds and 0.7 seconds are dropped, not rounded, so 90.7 seconds
            // comes back as 90.
            var time = new AbsoluteTimeDuration { AbsoluteDateTime = Samples.Start.AddMilliseconds(900), Duration = TimeSpan.FromSeconds(90.7) };

            AbsoluteTimeDuration read = Samples.Reread<AbsoluteTimeDuration>(time);

            Assert.Equal(Samples.Start, read.AbsoluteDateTime);
            Assert.Equal(TimeSpan.FromSeconds(90), read.Duration);
        }

        /// <summary>
        /// Console.SetError swaps the error writer for the whole process, so this lock lets only
        /// one capture run at a time.
        /// </summary>
        private static readonly object ErrorLock = new object();

        private static string CapturedError(Action action)
        {
            lock (ErrorLock)
            {
                // The original writer is restored in finally, even when an assert inside the
                // action throws, so later logging still reaches the real standard error.
                TextWriter original = Console.Error;
                var captured = new StringWriter();
                Console.SetError(captured);
                try
                {
                    action();
                }
                finally
                {
                    Console.SetError(original);
                }
                return captured.ToString();
            }
        }
    }
}
