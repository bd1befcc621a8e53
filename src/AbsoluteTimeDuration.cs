/*
 * Current absolute time-and-duration type, using the version-3 layout unchanged.
 */
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public class AbsoluteTimeDuration : V3.AbsoluteTimeDurationV3
    {
    }
}
