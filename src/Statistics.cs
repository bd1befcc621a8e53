/*
 * Gives each kind of collected statistic an integer code. The kinds are indexes, pressures, timed
 * seconds, counts and measured values. Members are grouped by kind, but their values are not in
 * that order. Many values are set explicitly, and each member without one takes the previous
 * member's value plus one.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Constants indicate different types of statistics around which data is collected
    /// </summary>
    public enum Statistics
    {
        /// <summary>
        /// Index_Apnea is 1 and the next six run on to Index_VibratorySnore at 7. The later Index
        /// entries take their own explicit values.
        /// </summary>
        Index_Apnea=1,
        Index_Apnea_ObstructedAirway,
        Index_Apnea_ClearAirway,
        Index_Hypopnea,
        Index_NRAH,
        Index_FlowLimitation,
        Index_VibratorySnore,
        Index_RERA=43,
        Index_ObstructedBreathing=46,
        Index_LargeLeakAH=47,
        Index_VariableBreathing=54,
        /// <summary>
        /// Counting resumes at 8 after the explicit index values. It runs up to Pressure_Epap_90pct
        /// at 18, so Time_Connect_Seconds continues with 19.
        /// </summary>
        Pressure_Cpap_Avg=8,
        Pressure_Cpap_max,
        Pressure_Cpap_maxAvg,
        Pressure_Cpap_90pct,
        Pressure_Ipap_avg,
        Pressure_Ipap_max,
        Pressure_Ipap_90pct,
        Pressure_Ipap_AvgPeak,
        Pressure_Epap_Avg,
        Pressure_Epap_max,
        Pressure_Epap_90pct,
        Pressure_Cpap_min=53,
        Time_Connect_Seconds=19,
        Time_Blower_Seconds,
        Time_LargeLeak_Seconds,
        Time_Apnea_Seconds,
        Time_Humidifier_Seconds,
        Time_PB_Seconds=49,
        Time_VB_Seconds=50,
        Time_ApneaObstructedAirway_Seconds=51,
        Time_ApneaClearAirway_Seconds=52,
        Time_Desaturation88AndBelow_Seconds=71,
        Time_ExcessivePressure_Seconds=73,
        Time_ClassicHumidification=82,
        Time_SystemOneHumidification=83,
        Time_HeatedTubeHumidification=84,
        Time_PassOverHumidification=85,
        Time_DisconnectedHumidification=86,
        Time_ErrorHumidification=87,
        /// <summary>
        /// Runs from 24 through Count_ApneaAlarm at 31, directly before Statistic_CSR_pctNight at
        /// 32.
        /// </summary>
        Count_PatientDisconnect=24,
        Count_Pressure_HighOut,
        Count_Pressure_LowOut,
        Count_PressureSupport_Low,
        Count_TidalVolume_Low,
        Count_MinuteVent_Low,
        Count_Apnea,
        Count_ApneaAlarm,
        Count_RampActivation=61,
        Count_CSR,
        Count_O2Desaturation,
        Statistic_CSR_pctNight=32,
        Statistic_PB_pctNight,
        Statistic_VB_pctNight=45,
        Statistic_Leak_max=34,
        Statistic_Leak_90pct,
        Statistic_Leak_Avg,
        Statistic_BreathRate,
        Statistic_AvgExhaledTidalVolume,
        Statistic_TrigBreaths_pct,
        Statistic_PeakFlow,
        Statistic_MinuteVent_avg,
        Statistic_PressureSupport_avg,
        Statistic_AvgTitTot=57,
        Statistic_HeartRate_Min=64,
        Statistic_HeartRate_Max,
        Statistic_HeartRate_Avg,
        Statistic_O2Saturation_Min,
        Statistic_O2Saturation_Max,
        Statistic_O2Saturation_Avg,
        Statistic_PressureSupport_90pct=72,
        /// <summary>
        /// Counting from 74 reaches Statistic_AvgAmbientHumidity at 81, which lies just below the
        /// explicit 82 of Time_ClassicHumidification. Some integers, such as 44, 48 and 70, name no
        /// member.
        /// </summary>
        Statistic_UnintendedLeak_Avg=74,
        Statistic_RepresentativeTidalVolume_Max,
        Statistic_RepresentativeTidalVolume_Min,
        Statistic_AvgHeatedTubeSetting,
        Statistic_AvgHumidityLevelSetting,
        Statistic_AvgHumidifierSetting,
        Statistic_AvgAmbientTemperatureCelcius,
        Statistic_AvgAmbientHumidity,
        Statistic_LastCpapPressure=88,
        Statistic_AvgLastCpapPressure,
        Statistic_OpeningAdaptiveThresholdPressure,
        Statistic_MaskFitPercentage,
        /// <summary>
        /// Counts on from Statistic_LastCpapPressure at 88, so this member is 92 and
        /// Index_Hypopnea_ClearAirway is 93.
        /// </summary>
        Index_Hypopnea_ObstructedAirway,
        Index_Hypopnea_ClearAirway,
        Pressure_Epap_min=94,
        Pressure_Ipap_min,
        Index_Total_Hypopnea,
        Index_Apnea_Hypopnea,
        Statistic_LL_Pct,
        /// <summary>
        /// Set explicitly to 99, the same value it would take by counting on from Statistic_LL_Pct
        /// at 98.
        /// </summary>
        Statistic_EZStartMaxPressure=99
    }
}
