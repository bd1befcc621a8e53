using System;
using Encore.Utilities;
using Encore.Logger;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    /// <summary>
    /// Plain per-day values. This type is not binary mapped and has no version byte.
    /// </summary>
    public class AggregateData
    {
        // A.H.I. Value, in units per hour
        public float AHI { get; set; }
        // C.A.I. Value, in units per hour
        public float ClearAirwayApnea { get; set; }
        // Day field: this is the date that the leak is associated with, using storage/file terms 
        // (i.e., stated from user's perspective, the night the day data should be associated with in the model and stored in the accumulator)
        public DateTime DayStorageDate { get; set; }
        // Number of seconds the machine was delivering large leak
        [Obsolete("This field is deprecated, please use LargeLeakSeconds instead, which contains the same content, since this field was misnamed.")]
        public float LargeLeakMinutes { get; set; }
        // Number of seconds the machine was delivering large leak
        public float LargeLeakSeconds { get; set; }
        // Periodic Breathing Minutes (Seconds in v2.2)
        [Obsolete("This field is deprecated, please use PeriodicBreathingSeconds instead, which contains the same content, since this field was misnamed.")]
        public float PeriodicBreathingMinutes { get; set; }
        // Periodic Breathing seconds
        public float PeriodicBreathingSeconds { get; set; }
        // Number of seconds the machine was used
        public float Usage { get; set; }
        // Average leak value across a day
        public float AverageLeak { get; set; }
        // Average CPAP pressure value across a day
        public float AverageCPAP { get; set; }
        // Average EPAP pressure value across a day
        public float AverageEPAP { get; set; }
        // Average IPAP pressure value across a day
        public float AverageIPAP { get; set; }
        // 90th percentile of CPAP histogram ranges across a day
        public float NinetyPctCPAP { get; set; }
        // 90th percentile of EPAP histogram ranges across a day
        public float NinetyPctEPAP { get; set; }
        // 90th percentile of IPAP histogram ranges across a day
        public float NinetyPctIPAP { get; set; }
        // The Average Peak Pressure computed from the AutoSet CPAP Use data PFE.
        public float AutoCPAPPeakAverage { get; set; }
        // A flag representing whether the given night as been flagged as a suspect night when parsing
        public bool Suspect { get; set; }
        // Average Breath Rate
        public float AverageBreathRate { get; set; }
        // Average Exhaled tidal volume (Vte)
        public float AverageExhaledTidalVolume { get; set; }
        // Average Minute Ventilation (Ve)
        public float AverageMinuteVent { get; set; }
        // Inspiration-Expiration ratio
        public float Inspiration_Expiration_Ratio { get; set; }
        // Percentage of Patient Triggered Breaths
        public float AveragePercentPatientTriggeredBreaths { get; set; }
        // Average Unintentional Leak.
        public float AverageUnintentionalLeak { get; set; }
        // Average TiTot
        public float AverageTiTot { get; set; }
    }
}
