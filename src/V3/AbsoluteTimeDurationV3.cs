/*
 * Version-3 record of a point in time plus a duration, written as DateTime then TimeSpan and read
 * back in the same order. Durations keep only whole seconds. There is no older version, so reading
 * any other stored version throws NotSupportedException.
 */
using System;
using System.IO;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    public class AbsoluteTimeDurationV3 : BinaryMappedObjectV3
    {
        public DateTime AbsoluteDateTime { get; set; }
        public TimeSpan Duration { get; set; }

        protected sealed override object[] ValuesToSerialize { get { return new object[] { this.AbsoluteDateTime, this.Duration }; } }

        protected sealed override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.AbsoluteDateTime = readerToReadContentsFrom.ReadDateTime();
            this.Duration = readerToReadContentsFrom.ReadTimeSpan();
        }

        protected sealed override BinaryMappedObject PreviousVersion
        {
            // Reached only when a stored version below 3 is read.
            get { throw new NotSupportedException("No internal conversion from previous version available for V3.AbsoluteTimeDuration"); }
        }

        protected sealed override void ConvertFromPreviousVersion()
        {
            throw new NotSupportedException("No internal conversion from previous version available for V3.AbsoluteTimeDuration"); 
        }
    }
}
