/*
 * Builds one summarized night holding a single BiLevel session with one apnea event, a blower-time
 * statistic and an Ipap setting. It stores the night through the serializer, reads it back and
 * prints the copy as indented XML on standard output. Main returns 0 only when both serializing
 * and deserializing report Success, and returns 1 as soon as either does not. Each status is
 * printed before it is checked, so a failed run still shows which step failed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

// A caller's part: summarise one night, store it in the binary layout, read it back and dump it.
class Program
{
    static int Main()
    {
        DateTime night = new DateTime(2026, 12, 12);
        // The session starts at 22:30 on the evening of night, and its 7.25 hours carry it past
        // midnight to 05:45 the next morning.
        DateTime start = night.AddHours(22.5);
        TimeSpan duration = TimeSpan.FromHours(7.25);

        var info = new SessionInfo(TransportTypes.Unknown, TherapyModes.BiLevel, DeviceDataSource.Unknown, "SN-0001",
            start, duration, 1, true, new Dictionary<string, string> { { "Ipap", "12" }, { "Epap", "6" } }, "Model-1");
        var session = new SummarizedSession(info);
        session.SessionStatistics[Statistics.Index_Apnea] = 1.5f;
        session.SessionEvents[SessionEvents.Flag_Apnea] = new List<RelativeTimeData>
        {
            new RelativeTimeData(TimeSpan.FromMinutes(42), TimeSpan.FromSeconds(14), 0f, EventLocationWithinSession.Unknown)
        };

        var day = new SummarizedDay(night, TimeSpan.FromHours(12), 1.0f);
        // The day's IntersectingSessions is keyed by session start time, the same key the session
        // uses in the patient summary.
        day.IntersectingSessions.Add(start, new DaySessionInfo(duration, duration, info, start, duration));
        day.AddDayStatistic(Statistics.Time_Blower_Seconds, (float)duration.TotalSeconds);
        day.AddDaySetting(Settings.Ipap, 12f);

        var pstd = new PatientSummarizedTherapyData();
        pstd.AddSummarizedDay(day);
        pstd.AddSummarizedSession(session);

        ImEncoreBinarySerialized stored;
        EncoreBinarySerializationStatus status = EncoreBinarySerializer.Serialize(pstd, out stored);
        // stored is shown as 0 bytes when it is null, which is what Serialize hands back for a
        // null container.
        Console.WriteLine("Serialize: {0}, {1} bytes", status, stored == null ? 0 : stored.SerializedData.Length);
        if (status != EncoreBinarySerializationStatus.Success) return 1;

        PatientSummarizedTherapyData read;
        status = EncoreBinarySerializer.DeSerializePSTD(stored, out read);
        Console.WriteLine("DeSerializePSTD: {0}", status);
        if (status != EncoreBinarySerializationStatus.Success) return 1;

        var document = new XmlDocument();
        // ToXml only builds the node, so it has to be appended to the document before Save has
        // anything to write.
        document.AppendChild(read.ToXml(document));
        var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
        using (XmlWriter writer = XmlWriter.Create(Console.Out, settings))
        {
            document.Save(writer);
        }
        Console.WriteLine();
        return 0;
    }
}
