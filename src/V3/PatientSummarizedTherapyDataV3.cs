/*
 * Holds a patient's summarized therapy data in two sorted collections: summarized sessions keyed
 * by start time and summarized days keyed by day, plus a DST flag and an optional interaction id.
 * The add methods insert or replace entries under a key taken from the item itself. The Summary
 * properties read the first and last entries to give the covered range, falling back to
 * DateTime.MinValue or MaxValue when a collection is empty. Serialization writes the flag, then
 * each collection as a count followed by key and value pairs; loading reads them back in that
 * order into the collections the constructor created.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

using Encore.Logger;
using Encore.Utilities;
using Zentevik.Obtedex.TherapyDataContainers.Base;

namespace Zentevik.Obtedex.TherapyDataContainers.PSTD.V3 {
    public class PatientSummarizedTherapyDataV3 : BinaryMappedObjectV3, IXmlDebug {
        #region Constructors

        /// <summary>
        /// Creates both sorted lists up front. LoadFromBinaryReader depends on this because it adds
        /// to the lists rather than creating them.
        /// </summary>
        public PatientSummarizedTherapyDataV3() {
            this.DSTExactStored = false;
            this.SummarizedSessions = new System.Collections.Generic.SortedList<System.DateTime, SummarizedSession>();
            this.SummarizedDays = new System.Collections.Generic.SortedList<System.DateTime, SummarizedDay>();
            this.InteractionID = null;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Written first in the binary layout and read first on load.
        /// </summary>
        public bool DSTExactStored { get; set; }
        /// <summary>
        /// SortedList keeps entries in ascending key order, which the Summary properties depend on
        /// when they read index 0 and the last index.
        /// </summary>
        public System.Collections.Generic.SortedList<System.DateTime, SummarizedSession> SummarizedSessions { get; set; }
        public System.Collections.Generic.SortedList<System.DateTime, SummarizedDay> SummarizedDays { get; set; }
        /// <summary>
        /// Kept only in memory: neither ValuesToSerialize nor LoadFromBinaryReader touches it.
        /// </summary>
        public int? InteractionID { get; set; }
        /// <summary>
        /// Gives the earliest day, or DateTime.MinValue when there are no days. It reads the Day of
        /// the stored value, which AddSummarizedDay also uses as the key.
        /// </summary>
        public System.DateTime SummaryStartDay {
            get {
                if (this.SummarizedDays.Values.Count > 0) {
                    return this.SummarizedDays.Values[0].Day;
                }
                else {
                    return System.DateTime.MinValue;
                }
            }
        }
        /// <summary>
        /// Gives the latest day, or DateTime.MaxValue when empty, so an empty container reports the
        /// widest possible range rather than an empty one.
        /// </summary>
        public System.DateTime SummaryEndDay {
            get {
                int summarizedDaysCount = this.SummarizedDays.Count;
                if (summarizedDaysCount > 0) {
                    return this.SummarizedDays.Values[summarizedDaysCount - 1].Day;
                }
                else {
                    return System.DateTime.MaxValue;
                }
            }
        }
        /// <summary>
        /// Gives the start of the earliest-keyed session, or DateTime.MinValue when there are no
        /// sessions.
        /// </summary>
        public System.DateTime SummaryStartSession {
            get {
                if (this.SummarizedSessions.Values.Count > 0) {
                    return this.SummarizedSessions.Values[0].Information.StartTime;
                }
                else {
                    return System.DateTime.MinValue;
                }
            }
        }
        /// <summary>
        /// Gives the end of the session with the latest start, computed as start plus duration. For
        /// example, a last session starting at 22:00 with a 7 hour duration gives 05:00 the next
        /// day. An earlier session that runs longer is not considered.
        /// </summary>
        public System.DateTime SummaryEndSession {
            get {
                int summarizedSessionsCount = this.SummarizedSessions.Count;

                if (summarizedSessionsCount > 0) {
                    SessionInfo lastSessionInfo = this.SummarizedSessions.Values[summarizedSessionsCount - 1].Information;

                    return lastSessionInfo.StartTime + lastSessionInfo.Duration;
                } else {
                    return System.DateTime.MaxValue;
                }
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Add a SummarizedDay to PSTD
        /// </summary>
        /// <param name="summarizedDay">The <see cref="SummarizedDay"/> to add to the data container</param>
        /// <returns>Result of attempting to add the <see cref="SummarizedDay"/> to the data container</returns>
        /// <seealso cref="PSTDOp_Status"/>
        public PSTDOp_Status AddSummarizedDay(SummarizedDay summarizedDay) {
            PSTDOp_Status status = PSTDOp_Status.success;

            // A null day is rejected before its Day is read, returning failure_bad_input and
            // leaving the collection unchanged.
            if (summarizedDay == null) {
                status = PSTDOp_Status.failure_bad_input;
                return status;
            }

            System.DateTime day = summarizedDay.Day;

            try {
                // A second entry for the same day replaces the stored one instead of failing, so
                // only the last one added is kept; SortedList.Add alone would throw on a duplicate
                // key.
                if (this.SummarizedDays.ContainsKey(day)) {
                    this.SummarizedDays[day] = summarizedDay;
                }
                else {
                    this.SummarizedDays.Add(day, summarizedDay);
                }
            }
            catch (System.Exception ex) {
                Log.LogError(
                    "PatientSummarizedTherapyData:AddSummarizedDay - SystemException Caught",
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType);
                status = PSTDOp_Status.failure_unknown_cause;
            }

            return status;
        }

        /// <summary>
        /// Removes the indicated <see cref="SummarizedDay"/> from <see cref="SummarizedDays"/>
        /// </summary>
        /// <param name="dayToRemove">The <see cref="System.DateTime"/> representing the day to remove</param>
        /// <returns>If successful returns true; else returns false</returns>
        public bool RemoveSummarizedDay(System.DateTime dayToRemove) {
            // Matches the exact DateTime key, so a value differing only in time of day removes
            // nothing and returns false.
            return this.SummarizedDays.Remove(dayToRemove);
        }

        /// <summary>
        /// Add a SummarizedSession to PSTD
        /// </summary>
        /// <param name="summarizedSession">The <see cref="SummarizedSession"/> to add to the data container</param>
        /// <returns>Result of attempting to add the <see cref="SummarizedSession"/> to the data container</returns>
        /// <seealso cref="PSTDOp_Status"/>
        public PSTDOp_Status AddSummarizedSession(SummarizedSession summarizedSession) {
            PSTDOp_Status status = PSTDOp_Status.success;

            // A null session is rejected with failure_bad_input before any of its members are
            // read.
            if (summarizedSession == null) {
                status = PSTDOp_Status.failure_bad_input;
                return status;
            }

            // Information must not be null: it is read outside the try block, so a failure here
            // reaches the caller as an exception, not as a status.
            System.DateTime sessionStart = summarizedSession.Information.StartTime;
            try {
                // Sessions with the same start time replace each other, as days do in
                // AddSummarizedDay.
                if (this.SummarizedSessions.ContainsKey(sessionStart)) {
                    this.SummarizedSessions[sessionStart] = summarizedSession;
                }
                else {
                    this.SummarizedSessions.Add(sessionStart, summarizedSession);
                }
            }
            catch (System.Exception ex) {
                Log.LogError(
                    "PatientSummarizedTherapyData:AddSummarizedSession - SystemException Caught",
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType);
                status = PSTDOp_Status.failure_unknown_cause;
            }

            return status;
        }

        /// <summary>
        /// Removes the indicated <see cref="SummarizedSession"/> from <see cref="SummarizedSessions"/>.
        /// </summary>
        /// <param name="sessionToRemove">The <see cref="System.DateTime"/> representing the start of the session to be removed</param>
        /// <returns>If successful returns true; else returns false</returns>
        public bool RemoveSummarizedSession(System.DateTime sessionToRemove) {
            // Removes only a session keyed by exactly this start time and returns false when none
            // matches.
            return this.SummarizedSessions.Remove(sessionToRemove);
        }

        #endregion Public Methods

        #region Serialization

        protected override object[] ValuesToSerialize {
            get {
                // Produces this layout: DSTExactStored, session count, a key and value per
                // session, day count, then a key and value per day. For example, two sessions and
                // one day give 1 + 1 + 4 + 1 + 2 = 9 values.
                object[] introValues = {
                                           this.DSTExactStored,

                                           // We store the count first to avoid blank TimeStamp entries, which means that during load we know
                                           // how many entries are expected to be found.
                                           this.SummarizedSessions.Count,
                                       };
                // SelectMany flattens each pair into two consecutive values, key first, in
                // ascending key order.
                System.Collections.Generic.IEnumerable<object> sessions = introValues.Concat(
                    this.SummarizedSessions.SelectMany(
                        kvp => new object[] {kvp.Key, kvp.Value}));

                System.Collections.Generic.IEnumerable<object> beforeDays = sessions.Concat(
                    new object[] {
                                     this.SummarizedDays.Count,
                                 });

                return beforeDays.Concat(
                    this.SummarizedDays.SelectMany(
                        kvp => new object[] {kvp.Key, kvp.Value})).ToArray();
            }
        }

        /// <summary>
        /// Reads in the order ValuesToSerialize writes (flag, sessions, days); swapping the two
        /// helper calls would misread the stream.
        /// </summary>
        protected override void LoadFromBinaryReader(BinaryReader readerToReadContentsFrom) {
            this.DSTExactStored = readerToReadContentsFrom.ReadBoolean();
            LoadSummarizedSessionsFromBinaryReader(readerToReadContentsFrom);
            LoadSummarizedDaysFromBinaryReader(readerToReadContentsFrom);
        }

        private void LoadSummarizedSessionsFromBinaryReader(BinaryReader readerToReadContentsFrom) {

            // The count written before the entries tells the loop how many key and value pairs
            // follow; a count of zero reads nothing.
            int sessionDataCount = readerToReadContentsFrom.ReadInt32();

            for (int i = 0; i < sessionDataCount; i++) {
                // Each key is read as a 32-bit ctime value and converted through
                // Conversions.CtimeStructureToDateTime, independently of the session's own start
                // time.
                System.DateTime sessionDate = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
                SummarizedSession session = readerToReadContentsFrom.ReadBinaryMappedObject<SummarizedSession>();
                // SortedList.Add throws on a key already present, including one held before
                // loading, so the stream must not repeat a key.
                this.SummarizedSessions.Add(sessionDate, session);
            }
        }

        private void LoadSummarizedDaysFromBinaryReader(BinaryReader readerToReadContentsFrom) {

            // Days use the same count-then-pairs layout as sessions.
            int daysDataCount = readerToReadContentsFrom.ReadInt32();

            for (int i = 0; i < daysDataCount; i++) {
                // Same ctime key encoding as the sessions.
                System.DateTime dayDate = Conversions.CtimeStructureToDateTime(readerToReadContentsFrom.ReadUInt32());
                SummarizedDay day = readerToReadContentsFrom.ReadBinaryMappedObject<SummarizedDay>();
                // A repeated day key in the stream throws here, as with sessions.
                this.SummarizedDays.Add(dayDate, day);
            }
        }

        /// <summary>
        /// Converting from an older serialized form is not supported and throws.
        /// </summary>
        protected override BinaryMappedObject PreviousVersion {
            get {
                throw new System.NotSupportedException("No internal conversion from previous version available for V3.PatientSummarizedTherapyData");
            }
        }

        /// <summary>
        /// Throws like PreviousVersion, so no older format can be upgraded into this type.
        /// </summary>
        protected override void ConvertFromPreviousVersion() {
            throw new System.NotSupportedException("No internal conversion from previous version available for V3.PatientSummarizedTherapyData");
        }

        #endregion Serialization

        #region Debug

        /// <summary>
        /// Builds an Attributes child with the four range values, then SummarizedDays and
        /// SummarizedSessions children. Each carries a Count attribute and one Date element per
        /// entry wrapping the entry's own XML. When a collection is empty, its range values appear
        /// as DateTime.MinValue and MaxValue.
        /// </summary>
        public virtual System.Xml.XmlNode ToXml(System.Xml.XmlDocument document) {
            XmlElement node = document.CreateElement("PatientSummarizedTherapyData");

            XmlElement attributesNode = document.CreateElement("Attributes");
            BinaryMappedObject.AddChildNode(document, attributesNode, "SummaryStartDay", "Value", this.SummaryStartDay.ToString());
            BinaryMappedObject.AddChildNode(document, attributesNode, "SummaryEndDay", "Value", this.SummaryEndDay.ToString());
            BinaryMappedObject.AddChildNode(document, attributesNode, "SummaryStartSession", "Value", this.SummaryStartSession.ToString());
            BinaryMappedObject.AddChildNode(document, attributesNode, "SummaryEndSession", "Value", this.SummaryEndSession.ToString());

            node.AppendChild(attributesNode);

            XmlElement summarizedDays = document.CreateElement("SummarizedDays");

            // A null collection yields an empty SummarizedDays element with no Count attribute.
            if (this.SummarizedDays != null) {
                summarizedDays.SetAttribute("Count", this.SummarizedDays.Count.ToString());

                foreach (System.Collections.Generic.KeyValuePair<System.DateTime, SummarizedDay> kvp in this.SummarizedDays) {
                    XmlElement dateNode = document.CreateElement("Date");
                    dateNode.SetAttribute("Value", kvp.Key.ToString());

                    System.Xml.XmlNode xmlNode = kvp.Value.ToXml(document);
                    dateNode.AppendChild(xmlNode);

                    summarizedDays.AppendChild(dateNode);
                }
            }

            node.AppendChild(summarizedDays);

            XmlElement summarizedSessions = document.CreateElement("SummarizedSessions");

            // A null session list likewise yields an empty element with no Count attribute.
            if (this.SummarizedSessions != null) {
                summarizedSessions.SetAttribute("Count", this.SummarizedSessions.Count.ToString());

                foreach (System.Collections.Generic.KeyValuePair<System.DateTime, SummarizedSession> kvp in this.SummarizedSessions) {
                    XmlElement dateNode = document.CreateElement("Date");
                    dateNode.SetAttribute("Value", kvp.Key.ToString());

                    System.Xml.XmlNode xmlNode = kvp.Value.ToXml(document);
                    dateNode.AppendChild(xmlNode);

                    summarizedSessions.AppendChild(dateNode);
                }
            }

            node.AppendChild(summarizedSessions);

            return node;
        }

        #endregion Debug
    }
}
