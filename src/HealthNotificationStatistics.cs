namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Represents the collection of relevant data for Health notes.
    /// </summary>
    public enum HealthNotificationStatistics
    {
        /// <summary>
        /// Values are implicit from 0 in declaration order; reordering or inserting changes every
        /// later figure's number.
        /// </summary>
        SecondsOfConnectTime,
        SecondsOfBlowerTime,
        ApneaIndex,
        ObstructedAirwayApneaIndex,
        ClearAirwayApneaIndex,
        HypopneaIndex,
        SecondsOfLargeLeak,
        SecondsOfPeriodicBreathing,
        PercentOfPatientTriggeredBreaths,
        RespiratoryRate,
        TidalVolume,
        MinuteVentilation,
        SecondsOfExcessivePressure
    }
}
