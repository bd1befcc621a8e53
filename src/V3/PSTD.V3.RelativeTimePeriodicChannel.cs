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
    /// Class to store the timing and periodic data for a channel within a session.
    /// </summary>
    /// <remarks>Outdated class - typically this has one or more signals with the same driver mode and calibration format.  This class
    /// is used to store all the data for the signals corresponding to the driver mode and calibration format.  For example, a DeltaFlow and Leak
    /// signal would have the same driver mode and calibration format, and would be stored in one RelativeTimePeriodicChannel instance.  A TotalFlow signal would require
    /// a separate calibration format, and so would be stored in a separate RelativeTimePeriodicChannel instance.</remarks>
    public class RelativeTimePeriodicChannelV3 : BinaryMappedObjectV3, IXmlDebug
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>Technically only for backwards compatibility.  Do not use.</remarks>
        public RelativeTimePeriodicChannelV3()
        {
            // A channel built this way has zero range and zero period, so DurationOfWavelet
            // returns zero for it until those values are set.
            this.ChannelType = PeriodicChannelTypes.Unknown;
            this.Wavelets = new Dictionary<string, RelativeTimePeriodicWavelet>();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channelType">
        /// The channel type.
        /// </param>
        /// <param name="minOfRange">
        /// The minimum of range.
        /// </param>
        /// <param name="maxOfRange">
        /// Max of range.
        /// </param>
        /// <param name="periodInMilliseconds">
        /// The period in milliseconds.
        /// </param>
        /// <param name="wavelets">
        /// The wavelets.
        /// </param>
        public RelativeTimePeriodicChannelV3(
            PeriodicChannelTypes channelType,
            long minOfRange,
            long maxOfRange,
            uint periodInMilliseconds,
            Dictionary<string, RelativeTimePeriodicWavelet> wavelets)
        {
            this.ChannelType = channelType;
            this.MinOfRange = minOfRange;
            this.MaxOfRange = maxOfRange;
            this.PeriodInMilliseconds = periodInMilliseconds;
            // The caller's dictionary is stored as is, not copied, and it may be null. AddWavelet
            // tolerates null, but ValuesToSerialize and ToXml do not.
            this.Wavelets = wavelets;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channelType">
        /// The channel type.
        /// </param>
        /// <param name="minOfRange">
        /// The minimum of range.
        /// </param>
        /// <param name="maxOfRange">
        /// Max of range.
        /// </param>
        /// <param name="periodInMilliseconds">
        /// The period in milliseconds.
        /// </param>
        public RelativeTimePeriodicChannelV3(
                PeriodicChannelTypes channelType,
                long minOfRange,
                long maxOfRange,
                uint periodInMilliseconds)
        {
            this.ChannelType = channelType;
            // Max is set before min here, which differs from the other constructor but has no
            // effect, since these are plain property sets.
            this.MaxOfRange = maxOfRange;
            this.MinOfRange = minOfRange;
            this.PeriodInMilliseconds = periodInMilliseconds;
            this.Wavelets = new Dictionary<string, RelativeTimePeriodicWavelet>();
        }
        #endregion Constructors and Destructors

        #region Properties

        /// <summary>
        /// Gets or sets the channel type of this periodic channel.
        /// </summary>
        public PeriodicChannelTypes ChannelType { get; set; }

        /// <summary>
        /// Gets or sets the minimum of the range for calibration of signals stored in this channel.
        /// </summary>
        public long MinOfRange { get; set; }
        
        /// <summary>
        /// Gets or sets the maximum of the range for calibration of signals stored in this channel.
        /// </summary>
        public long MaxOfRange { get; set; }

        /// <summary>
        /// Gets or sets the base sampling period in msec for signals stored within this channel.
        /// </summary>
        public uint PeriodInMilliseconds { get; set; }

        /// <summary>
        /// Gets or sets the Dictionary of wavelets associated with this channel.
        /// </summary>
        public Dictionary<string, RelativeTimePeriodicWavelet> Wavelets { get; set; }
        #endregion Properties

        #region Organization Methods
        /// <summary>
        /// Add a wavelet to the Channel.
        /// </summary>
        /// <param name="wavelet"> Wavelet to be added.</param>
        /// <returns> Indicates success of insertion.</returns>
        public bool AddWavelet(RelativeTimePeriodicWavelet wavelet)
        {
            if (wavelet == null)
            {
                throw new ArgumentNullException("wavelet");
            }

            // This restores a dictionary that a caller set to null, so the first AddWavelet after
            // that succeeds.
            if (this.Wavelets == null)
            {
                this.Wavelets = new Dictionary<string, RelativeTimePeriodicWavelet>();
            }
                
            // The key combines the start offset in seconds and the session ID. Adding two wavelets
            // with the same pair returns false, and the existing one is kept.
            string key = CreateWaveletKey(wavelet);

            if (this.Wavelets.ContainsKey(key))
            {
                return false;
            }

            this.Wavelets.Add(key, wavelet);
            return true;
        }

        /// <summary>
        /// Create a Wavelet Key given a Wavelet.
        /// </summary>
        /// <param name="wavelet">Wavelet to create key for.</param>
        /// <returns>Key along with s info.</returns>
        private static string CreateWaveletKey(RelativeTimePeriodicWavelet wavelet)
        {
            // TotalSeconds.ToString depends on culture, so 1.5 seconds can become "1.5_7" or
            // "1,5_7". Keys built on one culture will not match lookups built on another.
            return string.Format("{0}_{1}", wavelet.RelativeTime.TotalSeconds.ToString(), wavelet.SessionID);
        }

        /// <summary>
        /// Returns the duration of time represented by the Wavelet Data.
        /// </summary>
        /// <param name="wavelet">Wavelet whose Duration is requested.</param>
        /// <returns>Duration this wavelet represents.</returns>
        public TimeSpan DurationOfWavelet(RelativeTimePeriodicWavelet wavelet)
        {
            // uint times int is computed as a long, so it cannot overflow. For example, 40 ms
            // times 250 samples gives 10000 ms, or 10 s. The wavelet's own period is not consulted.
            double durationMSec = this.PeriodInMilliseconds * wavelet.PeriodicData.Count;
            return TimeSpan.FromMilliseconds(durationMSec);
        }
        #endregion Organization Methods

        #region PTD.Data Serializatoin

        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimePeriodicChannel");
            }
        }

        protected override object[] ValuesToSerialize
        {
            get
            {
                // Max is written before min, and LoadFromBinaryReader reads them in that same
                // order. Swapping only one side would exchange the two values.
                object[] housekeepingInformation = new object[] 
                    { 
                        (byte)this.ChannelType,
                        this.MaxOfRange,
                        this.MinOfRange,
                        this.PeriodInMilliseconds,
                        this.Wavelets.Count,
                    };

                // Each wavelet is written as its string key followed by the object. The reader
                // uses the stored key rather than rebuilding it through CreateWaveletKey.
                return housekeepingInformation.Concat(
                    this.Wavelets.SelectMany(kvp => new object[] { kvp.Key, kvp.Value })).ToArray();
            }
        }

        protected override void ConvertFromPreviousVersion()
        {
            throw new NotSupportedException("No internal conversion from previous version available for V3.RelativeTimePeriodicChannel");
        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // The channel type is a single byte, so enum values above 255 cannot be stored.
            this.ChannelType = (PeriodicChannelTypes)readerToReadContentsFrom.ReadByte();
            this.MaxOfRange = readerToReadContentsFrom.ReadInt64();
            this.MinOfRange = readerToReadContentsFrom.ReadInt64();
            this.PeriodInMilliseconds = readerToReadContentsFrom.ReadUInt32();
            this.LoadWavelets(readerToReadContentsFrom);
        }

        /// <summary>
        /// Loads the wavelets from the Binary Reader.
        /// </summary>
        /// <param name="readerToReadContentsFrom">Reader to read from.</param>
        private void LoadWavelets(BinaryReader readerToReadContentsFrom)
        {
            int numberOfWavelets = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < numberOfWavelets; ++i)
            {
                string key = readerToReadContentsFrom.ReadString();
                RelativeTimePeriodicWavelet value =
                    readerToReadContentsFrom.ReadBinaryMappedObject<RelativeTimePeriodicWavelet>();
                // This appends to the dictionary the constructor created. A duplicate key in the
                // stream makes Add throw.
                this.Wavelets.Add(key, value);
            }
        }

        public XmlNode ToXml(XmlDocument document)
        {
            XmlElement node = document.CreateElement("RelativeTimePeriodicChannel");
            XmlElement attributesNode = document.CreateElement("Attributes");

            AddChildNode(document, attributesNode, "ChannelType", "Value", this.ChannelType.ToString());
            AddChildNode(document, attributesNode, "MaxOfRange", "Value", this.MaxOfRange.ToString());
            AddChildNode(document, attributesNode, "MinOfRange", "Value", this.MinOfRange.ToString());
            AddChildNode(
                document,
                attributesNode,
                "PeriodInMilliseconds",
                "Value",
                this.PeriodInMilliseconds.ToString());

            node.AppendChild(attributesNode);

            XmlElement waveletsNode = document.CreateElement("Wavelets");
            node.AppendChild(waveletsNode);
  
            foreach (string key in this.Wavelets.Keys)
            {    
                XmlElement waveletNode = document.CreateElement("Wavelet");
                waveletNode.SetAttribute("Key", key);

                RelativeTimePeriodicWavelet wavelet;
                // Looking up the value by key repeats work that iterating over pairs would avoid.
                // The result is never null here because each key comes from the same dictionary.
                this.Wavelets.TryGetValue(key, out wavelet);

                waveletNode.AppendChild(wavelet.ToXml(document));

                waveletsNode.AppendChild(waveletNode);
            }

            return node;
        }
        #endregion PTD.Data Serializatoin
    }
}
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    using System.Collections.Generic;

    using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;
    using Zentevik.Obtedex.TherapyDataContainers.PTD;

    /// <summary>
    /// Class to store the timing and periodic data for a channel within a session.
    /// </summary>
    /// <remarks>Outdated class - typically this has one or more signals with the same driver mode and calibration format.  This class
    /// is used to store all the data for the signals corresponding to the driver mode and calibration format.  For example, a DeltaFlow and Leak
    /// signal would have the same driver mode and calibration format, and would be stored in one RelativeTimePeriodicChannel instance.  A TotalFlow signal would require
    /// a separate calibration format, and so would be stored in a separate RelativeTimePeriodicChannel instance.</remarks>
    public class RelativeTimePeriodicChannel : RelativeTimePeriodicChannelV3
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public RelativeTimePeriodicChannel()
        { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channelType">
        /// The channel type.
        /// </param>
        /// <param name="minOfRange">
        /// The minimum of range.
        /// </param>
        /// <param name="maxOfRange">
        /// Max of range.
        /// </param>
        /// <param name="periodInMilliseconds">
        /// The period in milliseconds.
        /// </param>
        public RelativeTimePeriodicChannel(
            PeriodicChannelTypes channelType,
            long minOfRange,
            long maxOfRange,
            uint periodInMilliseconds)
            : base(channelType, minOfRange, maxOfRange, periodInMilliseconds)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channelType">
        /// The channel type.
        /// </param>
        /// <param name="minOfRange">
        /// The minimum of range.
        /// </param>
        /// <param name="maxOfRange">
        /// Max of range.
        /// </param>
        /// <param name="periodInMilliseconds">
        /// The period in milliseconds.
        /// </param>
        /// <param name="wavelets">
        /// The wavelets.
        /// </param>
        public RelativeTimePeriodicChannel(
                PeriodicChannelTypes channelType,
                long minOfRange,
                long maxOfRange,
                uint periodInMilliseconds,
                Dictionary<string, RelativeTimePeriodicWavelet> wavelets)
            : base(channelType, minOfRange, maxOfRange, periodInMilliseconds, wavelets)
        {
        }

        #endregion Constructors and Destructors
    }
}
