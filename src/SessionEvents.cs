/*
 * Names the events that can be recorded during a therapy session. These cover flags, alarms,
 * pressures, statistics, settings and states. Only the first member has an explicit value, so each
 * code comes from its position in the list.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    ///  Events that occur during a therapy session.
    /// </summary>
    public enum SessionEvents
    {
        /// <summary>
        /// Numbering starts at 1, so zero names no event and a default value matches nothing here.
        /// Each following member is the previous value plus one.
        /// </summary>
        Flag_Nrah=1,
        Flag_Apnea,
        Flag_Apnea_ClearAirway,
        Flag_Apnea_ObstructedAirway,
        Flag_Hypopnea,
        Flag_Hypopnea_ClearAirway,
        Flag_Hypopnea_ObstructedAirway,
        Flag_FlowLimitation,
        Flag_Snore,
        Flag_LargeLeak,
        Flag_LargeLeakAH,
        Flag_Breathing_Variable,
        Flag_Breathing_Periodic,
        Flag_Breathing_Obstructed,
        Flag_Breathing_CSR,
        Alarm_PatientDisconnect,
        Alarm_LowMinuteVentilation,
        Alarm_LowPressure,
        Alarm_HighPressure,
        Alarm_LowTidalVolume,
        Alarm_ExhalationPort,
        Alarm_LowPressureSupport,
        Alarm_Apnea,
        Pressure_Cpap,
        Pressure_Ipap,
        Pressure_Ipap_min,
        Pressure_Ipap_max,
        Pressure_Epap,
        Statistic_Flow_peak,
        Statistic_TidalVolume,
        Statistic_MinuteVentilation,
        Statistic_BreathRate,
        Statistic_PatientTriggeredBreaths_pct,
        Statistic_Leak,
        Setting_Cpap_min,
        Setting_Cpap_max,
        Setting_Ipap_min,
        Setting_Ipap_max,
        Setting_Epap,
        Setting_Epap_min,
        Setting_BreathRate,
        State_Blower,
        State_Connect,
        /// <summary>
        /// Pressure_Ipap_min_Periodic is 44 and later members keep counting upward, so inserting a
        /// member anywhere above shifts the value of every member after it.
        /// </summary>
        Pressure_Ipap_min_Periodic,
        Pressure_Ipap_max_Periodic,
        Flag_RERA,
        Flag_PressurePulse,
        Flag_Snore_Excessive,
        PressurePoint_Cpap,
        PressurePoint_Ipap,
        PressurePoint_Epap,
        Flag_Desaturation,
        Flag_TimedBreath,
        PressurePoint_MaxAttainedIPAP,
        PressurePoint_MinAttainedIPAP,
        Statistic_UnintendedLeak,
        Alarm_HighRespiratoryRate,
        Pressure_AveragePressure,
        PressurePoint_AdaptiveThresholdPressure,
        Setting_Cpap,
        Setting_MaxPressure,
        Alarm_LowSpO2,
        Alarm_LossOfSpO2Signal,
        /// <summary>
        /// As the last member this is 64, the highest event code.
        /// </summary>
        Statistic_EZStartMaxPressure
    }


}
