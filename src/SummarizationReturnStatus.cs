/*
 * Bundles the result of a summarization run: a status, the summarized data, any suspect data and
 * whether new sessions were found.
 */
#region Namespaces


using Zentevik.Obtedex.TherapyDataContainers.PSTD.V6;

#endregion

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public class SummarizationReturnStatus
    {
        public PTDSummarizationStatus Status { get; set; }

        public PatientSummarizedTherapyData PSTD { get; set; }

        public SuspectTherapyData SuspectData { get; set; }

        public bool HasNewSessions { get; set; }

        /// <summary>
        /// Starts at Unknown with fresh empty containers and no new sessions, so a new instance has
        /// no null members.
        /// </summary>
        public SummarizationReturnStatus()
        {
            Status = PTDSummarizationStatus.Unknown;
            PSTD = new PatientSummarizedTherapyData();
            SuspectData = new SuspectTherapyData();
            HasNewSessions = false;
        }
    }
}
