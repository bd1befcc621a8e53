using System;
using System.Collections.Generic;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class PatientSummaryRoundTripTests
    {
        [Fact]
        public void PatientSummaryComesBackThroughTheSerializer()
        {
            DateTime start = new DateTime(2026, 3, 4, 22, 15, 30);
            var info = new SessionInfo(TransportTypes.Unknown, TherapyModes.BiLevel, DeviceDataSource.Unknown, "SN1",
                start, TimeSpan.FromMinutes(400), 7, true, new Dictionary<string, string> { { "Ipap", "12" } }, "M1");
            var session = new SummarizedSession(info);
            session.SessionStatistics[Statistics.Index_Apnea] = 2.5f;
            var day = new SummarizedDay(start.Date, TimeSpan.FromHours(12), 1.5f);
            day.IntersectingSessions.Add(start, new DaySessionInfo(TimeSpan.FromMinutes(100), TimeSpan.FromMinutes(105), info, start, TimeSpan.FromMinutes(400)));
            day.AddDayStatistic(Statistics.Index_Hypopnea, 3f);
            var pstd = new PatientSummarizedTherapyData();
            pstd.AddSummarizedDay(day);
            pstd.AddSummarizedSession(session);

            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.Serialize(pstd, out ImEncoreBinarySerialized stored));
            Assert.Equal(EncoreBinarySerializedTypes.SerializedPatientSummarizedTherapyData, stored.VersionedType);
            Assert.Equal(EncoreBinarySerializationStatus.Success, EncoreBinarySerializer.DeSerializePSTD(stored, out PatientSummarizedTherapyData read));

            SummarizedSession readSession = read.SummarizedSessions[start];
            Assert.Equal("SN1", readSession.Information.DeviceSerialNumber);
            Assert.Equal(TimeSpan.FromMinutes(400), readSession.Information.Duration);
            Assert.Equal("12", readSession.Information.Prescription["Ipap"]);
            Assert.Equal(2.5f, readSession.SessionStatistics[Statistics.Index_Apnea]);
            SummarizedDay readDay = read.SummarizedDays[start.Date];
            Assert.Equal(1.5f, readDay.TimeZoneOffset);
            Assert.Equal(3f, readDay.DayStatistics[Statistics.Index_Hypopnea]);
            Assert.Equal(TimeSpan.FromMinutes(105), readDay.IntersectingSessions[start].SessionDurationInDay);
            Assert.Equal(start, read.SummaryStartSession);
        }
    }
}
