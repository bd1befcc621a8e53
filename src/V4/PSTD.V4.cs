namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V4
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;

    using Encore.Logger;
    using Encore.Utilities;

    using Zentevik.Obtedex.TherapyDataContainers.PSTD.V3;

    /// <summary>
    /// Defines a canonical format for Summarized Therapy Data.  The Summarized Therapy Data provides 
    /// summarized information (by PtdDateTime::RespiratoryDay).  The PSTD contains a vector of Summarized RespiratoryDays 
    /// and a vector of Summarized Sessions
    /// </summary>
    public class PatientSummarizedTherapyDataV4 : BinaryMappedObjectV4, IXmlDebug
    {
        #region Fields

        #region Private
        /// <summary>
        /// The previous version of this object, for binary deserialize. 
        /// </summary>
        private PatientSummarizedTherapyDataV3 previousVersion;
        #endregion

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public PatientSummarizedTherapyDataV4()
        { 
            // Both collections are sorted by key, so index 0 is always the earliest entry and the
            // last index the latest; the summary properties below rely on that ordering.
            this.SummarizedSessions = new SortedList<DateTime, SummarizedSession>();
            this.SummarizedDays = new SortedList<DateTime, SummarizedDay>();           
            // InteractionID is optional and stays null unless a caller sets it. It is not written
            // by ValuesToSerialize and not read back by LoadFromBinaryReader, so it never survives
            // a binary round trip.
            this.InteractionID = null;
        }
        #endregion Constructors and Destructors

        #region Properties
        
        /// <summary>
        /// Gets or sets the summarized sessions, keyed by start time.
        /// </summary>
        public SortedList<DateTime, SummarizedSession> SummarizedSessions { get; set; }

        /// <summary>
        /// Gets or sets the summarized days, keyed by day. This does not currently  take 
        /// into account the removal of summarized sessions. Once the summarized session is removed, the day isn't automatically removed
        /// </summary>
        public SortedList<DateTime, SummarizedDay> SummarizedDays { get; set; }

        /// <summary>
        /// Gets or sets the patient interaction ID.
        /// Note: This field is optional, and might not be populated.
        /// </summary>
        public int? InteractionID { get; set; }


        #region Read-Only

        /// <summary>
        /// Gets the Start Summarized Day for this PSTD.
        /// </summary>
        public DateTime SummaryStartDay
        {
            get
            {
                // An empty day list yields DateTime.MinValue. That value marks "no data", and
                // callers must not treat it as a real day.
                if (SummarizedDays.Values.Count > 0)
                {
                    // The value's own Day is returned, not the list key. AddSummarizedDay keys by
                    // Day, but a loaded record keys by the stored ctime value, so the two could
                    // differ if the file disagrees with the object.
                    return SummarizedDays.Values[0].Day;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Gets the End Summarized Day for this PSTD.
        /// </summary>
        public DateTime SummaryEndDay
        {
            get
            {
                // Count and Values.Count are the same for a SortedList. The last index is Count -
                // 1, for example 3 days give index 2.
                int size = SummarizedDays.Count;
                if (size > 0)
                {
                    return SummarizedDays.Values[size - 1].Day;
                }
                else
                {
                    // With no days the end is DateTime.MaxValue, so an empty record reports a
                    // start of MinValue and an end of MaxValue rather than throwing.
                    return DateTime.MaxValue;
                }
            }
        }

        /// <summary>
        /// Gets the Start Summarized Session for this PSTD.
        /// </summary>
        public DateTime SummaryStartSession
        {
            get
            {
                if (SummarizedSessions.Values.Count > 0)
                {
                    // This returns the first session's own StartTime rather than its key. The two
                    // match only when sessions were added through AddSummarizedSession.
                    return SummarizedSessions.Values[0].Information.StartTime;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Gets the End Summarized Session for this PSTD.
        /// </summary>
        public DateTime SummaryEndSession
        {
            get
            {
                int size = SummarizedSessions.Count;
                if (size > 0)
                {
                    // The end is the latest-starting session's start plus its duration. For
                    // example, a start of 22:00 with 8h gives 06:00 the next day. An earlier
                    // session that runs longer is not considered.
                    SessionInfo info = SummarizedSessions.Values[size - 1].Information;
                    return info.StartTime + info.Duration;
                }
                else
                {
                    // Empty sessions give MaxValue, in the same way as SummaryEndDay.
                    return DateTime.MaxValue;
                }
            }
        }
        #endregion
        #endregion Properties

        #region Organization Methods

        /// <summary>
        /// Adds a Summarized Day to this PSTD. Returns the status of the operation.
        /// </summary>
        /// <param name="summarizedDay">The summarized day to add.</param>
        /// <returns>The status of the operation.</returns>
        public PSTDOp_Status AddSummarizedDay(SummarizedDay summarizedDay)
        {
            PSTDOp_Status status = PSTDOp_Status.success;
            // A null argument returns at once without logging, and nothing is added.
            if (summarizedDay == null)
            {
                return PSTDOp_Status.failure_bad_input;
            }

            DateTime key = summarizedDay.Day;

            try
            {
                // A day with the same key replaces the existing entry, so adding a duplicate
                // succeeds and keeps the newer object.
                if (this.SummarizedDays.ContainsKey(key))
                {
                    this.SummarizedDays[key] = summarizedDay;
                }
                else
                {
                    this.SummarizedDays.Add(key, summarizedDay);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into failure_unknown_cause instead of
                // propagating. The collection is left as it was before the failing call.
                Log.LogError(
                    "PatientSummarizedTherapyData:AddSummarizedDay - SystemException Caught",
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType);
                status = PSTDOp_Status.failure_unknown_cause;
            }

            return status;
        }

        /// <summary>
        /// Removes a Summarized Day from this PSTD.
        /// </summary>
        /// <param name="dayToRemove">The day corresponding to the day to be removed..</param>
        /// <returns>value indicating whether the specified element was found and removed</returns>
        public bool RemoveSummarizedDay(DateTime dayToRemove)
        {
            // Removing a day does not remove sessions that fall on it. A missing key returns
            // false.
            return this.SummarizedDays.Remove(dayToRemove);
        }

        /// <summary>
        /// Adds a Summarized Session to this PSTD. Returns the status of the operation.
        /// </summary>
        /// <param name="summarizedSession">The summarized session to add.</param>
        /// <returns>The status of the operation.</returns>
        public PSTDOp_Status AddSummarizedSession(SummarizedSession summarizedSession)
        {
            PSTDOp_Status status = PSTDOp_Status.success;

            if (summarizedSession == null)
            {
                return PSTDOp_Status.failure_bad_input;
            }

            // Sessions are keyed by their start time
            DateTime key = summarizedSession.Information.StartTime;

            try
            {
                // This is an upsert: an existing start time is overwritten and the call still
                // returns success.
                if (this.SummarizedSessions.ContainsKey(key))
                {
                    this.SummarizedSessions[key] = summarizedSession;
                }
                else
                {
                    this.SummarizedSessions.Add(key, summarizedSession);
                }
            }
            catch (Exception ex)
            {
                Log.LogError(
                    "PatientSummarizedTherapyData:AddSummarizedSession - SystemException Caught",
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType);
                status = PSTDOp_Status.failure_unknown_cause;
            }

            return status;
        }

        /// <summary>
        /// Removes a Summarized session from this PSTD.
        /// </summary>
        /// <param name="sessionToRemove">The start time corresponding to the session to be removed.</param>
        /// <returns>value indicating whether the specified element was found and removed</returns>
        public bool RemoveSummarizedSession(DateTime sessionToRemove)
        {
            // Removing a session leaves its SummarizedDay in place, as the property comment on
            // SummarizedDays notes.
            return this.SummarizedSessions.Remove(sessionToRemove);
        }
        #endregion Organization Methods

        #region BinaryMappedObject

        /// <summary>
        /// The write layout must mirror LoadFromBinaryReader exactly: session count, then key and
        /// value pairs, then day count, then key and value pairs. Reordering either side breaks
        /// files that are already stored.
        /// </summary>
        protected override object[] ValuesToSerialize
        {
            get
            {
                // The count is written first so the reader knows how many key and value pairs
                // follow.
                object[] housekeepingInformation = new object[]
                    {
                        this.SummarizedSessions.Count,
                    };

                // SelectMany flattens each pair into two consecutive entries. Two sessions produce
                // [2, k1, v1, k2, v2].
                var arrayToAdd = housekeepingInformation.Concat(
                        this.SummarizedSessions.SelectMany(kvp => new object[] { kvp.Key, kvp.Value }))
                        .Concat(new object[] { this.SummarizedDays.Count });

                // The days block comes after all sessions. With 2 sessions and 1 day the array
                // holds 1 + 4 + 1 + 2 = 8 entries.
                return arrayToAdd.Concat(
                        this.SummarizedDays.SelectMany(kvp => new object[] { kvp.Key, kvp.Value }))
                        .ToArray();       
            }


        }

        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // Sessions must be read before days because they precede them in the stream.
            LoadSummarizedSessionsFromBinaryReader(readerToReadContentsFrom);
            LoadSummarizedDaysFromBinaryReader(readerToReadContentsFrom);
        }

        private void LoadSummarizedSessionsFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            int numberOfSummarizedSessions = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < numberOfSummarizedSessions; ++i)
            { 
                // Keys are read as a 32-bit ctime value while the writer emits a DateTime. The
                // base class's serialisation of DateTime has to produce exactly this form for the
                // round trip to work.
                uint key = readerToReadContentsFrom.ReadUInt32();
                SummarizedSession value = 
                    readerToReadContentsFrom.ReadBinaryMappedObject<SummarizedSession>();
                // Add throws on a duplicate key, so a stream with repeated session start times
                // fails to load rather than overwriting.
                this.SummarizedSessions.Add(Conversions.CtimeStructureToDateTime(key), value);
            }
        }
        private void LoadSummarizedDaysFromBinaryReader(BinaryReader readerToReadContentsFrom)
        {
            // A negative count skips the loop, and the result is an empty day list.
            int numberOfSummarizedDays = readerToReadContentsFrom.ReadInt32();
            for (int i = 0; i < numberOfSummarizedDays; ++i)
            {
                uint key = readerToReadContentsFrom.ReadUInt32();
                SummarizedDay value =
                    readerToReadContentsFrom.ReadBinaryMappedObject<SummarizedDay>();

                // As with sessions, a duplicate day key in the stream makes Add throw.
                this.SummarizedDays.Add(Conversions.CtimeStructureToDateTime(key), value);
            }
        }

        /// <summary>
        /// Each access creates a fresh V3 instance and keeps it in previousVersion.
        /// ConvertFromPreviousVersion then reads from that same instance, so the base must call
        /// this getter before converting.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion
        {
            get
            {
                this.previousVersion = new PatientSummarizedTherapyDataV3();
                return this.previousVersion;
            }
        }

        protected override void ConvertFromPreviousVersion()
        {

            // The V3 collections are taken over by reference and not copied, so V4 and the V3
            // instance share them afterwards. InteractionID stays null because V3 has no such
            // value here.
            this.SummarizedDays = this.previousVersion.SummarizedDays;
            this.SummarizedSessions = this.previousVersion.SummarizedSessions;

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
            XmlElement node = document.CreateElement("PatientSummarizedTherapyData");

            XmlElement attributesNode = document.CreateElement("Attributes");

            // DateTime.ToString uses the current culture, so this XML output varies by machine. It
            // is for debugging only.
            AddChildNode(document, attributesNode, "SummaryStartDay", "Value", this.SummaryStartDay.ToString());
            AddChildNode(document, attributesNode, "SummaryEndDay", "Value", this.SummaryEndDay.ToString());
            AddChildNode(document, attributesNode, "SummaryStartSession", "Value", this.SummaryStartSession.ToString());
            AddChildNode(document, attributesNode, "SummaryEndSession", "Value", this.SummaryEndSession.ToString());

            node.AppendChild(attributesNode);

            XmlElement summarizedDaysNode = document.CreateElement("SummarizedDays");
            // The properties are settable, so they can be null. A null collection produces an
            // element with no Count attribute, while the summary properties above would throw.
            if (this.SummarizedDays != null)
            { 
                summarizedDaysNode.SetAttribute("Count", this.SummarizedDays.Count.ToString());
                foreach (KeyValuePair<DateTime, SummarizedDay> kvp in this.SummarizedDays)
                {
                    XmlElement dayNode = document.CreateElement("Date");
                    dayNode.SetAttribute("Value", kvp.Key.ToString());
                    XmlNode data = kvp.Value.ToXml(document);
                    dayNode.AppendChild(data);
                    summarizedDaysNode.AppendChild(dayNode);
                }
            }

            node.AppendChild(summarizedDaysNode);

            XmlElement summarizedSessionsNode = document.CreateElement("SummarizedSessions");
            if (this.SummarizedSessions != null)
            {
                summarizedSessionsNode.SetAttribute("Count", this.SummarizedSessions.Count.ToString());
                foreach (KeyValuePair<DateTime, SummarizedSession> kvp in this.SummarizedSessions)
                {
                    // Session entries reuse the element name "Date", and the Value attribute holds
                    // the session start key.
                    XmlElement dayNode = document.CreateElement("Date");
                    dayNode.SetAttribute("Value", kvp.Key.ToString());
                    XmlNode data = kvp.Value.ToXml(document);
                    dayNode.AppendChild(data);
                    summarizedSessionsNode.AppendChild(dayNode);
                }
            }

            node.AppendChild(summarizedSessionsNode);

            return node;
        }
        #endregion



    }
}
namespace Zentevik.Obtedex.TherapyDataContainers.PSTD
{
    using Zentevik.Obtedex.TherapyDataContainers.PSTD.V4;

    /// <summary>
    /// Defines a canonical format for Summarized Therapy Data.  The Summarized Therapy Data provides 
    /// summarized information (by PtdDateTime::RespiratoryDay).  The PSTD contains a vector of Summarized RespiratoryDays 
    /// and a vector of Summarized Sessions
    /// </summary>
    public class PatientSummarizedTherapyData : PatientSummarizedTherapyDataV4
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public PatientSummarizedTherapyData()
        { 

        }                                   
        #endregion
    }
}
