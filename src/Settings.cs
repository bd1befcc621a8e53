/*
 * Names the therapy settings recorded for a session. These include pressure limits, humidifier and
 * heated tube levels, and capability flags.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Different settings around which therapy session data is collected
    /// </summary>
    public enum Settings
    {
        /// <summary>
        /// HumidifierAvgOfLast is 1 and every later member counts up by one, so PressureSupport is
        /// 33 and zero names no setting.
        /// </summary>
        HumidifierAvgOfLast=1,
        Humidifier_last,
        Flex,
        Flex_last,
        Cpap,
        Cpap_last,
        Cpap_min,
        Cpap_max,
        Ipap,
        Ipap_last,
        Ipap_min,
        Ipap_max,
        Epap,
        Epap_last,
        Epap_min,
        Epap_max,
        BreathRate,
        PressureSupport_min,
        PressureSupport_max,
        Pressure_max,
        AvapsRateSetting,
        TargetTidalVolumeSetting,
        DominantHumidificationMethodSetting,
        AutoCheckStatsCapable,
        HeatedTubeSettingVaries,
        HumidityLevelSettingVaries,
        HumidifierSettingVaries,
        InspiratoryTimeSetting,
        HeatedTubeLast,
        HumidityLevelLast,
        HumidificationMethodLast,
        GPAPActive,
        PressureSupport
    }
}
