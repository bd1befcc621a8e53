namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    ///  Possible enumerations for duplicate sessions
    /// </summary>
    public enum DuplicateType
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so insert new kinds only at
        /// the end to keep stored values meaningful.
        /// </summary>
        Not,     // current session is not duplicate
        Suspect, // current session is suspect - co-exist
        SubSet,  // current session is subset of old session - ignore
        SuperSet,// current session is super set of old session - replace
        Exact,    // Exact match
        DSTExactStored, // This is exact match due to reverting DST Backup
        DSTExactNew,    // This is a exact match due to applying DST Change
        Split           // Session Split
    }
}
