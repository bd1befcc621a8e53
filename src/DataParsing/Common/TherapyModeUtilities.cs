using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common
{
    public static class TherapyModeUtilities
    {
        /// <summary>
        /// True for a mode with separate inspiratory and expiratory pressures (IPAP and EPAP).
        /// </summary>
        public static bool IsBiLevelMode(this TherapyModes mode)
        {
            return mode == TherapyModes.BiLevel;
        }
    }
}
