/*
 * Builds XML dumps through Samples.Xml and queries them with XPath to pin down their shape. A
 * patient summary nests its days and sessions under Date elements that carry a Value attribute,
 * records counts as attributes, and writes each counter's fields as attributes in a fixed order. A
 * pressure counter writes IPAP and EPAP values in BiLevel mode and a single CPAP value otherwise,
 * and this holds for the current counter and for the older V3 and V4 ones.
 */
using System.Linq;
using System.Xml;
using Xunit;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Tests
{
    public class XmlDumpTests
    {
        private static string[] Values(XmlNode node, string xpath)
        {
            // An attribute node has a Value, but an element's Value is null, so the fallback to
            // InnerText lets attribute queries and element queries share one helper.
            return node.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Value ?? n.InnerText).ToArray();
        }

        [Fact]
        public void ThePatientSummaryDumpHoldsItsDaysSessionsCountersAndSamples()
        {
            var pstd = new PatientSummarizedTherapyData();
            pstd.AddSummarizedDay(Samples.FullDay(Samples.Night));
            pstd.AddSummarizedDay(Samples.FullDay(Samples.Night.AddDays(1)));
            pstd.AddSummarizedSession(Samples.FullSession(Samples.Start));

            XmlDocument xml = Samples.Xml(pstd);

            XmlNode root = xml.SelectSingleNode("/PatientSummarizedTherapyData");
            Assert.Equal(new[] { "03/04/2026 00:00:00" }, Values(root, "Attributes/SummaryStartDay/@Value"));
            Assert.Equal(new[] { "2" }, Values(root, "SummarizedDays/@Count"));
            Assert.Equal(new[] { "03/04/2026 00:00:00", "03/05/2026 00:00:00" }, Values(root, "SummarizedDays/Date/SummarizedDay/Attributes/Date/@Value"));
            XmlNode session = root.SelectSingleNode("SummarizedSessions/Date[@Value='03/04/2026 22:15:00']/SummarizedSession");
            Assert.Equal(new[] { "SN1" }, Values(session, "SessionInfo/@DeviceSerial"));
            Assert.Equal(new[] { "2.5" }, Values(session, "SessionStatistics/Statistic[@Type='Index_Apnea']/@Value"));
            // The union returns nodes in document order, so the Count of 2 comes before the two
            // values 14 and 15.
            Assert.Equal(new[] { "2", "14", "15" }, Values(session, "MaxIpapPressurePeriodic/RelativeTimeData/Data/@Count | MaxIpapPressurePeriodic/RelativeTimeData/Data/Value"));
            // Date[1] keeps only the first day, and the descendant step finds its wavelet values
            // at whatever depth they are nested.
            Assert.Equal(new[] { "1.5", "2.5" }, Values(root, "SummarizedDays/Date[1]//RelativeTimePeriodicWavelet/Data/Value"));
            XmlNode counter = session.SelectSingleNode("EventsAtPressureHistogram/HistogramCounter[@Type='Apneas']/Pressure[@value='8']/HistogramCounterAtPressureData");
            // @* returns the counter's attributes in the order they are written, so this checks
            // that order as well as the values.
            Assert.Equal(new[] { "8.5", "Unspecified", "BiLevel", "1", "3", "BipapWithVAutoSetModeFlag" }, Values(counter, "@*"));
        }

        [Fact]
        public void AHistogramCounterShowsIpapAndEpapOnlyInABiLevelMode()
        {
            XmlNode biLevel = Samples.Xml(Samples.Counter(TherapyModes.BiLevel)).DocumentElement;
            XmlNode other = Samples.Xml(Samples.Counter(TherapyModes.Other)).DocumentElement;
            var oldBiLevel = new PSTD.V4.HistogramCounterAtPressureDataV4(8f) { IpapCounterAtPressure = 3f, EpapCounterAtPressure = 1f, TherapyMode = TherapyModes.BiLevel };
            // The V3 counter has mode Unknown and no EPAP count, yet its IPAP count of 3 is still
            // written, as the CPAP value.
            var oldOther = new PSTD.V3.HistogramCounterAtPressureDataV3(8f) { IpapCounterAtPressure = 3f, TherapyMode = TherapyModes.Unknown };

            foreach (XmlNode node in new[] { biLevel, Samples.Xml(oldBiLevel).DocumentElement })
            {
                Assert.Equal(new[] { "3" }, Values(node, "@IpapCounterValue"));
                Assert.Equal(new[] { "1" }, Values(node, "@EpapCounterValue"));
                Assert.Empty(Values(node, "@CpapCounterValue"));
            }
            foreach (XmlNode node in new[] { other, Samples.Xml(oldOther).DocumentElement })
            {
                Assert.Equal(new[] { "3" }, Values(node, "@CpapCounterValue"));
                Assert.Empty(Values(node, "@IpapCounterValue | @EpapCounterValue"));
            }
        }
    }
}
