/*
 * Lists the outcomes a summarization run can report, with one success value and failures named by
 * the step that failed.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Represents status of summarization
    /// </summary>
    public enum PTDSummarizationStatus
    {
        /// <summary>
        /// Unknown is zero, the default before any outcome is assigned.
        /// </summary>
        Unknown,
        Success,
        Failure_Unknown_Cause,
        Failure_Initialization,
        Failure_Summarization,
        Failure_Extract_Day_Summary,
        Failure_Extract_Session_Summary,
        Failure_Handle_Duplicates,
        Failure_Bad_Input,
        Failure_DB_TimeOut
    }
}
