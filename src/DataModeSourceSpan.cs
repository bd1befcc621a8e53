using System;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V5;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Current public name, bound to the V5 layout.
    /// </summary>
    [Serializable]
    public class DataModeSourceSpan : V5.DataModeSourceSpanV5
    {

        public DataModeSourceSpan() : base () { }

        public DataModeSourceSpan(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end) : base(source, mode, start, end, 0) { }
        /// <summary>
        /// The modeVariant argument here is not passed on; the variant is stored as 0.
        /// </summary>
        public DataModeSourceSpan(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end, TherapyModeVariant modeVariant) : base(source, mode, start, end, 0) { }
        public DataModeSourceSpan(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end, TherapyModeVariantFlags modeVariant) : base(source, mode, start, end, modeVariant) { }
    }
}
