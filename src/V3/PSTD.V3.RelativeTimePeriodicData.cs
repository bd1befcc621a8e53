namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;

    using Encore.Logger;
    using Encore.Utilities;

    using Zentevik.Obtedex.TherapyDataContainers.PTD;
    using Zentevik.Obtedex.TherapyDataContainers.Utilities;

    /// <summary>
    /// Class to store a periodic data signal that starts at a specific time.  This class supersedes the need to store 
    /// a timestamp with every periodic data point, when it is already the case that we store it with the summarized session.
    /// </summary>
    /// \ingroup sessionfilepersist
    public class RelativeTimePeriodicDataV3 : BinaryMappedObjectV3, IXmlDebug
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RelativeTimePeriodicDataV3()
        {
            // A new list is needed because LoadFromBinaryReader appends to PeriodicData without
            // creating it.
            this.PeriodicData = new List<int>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="relativeTimeFromSessionStart">
        /// The relative Time From Session Start.
        /// </param>
        /// <param name="periodInMSec">
        /// The period In M Sec.
        /// </param>
        /// <param name="periodicData">
        /// The periodic Data.
        /// </param>
        public RelativeTimePeriodicDataV3(
            TimeSpan relativeTimeFromSessionStart,
            uint periodInMSec,
            List<int> periodicData)
        {
            this.RelativeTime = relativeTimeFromSessionStart;
            this.Period = periodInMSec;
            // The list is kept by reference, and a null one makes Duration and serialisation
            // throw.
            this.PeriodicData = periodicData;
        } 
        
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the relative time from session start.
        /// </summary>
        public TimeSpan RelativeTime { get; set; }

        /// <summary>
        /// Gets the duration of the Data Series.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // uint times int is computed as a long, so it cannot overflow. For example, 20 ms
                // times 500 points gives 10 s.
                return TimeSpan.FromMilliseconds(this.Period * this.PeriodicData.Count);
            }
        }
        /// <summary>
        /// Gets or sets the period.
        /// </summary>
        public uint Period { get; set; }

        /// <summary>
        /// Gets or sets the actual data.
        /// </summary>
        public List<int> PeriodicData { get; set; } 
        #endregion

        #region BinaryMappedObject

        protected override object[] ValuesToSerialize
        {
            get
            {
                // The layout is the time, then the period, then the count, then each int. The
                // count has to come before the samples so the reader knows how many to read.
                return
                    new object[] { this.RelativeTime, this.Period, this.PeriodicData.Count, }.Concat(
                        this.PeriodicData.Cast<object>()).ToArray();
            }
        }
       
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.RelativeTime = readerToReadContentsFrom.ReadTimeSpan();
            this.Period = readerToReadContentsFrom.ReadUInt32();

            int numberOfPeriodicDataPoints = readerToReadContentsFrom.ReadInt32();

            for (int i = 0; i < numberOfPeriodicDataPoints; ++i)
            {
                // Samples are appended, so loading into an instance that already holds data adds
                // to it rather than replacing it.
                this.PeriodicData.Add(readerToReadContentsFrom.ReadInt32());
            }
        }

        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimePeriodicData");
            }
        }

        protected override void ConvertFromPreviousVersion()
        {
            throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimePeriodicData");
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
            // The element name is "RelativeTimeData", the same one RelativeTimeData uses, even
            // though this is periodic data.
            XmlElement node = document.CreateElement("RelativeTimeData");

            node.SetAttribute("RelativeTimeInSeconds", this.RelativeTime.TotalSeconds.ToString());
            node.SetAttribute("PeriodInMilliSeconds", this.Period.ToString());

            XMLUtility.ToXmlData<int>(document, node, this.PeriodicData, false);
            return node;

        }
        #endregion

        
    }
}
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    using System;
    using System.Collections.Generic;

    using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;

    /// <summary>
    /// Class to store a periodic data signal that starts at a specific time.  This class supersedes the need to store 
    /// a timestamp with every periodic data point, when it is already the case that we store it with the summarized session.
    /// </summary>
    /// \ingroup sessionfilepersist
    public class RelativeTimePeriodicData : RelativeTimePeriodicDataV3
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RelativeTimePeriodicData()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="relativeTimeFromSessionStart">
        /// The relative Time From Session Start.
        /// </param>
        /// <param name="periodInMSec">
        /// The period In M Sec.
        /// </param>
        /// <param name="periodicData">
        /// The periodic Data.
        /// </param>
        public RelativeTimePeriodicData(
            TimeSpan relativeTimeFromSessionStart,
            uint periodInMSec,
            List<int> periodicData)
            : base(relativeTimeFromSessionStart, periodInMSec, periodicData) { }

        #endregion

    }
}
