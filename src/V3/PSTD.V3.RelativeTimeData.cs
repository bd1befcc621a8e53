namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    using System;
    using System.IO;
    using System.Xml;

    using Encore.Logger;

    using Zentevik.Obtedex.TherapyDataContainers.PTD;

    /// <summary>
    /// This class allows workers within the Encore backend to specify that an event,
    /// with a start time, duration, associated value has occurred.
    /// </summary>
    public class RelativeTimeDataV3 : BinaryMappedObjectV3, IXmlDebug
    {
        #region Properties

        /// <summary>
        /// Gets or sets the start time of the event.
        /// </summary>
        public TimeSpan RelativeTime { get; set; }

        /// <summary>
        /// Gets or sets the duration of the event.
        /// </summary>
        public TimeSpan Duration { get; set; }
 
        /// <summary>
        /// Gets or sets the type of device channel being logged.
        /// </summary>
        public EventLocationWithinSession LocationLogged { get; set; }

        /// <summary>
        /// Gets of sets the value of the event.
        /// </summary>
        public float Value { get; set; }        
        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RelativeTimeDataV3()
        {
            // Only the parameterless constructor sets Unknown. The other constructor requires an
            // explicit location.
            this.LocationLogged = EventLocationWithinSession.Unknown;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="relativeTimeFromSessionStart">
        /// The relative Time From Session Start.
        /// </param>
        /// <param name="duration">
        /// The duration.
        /// </param>
        /// <param name="value">
        /// Float payload for event.
        /// </param>
        /// <param name="locationLogged">
        /// location event was logged
        /// </param>
        public RelativeTimeDataV3(
            TimeSpan relativeTimeFromSessionStart, 
            TimeSpan duration, 
            float value, 
            EventLocationWithinSession locationLogged)
        {
            this.RelativeTime = relativeTimeFromSessionStart;
            this.Duration = duration;
            this.Value = value;
            this.LocationLogged = locationLogged;
        }
        #endregion

        #region BinaryMappedObject

        protected override object[] ValuesToSerialize
        {
            get
            {
                // The field order is RelativeTime, Duration, a one-byte location, then Value.
                // LoadFromBinaryReader reads in the same order, and the two must change together.
                return new object[] {this.RelativeTime, this.Duration, (byte)this.LocationLogged, this.Value,};
            }
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.RelativeTime = readerToReadContentsFrom.ReadTimeSpan();
            this.Duration = readerToReadContentsFrom.ReadTimeSpan();
            // The location is stored as one byte, so enum values must stay within 0 to 255 to
            // survive the round trip. An unknown byte is cast without any check.
            this.LocationLogged = (EventLocationWithinSession)readerToReadContentsFrom.ReadByte();
            this.Value = readerToReadContentsFrom.ReadSingle();
        }

        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                // V3 is the oldest format for this type. Any stream that claims an older version
                // fails here instead of being converted.
                throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimeData");
            }
        }

        protected override void ConvertFromPreviousVersion()
        {
            throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimeData");
        }

        #endregion

        #region IXmlDebug
        /// <summary>
        /// Allows the object to provide Extended Object Model information.
        /// </summary>
        /// <param name="document">The xml document that we are constructing.</param>
        /// <returns>The XmlElement.</returns>
        public virtual XmlNode ToXml(XmlDocument document)
        {
            XmlElement node = document.CreateElement("RelativeTimeData");

            node.SetAttribute("RelativeTime", this.RelativeTime.ToString());
            node.SetAttribute("Duration", this.Duration.ToString());
            // float.ToString uses the current culture, so the decimal separator can vary.
            node.SetAttribute("Value", this.Value.ToString());
            node.SetAttribute("LocationLogged", this.LocationLogged.ToString());
            return node;
        }
        #endregion
    }
}
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    using System;

    using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;
    using Zentevik.Obtedex.TherapyDataContainers.PTD;

    /// <summary>
    /// This class allows workers within the Encore backend to specify that an event,
    /// with a unique start time, with associated duration, and value has occurred. 
    /// </summary>
    public class RelativeTimeData : RelativeTimeDataV3
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RelativeTimeData()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="relativeTimeFromSessionStart">
        /// The relative Time From Session Start.
        /// </param>
        /// <param name="duration">
        /// The duration.
        /// </param>
        /// <param name="value">
        /// Float payload for event.
        /// </param>
        /// <param name="locationLogged">
        /// location event was logged
        /// </param>
        public RelativeTimeData(
            TimeSpan relativeTimeFromSessionStart,
            TimeSpan duration,
            float value,
            EventLocationWithinSession locationLogged)
            : base(relativeTimeFromSessionStart, duration, value, locationLogged) {}
        #endregion

    }
}
