/*
 * Test helpers that build filled containers, turn any BinaryMappedObject into bytes and back, and
 * make XML dumps. FullDay and FullSession put one entry into each collection the tests read, keyed
 * as the asserts later index them, so a round trip that lost a part would show up in a value check
 * or in the compared XML. Channel and Wavelet build small periodic data for the channel tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    /// <summary>
    /// Filled containers and the stream and XML steps the tests share. Every time is in whole
    /// seconds, the precision of the binary layout.
    /// </summary>
    internal static class Samples
    {
        /// <summary>
        /// Night is midnight, and Start is 22:15 that evening.
        /// </summary>
        internal static readonly DateTime Night = new DateTime(2026, 3, 4);
        internal static readonly DateTime Start = Night.AddHours(22.25);

        /// <summary>
        /// Defaults give a BiLevel session, 400 minutes long, whose prescription holds Ipap set to
        /// rx.
        /// </summary>
        internal static SessionInfo Info(DateTime start, TherapyModes mode = TherapyModes.BiLevel, string rx = "12")
        {
            var prescription = new Dictionary<string, string>();
            // A null rx leaves the dictionary empty instead of storing a null value, which the
            // current-prescription test relies on.
            if (rx != null) prescription.Add("Ipap", rx);
            var info = new SessionInfo(TransportTypes.Unknown, mode, DeviceDataSource.Unknown, "SN1", start,
                TimeSpan.FromMinutes(400), 7, true, prescription, "M1", TherapyModeVariantFlags.StandAloneCPAP);
            // The BloodOxygen channel and the waveform flag are set after construction, so callers
            // such as DayTests can replace or clear them.
            info.ChannelTypes.Add(PeriodicChannelTypes.BloodOxygen);
            info.HasWaveForm = true;
            return info;
        }

        internal static HistogramCounterAtPressureData Counter(TherapyModes mode)
        {
            // Each field gets a value other than its default, so a field dropped by the layout
            // would change the read-back values or the XML.
            return new HistogramCounterAtPressureData(8.5f)
            {
                IpapCounterAtPressure = 3f, EpapCounterAtPressure = 1f, TherapyMode = mode,
                DeviceDataSource = DeviceDataSource.Unspecified, ModeVariant = TherapyModeVariantFlags.BipapWithVAutoSetModeFlag
            };
        }

        internal static HistogramCountersAtOxygenSaturationData OxygenCounter()
        {
            return new HistogramCountersAtOxygenSaturationData(90) { CounterAtOximetryLevel = 4f, DeviceDataSource = DeviceDataSource.Invalid };
        }

        internal static List<RelativeTimeData> Events()
        {
            return new List<RelativeTimeData> { new RelativeTimeData(TimeSpan.FromMinutes(42), TimeSpan.FromSeconds(14), 0.5f, EventLocationWithinSession.Unknown) };
        }

        internal static SummarizedSession FullSession(DateTime start)
        {
            // Gives the session a Suspect flag, apnea index 2.5, Epap 6, two periodic lists, an
            // apnea event list and one entry in each histogram, under pressure key 8 and oxygen
            // key 90.
            var session = new SummarizedSession(Info(start)) { Suspect = true };
            session.SessionStatistics[Statistics.Index_Apnea] = 2.5f;
            session.SessionSettings[Settings.Epap] = 6f;
            // At 120000 milliseconds per sample, the two samples here span four minutes from the
            // two-minute offset.
            session.MaxIpapPressurePeriodic.Add(new RelativeTimePeriodicData(TimeSpan.FromMinutes(2), 120000, new List<int> { 14, 15 }));
            session.MinIpapPressurePeriodic.Add(new RelativeTimePeriodicData(TimeSpan.FromMinutes(4), 120000, new List<int> { 9 }));
            session.SessionEvents[SessionEvents.Flag_Apnea] = Events();
            session.EventsAtPressureHistogram[HistogramCounterAtMeasuredValue.Apneas] =
                new SortedList<int, HistogramCounterAtPressureData> { { 8, Counter(TherapyModes.BiLevel) } };
            session.EventsAtOximetryLevelHistogram[HistogramCounterAtMeasuredValue.Hypopneas] =
                new SortedList<int, HistogramCountersAtOxygenSaturationData> { { 90, OxygenCounter() } };
            return session;
        }

        internal static RelativeTimePeriodicChannel Channel(uint period, params RelativeTimePeriodicWavelet[] wavelets)
        {
            // Each channel made here is OxygenFlow with the same -5 and 50 arguments, so two of
            // them differ only by period and wavelets.
            var channel = new RelativeTimePeriodicChannel(PeriodicChannelTypes.OxygenFlow, -5, 50, period);
            // AddWavelet results are dropped, so a duplicate wavelet passed here is refused
            // without notice.
            foreach (var wavelet in wavelets) channel.AddWavelet(wavelet);
            return channel;
        }

        internal static RelativeTimePeriodicWavelet Wavelet(int minutes, uint sessionID, params float[] data)
        {
            // minutes becomes the start offset, and the params array is copied into a new list.
            return new RelativeTimePeriodicWavelet(TimeSpan.FromMinutes(minutes), sessionID, new List<float>(data));
        }

        internal static SummarizedDay FullDay(DateTime night)
        {
            DateTime start = night.AddHours(22.25);
            // Connect time 400 and blower time 390 differ, so a swap between the two would show.
            var day = new SummarizedDay(night, TimeSpan.FromHours(12), 1.5f) { ConnectTimeDuration = 400f, BlowerTimeDuration = 390f, Suspect = true };
            // The in-day spans of 100 and 105 minutes differ, so a round trip that swapped them is
            // caught; SerializerTests reads 105 back as SessionDurationInDay.
            day.IntersectingSessions.Add(start, new DaySessionInfo(TimeSpan.FromMinutes(100), TimeSpan.FromMinutes(105), Info(start), start, TimeSpan.FromMinutes(400)));
            day.ConnectTimePOU.Add(new AbsoluteTimeDuration { AbsoluteDateTime = start, Duration = TimeSpan.FromMinutes(100) });
            day.BlowerTimePOU.Add(new AbsoluteTimeDuration { AbsoluteDateTime = start.AddMinutes(1), Duration = TimeSpan.FromMinutes(99) });
            day.AddDayStatistic(Statistics.Index_Hypopnea, 3f);
            day.AddDaySetting(Settings.Cpap, 10f);
            day.DayEvents[SessionEvents.Flag_Hypopnea] = Events();
            day.DayHistograms[HistogramCounterAtMeasuredValue.TimeAt] =
                new SortedList<int, List<HistogramCounterAtPressureData>> { { 8, new List<HistogramCounterAtPressureData> { Counter(TherapyModes.BiLevel) } } };
            day.EventsAtOximetryLevelHistogram[HistogramCounterAtMeasuredValue.Apneas] =
                new SortedList<int, List<HistogramCountersAtOxygenSaturationData>> { { 90, new List<HistogramCountersAtOxygenSaturationData> { OxygenCounter() } } };
            // One channel at 120000 milliseconds per sample, with a two-sample wavelet for session
            // 7 at minute 0.
            day.AddPeriodicChannel(Channel(120000, Wavelet(0, 7, 1.5f, 2.5f)));
            return day;
        }

        internal static byte[] Write(BinaryMappedObject item)
        {
            // Writer and reader both use UnicodeEncoding, so strings in the layout are read in the
            // encoding they were written with.
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, new UnicodeEncoding()))
            {
                writer.Write(item);
                // Flush pushes any buffered output into the stream before its bytes are copied
                // out.
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes item in its own layout and reads it back as T, upgrading it on the way.
        /// </summary>
        internal static T Reread<T>(BinaryMappedObject item) where T : BinaryMappedObject, new()
        {
            using (var reader = new BinaryReader(new MemoryStream(Write(item)), new UnicodeEncoding()))
            {
                return reader.ReadBinaryMappedObject<T>();
            }
        }

        /// <summary>
        /// The XML dump of item, formatted with the invariant culture.
        /// </summary>
        internal static XmlDocument Xml(IXmlDebug item)
        {
            // Swaps the thread's culture for the invariant one and restores it in finally, even if
            // ToXml throws, so number and date text does not depend on the machine and later code
            // keeps its culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var document = new XmlDocument();
                document.AppendChild(item.ToXml(document));
                return document;
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
