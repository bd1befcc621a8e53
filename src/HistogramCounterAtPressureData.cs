/*
 * Current pressure histogram bucket type with the version-5 layout; its constructors only forward
 * their arguments to it.
 */
using Encore.Logger;
using Encore.Utilities;
using V5 = Zentevik.Obtedex.TherapyDataContainers.PSTD.V5;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public sealed class HistogramCounterAtPressureData : V5.HistogramCounterAtPressureDataV5
    {
        public HistogramCounterAtPressureData() : base() { }

        public HistogramCounterAtPressureData(float pressureValue) : base(pressureValue) { }
    }
}
