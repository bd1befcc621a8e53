namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Represents types of summarization
    /// 0 - PSTD summarization
    /// 1 - Detailed Day summarization
    /// </summary>
    public enum SummarizationType
    {
        /// <summary>
        /// Values are 0 and 1 as the summary lists; keep this order.
        /// </summary>
        PSTDSummarization, DetailedDaySummarization
    }
}
