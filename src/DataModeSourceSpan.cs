/*
 * Current span type, whose constructors only fill the version-5 fields. The four-date constructor
 * sets the variant flags to zero, and the flags constructor passes them through unchanged.
 */
using System;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V5;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    [Serializable]
    public class DataModeSourceSpan : V5.DataModeSourceSpanV5
    {

        public DataModeSourceSpan() : base () { }

        /// <summary>
        /// A span built here carries variant flags of 0.
        /// </summary>
        public DataModeSourceSpan(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end) : base(source, mode, start, end, 0) { }
        /// <summary>
        /// The modeVariant argument is stored as its flag: BipapWithVAutoSet by name, the rest by number.
        /// </summary>
        public DataModeSourceSpan(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end, TherapyModeVariant modeVariant) : base(source, mode, start, end, modeVariant == TherapyModeVariant.BipapWithVAutoSet ? TherapyModeVariantFlags.BipapWithVAutoSetModeFlag : (TherapyModeVariantFlags)modeVariant) { }
        public DataModeSourceSpan(DeviceDataSource source, TherapyModes mode, DateTime start, DateTime end, TherapyModeVariantFlags modeVariant) : base(source, mode, start, end, modeVariant) { }
    }
}
