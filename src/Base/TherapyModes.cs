namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>
    /// Therapy mode of a session or histogram counter. Stored in one byte.
    /// </summary>
    public enum TherapyModes
    {
        TherapyModeNothing = 0,
        Undefined = 1,
        UndefinedTherapyMode = 2,
        Unknown = 3,
        UnknownTherapyMode = 4,
        Unlocalized = 5,
        Unsupported = 6,
        Other = 7,
        OxygenTherapyMode = 8,
        STANDBY = 9,
        BiLevel = 10
    }
}
