using System;

namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// Mode variant of the V5 and V6 layouts, as a set of flags in one byte; None is the empty
    /// set.
    /// </summary>
    [Flags]
    public enum TherapyModeVariantFlags
    {
        None = 0,
        StandAloneCPAP = 0x01,
        BipapWithVAutoSetModeFlag = 0x02,
        UndefinedOrUnknown = 0x80
    }
}
