/*
 * Maps each histogram counter kind to a fixed integer code.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public enum HistogramCounterAtMeasuredValue
    {
        Apneas = 1,
        /// <summary>
        /// The numbers are set by hand and do not follow the order of the lines, so moving lines
        /// changes no value but renumbering does.
        /// </summary>
        Apneas_ObstructedAirway = 10,
        Apneas_ClearAirway = 11,
        Hypopneas = 2,
        VariableBreathing = 3,
        FlowLimitation = 4,
        SevereSnore = 5,
        ModerateSnore = 6,
        MildSnore = 7,
        NRAH = 8,
        TimeAt = 9,
        RERA = 12
    }
}
