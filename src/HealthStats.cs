/*
 * Current HealthStats type; both constructors pass straight through to the version-3 layout.
 */
using System;
using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    public sealed class HealthStats : V3.HealthStatsV3
    {
        public HealthStats() : base() {}

        public HealthStats(DateTime day) : base(day) {}
    }
}
