using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    /// <summary>
    /// Date plus a set of statistics keyed by kind. The count and each key are written as a byte,
    /// so at most 255 entries, and key values must stay below 256.
    /// </summary>
    public class HealthStatsV3 : BinaryMappedObjectV3
    {
        public DateTime Date { get; set; }
        public SortedList<HealthNotificationStatistics, float> Stats { get; set; }

        public HealthStatsV3()
        {
            this.Stats = new SortedList<HealthNotificationStatistics, float>();
        }

        public HealthStatsV3(DateTime date)
        {
            this.Date = date;
            this.Stats = new SortedList<HealthNotificationStatistics, float>();
        }

        /// <summary>
        /// Adds a statistic to the internal sorted list.
        /// </summary>
        /// <param name="setting">HealthNotificationStatistics to be added..</param>
        /// <param name="value">float The value of the statistic in decimal format. Can use a separate method to convert milliseconds to hours, or seconds to minutes.</param>
        /// <returns>bool True if the setting was successfully added.</returns>
        public bool AddStatistic(HealthNotificationStatistics setting, float value)
        {
            if (this.Stats.ContainsKey(setting))
            {
                this.Stats[setting] = value;
            }
            else
            {
                this.Stats.Add(setting, value);
            }
            return true;
        }

        /// <summary>
        /// Fetches a statistic from the internal sorted list. Used to verify that a statistic has been properly added and retrieve the value.
        /// </summary>
        /// <param name="statistic">HealthNotificationStatistics amount to fetch. Will return -1 if the setting was not found.</param>
        /// <returns>float Value of the statistic.</returns>
        public float GetStatistic(HealthNotificationStatistics statistic)
        {
            float gatheredStat = 0.0f;
            if (!Stats.TryGetValue(statistic, out gatheredStat))
            {
                // -1 marks a missing statistic, so callers cannot tell it apart from a stored
                // value of -1.
                gatheredStat = -1.0f;
            }
            return gatheredStat;
        }

        /// <summary>
        /// Returns the AHI by summing the AI, CAI, OAI, and HI measurements.
        /// </summary>
        /// <returns>float The summation of the AI, CAI, OAI, and HI values.</returns>
        public float getAHI()
        {
            //  Convert the fetched stat to a float rounded to 1 decimal place. This will make the number visible in debugging instead of scientific notation.
            float AHI = -1.0f;
            // Each index is rounded to one decimal place before summing. Missing or negative ones
            // are skipped, and if all are missing the result is -1. For example, AI 2.04 and HI
            // 1.26 give 2.0 + 1.3 = 3.3.
            float AI, HI, CAI, OAI;
            AI = Convert.ToSingle(Math.Round(GetStatistic(HealthNotificationStatistics.ApneaIndex), 1));
            HI = Convert.ToSingle(Math.Round(GetStatistic(HealthNotificationStatistics.HypopneaIndex), 1));
            CAI = Convert.ToSingle(Math.Round(GetStatistic(HealthNotificationStatistics.ClearAirwayApneaIndex), 1));
            OAI = Convert.ToSingle(Math.Round(GetStatistic(HealthNotificationStatistics.ObstructedAirwayApneaIndex), 1));
            if (AI >= 0)
            {
                AHI = AI;
            }
            if (CAI >= 0)
            {
                AHI = (AHI < 0) ? CAI : AHI + CAI;
            }
            if (OAI >= 0)
            {
                AHI = (AHI < 0) ? OAI : AHI + OAI;
            }
            if (HI >= 0)
            {
                AHI = (AHI < 0) ? HI : AHI + HI;
            }
            return AHI;
        }

        protected sealed override object[] ValuesToSerialize
        {
            get
            {
                object[] introValues = new object[]
                {
                    this.Date,
                    (byte)this.Stats.Count
                };

                // Layout: date, count byte, then a key byte and a float for each entry, in sorted
                // key order.
                return introValues.Concat(Stats.SelectMany(kvp => new object[] { (byte)kvp.Key, kvp.Value })).ToArray();
            }
        }

        protected sealed override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.Date = readerToReadContentsFrom.ReadDateTime();

            byte count = readerToReadContentsFrom.ReadByte();
            this.Stats = new SortedList<HealthNotificationStatistics, float>(count);
            for (int i = 0; i < count; i++)
            {
                HealthNotificationStatistics hns = (HealthNotificationStatistics)readerToReadContentsFrom.ReadByte();
                float val = readerToReadContentsFrom.ReadSingle();
                // A duplicate key in the stored data makes Add throw, which the serializer reports
                // as a failure.
                Stats.Add(hns, val);
            }
        }

        protected sealed override BinaryMappedObject PreviousVersion
        {
            get { throw new NotSupportedException("No internal conversion from previous version available for V3.HealthStats"); }
        }

        protected sealed override void ConvertFromPreviousVersion()
        {
                throw new NotSupportedException("No internal conversion from previous version available for V3.HealthStats"); 
        }
    }
}
