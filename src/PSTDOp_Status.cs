namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Status of Patient specific therapy data collection ops
    /// </summary>
    public enum PSTDOp_Status
    {
        /// <summary>
        /// success is 0, so a default value reads as success; add new statuses at the end.
        /// </summary>
        success,
        duplicate_found,
        failure_bad_input,
        failure_unknown_cause
    }
}
