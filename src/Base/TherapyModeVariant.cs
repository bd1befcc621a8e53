namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// Mode variant of the V4 and V5 layouts. Stored in one byte. Each value equals the
    /// TherapyModeVariantFlags value of the same meaning, because the upgrades to the flags
    /// convert by number; NotPresent and Undefined both mean UndefinedOrUnknown.
    /// </summary>
    public enum TherapyModeVariant
    {
        None = 0,
        StandAloneCPAP = 1,
        BipapWithVAutoSet = 2,
        NotPresent = 0x80,
        Undefined = 0x80
    }
}
