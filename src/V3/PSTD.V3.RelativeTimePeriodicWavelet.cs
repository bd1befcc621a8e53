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
    /// Class to store a periodic data signal that starts at a specific time, including the session ID.  This class supersedes the need to store 
    /// a timestamp and SessionID with every periodic data point, when it is already the case that we store it with the summarized session.
    /// </summary>
    public class RelativeTimePeriodicWaveletV3 : BinaryMappedObjectV3, IXmlDebug
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RelativeTimePeriodicWaveletV3()
        {
            // A new list is needed because LoadFromBinaryReader appends with no null check.
            this.PeriodicData = new List<float>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="relativeTime">
        /// The relative Time From Session Start.
        /// </param>
        /// <param name="sessionID">
        /// The Session ID.
        /// </param>
        /// <param name="data">
        /// The periodic Data.
        /// </param>
        public RelativeTimePeriodicWaveletV3(
            TimeSpan relativeTime,
            uint sessionID,
            List<float> data)
        {
            this.RelativeTime = relativeTime;
            this.SessionID = sessionID;
            this.PeriodicData = data;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the actual data.
        /// </summary>
        public List<float> PeriodicData { get; set; }

        /// <summary>
        /// Gets or sets the relative time from session start.
        /// </summary>
        public TimeSpan RelativeTime { get; set; }

        /// <summary>
        /// Gets or sets the session identification number.
        /// </summary>
        public uint SessionID { get; set; }

        #endregion

        #region BinaryMappedObject

        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimePeriodicWavelet");
            }
        }

        protected override object[] ValuesToSerialize
        {
            get
            {
                // The session ID is written between the time and the count. Each sample is then a
                // 4-byte float, in contrast with the int samples in RelativeTimePeriodicData.
                return
                    new object[] { this.RelativeTime, this.SessionID, this.PeriodicData.Count }.Concat(
                        this.PeriodicData.Cast<object>()).ToArray();
            }
        }

        protected override void ConvertFromPreviousVersion()
        {
            throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimePeriodicWavelet");
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            this.RelativeTime = readerToReadContentsFrom.ReadTimeSpan();
            this.SessionID = readerToReadContentsFrom.ReadUInt32();

            int numberOfPeriodicDataPoints = readerToReadContentsFrom.ReadInt32();

            for (int i = 0; i < numberOfPeriodicDataPoints; ++i)
            {
                // Samples are appended, so calling this on a populated instance would concatenate
                // the old and new data.
                this.PeriodicData.Add(readerToReadContentsFrom.ReadSingle());
            }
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
            XmlElement node = document.CreateElement("RelativeTimePeriodicWavelet");

            // TotalSeconds formatting follows the current culture, in the same way as the
            // channel's wavelet keys.
            node.SetAttribute("RelativeTimeInSeconds", this.RelativeTime.TotalSeconds.ToString());
            node.SetAttribute("SessionID", this.SessionID.ToString());

            XMLUtility.ToXmlData<float>(document, node, this.PeriodicData, false);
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
    /// Class to store a periodic data signal that starts at a specific time, including the session ID.  This class supersedes the need to store 
    /// a timestamp and SessionID with every periodic data point, when it is already the case that we store it with the summarized session.
    /// </summary>
    public class RelativeTimePeriodicWavelet : RelativeTimePeriodicWaveletV3
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RelativeTimePeriodicWavelet()
        { }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="relativeTime">
        /// The relative Time From Session Start.
        /// </param>
        /// <param name="sessionID">
        /// The Session ID.
        /// </param>
        /// <param name="data">
        /// The periodic Data.
        /// </param>
        public RelativeTimePeriodicWavelet(
            TimeSpan relativeTime,
            uint sessionID,
            List<float> data)
            : base(relativeTime, sessionID, data) { }

        #endregion

    }
}
