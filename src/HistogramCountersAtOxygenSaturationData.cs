/*
 * Current oxygen-saturation histogram bucket type with the version-3 layout; its constructors
 * forward their arguments unchanged.
 */
using Encore.Logger;
using Encore.Utilities;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public class HistogramCountersAtOxygenSaturationData : V3.HistogramCountersAtOxygenSaturationDataV3
    {
        public HistogramCountersAtOxygenSaturationData() : base() { }

        public HistogramCountersAtOxygenSaturationData(int oximetryValue) : base(oximetryValue) { }
    }
}
