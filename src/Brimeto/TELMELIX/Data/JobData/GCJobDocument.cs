/*
 * Wraps one job file handled through JobDataMarshaller. It opens or creates the file, mirrors its
 * header unit settings in fields, and reads and writes points, polylines and segments, station and
 * traverse setup records, inspection criteria and issue items, and it uploads those issues to an
 * issue data store. OpenDocument must succeed before the instance methods are used: it sets
 * m_pJobObject, which every later marshaller call takes, and it builds the JobFileIssueReport
 * wrapper that the issue, inspection and pending-point bookkeeping go through. Traverse data
 * leaves through ExtractTraverseDataToJsonFiles and comes back through
 * GenerateTraverseSpjFileFromJsonFile. Both are built on the nested setup record classes, whose
 * setup handles the caller releases with UnloadTsSetup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimeto.TELMELIX.Framework.Data;
using Brimeto.TELMELIX.Data.JobData.IssueReports;

namespace Brimeto.TELMELIX.Data.JobData
{
    /// <summary>
    /// The class holds one open job at a time. The unit fields and the ID counter carry over from
    /// one job to the next on the same instance, so a header value that matches no branch in
    /// OpenDocument leaves the previous job's setting in place.
    /// </summary>
    public class GCJobDocument : IGCJobDocument, IGCShapeObjectDocument, IGCDocument
    {
        #region Member Variables

        /// <summary>
        /// Set only after OpenDocument succeeds. CloseDocument does not clear it, so after closing
        /// it still holds the last name.
        /// </summary>
        string m_sFileName;

        // Pointer to the native code's job data object.
        JobDataMarshaller.DataSession m_pJobObject;

        // A wrapper around the native code's job object.
        JobFileIssueReport m_pJobObjectWrapper;

        /// <summary>
        /// Cleared at the start of CloseDocument and set at the end of a successful OpenDocument.
        /// The finalizer uses it to decide whether to close.
        /// </summary>
        bool m_bFileOpen;

        // It seems line and arc object IDs are separate from point object IDs.  For now we'll just track
        // the last assigned ID to make sure we don't give out the same ID twice.
        uint m_uObjIDCount;

        // These are some default settings to be used if we can't read the settings from the file.

        Notelib.Units.SurveyUnits m_eSurveyUnits = Notelib.Units.SurveyUnits.USSurveyFeet;

        Notelib.Units.AngleUnits  m_eAngleUnits = Notelib.Units.AngleUnits.AngleDms;

        Notelib.Units.StationFormats m_eStationFormats = Notelib.Units.StationFormats.StationPlus2d;

        Notelib.Units.CoordinateOrders m_eCoordinateOrders = Notelib.Units.CoordinateOrders.NE;

        Notelib.Units.AzimuthFormats m_eAzimuthFormats = Notelib.Units.AzimuthFormats.Azimuth;

        /// <summary>
        /// Has no initializer, so until a header is read or written it holds the enum's default
        /// value. OpenDocument also leaves it unchanged when the header's grid value matches none
        /// of its four cases.
        /// </summary>
        Notelib.Units.GridCoordinate m_eGridCoordSystem;
        /// <summary>
        /// Obtained in the constructor. Only UploadIssues writes to it, logging each step of an
        /// upload at the STATE level.
        /// </summary>
        private IApplicationLogger logger;

        #endregion

        #region Public Methods

        // Public accessor needed by ISCParams.
        public GCDocumentType DocumentType
        {
            // A constant, so callers can tell this document from other IGCDocument kinds without a
            // type check.
            get { return GCDocumentType.Job; }
        }
        #region File Functions

        /// <summary>
        /// Returns whether a file is open
        /// </summary>
        public bool IsFileOpen
        {
            get { return m_bFileOpen; }
        }

        /// <summary>
        /// Returns whether or not the file is read-only.  At this time the .spj is always in "Read-Write" mode.
        /// </summary>
        public bool IsReadOnly() { return false; }

        /// <summary>
        /// The name of the file.
        /// </summary>
        public string FileName
        {
            // Holds the name passed to the last successful OpenDocument, or null if none has
            // succeeded on this instance.
            get { return m_sFileName; }
        }

        public int FileVerion
        {
            get
            {
                // Always -1 for this document type; no version is read from the job file.
                return -1;
            }
        }

        public Notelib.Units.SurveyUnits SurveyUnits
        {
            get
            {
                // These unit getters reflect the header of the open job, as mapped in OpenDocument
                // or as last written by WriteFileHeader. Before any job is opened they return the
                // field initializers.
                return m_eSurveyUnits;
            }
        }

        public Notelib.Units.AngleUnits AngleUnits
        {
            get
            {
                return m_eAngleUnits;
            }
        }

        public Notelib.Units.StationFormats StationFormats
        {
            get
            {
                return m_eStationFormats;
            }
        }

        public Notelib.Units.CoordinateOrders CoordinateOrders
        {
            get
            {
                // NE when the header's CoordinateOrder is nonzero, EN when it is zero.
                return m_eCoordinateOrders;
            }
        }

        public Notelib.Units.AzimuthFormats AzimuthFormats
        {
            get
            {
                // Bearing when the header's AzimuthFormat is nonzero, Azimuth when it is zero.
                return m_eAzimuthFormats;
            }
        }

        public IInspectionDataManager InspectionDataManager
        {
            get
            {
                // The wrapper is null before OpenDocument and after CloseDocument, so reading this
                // with no open job throws NullReferenceException. While a job is open it returns
                // the JobInspectionDataManager that OpenDocument attached.
                return m_pJobObjectWrapper.InspectionDataManager;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// .ctor
        /// </summary>
        public GCJobDocument()
        {
            // Only the logger is set here; no job is open until OpenDocument is called.
            this.logger = Logs.GetApplicationLogger(this);
        }

        ~GCJobDocument()
        {
            // Closes a job still open when the instance is collected, so JobClose also runs for a
            // session the caller never closed.
            if (m_bFileOpen == true)
                CloseDocument();
        }

        public static bool IntializeLibrary()
        {
            // Returns the marshaller's initialization result as is; no instance state is read or
            // changed.
            if (!JobDataMarshaller.JobInitializeDLL())
            {
                return false;
            }

            return true;
        }

        public static void DestroyLibrary()
        {
            // Counterpart of IntializeLibrary; like it, it uses no instance state.
            JobDataMarshaller.JobDestroyDLL();
        }

        /// <summary>
        /// Pushes translated text into the marshaller's string table, one string index at a time,
        /// and reports false on the first step that fails.
        /// </summary>
        public static bool UpdateLanguageStrings(string cultureName,
                                                 Func<string, string> translationMatcher)
        {
            // The culture is set first. If the marshaller reports false, the method returns false
            // before any string is read.
            try
            {
                if (!JobDataMarshaller.JobSetLanguageCulture(cultureName))
                    return false;
            }
            catch (MissingMethodException)
            {   // For devices with out-of-date library that hasn't been updated to reflect a newer API
                return true;    // say we were successful even if we didn't track the changes
            }
            // Strings are addressed by index, from 0 to count minus one. Each is read in English,
            // passed through translationMatcher and written back under the same index. Example: a
            // count of 3 means indexes 0, 1 and 2 are each read, translated and set.
            var stringCount = JobDataMarshaller.JobGetStringIdsCount();

            uint i = 0;
            while (i < stringCount)
            {
                // Get #i string to translate
                StringBuilder englishBuffer = new StringBuilder(200);
                // The capacity passed to the call matches the StringBuilder's initial size of 200.
                // A failed read ends the whole update with false, and strings translated before it
                // keep their new text.
                if (!JobDataMarshaller.JobGetStringId(i, englishBuffer, 200))
                    return false;

                String englishText = englishBuffer.ToString();

                // Translate it (as needed)
                String translationText = translationMatcher(englishText);
                // A null from translationMatcher stops the loop with false; strings at lower
                // indexes have already been set and stay set.
                if (translationText == null)
                    return false;

                // Update the target string and loop again
                JobDataMarshaller.JobSetTranslatedString(i, translationText);
                i++;
            }

            return true;
        }

        #region File Functions

        public object GetInternalObject()
        {
            // Returns the session handle boxed as object. Before the first OpenDocument it is the
            // default value, and after closing it holds whatever JobClose leaves in it.
            return m_pJobObject;
        }

        /// <summary>
        /// Opens a document.
        /// </summary>
        /// <param name="fileName">Name of the file to be opened.</param>
        /// <param name="readOnly">Whether or not to open in read-only mode.</param>
        /// <returns>true if successful, else false.</returns>
        public bool OpenDocument(string fileName, bool readOnly)
        {
            // Opening a second job on the same instance first closes the current one, so only one
            // session is held at a time.
            if (m_bFileOpen == true)
                CloseDocument();

            JobInspectionDataManager jidMgr = null;
            // The existence check chooses the path: an existing file is opened with readOnly
            // passed through, and a missing one is created. readOnly plays no part in the create
            // path.
            if (System.IO.File.Exists(fileName))
            {
                if (JobDataMarshaller.JobOpen(fileName, ref m_pJobObject, readOnly) == false)
                    return false;
                
                // Update the survey settings for our new JOB.
                JobDataMarshaller.JobFileInfo uSurveySettings = new JobDataMarshaller.JobFileInfo();
                // If the header cannot be read, the job still counts as open. Every unit field
                // then keeps its previous value: the initializer default on a fresh instance, or
                // the previous job's setting on a reused one.
                if (JobDataMarshaller.JobGetFileInfo(m_pJobObject, ref uSurveySettings))
                {
                    // Header distance value 0 maps to US survey feet, INTL_FOOT to international
                    // feet and METER to meters; any other value leaves the field as it was.
                    // WriteFileHeader uses the same pairs in reverse, so a setting written there
                    // reads back unchanged.
                    if (uSurveySettings.DistanceUnits == 0)
                        m_eSurveyUnits = Notelib.Units.SurveyUnits.USSurveyFeet;
                    else if (uSurveySettings.DistanceUnits == JobDataMarshaller.ModeKind.INTL_FOOT)
                        m_eSurveyUnits = Notelib.Units.SurveyUnits.IntlFeet;
                    else if (uSurveySettings.DistanceUnits == JobDataMarshaller.ModeKind.METER)
                        m_eSurveyUnits = Notelib.Units.SurveyUnits.Meter;

                    if (uSurveySettings.AngleUnits == 0)
                        m_eAngleUnits = Notelib.Units.AngleUnits.AngleDms;
                    else if (uSurveySettings.AngleUnits == JobDataMarshaller.ToggleState.GONS)
                        m_eAngleUnits = Notelib.Units.AngleUnits.Gons;

                    // Here header value 0 means StationPlus3d, while STATION_DECIMAL maps to
                    // StationPlus2d. WriteFileHeader writes the same pairs, so the two methods
                    // stay in step.
                    if (uSurveySettings.StationFormat == JobDataMarshaller.PriorityLevel.STATION_DECIMAL)
                        m_eStationFormats = Notelib.Units.StationFormats.StationPlus2d;
                    else if (uSurveySettings.StationFormat == 0)
                        m_eStationFormats = Notelib.Units.StationFormats.StationPlus3d;
                    else if (uSurveySettings.StationFormat == JobDataMarshaller.PriorityLevel.STATION_FEET_1000)
                        m_eStationFormats = Notelib.Units.StationFormats.StationPlus2dFt;

                    // Convert.ToBoolean turns any nonzero CoordinateOrder into NE. WriteFileHeader
                    // writes 1 for NE and 0 for EN, so a value it wrote reads back the same.
                    m_eCoordinateOrders = Convert.ToBoolean(uSurveySettings.CoordinateOrder) ? Notelib.Units.CoordinateOrders.NE : Notelib.Units.CoordinateOrders.EN;

                    m_eAzimuthFormats = Convert.ToBoolean(uSurveySettings.AzimuthFormat) ? Notelib.Units.AzimuthFormats.Bearing : Notelib.Units.AzimuthFormats.Azimuth;
                    
                    // Four header values map to four grid systems. An unmatched value leaves
                    // m_eGridCoordSystem as it was before this call.
                    if (uSurveySettings.GridCoordinate == JobDataMarshaller.SourceKind.US_OH_NORTH)
                        m_eGridCoordSystem = Notelib.Units.GridCoordinate.USOHN83Ft;
                    else if (uSurveySettings.GridCoordinate == JobDataMarshaller.SourceKind.US_OH_SOUTH)
                        m_eGridCoordSystem = Notelib.Units.GridCoordinate.USOHS83Ft;
                    else if (uSurveySettings.GridCoordinate == JobDataMarshaller.SourceKind.US_LL)
                        m_eGridCoordSystem = Notelib.Units.GridCoordinate.USLL83Ft;
                    else if (uSurveySettings.GridCoordinate == JobDataMarshaller.SourceKind.INTL)
                        m_eGridCoordSystem = Notelib.Units.GridCoordinate.WLL84Ft;
                }
            }
            else
            {
                // If the header write fails, the session that was just created is closed again and
                // false is returned. m_bFileOpen stays false and m_sFileName unchanged, and the
                // created file itself is not removed here. The defaults written use the USLL83Ft
                // grid.
                if (JobDataMarshaller.JobCreate(fileName, ref m_pJobObject) == false)
                    return false;

                // There's no point in continuing if we couldn't initialize the open JOB with some default settings.
                if (WriteFileHeader(Notelib.Units.SurveyUnits.USSurveyFeet,
                                    Notelib.Units.AngleUnits.AngleDms,
                                    Notelib.Units.StationFormats.StationPlus2d,
                                    Notelib.Units.CoordinateOrders.NE,
                                    Notelib.Units.AzimuthFormats.Azimuth,
                                    Notelib.Units.GridCoordinate.USLL83Ft) == false)
                {
                    // To save the default settings.
                    JobDataMarshaller.JobClose(ref m_pJobObject);
                    return false;
                }
            }

            // Reached on both paths only once the session, and for a new file its header, are in
            // place.
            m_sFileName = fileName;

            m_bFileOpen = true;

            // A fresh wrapper is built for each opened job around the new session handle.
            // CloseDocument drops the reference before the session is closed.
            m_pJobObjectWrapper = new JobFileIssueReport(m_pJobObject);

            // The inspection data manager is built from both this document and the wrapper and is
            // then attached back to the wrapper, so it can only be set once both exist.
            jidMgr = new JobInspectionDataManager(this, m_pJobObjectWrapper);
            m_pJobObjectWrapper.SetInspectionDataManager(jidMgr);

            return true;
        }

        /// <summary>
        /// Close the current job. Saves pending changes
        /// </summary>
        /// <returns>true if successful, else false.</returns>
        public bool CloseDocument()
        {
            // The flag and the wrapper are cleared before JobClose runs. Even when JobClose
            // returns false, the instance then reports no open job, and the issue methods that
            // test the wrapper return false or null.
            m_bFileOpen = false;

            m_pJobObjectWrapper = null;

            // On a document that was never opened, this still passes the default handle to
            // JobClose and returns whatever that call reports.
            if (JobDataMarshaller.JobClose(ref m_pJobObject) == false)
                return false;

            return true;
        }
        #endregion

        /// <summary>
        /// Writes the given settings into the file header of the open job.
        /// </summary>
        private bool WriteFileHeader(Notelib.Units.SurveyUnits eSurveyUnits,
                                     Notelib.Units.AngleUnits eAngleUnits,
                                     Notelib.Units.StationFormats eStationFormats,
                                     Notelib.Units.CoordinateOrders eCoordinateOrders,
                                     Notelib.Units.AzimuthFormats eAzimuthFormats,
                                     Notelib.Units.GridCoordinate eGridCoord)
        {
            // The fields are updated before anything is written. If JobSetFileInfo fails, the
            // properties already report the new settings while the file still holds the old
            // header.
            m_eSurveyUnits = eSurveyUnits;
            m_eAngleUnits = eAngleUnits;
            m_eStationFormats = eStationFormats;
            m_eCoordinateOrders = eCoordinateOrders;
            m_eAzimuthFormats = eAzimuthFormats;
            m_eGridCoordSystem = eGridCoord;

            // A fresh JobFileInfo is filled from the fields; any value that no branch below sets
            // keeps the struct's default.
            JobDataMarshaller.JobFileInfo fileInfo = new JobDataMarshaller.JobFileInfo();

            // Reverse of the mapping in OpenDocument: US survey feet is written as 0,
            // international feet as INTL_FOOT and meters as METER.
            if (m_eSurveyUnits == Notelib.Units.SurveyUnits.USSurveyFeet)
                fileInfo.DistanceUnits = 0;
            else if (m_eSurveyUnits == Notelib.Units.SurveyUnits.IntlFeet)
                fileInfo.DistanceUnits = JobDataMarshaller.ModeKind.INTL_FOOT;
            else if (m_eSurveyUnits == Notelib.Units.SurveyUnits.Meter)
                fileInfo.DistanceUnits = JobDataMarshaller.ModeKind.METER;

            if (m_eAngleUnits == Notelib.Units.AngleUnits.AngleDms)
                fileInfo.AngleUnits = 0;
            else if (m_eAngleUnits == Notelib.Units.AngleUnits.Gons)
                fileInfo.AngleUnits = JobDataMarshaller.ToggleState.GONS;

            if (m_eStationFormats == Notelib.Units.StationFormats.StationPlus2d)
                fileInfo.StationFormat = JobDataMarshaller.PriorityLevel.STATION_DECIMAL;
            else if (m_eStationFormats == Notelib.Units.StationFormats.StationPlus3d)
                fileInfo.StationFormat = 0;
            else if (m_eStationFormats == Notelib.Units.StationFormats.StationPlus2dFt)
                fileInfo.StationFormat = JobDataMarshaller.PriorityLevel.STATION_FEET_1000;

            // NE is written as 1 and EN as 0, which OpenDocument reads back with
            // Convert.ToBoolean.
            fileInfo.CoordinateOrder = m_eCoordinateOrders == Notelib.Units.CoordinateOrders.NE ? 1 : 0;
            fileInfo.AzimuthFormat = m_eAzimuthFormats == Notelib.Units.AzimuthFormats.Bearing ? 1 : 0;

            // The same four grid pairs as in OpenDocument, only tested in a different order. A
            // grid value outside them leaves the struct field at its default.
            if (m_eGridCoordSystem == Notelib.Units.GridCoordinate.USOHN83Ft)
                fileInfo.GridCoordinate = JobDataMarshaller.SourceKind.US_OH_NORTH;
            else if (m_eGridCoordSystem == Notelib.Units.GridCoordinate.USLL83Ft)
                fileInfo.GridCoordinate = JobDataMarshaller.SourceKind.US_LL;
            else if (m_eGridCoordSystem == Notelib.Units.GridCoordinate.USOHS83Ft)
                fileInfo.GridCoordinate = JobDataMarshaller.SourceKind.US_OH_SOUTH;
            else if (m_eGridCoordSystem == Notelib.Units.GridCoordinate.WLL84Ft)
                fileInfo.GridCoordinate = JobDataMarshaller.SourceKind.INTL;

            // The header timestamp is the local time of this write, so every WriteFileHeader call
            // renews it, including the one made from SaveFileHeader. Strength, Phase and Index get
            // the same fixed values on every write.
            fileInfo.Timestamp = new SYSTEMTIME(DateTime.Now);
            fileInfo.Strength = 1.0;
            fileInfo.Phase = 0;
            fileInfo.Index = 0;

            // The marshaller's result becomes the method's result, which both SaveFileHeader and
            // the new-file path in OpenDocument pass on.
            return JobDataMarshaller.JobSetFileInfo(m_pJobObject, ref fileInfo);
        }

        /// <summary>
        /// Update the file header with the new settings.
        /// </summary>
        /// <param name="eSurveyUnits">The linear units to use.</param>
        /// <param name="eAngleUnits">The angular units to use.</param>
        /// <param name="eStationFormats">The station formats to use.</param>
        /// <param name="eCoordinateOrders">NE or EN.</param>
        /// <param name="eAzimuthFormats">Bearing or Azimuth</param>
        /// <param name="eGridCoord">The grid coordinate system to use.</param>
        /// <returns>true if the settings are unchanged or were written, else false.</returns>
        public bool SaveFileHeader(Notelib.Units.SurveyUnits eSurveyUnits,
                                   Notelib.Units.AngleUnits eAngleUnits,
                                   Notelib.Units.StationFormats eStationFormats,
                                   Notelib.Units.CoordinateOrders eCoordinateOrders,
                                   Notelib.Units.AzimuthFormats eAzimuthFormats,
                                   Notelib.Units.GridCoordinate eGridCoord)
        {
            // All six values are compared with the mirrored fields, and the header is written only
            // if at least one differs; an unchanged set returns true without touching the file.
            // Example: with the fields at USSurveyFeet, AngleDms, StationPlus2d, NE, Azimuth and
            // USLL83Ft, a call that changes only the azimuth format to Bearing rewrites the whole
            // header, with AzimuthFormat 1 and a new timestamp.
            return (eSurveyUnits != m_eSurveyUnits || eAngleUnits != m_eAngleUnits || eStationFormats != m_eStationFormats
                || eCoordinateOrders != m_eCoordinateOrders || eAzimuthFormats != m_eAzimuthFormats || eGridCoord != m_eGridCoordSystem) ?
                WriteFileHeader(eSurveyUnits, eAngleUnits, eStationFormats, eCoordinateOrders, eAzimuthFormats, eGridCoord) : true;
        }

        /// <summary>
        /// Load all the shape objects in the currently opened job document into a shape object store.
        /// </summary>
        /// <param name="store">The shape object which the shape object objects will be put into.</param>
        /// <param name="uiFactory">Not used.</param>
        /// <returns>true if successful, else false.</returns>
        public bool LoadShapeObjects(IShapeObjectStore store, UI.IGCUIFactory uiFactory)
        {
            // The callback host gathers the records of the open session. If installing it fails,
            // nothing is added to the store and false is returned.
            CallbackHost jobRecords = new CallbackHost();
            if (!jobRecords.Install(m_pJobObject))
                return false;

            // The points are looked up by name to connect the polyline segments.
            Dictionary<string, IGCInspectionPoint> pointsByName = new Dictionary<string, IGCInspectionPoint>();
            
            // Load all the points
            foreach (var recEntry in jobRecords.RecordsById)
            {
                // Points are loaded before polylines, because the segment pass below looks up its
                // points in pointsByName by name.
                uint id = recEntry.Key;
                JobDataMarshaller.ProjectHandle ptRecord = recEntry.Value;

                // Device-specific and annotation records are not treated as points, so they reach
                // neither the store nor the name map.
                if (ptRecord.DataGroup == jobDataGroup.devSpecific) 
                    continue;
                else if (ptRecord.DataGroup == jobDataGroup.annotation)
                    continue;

                // Points without a name are skipped.
                if (ptRecord.Name.Length == 0)
                    continue;

                // The point is built even when store is null, because the name map still needs it
                // for the polylines.
                GCJobPoint ptObject = new GCJobPoint(this, id, ptRecord);

                if (store != null)
                    store.AddPoint(ptObject);

                // The indexer assignment means that when two records share a name, the later
                // record wins and polylines connect to it.
                pointsByName[ptRecord.Name] = ptObject;
            }

            // Next load in all the lines and arcs.
            for (int i = 0; i < jobRecords.Objects.Count; ++i)
            {
                ItemContainer polyEntry = jobRecords.Objects[i];

                // Each container holds a polyline header and its segment records. The
                // GCJobPolyline takes the header's LineId and the container's record ID.
                GCJobPolyline pLine = new GCJobPolyline(this, polyEntry.Header.LineId, polyEntry.RecordId);
                pLine.SetRecord(polyEntry.Header);

                // The ID counter is raised before the empty-description check, so lines that are
                // skipped still push CreatePolyline past their IDs. Example: loading LineIds 3, 9
                // and 5 on a fresh instance leaves the counter at 9, and the next CreatePolyline
                // uses 10.
                if (pLine.LineId > m_uObjIDCount)
                    m_uObjIDCount = pLine.LineId;

                // Polylines without a description are skipped.
                if (polyEntry.Header.Description.Length == 0)
                    continue;

                // Dictionary indexers throw KeyNotFoundException for a missing key. Every polyline
                // kept here must therefore start at a point loaded in the first pass, and each of
                // its segments must end at one.
                GCJobPoint pGCFirstPoint = (GCJobPoint)pointsByName[polyEntry.Header.FirstPointName];
                // Segments are chained in stored order: each runs from the previous segment's end
                // point to its own, starting at the header's first point. Example: first point A
                // with segment end points B then C gives the segments A to B and B to C.
                foreach (JobDataMarshaller.CountBuffer segmentRecord in polyEntry.Segments)
                {
                    JobPointSegment segment = null;
                    // We still need to keep track of the last line to be added to the polyline so the next line can connect to it.
                    GCJobPoint pGCSecondPoint = (GCJobPoint)pointsByName[segmentRecord.EndPointName];

                    // Only the low four bits select the segment type, so flags above them, such as
                    // the 16 that WritePolyline adds for left arcs, do not affect the choice.
                    var segmentType = segmentRecord.TypeFlags & 0x0f;
                    switch (segmentType)
                    {
                        case 0x01: // line
                            segment = new InspectionSegment(pGCFirstPoint, pGCSecondPoint, segmentRecord);
                            break;

                        case 0x02: // arc
                            segment = new ArcJobSegment(pGCFirstPoint, pGCSecondPoint, segmentRecord);
                            break;
                    }
                    pLine.AddSegment(segment);

                    pGCFirstPoint = pGCSecondPoint;
                }

                // A polyline is added to the store only after all its segments have been attached.
                if (store != null)
                    store.AddPolyline(pLine);
            }

            // Returns true once the host was installed, however many records it gathered,
            // including none.
            return true;
        }

        internal bool GetRecord(uint objectID, ref JobDataMarshaller.FeatureSession point)
        {
            // These three are internal pass-throughs to the open session. Each returns the
            // marshaller's bool unchanged and needs an open job, since m_pJobObject is its only
            // context.
            return JobDataMarshaller.JobLoadPointRecord(m_pJobObject, objectID, ref point);
        }

        internal bool AddRecord(JobDataMarshaller.FeatureSession point)
        {
            return JobDataMarshaller.JobSavePointRecord(m_pJobObject, point);
        }

        internal bool UpdateRecord(JobDataMarshaller.FeatureSession point)
        {
            // Updates go through JobUnloadPointRecord with the record passed by ref, while
            // AddRecord passes it by value.
            return JobDataMarshaller.JobUnloadPointRecord(m_pJobObject, ref point);
        }

        #region IGCJobDocument Members

        public IGCPoint CreatePoint(Brimeto.Notelib.NLLocation location)
        {
            // Only the three coordinates are filled, and every other record field keeps its
            // default. The location's x goes to Easting, y to Northing and z to Elevation.
            JobDataMarshaller.ProjectHandle pointrec = new JobDataMarshaller.ProjectHandle();
            pointrec.Easting = location.x;
            pointrec.Northing = location.y;
            pointrec.Elevation = location.z;
            // The point is added to the session at once, and the returned ID becomes the
            // GCJobPoint's ID. The point is then registered with the wrapper as pending, so this
            // needs an open job.
            var newPointId = JobDataMarshaller.AddPoint(m_pJobObject, ref pointrec);
            GCJobPoint newPoint = new GCJobPoint(this, newPointId, pointrec);
            m_pJobObjectWrapper.AddPendingPoint(newPoint);
            return newPoint;
        }

        public bool SaveRecordsToFile(string fileName)
        {
            // An existing file at fileName is deleted before the records are written, so if the
            // write then fails the old file is already gone.
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }

            return JobDataMarshaller.JobSaveRecordsToFile(m_pJobObject, fileName, true);
        }

        public bool DeletePoint(IGCPoint point)
        {
            // Only GCJobPoint instances belong to this document; any other IGCPoint, or null,
            // returns false.
            if (point as GCJobPoint == null)
            {
                return false;
            }

            GCJobPoint p = (GCJobPoint)point;

            // A RecordID of 0 marks a point that is not in the file, so it is refused before any
            // marshaller call. The wrapper is updated only after the delete has succeeded.
            if (p.RecordID == 0 || JobDataMarshaller.JobDeletePoint(m_pJobObject, p.RecordID) == false)
                return false;

            m_pJobObjectWrapper.RemovePoint(p);

            // Zeroing the ID makes a second DeletePoint on the same object return false.
            p.RecordID = 0;

            return true;
        }

        /// <summary>
        /// Saves a point to the file.  If the point has not yet been inserted it will insert it into the file.
        /// If it has an object ID it will be updated as per that object ID.
        /// </summary>
        /// <param name="point">The point to save.</param>
        /// <returns>true if successful, false otherwise.</returns>
        public bool SavePoint(IGCPoint point)
        {
            // Saving is left to the point itself; any other IGCPoint type, or null, returns false.
            GCJobPoint gpoint = point as GCJobPoint;
            if (gpoint != null)
                return gpoint.SaveRecord();

            return false;
        }

        protected bool WritePolyHeader(IGCPolyline polyline)
        {
            // The cast result is not tested, so this expects a GCJobPolyline. Any other type makes
            // the first member access below throw NullReferenceException.
            GCJobPolyline spoly = polyline as GCJobPolyline;

            // first load the existing polyline header
            JobDataMarshaller.IntRecordD hPLIndex = new JobDataMarshaller.IntRecordD();
            // The existing header is loaded by LineId to get a handle, and nothing is written if
            // that fails. Every path after a successful load unloads the handle, whether the set
            // and save succeed or not.
            if (JobDataMarshaller.JobLoadPolylineHeaderRecord(m_pJobObject, spoly.LineId, ref hPLIndex) == false)
                return false;

            JobDataMarshaller.BlockBuffer rec;

            // The header is rebuilt from the polyline's current state: the first point name comes
            // from point 0 and the rest from the polyline's values. DataGroup must hold a
            // jobDataGroup and CreatedTime a SYSTEMTIME, or the casts throw InvalidCastException.
            rec = new JobDataMarshaller.BlockBuffer();

            // construct the polyline record
            rec.FirstPointName = spoly.GetPoint(0).Name;
            rec.LineId = spoly.LineId;
            rec.StartStation = spoly.StationOrigin;
            rec.DataGroup = (jobDataGroup)spoly[PolylineAttributes.DataGroup];
            rec.CreatedTime = (SYSTEMTIME)spoly[PolylineAttributes.CreatedTime];
            rec.Description = spoly[PolylineAttributes.Description].ToString();

            // Setting the data into the loaded handle and saving it are two separate steps, and a
            // failure of either returns false.
            if (JobDataMarshaller.JobSetPolylineHeaderData(hPLIndex, ref rec) == false)
            {
                JobDataMarshaller.JobUnloadPolylineHeaderRecord(m_pJobObject, ref hPLIndex);
                return false;
            }

            if (JobDataMarshaller.JobSavePolylineHeaderRecord(m_pJobObject, hPLIndex) == false)
            {
                // file might be read only.
                JobDataMarshaller.JobUnloadPolylineHeaderRecord(m_pJobObject, ref hPLIndex);
                return false;
            }

            JobDataMarshaller.JobUnloadPolylineHeaderRecord(m_pJobObject, ref hPLIndex);
            return true;
        }

        protected bool WritePolyline(IGCPolyline polyline, string sFeatureCodeName)
        {
            // The same untested cast as in WritePolyHeader, so a GCJobPolyline is required.
            GCJobPolyline sline = polyline as GCJobPolyline;
            JobDataMarshaller.CountBuffer rec;

            // add polyline header
            AddPolyline(polyline);

            // save segments
            int i = 0;
            // AddPolyline, called just before, assigns the RecordId that the feature-code step
            // below loads the header with.
            while (i < sline.SegmentCount)
            {
                // Segments are written in index order, one record each, all tagged with the
                // polyline's LineId. A segment that is neither Line nor Arc writes nothing.
                IGCSegment segment = sline.GetSegment(i);

                if (segment.Type == SegmentType.Line)
                {
                    rec = new JobDataMarshaller.CountBuffer();
                    rec.EndPointName = segment.Point2.Name;
                    // Type 1 marks a line in the low four bits, which LoadShapeObjects reads back
                    // through the 0x0f mask.
                    rec.TypeFlags = 1;
                    rec.LineId = sline.LineId;

                    // insert record now
                    JobDataMarshaller.AddPolylineSegment(m_pJobObject, ref rec);
                }
                else if (segment.Type == SegmentType.Arc)
                {
                    IGCArcSegment asegment = segment as IGCArcSegment;
                    rec = new JobDataMarshaller.CountBuffer();
                    rec.EndPointName = segment.Point2.Name;
                    // Type 2 marks an arc; the radius point's x and y are stored with it, and a
                    // left arc adds 16. Example: a left arc is written with TypeFlags 18, and 18
                    // masked with 0x0f gives 2 on load.
                    rec.TypeFlags = 2;

                    rec.RadiusPointX = asegment.RadiusPoint.x;
                    rec.RadiusPointY = asegment.RadiusPoint.y;

                    rec.LineId = sline.LineId;
                    if (asegment.Left == true)
                        rec.TypeFlags |= 16;

                    // insert record now
                    JobDataMarshaller.AddPolylineSegment(m_pJobObject, ref rec);
                }

                i++;
            }

            // now add the feature code
            if (string.IsNullOrEmpty(sFeatureCodeName) == false)
            {
                // The feature code goes into the extended header only when a name is given. This
                // step does not change the result, which is true on every path.
                JobDataMarshaller.IntRecordD hPLIndex = new JobDataMarshaller.IntRecordD();
                if (JobDataMarshaller.JobLoadPolylineHeaderRecord(m_pJobObject, sline.RecordId, ref hPLIndex) == true)
                {
                    JobDataMarshaller.NameBuffer ftrec = new JobDataMarshaller.NameBuffer();
                    ftrec.LineCode = sFeatureCodeName;

                    if (JobDataMarshaller.JobSetPolylineExtendedHeaderData(hPLIndex, ref ftrec) == true)
                    {
                        JobDataMarshaller.JobSavePolylineHeaderRecord(m_pJobObject, hPLIndex);
                    }

                    // The header handle is unloaded whether or not the extended data was set and
                    // saved.
                    JobDataMarshaller.JobUnloadPolylineHeaderRecord(m_pJobObject, ref hPLIndex);
                }
            }

            return true;
        }

        #endregion

        #region IGCJobManager Members

        public bool SavePolyline(IGCPolyline polyline, bool bSaveHeaderOnly)
        {
            JobDataMarshaller.NameBuffer rec;
            // Starts empty, so a polyline whose header has no feature code is rewritten without
            // one.
            string sFeatureCodeName = "";

            // A header-only save rewrites just the header record. The full path below deletes the
            // polyline and writes the header and every segment again.
            if (bSaveHeaderOnly == true)
                return WritePolyHeader(polyline);
            else
            {
                // first get the feature code
                GCJobPolyline sline = polyline as GCJobPolyline;
                JobDataMarshaller.IntRecordD hPLIndex = new JobDataMarshaller.IntRecordD();
                // The feature code is read before DeletePolyline runs, while the old header still
                // exists. WritePolyline then writes it onto the new header.
                if (JobDataMarshaller.JobLoadPolylineHeaderRecord(m_pJobObject, sline.RecordId, ref hPLIndex) == true)
                {
                    rec = new JobDataMarshaller.NameBuffer();
                    if (JobDataMarshaller.GetPolylineExtendedHeaderData(hPLIndex, ref rec) == true)
                    {
                        if (string.IsNullOrEmpty(rec.LineCode) == false)
                            sFeatureCodeName = rec.LineCode;
                    }

                    // release memory allocated within the call above
                    JobDataMarshaller.JobUnloadPolylineHeaderRecord(m_pJobObject, ref hPLIndex);
                }

                // clean up all existing data before we go any further
                DeletePolyline(polyline);
            }

            // write the polyline header record and all the segments
            if (WritePolyline(polyline, sFeatureCodeName) == false)
                return false;

            // The full-rewrite result depends only on WritePolyline, which returns true on every
            // path.
            return true;
        }

        public bool AddPolyline(IGCPolyline polyline)
        {
            // This always inserts a new header record and does not look for an existing one, so
            // SavePolyline deletes a polyline before rewriting it.
            JobDataMarshaller.BlockBuffer rec = new JobDataMarshaller.BlockBuffer();

            GCJobPolyline sline = polyline as GCJobPolyline;

            // construct and insert polyline record
            rec.FirstPointName = sline[PolylineAttributes.FirstPointName].ToString();
            // The values are unboxed by cast: StartStation must hold a double, DataGroup a
            // jobDataGroup and CreatedTime a SYSTEMTIME, or InvalidCastException is thrown.
            rec.LineId = sline.LineId;
            rec.StartStation = (double)sline[PolylineAttributes.StartStation];
            rec.DataGroup = (jobDataGroup)sline[PolylineAttributes.DataGroup];
            rec.CreatedTime = (SYSTEMTIME)sline[PolylineAttributes.CreatedTime];
            rec.Description = sline[PolylineAttributes.Description].ToString();

            // insert record now.  This returns the new polyline id, rather than zero on success
            sline.RecordId = JobDataMarshaller.AddPolylineHeader(m_pJobObject, ref rec);
            // RecordId is overwritten with the new ID, or with 0 when the insert failed, and that
            // 0 makes the method return false.
            return (sline.RecordId != 0);
        }

        public bool DeletePolyline(IGCPolyline polyline)
        {
            GCJobPolyline sline = polyline as GCJobPolyline;
            if (sline == null)
            {
                return false;
            }

            // Deletion is by LineId, not RecordId. Inputs other than GCJobPolyline, including
            // null, return false without a marshaller call.
            return JobDataMarshaller.JobDeletePolyline(m_pJobObject, sline.LineId);
        }
        #endregion

        #region IGCShapeObjectManager Members

        /// <summary>
        /// Create a polyline that created by the UI itself, that is, we don't need to add it to the in-memory object ID gathering.
        /// </summary>
        /// <returns>The new polyline.</returns>
        public IGCPolyline CreatePolyline()
        {
            // The pre-increment hands out the next ID above the highest seen so far, and the
            // RecordId stays 0 until AddPolyline inserts a header. Example: after loading lines up
            // to LineId 9, two calls return polylines with IDs 10 and 11.
            return new GCJobPolyline(this, ++m_uObjIDCount, 0);
        }

        public IGCLineSegment CreateLineSegment(IGCPolyline polyline,
                                                IGCPoint pt1,
                                                IGCPoint pt2,
                                                bool bSaveToFile)
        {
            JobDataMarshaller.CountBuffer segmentRecord = new JobDataMarshaller.CountBuffer();

            // For a polyline of another type, the record keeps its default LineId.
            if (polyline as GCJobPolyline != null)
                segmentRecord.LineId = ((GCJobPolyline)polyline).LineId;

            // Construct a line segment record.
            segmentRecord.TypeFlags = 1;
            // Only the end point name goes into the record. Segments chain from the previous end
            // point, as LoadShapeObjects shows, so the start point is not stored.
            segmentRecord.EndPointName = pt2[PointAttributes.Name].ToString();

            if (bSaveToFile)
            {
                // The record goes into the file only when bSaveToFile is set. Either way the
                // returned segment is built from it, and pt1 and pt2 are passed as null when they
                // are not GCJobPoint instances.
                JobDataMarshaller.AddPolylineSegment(m_pJobObject, ref segmentRecord);
            }

            return new InspectionSegment(pt1 as GCJobPoint, pt2 as GCJobPoint, segmentRecord);

        }

        /// <summary>
        /// Sets the value of the specified attribute for the specified shape object.
        /// </summary>
        /// <param name="shapeObj">Shape object for which the attribute value will be set.</param>
        /// <param name="attribute">Attribute to be set.</param>
        /// <param name="attrObj">Attribute value that is set.</param>
        /// <returns>true if successful, else false.</returns>
        public bool SetAttributeValue(IGCShapeObject shapeObj, ShapeAttribute attribute, object attrObj)
        {
            // Dispatches by concrete type; shape objects of any other type, and null, return
            // false.
            if (shapeObj as GCJobPoint != null)
                return ((GCJobPoint)shapeObj).TrySetAttribute(attribute, attrObj);
            else if (shapeObj as GCJobPolyline != null)
                return ((GCJobPolyline)shapeObj).TrySetAttribute(attribute, attrObj);
 
            return false;
        }

        /// <summary>
        /// Creates an attribute map.
        /// </summary>
        /// <param name="shapeObj">The shape object on which the attribute map will be applied.</param>
        /// <returns>An attribute map.</returns>
        public IShapeAttributeMap CreateAttributeMap(IGCShapeObject shapeObj)
        {
            // shapeObj is not used; each call returns a new ShapeAttributeMap built with no
            // arguments.
            return new ShapeAttributeMap();
        }

        /// <summary>
        /// Atomically set all attributes for an IGCShapeObject object.
        /// </summary>
        /// <param name="shapeObj">Shape object for which the attribute map will be set.</param>
        /// <param name="attrMap">Attribute map to be set.</param>
        /// <returns>true if successful, else false.</returns>
        public bool SetAttributeValues(IGCShapeObject shapeObj, IShapeAttributeMap attrMap)
        {
            // Points take the whole map through WriteAttributes and polylines through
            // CopyAttributesFrom; any other type returns false.
            if (shapeObj as GCJobPoint != null)
                return ((GCJobPoint)shapeObj).WriteAttributes(attrMap);
            else if (shapeObj as GCJobPolyline != null)
                return ((GCJobPolyline)shapeObj).CopyAttributesFrom(attrMap);

            return false;
        }

        public bool RemoveAttribute(IGCShapeObject shapeObj, ShapeAttribute attribute)
        {
            // Every branch returns false, so no attribute is removed through this document,
            // whatever the object's type.
            if (shapeObj as GCJobPoint != null)
                return false;
            else if (shapeObj as GCJobPolyline != null)
                return false;

            return false;
        }
        #endregion

        #region IGCJobDocument Members

        public int StationSetupTotalCount
        {
            get
            {
                // Starts at -1, so a call that leaves the count unwritten yields -1; the call's
                // bool is not used.
                int setupCount = -1;
                JobDataMarshaller.JobGetTsStationSetupTotalCount(this.m_pJobObject, ref setupCount);

                return setupCount;
            }
        }

        public ITsSetupRecord CreateTsStationSetupRecord()
        {
            JobDataMarshaller.IntRecordH tsSetupRecord = new JobDataMarshaller.IntRecordH();

            // A new station setup is added to the session, and null is returned on failure. The
            // returned record holds the setup handle; SaveTsSetup saves it and UnloadTsSetup
            // releases it.
            if (JobDataMarshaller.JobAddNewTsStationSetup(this.m_pJobObject, ref tsSetupRecord) == false)
                return null;

            return new LoadedTsSetupRecord(this.m_pJobObject, tsSetupRecord);
        }

        public ITsSetupRecord LoadTsStationSetupRecord(int index)
        {
            JobDataMarshaller.IntRecordH tsSetupRecord = new JobDataMarshaller.IntRecordH();

            // Loads an existing station setup by position and returns null on failure. The
            // returned record stays loaded until its UnloadTsSetup is called.
            if (JobDataMarshaller.JobLoadTsStationSetupByIndex(this.m_pJobObject, index, ref tsSetupRecord) == false)
                return null;

            return new LoadedTsSetupRecord(this.m_pJobObject, tsSetupRecord);
        }

        /// <summary>
        /// Both are single marshaller calls. AddTraverseSetupGroup returns the marshaller's value,
        /// which GenerateTraverseSpjFileFromJsonFile uses as the new group's index.
        /// </summary>
        public int NumberOfTsTraverseSetupGroups { get { return JobDataMarshaller.JobGetNumberOfTsTraverseSetupGroups(m_pJobObject); } }

        public int AddTraverseSetupGroup() { return JobDataMarshaller.JobAddNumberOfTsTraverseSetupGroups(m_pJobObject); }

        public ITsSetupRecord CreateTsTraverseSetupRecord(int iSetupGroup)
        {
            JobDataMarshaller.IntRecordH tsSetupRecord = new JobDataMarshaller.IntRecordH();

            if (JobDataMarshaller.JobAddNewTsTraverseSetup(m_pJobObject, ref tsSetupRecord, iSetupGroup) == false)
                return null;

            // The record index starts at -1, which is what lets SetTsTraverseSetupRecordIndex
            // assign it once later. Records from LoadActiveTraverseSetupRecords are built with
            // their dictionary key as the index instead.
            return new IndexedTsSetupRecord(this.m_pJobObject, -1, tsSetupRecord);
        }

        public IEnumerable<ITsSetupRecord> LoadActiveTraverseSetupRecords(int iSetupGroup)
        {
            int tsSetupRecordCount = -1;
            // A failed count returns null rather than an empty list.
            if (JobDataMarshaller.JobGetTsTraverseSetupTotalCount(m_pJobObject, iSetupGroup, ref tsSetupRecordCount) == false)
                return null;
            
            // Records are keyed by their linked index when the setup reports one, and otherwise by
            // their load position. The keys are sorted afterwards, so the output follows the key
            // order rather than the load order.
            Dictionary<int, ITsSetupRecord> tsSetupRecords = new Dictionary<int, ITsSetupRecord>();

            for (int loopndx = 0; loopndx < tsSetupRecordCount; loopndx++)
            {
                JobDataMarshaller.IntRecordH record = new JobDataMarshaller.IntRecordH();

                // If any load fails, every active record gathered so far is unloaded before null
                // is returned.
                if (JobDataMarshaller.JobLoadTsTraverseSetupByIndex(m_pJobObject, iSetupGroup, loopndx, ref record) == false)
                {
                    foreach (ITsSetupRecord loaded in tsSetupRecords.Values)
                        loaded.UnloadTsSetup();
                    return null;
                }

                // Inactive records are unloaded at once and never returned; only active ones are
                // wrapped.
                if (JobDataMarshaller.JobIsTsTraverseSetupActive(record)) // Active ts setup record
                {
                    int activeRecordIdx = -1;
                    // Example: position 0 active with linked index 5, position 1 inactive and
                    // position 2 active with no linked index give the keys 5 and 2. The list then
                    // holds the position-2 record first and the linked-5 record second. A later
                    // record with the same key replaces the earlier one in the dictionary.
                    if (JobDataMarshaller.JobGetTsTraverseSetupLinkedIndex(record, ref activeRecordIdx))
                        tsSetupRecords[activeRecordIdx] = new IndexedTsSetupRecord(this.m_pJobObject, activeRecordIdx, record);
                    else
                        tsSetupRecords[loopndx] = new IndexedTsSetupRecord(this.m_pJobObject, loopndx, record);
                }
                else
                    JobDataMarshaller.JobUnloadTsTraverseSetup(m_pJobObject, ref record);
            }

            List<ITsSetupRecord> newSetRecords = new List<ITsSetupRecord>();
            if (tsSetupRecords.Count > 0)
            {
                List<int> keys = tsSetupRecords.Keys.ToList();
                keys.Sort();
                foreach (var key in keys)
                    newSetRecords.Add(tsSetupRecords[key]);
            }

            // The returned records stay loaded. ExtractTraverseDataToJsonFiles and
            // GenerateTraverseSpjFileFromJsonFile release each one with UnloadTsSetup, and an
            // empty list means the group has no active setups.
            return newSetRecords;
        }

        /// <summary>
        /// Get a new inspection criteria collection
        /// </summary>
        /// <param name="vclRef">An external GUID identifying the collection</param>
        /// <param name="objType">Object type name of the shape object in the drawing, use empty string if not used</param>
        /// <param name="objSubType">Object sub-type name the the shape object in the drawing, use empty string if not used</param>
        /// <returns>A new collection ID</returns>
        public int AddInspectionCriteriaCollection(
            JOB_VCL_OBJ_REF vclRef,
            string objType,
            string objSubType)
        {
            JobDataMarshaller.InspectionCriteriaCollections tsCriteriaCollection = new JobDataMarshaller.InspectionCriteriaCollections();

            // The collections block is loaded, changed, saved and unloaded within this call, so
            // each added collection is saved at once. The load and save results are not used, and
            // the ID from the add call is returned as is.
            JobDataMarshaller.JobLoadInspectionCriteriaCollections(m_pJobObject, ref tsCriteriaCollection);

            JobDataMarshaller.ObjectReference tsCriteria = new JobDataMarshaller.ObjectReference();

            // objType goes into Name and objSubType into Description of the reference record.
            tsCriteria.Object = vclRef;
            tsCriteria.Name = objType;
            tsCriteria.Description = objSubType;

            int retCollectionId = JobDataMarshaller.AddInspectionCriteriaCollection(tsCriteriaCollection, ref tsCriteria);
            JobDataMarshaller.JobSaveInspectionCriteriaCollections(m_pJobObject, tsCriteriaCollection);
            JobDataMarshaller.JobUnloadInspectionCriteriaCollections(m_pJobObject, ref tsCriteriaCollection);

            return retCollectionId;
        }

        /// <summary>
        /// Gets the count of criteria collections
        /// </summary>
        /// <returns>Number of criteria collections, -1 indicates an error in JOB interaction</returns>
        public int GetInspectionCriteriaCollectionCount()
        {
            JobDataMarshaller.InspectionCriteriaCollections tsCriteriaCollection = new JobDataMarshaller.InspectionCriteriaCollections();
            int ncount = 0;

            // The handle is unloaded before bCounted is tested, so it is released on both the
            // success path and the -1 path.
            JobDataMarshaller.JobLoadInspectionCriteriaCollections(m_pJobObject, ref tsCriteriaCollection);
            bool bCounted = JobDataMarshaller.JobGetInspectionCriteriaCollectionTotalCount(tsCriteriaCollection, out ncount);
            JobDataMarshaller.JobUnloadInspectionCriteriaCollections(m_pJobObject, ref tsCriteriaCollection);

            if (bCounted == false)
            {
                return -1;
            }

            return ncount;
        }

        /// <summary>
        /// Add an inspection criterion
        /// </summary>
        /// <param name="collectionID">The existing collection ID</param>
        /// <param name="RefCriteriaGuid">An external GUID identifying the criterion</param>
        /// <param name="criteria">The criterion string. Maximum 128 characters. Truncated if exceeds the limit</param>
        /// <returns>The criterion ID inside the collection if successful</returns>
        public int AddInspectionCriterion(
            int collectionID,
            Guid RefCriteriaGuid,
            String criteria )
        {
            JobDataMarshaller.BlockSession tsCriterionCollection = new JobDataMarshaller.BlockSession();

            // Follows the same load, add, save and unload order as the collections, with the
            // criteria block.
            JobDataMarshaller.JobLoadInspectionCriterions(m_pJobObject, ref tsCriterionCollection);

            JobDataMarshaller.BlockEntryBuffer tsCriterion = new JobDataMarshaller.BlockEntryBuffer();

            // collectionID is cast to uint in two places, so a negative ID wraps around to a large
            // unsigned value rather than being refused here.
            tsCriterion.CollectionId = (uint)collectionID;
            tsCriterion.CriterionGuid = RefCriteriaGuid;
            tsCriterion.Text = criteria;
            // The path is always written as an empty string.
            tsCriterion.Path = "";

            int retCriterionId = JobDataMarshaller.AddInspectionCriterion(tsCriterionCollection, (uint)collectionID, ref tsCriterion);

            JobDataMarshaller.JobSaveInspectionCriterions(m_pJobObject, tsCriterionCollection);
            JobDataMarshaller.JobUnloadInspectionCriterions(m_pJobObject, ref tsCriterionCollection);

            return retCriterionId;
        }

        /// <summary>
        /// Gets the count of criteria
        /// </summary>
        /// <param name="collectionID">The existing collection ID</param>
        /// <returns>Number of criteria in the collection, -1 if there was a problem with the JOB library interaction</returns>
        public int GetInspectionCriterionCount(int collectionID)
        {
            JobDataMarshaller.BlockSession tsCriterionCollection = new JobDataMarshaller.BlockSession();
            JobDataMarshaller.JobLoadInspectionCriterions(m_pJobObject, ref tsCriterionCollection);

            int ncount = 0;

            // Unloaded before the result is tested, so the handle is released whether -1 or the
            // count is returned.
            bool bCounted = JobDataMarshaller.JobGetInspectionCriterionCount(tsCriterionCollection, (uint)collectionID, out ncount);
            JobDataMarshaller.JobUnloadInspectionCriterions(m_pJobObject, ref tsCriterionCollection);

            if (bCounted == false)
            {
                return -1;
            }

            return ncount;
        }

        public bool GenerateTAMIssueItems()
        {
            // Without an open job there is no wrapper, and the method returns false.
            if (m_pJobObjectWrapper == null)
                return false;

            if (m_pJobObjectWrapper.BuildIssueItems() == false)
                return false;

            // After the wrapper rebuilds its items, the stored queued-issue count is made to match
            // them. Example: 4 items built while the job stores 2 queued issues sets the count to
            // 4; if both are already 4, nothing is written.
            int countTAMIssueItems = GetCurrentTAMIssueItems().Count();

            int countQueuedInspectionIssues = GetNumberOfQueuedInspectionIssues();

            if (countTAMIssueItems != countQueuedInspectionIssues)
                SetNumberOfQueuedInspectionIssues(countTAMIssueItems);

            return true;
        }
        public IEnumerable<TAMIssueItem> GetCurrentTAMIssueItems()
        {
            // Returns null, not an empty sequence, when no job is open.
            if (m_pJobObjectWrapper == null)
                return null;

            return m_pJobObjectWrapper.GetIssueItems();
        }

        public bool SetItemIssueInfo(TAMIssueItem item, Guid gIssueID, DateTime issuedDateTime)
        {
            // These three pass straight to the wrapper. Unlike the two methods above, they do not
            // test for an open job, so they throw NullReferenceException when none is open.
            return m_pJobObjectWrapper.SaveIssueItem(item, gIssueID, issuedDateTime);
        }

        public bool GetItemIssueInfo(TAMIssueItem item, ref Guid gIssueID, ref DateTime issuedDateTime, ref bool bSentToServer)
        {
            return m_pJobObjectWrapper.ReadIssueState(item, ref gIssueID, ref issuedDateTime, ref bSentToServer);
        }

        public bool SetItemIssuePhotoInfo(TAMIssueItem item, string photoName, Guid gPhotoIssueID, DateTime issuedDateTime)
        {
            return m_pJobObjectWrapper.WriteIssuePhoto(item, photoName, gPhotoIssueID, issuedDateTime);
        }

        /// <summary>
        /// Returns the criteria listing based on the job_inspection_result returned from the server issue result
        /// </summary>
        /// <param name="results">array of job_inspection_result </param>
        /// <param name="collection">criteria for the inspection results</param>
        /// <returns>always true</returns>
        public bool GetCriteriaCollectionsFromResults(
            JOB_INSPECTION_RESULT[] results,
            out IEnumerable<IGCInspectionDesignCriterion> collection)
        {
            // One criterion is produced per result, in the order of results; an empty array gives
            // an empty list.
            List<IGCInspectionDesignCriterion> collectionlist = new List<IGCInspectionDesignCriterion>();
            JobInspectionCriteria criteria = null;

            for (int i = 0; i < results.Count(); ++i)
            {
                JobDataMarshaller.BlockEntryBuffer tsCriterion = new JobDataMarshaller.BlockEntryBuffer();

                // The bool from TryGetItem is not used, so for a result the wrapper cannot find,
                // the criterion is built from whatever the out value holds.
                m_pJobObjectWrapper.TryGetItem(
                    (int)results[i].iCollectionId,
                    (int)results[i].iCriterionId,
                    out tsCriterion);

                criteria = new JobInspectionCriteria(
                        tsCriterion.CriterionGuid,
                        Notelib.NLSmartString.FromFixedText(tsCriterion.Text));

                collectionlist.Add(criteria);
            }

            collection = collectionlist;
            // Returns true on every path; what the lookups found shows only in the contents of
            // collection.
            return true;
        }

        public bool GetCriteriaCollectionGuidById(
            int iCollectionId,
            out Guid collectionGuid)
        {
            // The out value is set to Guid.Empty first, so it is defined when the lookup fails and
            // false is returned.
            collectionGuid = Guid.Empty;
            JobDataMarshaller.ObjectReference collectionRecord = new JobDataMarshaller.ObjectReference();
            if (!m_pJobObjectWrapper.TryGetRecord(iCollectionId, out collectionRecord))
                return false;

            // On success the GUID comes from the record's Object reference, the same field
            // AddInspectionCriteriaCollection fills from vclRef.
            collectionGuid = collectionRecord.Object.gObject;
            return true;
        }
      
        public int GetNumberOfQueuedInspectionIssues()
        {
            // Kept in the job. GenerateTAMIssueItems sets it to the item count, and UploadIssues
            // sets it to the number of items left unfinished.
            return JobDataMarshaller.JobGetNumberOfQueuedInspectionIssues(m_pJobObject);
        }

        public bool SetNumberOfQueuedInspectionIssues(int iIssueCount)
        {
            return JobDataMarshaller.JobSetNumberOfQueuedInspectionIssues(m_pJobObject, iIssueCount);
        }

        public bool UploadIssues(Brimeto.TELMELIX.Framework.Services.IIssueDataStore dataStore,
                                 string attachmentBasePath,
                                 OnUploadingIssueHandler onUploadingIssue,
                                 out bool showPhotoError)
        {
            // totalIssues and the loop each read GetCurrentTAMIssueItems, and the finally block
            // works out the remaining count from totalIssues.
            int totalIssues = GetCurrentTAMIssueItems().Count();
            int completedIssues = 0;    // index of the issue currently being processed
            showPhotoError = false;
            // Turns false on the first failed issue or photo upload, which also stops the loop. A
            // missing local photo file does not clear it but sets showPhotoError.
            bool bSuccess = true;

            // Anything that's been uploaded before must be checked whether they have been uploaded before synchronizing
            // the actual issue data.
            try
            {
                // Each issue runs through fixed steps: resolve its server ID, strike off photos
                // the server already has, upload the issue unless the server copy is current,
                // record the ID and date, then upload the remaining photos. Before each issue the
                // progress callback gets the number finished and the total, so 0 of N for the
                // first.
                foreach (var currentIssue in GetCurrentTAMIssueItems())
                {
                    // Update the download notification
                    onUploadingIssue(completedIssues, totalIssues);

                    // localizations
                    var localIssueId = currentIssue.IssueID ?? Guid.Empty;
                    // Defaults to now, and is replaced by the server's date only when the server
                    // copy counts as current.
                    DateTime lastSeenDate = DateTime.Now;

                    // Check whether the issue has been uploaded already
                    List<Framework.Services.AttachmentFileInfo> attachedFiles = null;
                    // The photo names are copied into a new list, so names can be struck off as
                    // they are found on the server without changing the issue's own array.
                    List<string> photos = (currentIssue.Photos != null && currentIssue.Photos.Length > 0) ?
                        new List<string>(currentIssue.Photos) : new List<string>();
                    bool issueAlreadyUploaded = false;

                    // An issue with no stored ID is looked up on the server by SyncID. SyncID must
                    // then have a value, or .Value throws InvalidOperationException.
                    if (localIssueId == Guid.Empty)
                    {
                        logger.Log(LoggingLevels.STATE, "invalid issue ID, we are updating item syncID: " + currentIssue.SyncID.Value);

                        DateTime remoteDate;
                        localIssueId = dataStore.QueryForIssueId(currentIssue.SyncID.Value, out remoteDate);
                        logger.Log(LoggingLevels.STATE, "id: " + localIssueId + ", lastSeen: " + remoteDate
                            + ", update: " + currentIssue.UpdateDateVal);

                        // A remote date of DateTime.MinValue skips the currency check, so the
                        // issue is uploaded.
                        if (remoteDate != DateTime.MinValue)
                        {
                            // The server copy counts as current when its date is later than the
                            // local update date or within one second of it either way. Example:
                            // local 10:00:00.4 and remote 10:00:00.0 differ by 0.4 s, so the issue
                            // is not uploaded again and the remote date is recorded.
                            var lastSeenTime = currentIssue.UpdateDateVal;

                            // if the server uploaded item is newer than (or the same as) the local copy, record it and leave it be
                            if (remoteDate > lastSeenTime || Math.Abs((remoteDate - lastSeenTime).TotalSeconds) < 1)
                            {
                                issueAlreadyUploaded = true;
                                lastSeenDate = remoteDate;
                            }
                        }
                    }
                    else
                    {
                        logger.Log(LoggingLevels.STATE, "we are updating existing issue from JOB item with SyncID: " + localIssueId);
                    }

                    // Photo matching needs a server ID, so it runs for issues with a stored ID or
                    // with one just found by the query, and only if the issue lists photos.
                    if (localIssueId != Guid.Empty && photos.Count > 0)
                    {
                        logger.Log(LoggingLevels.STATE, "querying photos associated with issue ID: " + currentIssue.SyncID.Value);

                        if ((attachedFiles = dataStore.QueryForIssuePhotos(localIssueId)).Count > 0)
                        {
                            logger.Log(LoggingLevels.STATE, "existing photos: " + string.Join(",", photos.ToArray()));

                            foreach (var file in attachedFiles)
                            {
                                // A server attachment counts as already uploaded only when its
                                // name is in the local list and the local file exists with the
                                // same byte length. It is then recorded with the attachment's
                                // IssueId and dropped from the photos to send. Example: a local
                                // a.jpg of 20480 bytes matches a server a.jpg of 20480 bytes; a
                                // server size of 20000 leaves a.jpg to be sent again.
                                if (photos.Contains(file.Name))
                                {
                                    string filePath = System.IO.Path.Combine(attachmentBasePath, file.Name);

                                    if (System.IO.File.Exists(filePath))
                                    {
                                        var fileInfo = new System.IO.FileInfo(filePath);
                                        if (fileInfo.Length == file.Size)
                                        {   // remove those photos
                                            SetItemIssuePhotoInfo(currentIssue, file.Name, file.IssueId, DateTime.Now);
                                            photos.Remove(file.Name);
                                            logger.Log(LoggingLevels.STATE, "photo already uploaded: " + file.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Issues whose server copy is current skip this step. For the rest,
                    // UploadIssue takes localIssueId by ref, and the value it leaves is what gets
                    // recorded and used for the photos.
                    if (issueAlreadyUploaded == false)
                    {
                        logger.Log(LoggingLevels.STATE, "uploading new issue item...from item with SyncID: " + currentIssue.SyncID);
                        if (dataStore.UploadIssue(currentIssue, ref localIssueId) == false)
                        {
                            logger.Log(LoggingLevels.STATE, "failed to upload issue item, bail uploading for: " + currentIssue.SyncID);
                            bSuccess = false;
                            // A failed issue upload ends the whole run without recording the
                            // issue, so completedIssues does not count it.
                            break;
                        }
                        else
                        {
                            logger.Log(LoggingLevels.STATE, "successfully uploaded issue item for item SyncID: " + currentIssue.SyncID);
                        }

                        lastSeenDate = DateTime.Now;    // tag it with current time stamp.
                    }

                    // Reached both for uploaded issues and for issues found current on the server,
                    // with the ID and date settled above.
                    SetItemIssueInfo(currentIssue, localIssueId, lastSeenDate);

                    if (photos.Count > 0)
                    {
                        logger.Log(LoggingLevels.STATE, "remaining photos to uploaded: " + string.Join(",", photos.ToArray()));

                        foreach (string photo in photos)
                        {
                            // Stays Guid.Empty when the file is missing, and that empty ID is
                            // still recorded for the photo below.
                            Guid gPhotoIssueID = Guid.Empty;

                            string fileName = System.IO.Path.Combine(attachmentBasePath, photo);
                            if (System.IO.File.Exists(fileName))
                            {
                                logger.Log(LoggingLevels.STATE, "telling server that we are saving a photo attachment: " + fileName);
                                // A failed photo upload sets bSuccess false and leaves the photo
                                // loop at once, without recording that photo. The check after the
                                // loop then stops the issue loop too, so this issue is not counted
                                // as completed.
                                if (dataStore.UploadAttachment(localIssueId, fileName, ref gPhotoIssueID) == false)
                                {
                                    logger.Log(LoggingLevels.STATE, "failed to upload photo: " + fileName);
                                    bSuccess = false;
                                    if (bSuccess == false)
                                        break;
                                }
                                else
                                {
                                    logger.Log(LoggingLevels.STATE, "successfully uploaded photo: " + fileName);
                                }
                            }
                            else
                            {
                                logger.Log(LoggingLevels.STATE, "error finding photo attachment for upload: " + fileName);
                                // A missing file does not stop the upload. It only raises
                                // showPhotoError, and the photo is still recorded, with an empty
                                // ID.
                                showPhotoError = true;
                            }
                            // finish this photo now.
                            SetItemIssuePhotoInfo(currentIssue, photo, gPhotoIssueID, DateTime.Now);
                        }

                        if (bSuccess == false)
                            break;
                    }

                    // Counted only after the issue and all its photos went through, so the finally
                    // block leaves failed and unprocessed issues in the queued count.
                    completedIssues++;
                }
            }
            catch (Exception exc)
            {
                // The exception is passed on, and the finally block still runs and updates the
                // queued count.
                throw exc;
            }
            finally
            {
                // Example: 5 issues with a failure on the third leave completedIssues at 2, so the
                // queued count is set to 3; a full run sets it to 0.
                int count = totalIssues - completedIssues;
                if (GetNumberOfQueuedInspectionIssues() != count)
                    SetNumberOfQueuedInspectionIssues(count);
            }

            return bSuccess;
        }

        /// <summary>
        /// Exports the active setups of the job's last traverse group to a JSON data file and to a
        /// schema file for the same layout. With no groups, the index passed on is -1.
        /// </summary>
        public bool ExtractTraverseDataToJsonFiles(string jsonDataFile, string jsonSchemaFile)
        {
            // The output object starts with empty lists, so both arrays are present in the file
            // even when there are no active setups.
            Json_TraverseSetupGroup traverseSetupGroup = new Json_TraverseSetupGroup();
            traverseSetupGroup.ControlPoints = new List<Json_TraverseControlPoint>();
            traverseSetupGroup.TraverseSetups = new List<Json_TraverseSetup>();

            // only the last traverse setup group is extracted
            int traverseGroup = NumberOfTsTraverseSetupGroups - 1;

            // get the records
            IEnumerable<ITsSetupRecord> tsSetupRecords = LoadActiveTraverseSetupRecords(traverseGroup);

            // Each active setup becomes one JSON setup. Its points are told apart by their record
            // subtype, and the record is unloaded once its points have been read.
            foreach (var tsSetupRecord in tsSetupRecords)
            {
                Json_TraverseSetup traverseSetup = new Json_TraverseSetup();

                int setupPointCount = tsSetupRecord.SetupPointCount;
                for (int loopSetupPoint = 0; loopSetupPoint < setupPointCount; loopSetupPoint++)
                {
                    tsSetupRecord.TempTsStationSetupPointTargetInfo(loopSetupPoint);

                    int shotCount = 0;
                    List<Json_TraverseRepetitionShot> repetitionShots = null;
                    // shotCount is filled by this read with the number of repetition shots stored
                    // for the point.
                    var tsSetupPoint = tsSetupRecord.TempTsStationSetupPoint(loopSetupPoint, ref shotCount);

                    // The ageIndependent subtype supplies the instrument point, whose name and
                    // height go straight onto the setup. Heights, angles and distances are written
                    // as strings from the shared formatters, and
                    // GenerateTraverseSpjFileFromJsonFile parses them back with the same
                    // formatters' FromString.
                    if (tsSetupPoint.ePointRecSubType == jobPointSubType.ageIndependent)
                    {
                        traverseSetup.InstrumentPointName = tsSetupPoint.wzPointName;
                        traverseSetup.InstrumentHeight = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Height).ToString(tsSetupPoint.dInstrumentHeight, true, false).ToUSEnglish();
                    }
                    else if (tsSetupPoint.ePointRecSubType == jobPointSubType.foresight)
                    {
                        // Foresight and backsight points each get a fresh shot list, and
                        // repetitionShots is pointed at it so the shot loop below fills the right
                        // one. A later point of the same subtype in one setup replaces the earlier
                        // one.
                        Json_TraverseForesightPoint foresightPoint = new Json_TraverseForesightPoint();
                        foresightPoint.ForesightName = tsSetupPoint.wzPointName;
                        foresightPoint.ForesightTargetHeight = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Height).ToString(tsSetupPoint.dTargetHeight, true, false).ToUSEnglish();
                        foresightPoint.ForesightRepetitionShots = new List<Json_TraverseRepetitionShot>();
                        traverseSetup.ForesightPoint = foresightPoint;
                        repetitionShots = traverseSetup.ForesightPoint.ForesightRepetitionShots;
                    }
                    else if (tsSetupPoint.ePointRecSubType == jobPointSubType.backsight)
                    {
                        Json_TraverseBacksightPoint backsightPoint = new Json_TraverseBacksightPoint();
                        backsightPoint.BacksightName = tsSetupPoint.wzPointName;
                        backsightPoint.BacksightTargetHeight = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Height).ToString(tsSetupPoint.dTargetHeight, true, false).ToUSEnglish();
                        backsightPoint.BacksightRepetitionShots = new List<Json_TraverseRepetitionShot>();
                        traverseSetup.BacksightPoint = backsightPoint;
                        repetitionShots = traverseSetup.BacksightPoint.BacksightRepetitionShots;
                    }

                    // points with a 3D design location are kept as control points, once each
                    Brimeto.Notelib.NLLocation designLocation = new Brimeto.Notelib.NLLocation(tsSetupPoint.dDesignE, tsSetupPoint.dDesignN, tsSetupPoint.dDesignElv);
                    // Names are compared across all setups of the group, so a point used by
                    // several setups is listed once, with the design location from its first
                    // appearance.
                    if (designLocation.Is3d())
                    {
                        bool bFound = false;
                        foreach (var controlPoint in traverseSetupGroup.ControlPoints)
                        {
                            if (controlPoint.Name.Equals(tsSetupPoint.wzPointName))
                            {
                                bFound = true;
                                break;
                            }
                        }

                        if (bFound == false)
                        {
                            var tsControlPoint = new Json_TraverseControlPoint();
                            tsControlPoint.Name = tsSetupPoint.wzPointName;
                            tsControlPoint.N = designLocation.y;
                            tsControlPoint.E = designLocation.x;
                            tsControlPoint.Z = designLocation.z;
                            traverseSetupGroup.ControlPoints.Add(tsControlPoint);
                        }
                    }

                    // Only backsight and foresight points have a shot list. For the instrument
                    // point repetitionShots stays null, and its shots are not read.
                    if (repetitionShots != null)
                    {
                        for (int loopShot = 0; loopShot < shotCount; loopShot++)
                        {
                            // Shots are read by point index and by shot index, from 0 to shotCount
                            // minus one.
                            JOB_REPETITION_SHOT repetitionShot = tsSetupRecord.TempTsStationGetRepetitionShot(loopSetupPoint, loopShot);

                            Json_TraverseRepetitionShot jsonShot = new Json_TraverseRepetitionShot();
                            jsonShot.HA = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.HorizontalAngle).ToString(repetitionShot.dHA, true, false).ToUSEnglish();
                            jsonShot.VA = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.VerticalAngle).ToString(repetitionShot.dVA, true, false).ToUSEnglish();
                            jsonShot.SD = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.SlopeDistance).ToString(repetitionShot.dSD, true, false).ToUSEnglish();
                            repetitionShots.Add(jsonShot);
                        }
                    }
                }

                traverseSetupGroup.TraverseSetups.Add(traverseSetup);

                tsSetupRecord.UnloadTsSetup();
            }

            // FileMode.Create replaces any existing data file.
            using (System.IO.FileStream dataFileStream = System.IO.File.Open(jsonDataFile, System.IO.FileMode.Create))
                using (System.IO.StreamWriter dataStreamWriter = new System.IO.StreamWriter(dataFileStream))
                    using (Newtonsoft.Json.JsonWriter jsonDataWriter = new Newtonsoft.Json.JsonTextWriter(dataStreamWriter))
                    {
                        // save the serialized file...      
                        jsonDataWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                        Newtonsoft.Json.JsonSerializer serialDataWriter = new Newtonsoft.Json.JsonSerializer();
                        serialDataWriter.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
                        serialDataWriter.Serialize(jsonDataWriter, traverseSetupGroup);
                    }

                    // validation check on the save
                    using (System.IO.StreamReader dataStreamReader = new System.IO.StreamReader(jsonDataFile))
                    {
                        // The file is read back and deserialized as a check. Every property is
                        // Required.Always, so a missing value makes this throw instead of
                        // returning true; the deserialized object itself is not used.
                        string jsondata = dataStreamReader.ReadToEnd();
                        var testhandle = Newtonsoft.Json.JsonConvert.DeserializeObject<Json_TraverseSetupGroup>(jsondata);
                    }

                    // A schema generated from the same type is written to jsonSchemaFile, which
                    // FileMode.Create also replaces if it exists.
                    var jsonSchemaGenerator = new Newtonsoft.Json.Schema.JsonSchemaGenerator();
                    Newtonsoft.Json.Schema.JsonSchema jsonSchema = jsonSchemaGenerator.Generate(typeof(Json_TraverseSetupGroup));
                    using (System.IO.FileStream schemaFileStream = System.IO.File.Open(jsonSchemaFile, System.IO.FileMode.Create))
                        using (System.IO.StreamWriter schemaStreamWriter = new System.IO.StreamWriter(schemaFileStream))
                        {
                            schemaStreamWriter.Write(jsonSchema.ToString());
                        }

            // Every path that does not throw returns true.
            return true;
        }

        /// <summary>
        /// Reads a JSON file in the layout ExtractTraverseDataToJsonFiles writes, and writes its
        /// setups as one new traverse group into newSpjFile, copying instrument details from a
        /// reference job when one is given.
        /// </summary>
        public bool GenerateTraverseSpjFileFromJsonFile(string jsonDataFile, string refSpjFile, string newSpjFile)
        {
            GCJobDocument refSpjDocument = null;

            // The data is read before any job is opened, so a file that does not read leaves none open.
            Json_TraverseSetupGroup traverseSetupGroup = null;
            using (System.IO.StreamReader dataStreamReader = new System.IO.StreamReader(jsonDataFile))
            {
                string jsondata = dataStreamReader.ReadToEnd();
                traverseSetupGroup = Newtonsoft.Json.JsonConvert.DeserializeObject<Json_TraverseSetupGroup>(jsondata);
            }

            // get a reference to the control points; OpenDocument would create a missing reference job
            if (refSpjFile != null)
            {
                // A null refSpjFile skips the reference entirely; the setups below are then
                // written without copied instrument details.
                if (!System.IO.File.Exists(refSpjFile))
                    return false;
                refSpjDocument = new GCJobDocument();  // create a job document object
                bool fileOpened = refSpjDocument.OpenDocument(refSpjFile, false);
                // If the reference fails to open, false is returned before this document is
                // touched.
                if (!fileOpened)
                    return false;
                // Loading with no store keeps no shape objects; in the reference document it only
                // raises the polyline ID counter.
                refSpjDocument.LoadShapeObjects(null, null);
            }

            try
            {
                // OpenDocument closes whatever job this instance held, then opens or creates
                // newSpjFile. The finally below closes it again, so no job is open on this
                // instance after the method ends.
                if (!OpenDocument(newSpjFile, false))
                    return false;

                // Example of the header step: a newly created file was given USLL83Ft by
                // OpenDocument, so SaveFileHeader sees the grid differ from USOHS83Ft and rewrites
                // the header. An existing file whose header already holds these six values is left
                // as it is. The call's result is not used.
                Notelib.Units.SurveyUnits eSurveyUnits = Notelib.Units.SurveyUnits.USSurveyFeet;
                Notelib.Units.AngleUnits eAngleUnits = Notelib.Units.AngleUnits.AngleDms;
                Notelib.Units.StationFormats eStationFormats = Notelib.Units.StationFormats.StationPlus2d;
                Notelib.Units.CoordinateOrders eCoordinateOrders = Notelib.Units.CoordinateOrders.NE;
                Notelib.Units.AzimuthFormats eAzimuthFormats = Notelib.Units.AzimuthFormats.Azimuth;
                Notelib.Units.GridCoordinate eGridCoord = Notelib.Units.GridCoordinate.USOHS83Ft;

                // save the file header
                SaveFileHeader(eSurveyUnits, eAngleUnits, eStationFormats, eCoordinateOrders, eAzimuthFormats, eGridCoord);

                // read the traverse setups of the reference document
                IEnumerable<ITsSetupRecord> loadedTSSetups = null;
                if (refSpjDocument != null)
                {
                    // Only group 0 of the reference is read, and only its first active setup in
                    // key order serves as the source of instrument details for every new setup.
                    loadedTSSetups = refSpjDocument.LoadActiveTraverseSetupRecords(0);
                }
                ITsSetupRecord refTSSetup = loadedTSSetups?.FirstOrDefault();

                // Control points are indexed by name, so a repeated name keeps the last location
                // in the file.
                Dictionary<string, Brimeto.Notelib.NLLocation> designPoints = new Dictionary<string, Brimeto.Notelib.NLLocation>();
                foreach (var cPoint in traverseSetupGroup.ControlPoints)
                {
                    designPoints[cPoint.Name] = new Notelib.NLLocation(cPoint.E, cPoint.N, cPoint.Z);
                }

                // All setups go into one new group, whose index comes from AddTraverseSetupGroup.
                int iSetupGroupIndex = AddTraverseSetupGroup();
                foreach (var tsSetup in traverseSetupGroup.TraverseSetups)
                {
                    // Create the initial job traverse record
                    ITsSetupRecord tsSetupRecord = CreateTsTraverseSetupRecord(iSetupGroupIndex);

                    // copy the instrument information from the reference setup
                    if (refTSSetup != null)
                    {
                        // Operator, work order, atmosphere, network measurement, total station
                        // info and accuracy are copied from the reference setup, one attribute
                        // call each. The results of the reads are not used.
                        JOB_OPERATOR_INFO tsOperatorInfo = new JOB_OPERATOR_INFO();
                        refTSSetup.GetTsOperatorInfo(out tsOperatorInfo);
                        tsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.OperatorInfo, tsOperatorInfo);

                        JOB_WORKORDER_INFO tsWorkOrderInfo = new JOB_WORKORDER_INFO();
                        refTSSetup.GetTsWorkOrderInfo(out tsWorkOrderInfo);
                        tsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.WorkOrderInfo, tsWorkOrderInfo);

                        JOB_ATMOSPHERE_INFO tsAtmosphereInfo = new JOB_ATMOSPHERE_INFO();
                        refTSSetup.GetTsAtmosphereInfo(out tsAtmosphereInfo);
                        tsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsAtmosphereInfo, tsAtmosphereInfo);

                        JOB_NETWORK_MEASUREMENT_INFO tsNetworkMeasurementInfo = new JOB_NETWORK_MEASUREMENT_INFO();
                        refTSSetup.TempTsStationNetworkMeasurementInfo(ref tsNetworkMeasurementInfo);
                        // The number of rounds is half the backsight shot count, using integer
                        // division. Example: 4 backsight shots give 2 rounds, and 5 shots also
                        // give 2.
                        tsNetworkMeasurementInfo.iNumRounds = (UInt16)(tsSetup.BacksightPoint.BacksightRepetitionShots.Count() / 2);
                        tsNetworkMeasurementInfo.iFaceOrder = 2;
                        tsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsNetworkMeasurementInfo, tsNetworkMeasurementInfo);

                        JOB_TOTAL_STATION_INFO tsTotalStationInfo = new JOB_TOTAL_STATION_INFO();
                        refTSSetup.GetTsTotalStationInfo(out tsTotalStationInfo);
                        tsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TSInfo, tsTotalStationInfo);

                        JOB_TOTAL_STATION_ACCURACY tsTotalStationAccuracy = refTSSetup.TempTSAccuracy();
                        tsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsAccuracy, tsTotalStationAccuracy);
                    }

                    // three set-up points: the instrument, the backsight and the foresight
                    tsSetupRecord.SaveAttributesToTsSetupRecord(TsSetupDataAttributes.TsSetupPointCount, 3);

                    // Traverse configuration point record
                    JOB_TS_SETUP_POINT tsSetupPoint = new JOB_TS_SETUP_POINT();
                    // The instrument point is written at index 0 with rotation precision and no
                    // shots; the backsight and foresight follow at indexes 1 and 2.
                    tsSetupPoint.ePointRecType = jobPointRecType.setupPoint;
                    tsSetupPoint.ePointRecSubType = jobPointSubType.ageIndependent;
                    tsSetupPoint.ePointPrecisionType = jobPrecisionType.rotation;
                    tsSetupPoint.wzPointName = tsSetup.InstrumentPointName;
                    tsSetupPoint.wzPointDescription = "";
                    // Design coordinates come from the control points when the name is listed
                    // there. Otherwise they get unselectedCoordValue, like every measured value
                    // and angle below.
                    if (designPoints.ContainsKey(tsSetup.InstrumentPointName))
                    {
                        tsSetupPoint.dDesignN = designPoints[tsSetup.InstrumentPointName].y;
                        tsSetupPoint.dDesignE = designPoints[tsSetup.InstrumentPointName].x;
                        tsSetupPoint.dDesignElv = designPoints[tsSetup.InstrumentPointName].z;
                    }
                    else
                    {
                        tsSetupPoint.dDesignN = unselectedCoordValue;
                        tsSetupPoint.dDesignE = unselectedCoordValue;
                        tsSetupPoint.dDesignElv = unselectedCoordValue;
                    }

                    tsSetupPoint.dMeasuredN = unselectedCoordValue;
                    tsSetupPoint.dMeasuredE = unselectedCoordValue;
                    tsSetupPoint.dMeasuredElv = unselectedCoordValue;

                    tsSetupPoint.dHA = unselectedCoordValue;
                    tsSetupPoint.dVA = unselectedCoordValue;
                    tsSetupPoint.dSD = unselectedCoordValue;

                    tsSetupPoint.dTargetHeight = unselectedCoordValue;
                    // The height string from the JSON is parsed with the same Height formatter
                    // that wrote it in ExtractTraverseDataToJsonFiles.
                    tsSetupPoint.dInstrumentHeight = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Height).FromString(tsSetup.InstrumentHeight);

                    DateTime dateTime = DateTime.Now;

                    tsSetupPoint.gpsTime = new Brimeto.TELMELIX.Framework.Data.SYSTEMTIME(dateTime.ToLocalTime());
                    tsSetupRecord.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, 0, tsSetupPoint, 0);

                    // A backsight or foresight that is not among the control points gets a null
                    // location, which CreateShotTsSetupRepetitionSection turns into fill values.
                    Brimeto.Notelib.NLLocation bsLocation = (designPoints.ContainsKey(tsSetup.BacksightPoint.BacksightName)) ? designPoints[tsSetup.BacksightPoint.BacksightName] : null;
                    double bsTargetHeight = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Height).FromString(tsSetup.BacksightPoint.BacksightTargetHeight);
                    CreateShotTsSetupRepetitionSection(tsSetupRecord, jobPointSubType.backsight, 1, tsSetup.BacksightPoint.BacksightName,
                        bsTargetHeight, tsSetupPoint.dInstrumentHeight, bsLocation, tsSetup.BacksightPoint.BacksightRepetitionShots);
                    Brimeto.Notelib.NLLocation fsLocation = (designPoints.ContainsKey(tsSetup.ForesightPoint.ForesightName)) ? designPoints[tsSetup.ForesightPoint.ForesightName] : null;
                    double fsTargetHeight = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.Height).FromString(tsSetup.ForesightPoint.ForesightTargetHeight);
                    CreateShotTsSetupRepetitionSection(tsSetupRecord, jobPointSubType.foresight, 2, tsSetup.ForesightPoint.ForesightName,
                        fsTargetHeight, tsSetupPoint.dInstrumentHeight, fsLocation, tsSetup.ForesightPoint.ForesightRepetitionShots);

                    // Each setup is saved and unloaded before the next is created, so only one new
                    // setup handle is open at a time.
                    tsSetupRecord.SaveTsSetup();
                    tsSetupRecord.UnloadTsSetup();
                }

                // The reference setups stay loaded while the new setups copy from the first of
                // them, and they are unloaded here once all setups are written.
                if (loadedTSSetups != null)
                {
                    foreach (var tsSetup in loadedTSSetups)
                        tsSetup.UnloadTsSetup();
                }
            }
            finally
            {
                // Runs on success, on early return and on exception alike. This document is closed
                // first, then the reference document if one was opened.
                CloseDocument();
                if (refSpjDocument != null)
                {
                    refSpjDocument.CloseDocument();
                }
            }

            // Returns true whenever the new file opened and no exception occurred; the results of
            // the individual writes do not affect it.
            return true;
        }

        private void CreateShotTsSetupRepetitionSection(ITsSetupRecord tsSetupRecord, jobPointSubType pointSubType, int idx, string wzPointName,
            double targetHeight, double instrumentHeight, Brimeto.Notelib.NLLocation location, List<Json_TraverseRepetitionShot> repShots)
        {
            // Writes one observed point of a setup at index idx, then its target info, then its
            // shots, in that order.
            JOB_TS_SETUP_POINT tsSetupPoint = new JOB_TS_SETUP_POINT();

            tsSetupPoint.ePointRecType = jobPointRecType.setupPoint;
            tsSetupPoint.ePointRecSubType = pointSubType; // back sight or fore sight point record
            tsSetupPoint.ePointPrecisionType = jobPrecisionType.observation;
            tsSetupPoint.wzPointName = wzPointName;
            tsSetupPoint.wzPointDescription = "";

            // A null location means the name was not among the control points, so the design
            // fields get the fill value.
            if (location != null)
            {
                tsSetupPoint.dDesignN = location.y;
                tsSetupPoint.dDesignE = location.x;
                tsSetupPoint.dDesignElv = location.z;
            }
            else
            {
                tsSetupPoint.dDesignN = unselectedCoordValue;
                tsSetupPoint.dDesignE = unselectedCoordValue;
                tsSetupPoint.dDesignElv = unselectedCoordValue;
            }

            tsSetupPoint.dMeasuredN = unselectedCoordValue;
            tsSetupPoint.dMeasuredE = unselectedCoordValue;
            tsSetupPoint.dMeasuredElv = unselectedCoordValue;

            tsSetupPoint.dHA = unselectedCoordValue;
            tsSetupPoint.dVA = unselectedCoordValue;
            tsSetupPoint.dSD = unselectedCoordValue;

            tsSetupPoint.dTargetHeight = targetHeight;
            tsSetupPoint.dInstrumentHeight = instrumentHeight;

            DateTime dateTime = DateTime.Now;

            tsSetupPoint.gpsTime = new Brimeto.TELMELIX.Framework.Data.SYSTEMTIME(dateTime.ToLocalTime());
            // The total shot count is passed along with the point, before the shots themselves are
            // written at indexes 0 upward.
            tsSetupRecord.SaveTsStationSetupPoint(TsSetupDataAttributes.TsSetupPoint, idx, tsSetupPoint, repShots.Count);

            JOB_TS_SETUP_POINT_TARGET_INFO tsSetupTarget = new JOB_TS_SETUP_POINT_TARGET_INFO();
            // The target is always written as reflectorless, with the prism constant and offset at
            // the fill value and the target height repeated from the point.
            tsSetupTarget.ePrismType = jobPrismType.reflectorless;
            tsSetupTarget.dPrismConstant = unselectedCoordValue;
            tsSetupTarget.dPrismOffset = unselectedCoordValue;
            tsSetupTarget.dTargetHeight = targetHeight;
            tsSetupTarget.wzCustomPrismName = "";
            tsSetupRecord.SaveTsSetupPointTargetInfo(TsSetupDataAttributes.TsSetupPointTargetInfo, idx, tsSetupTarget);

            int shotIndex = 0;
            foreach (var repShot in repShots)
            {
                JOB_REPETITION_SHOT repetitionShot = new JOB_REPETITION_SHOT();
                repetitionShot.dHAError = unselectedCoordValue;
                repetitionShot.dVAError = unselectedCoordValue;
                repetitionShot.dSDError = unselectedCoordValue;
                repetitionShot.dHA = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.HorizontalAngle).FromString(repShot.HA);
                repetitionShot.dVA = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.VerticalAngle).FromString(repShot.VA);
                repetitionShot.dSD = Framework.Converter.Formatters.Instance.GetDoubleFormatter(Framework.Converter.DoubleFormatTypes.SlopeDistance).FromString(repShot.SD);
                // Faces alternate by shot index: even indexes are written as face right and odd
                // ones as face left. Example: four shots become right, left, right, left.
                repetitionShot.eFaceType = ((shotIndex % 2 == 1) ? jobTSFaceType.faceLeft : jobTSFaceType.faceRight);

                DateTime time = DateTime.Now;

                // Each shot takes the current local time, so the shots of one run get nearly equal
                // timestamps.
                repetitionShot.gpsTime = new SYSTEMTIME(time.ToLocalTime());
                tsSetupRecord.SaveTsSetupRepetitionShot(TsSetupDataAttributes.TsReptitionShot, idx, shotIndex++, repetitionShot);
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// The fill value written into every coordinate, angle, distance, error and prism field the
        /// code has no value for. The atmosphere getters also return it when their read fails.
        /// </summary>
        const double unselectedCoordValue = -9.99E+27;
        #endregion

        #region TSSetup - job.dll wrapper for TS for SCS
        /*! \cond PRIVATE */

        // Each of the two different types of TSSetup Records implement the following interface
        private abstract class TsSetupRecordBase : ITsSetupRecord
        {
            /// <summary>
            /// The base keeps the document session and the setup handle. Subclasses differ only in
            /// which save and unload calls they make and in whether they keep a traverse record
            /// index.
            /// </summary>
            protected JobDataMarshaller.DataSession documentHandle;
            protected JobDataMarshaller.IntRecordH setupRecord;

            // Every implementation of the above interface must implement the following
            public abstract void SaveTsSetup();
            /// <summary>
            /// Every reader and writer below passes setupRecord, the handle given at construction,
            /// to the marshaller.
            /// </summary>
            public abstract void UnloadTsSetup();
            public int SetupPointCount
            {
                get
                {
                    // Starts at -1, so a read that does not write the count yields -1, and the
                    // export loop in ExtractTraverseDataToJsonFiles then runs zero times.
                    int setupPointCount = -1;
                    JobDataMarshaller.JobGetTsStationSetupPointCount(setupRecord, ref setupPointCount);

                    return setupPointCount;
                }
            }
            public void SaveAttributesToTsSetupRecord(ShapeAttribute attribute, Object attribtuteData)
            {
                // The attribute chooses which setter runs and how attribtuteData is unboxed. A
                // value of another type throws InvalidCastException, and an attribute with no
                // branch here is ignored. TsSetupPointCount needs a boxed int, as in the 3 that
                // GenerateTraverseSpjFileFromJsonFile passes.
                if (attribute == TsSetupDataAttributes.OperatorInfo)
                {
                    JOB_OPERATOR_INFO tsOperatorInfo = (JOB_OPERATOR_INFO)attribtuteData;
                    JobDataMarshaller.JobSetTsStationOperatorInfo(setupRecord, ref tsOperatorInfo);
                }
                else if (attribute == TsSetupDataAttributes.WorkOrderInfo)
                {
                    JOB_WORKORDER_INFO tsWorkOrder = (JOB_WORKORDER_INFO)attribtuteData;
                    JobDataMarshaller.JobSetTsWorkOrderInfo(setupRecord, ref tsWorkOrder);
                }
                else if (attribute == TsSetupDataAttributes.TSInfo)
                {
                    JOB_TOTAL_STATION_INFO tsTotalStationInfo = (JOB_TOTAL_STATION_INFO)attribtuteData;
                    JobDataMarshaller.JobSetTsStationTotalStationInfo(setupRecord, ref tsTotalStationInfo);
                }
                else if (attribute == TsSetupDataAttributes.TsAccuracy)
                {
                    JOB_TOTAL_STATION_ACCURACY tsTotalStationAccuracy = (JOB_TOTAL_STATION_ACCURACY)attribtuteData;
                    JobDataMarshaller.JobSetTsStationTotalStationAccuracy(setupRecord, ref tsTotalStationAccuracy);
                }
                else if (attribute == TsSetupDataAttributes.TsSetupPointCount)
                {
                    int setupPointCount = (int)attribtuteData;
                    JobDataMarshaller.JobSetTsStationSetupPointCount(setupRecord, setupPointCount);
                }
                else if(attribute == TsSetupDataAttributes.TsAtmosphereInfo)
                {
                    JOB_ATMOSPHERE_INFO tsAtmosphereInfo = (JOB_ATMOSPHERE_INFO)attribtuteData;
                    JobDataMarshaller.JobSetTsAtmosphereInfo(setupRecord, ref tsAtmosphereInfo);
                }
                else if(attribute == TsSetupDataAttributes.TsNetworkMeasurementInfo)
                {
                    JOB_NETWORK_MEASUREMENT_INFO tsNetworkMeasurementInfo = (JOB_NETWORK_MEASUREMENT_INFO)attribtuteData;
                    JobDataMarshaller.JobSetTsStationNetworkMeasurementInfo(setupRecord, ref tsNetworkMeasurementInfo);
                }
            }

            /// <summary>
            /// These setters act only when the attribute matches the one value they expect and do
            /// nothing otherwise. None of them returns the marshaller's result.
            /// </summary>
            public void SaveTsStationSetupPoint(ShapeAttribute attribute, int iIndex, Object attributeData, int iTotalShots)
            {
                if (attribute == TsSetupDataAttributes.TsSetupPoint)
                {
                    JOB_TS_SETUP_POINT tsSetupPoint = (JOB_TS_SETUP_POINT)attributeData;
                    JobDataMarshaller.SetTsStationSetupPoint(setupRecord, iIndex, ref tsSetupPoint, iTotalShots);
                }
            }
            public void SaveTsSetupPointTargetInfo(ShapeAttribute attribute, int iIndex, Object attributeData)
            {
                if (attribute == TsSetupDataAttributes.TsSetupPointTargetInfo)
                {
                    JOB_TS_SETUP_POINT_TARGET_INFO tsSetupPointTargetInfo = (JOB_TS_SETUP_POINT_TARGET_INFO)attributeData;
                    JobDataMarshaller.JobSetTsStationSetupPointTargetInfo(setupRecord, iIndex, ref tsSetupPointTargetInfo);
                }
            }
            public void SaveTsSetupPointTargetExtraInfo(ShapeAttribute attribute, int iIndex, Object attributeData)
            {
                if (attribute == TsSetupDataAttributes.TsSetupPointTargetExtraInfo)
                {
                    JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO tsSetupPointTargetExtraInfo = (JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO)attributeData;
                    JobDataMarshaller.JobSetTsStationSetupPointTargetExtraInfo(setupRecord, iIndex, ref tsSetupPointTargetExtraInfo);
                }
            }
            public void SaveTsSetupRepetitionShot(ShapeAttribute attribute, int iPointIndex, int iShotIndex,
                                                  Object attributeData)
            {
                if (attribute == TsSetupDataAttributes.TsReptitionShot)
                {
                    JOB_REPETITION_SHOT tsRepetitionShot = (JOB_REPETITION_SHOT)attributeData;
                    JobDataMarshaller.JobSetTsStationSetupRepetitionShot(setupRecord, iPointIndex, iShotIndex, ref tsRepetitionShot);
                }
            }
            public void SaveTsSetupDrTargetOffset(ShapeAttribute attribute, int iPointIndex, Object attributeData)
            {
                if (attribute == TsSetupDataAttributes.TsDRTargetOffset)
                {
                    JOB_TS_SETUP_POINT_DRTARGET_OFFSET tsDrTargetOffset = (JOB_TS_SETUP_POINT_DRTARGET_OFFSET)attributeData;
                    JobDataMarshaller.JobSetTsStationSetupDRTargetOffset(setupRecord, iPointIndex, ref tsDrTargetOffset);
                }
            }
            /// <summary>
            /// Each of these getters reads the whole total station info again and returns one
            /// string field of it, so reading several of them makes several marshaller calls.
            /// </summary>
            public string TempTsStationHorizAccuracy
            {
                get
                {
                    JOB_TOTAL_STATION_INFO totalStationInfo = new JOB_TOTAL_STATION_INFO();
                    JobDataMarshaller.GetTsStationTotalStationInfo(setupRecord, ref totalStationInfo);
                    return totalStationInfo.wzHorzAngleAccuracy;
                }
            }

            public string TempTsStationVertAccuracy
            {
                get
                {
                    JOB_TOTAL_STATION_INFO totalStationInfo = new JOB_TOTAL_STATION_INFO();
                    JobDataMarshaller.GetTsStationTotalStationInfo(setupRecord, ref totalStationInfo);
                    return totalStationInfo.wzVertAngleAccuracy;
                }
            }

            public string TempTsStationModel
            {
                get
                {
                    JOB_TOTAL_STATION_INFO totalStationInfo = new JOB_TOTAL_STATION_INFO();
                    JobDataMarshaller.GetTsStationTotalStationInfo(setupRecord, ref totalStationInfo);
                    return totalStationInfo.wzModel;
                }
            }

            public string TempTsStationSerial
            {
                get
                {
                    JOB_TOTAL_STATION_INFO totalStationInfo = new JOB_TOTAL_STATION_INFO();
                    JobDataMarshaller.GetTsStationTotalStationInfo(setupRecord, ref totalStationInfo);
                    return totalStationInfo.wzSerialNumber;
                }
            }

            public string TempTsStationFirmware
            {
                get
                {
                    JOB_TOTAL_STATION_INFO totalStationInfo = new JOB_TOTAL_STATION_INFO();
                    JobDataMarshaller.GetTsStationTotalStationInfo(setupRecord, ref totalStationInfo);
                    return totalStationInfo.wzFirmwareVersion;
                }
            }

            public double TempTsStationPressure
            {
                get
                {
                    JOB_ATMOSPHERE_INFO tsAtmosphereInfo = new JOB_ATMOSPHERE_INFO();
                    // When the read fails, the atmosphere getters return unselectedCoordValue
                    // rather than zero.
                    if (JobDataMarshaller.JobGetTsAtmosphereInfo(setupRecord, ref tsAtmosphereInfo))
                        return tsAtmosphereInfo.dPressure;
                    else
                        return unselectedCoordValue;
                }
            }
            public double TempTsStationTemperature
            {
                get
                {
                    JOB_ATMOSPHERE_INFO tsAtmosphereInfo = new JOB_ATMOSPHERE_INFO();
                    if (JobDataMarshaller.JobGetTsAtmosphereInfo(setupRecord, ref tsAtmosphereInfo))
                        return tsAtmosphereInfo.dTemperature;
                    else
                        return unselectedCoordValue;
                }
            }
            public double TempTsStationPPM
            {
                get
                {
                    JOB_ATMOSPHERE_INFO tsAtmosphereInfo = new JOB_ATMOSPHERE_INFO();
                    if (JobDataMarshaller.JobGetTsAtmosphereInfo(setupRecord, ref tsAtmosphereInfo))
                        return tsAtmosphereInfo.dPPM;
                    else
                        return unselectedCoordValue;
                }
            }
            /// <summary>
            /// The point's shot count comes back through repShotCount, alongside the returned
            /// point.
            /// </summary>
            public JOB_TS_SETUP_POINT TempTsStationSetupPoint(int index, ref int repShotCount)
            {
                JOB_TS_SETUP_POINT SetupPoint = new JOB_TS_SETUP_POINT();
                JobDataMarshaller.GetTsStationSetupPoint(setupRecord, index, ref SetupPoint, ref repShotCount);
                return SetupPoint;
            }
            public JOB_TOTAL_STATION_ACCURACY TempTSAccuracy()
            {
                JOB_TOTAL_STATION_ACCURACY TsAccuracy = new JOB_TOTAL_STATION_ACCURACY();
                JobDataMarshaller.JobGetTsStationTotalStationAccuracy(setupRecord, ref TsAccuracy);
                return TsAccuracy;
            }
            public bool TempTsStationNetworkMeasurementInfo(ref JOB_NETWORK_MEASUREMENT_INFO tsNetworkMeasurementInfo)
            {
                return JobDataMarshaller.JobGetTsStationNetworkMeasurementInfo(setupRecord, ref tsNetworkMeasurementInfo);
            }
            public JOB_REPETITION_SHOT TempTsStationGetRepetitionShot(int backBearingNdx, int index)
            {
                JOB_REPETITION_SHOT repetitionShot = new JOB_REPETITION_SHOT();
                JobDataMarshaller.JobGetTsStationSetupRepetitionShot(setupRecord, backBearingNdx, index, ref repetitionShot);
                return repetitionShot;
            }
            /// <summary>
            /// Two overloads: this one does not report whether the read succeeded, while the one
            /// below reports it through its bool.
            /// </summary>
            public JOB_TS_SETUP_POINT_TARGET_INFO TempTsStationSetupPointTargetInfo(int pointIndex)
            {
                JOB_TS_SETUP_POINT_TARGET_INFO pointInfo = new JOB_TS_SETUP_POINT_TARGET_INFO();
                JobDataMarshaller.GetTsStationSetupPointTargetInfo(setupRecord, pointIndex, ref pointInfo);
                return pointInfo;
            }

            public bool TempTsStationSetupPointTargetInfo(int pointIndex, out JOB_TS_SETUP_POINT_TARGET_INFO pointInfo)
            {
                pointInfo = new JOB_TS_SETUP_POINT_TARGET_INFO();
                if (JobDataMarshaller.GetTsStationSetupPointTargetInfo(setupRecord, pointIndex, ref pointInfo) == false)
                    return false;

                return true;
            }

            /// <summary>
            /// The Get methods below set their out value to a new struct first, so it is defined
            /// even when false is returned.
            /// </summary>
            public bool GetTsAtmosphereInfo(out JOB_ATMOSPHERE_INFO atmosphereInfo)
            {
                atmosphereInfo = new JOB_ATMOSPHERE_INFO();
                if (JobDataMarshaller.JobGetTsAtmosphereInfo(setupRecord, ref atmosphereInfo) == false)
                    return false;
                return true;
            }

            public bool GetTsWorkOrderInfo(out JOB_WORKORDER_INFO workOrderInfo)
            {
                workOrderInfo = new JOB_WORKORDER_INFO();
                if (JobDataMarshaller.GetTsWorkOrderInfo(setupRecord, ref workOrderInfo) == false)
                    return false;

                return true;
            }

            public bool GetTsOperatorInfo(out JOB_OPERATOR_INFO operatorInfo)
            {
                operatorInfo = new JOB_OPERATOR_INFO();
                if (JobDataMarshaller.GetTsStationOperatorInfo(setupRecord, ref operatorInfo) == false)
                    return false;
                return true;
            }

            public bool GetTsTotalStationInfo(out JOB_TOTAL_STATION_INFO totalStationInfo)
            {
                totalStationInfo = new JOB_TOTAL_STATION_INFO();
                if (JobDataMarshaller.GetTsStationTotalStationInfo(setupRecord, ref totalStationInfo) == false)
                    return false;

                return true;
            }

            /// <summary>
            /// Reads the extra target information of a setup point.
            /// </summary>
            /// <param name="pointIndex">Index into the setup points.</param>
            /// <param name="targetExtraInfo">The extra target information.</param>
            /// <returns>true if the information could be read, else false.</returns>
            public bool GetTsStationSetupPointTargetExtraInfo(int pointIndex,
                                                              out JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO targetExtraInfo)
            {
                targetExtraInfo = new JOB_TS_SETUP_POINT_TARGET_EXTRA_INFO();
                if (JobDataMarshaller.JobGetTsStationSetupPointTargetExtraInfo(setupRecord, pointIndex, ref targetExtraInfo) == false)
                    return false;
                return true;
            }

            /*
             * *****************************************************************************************************************************************************
             *                                                        Begin Travese Station Setup Group Functions
             * *****************************************************************************************************************************************************
             * */
            public bool DeactivateTsTraverseSetup()
            {
                // Both act on the setup handle directly. IsTraverseSetupActive makes the same test
                // LoadActiveTraverseSetupRecords uses to keep or unload a record.
                return JobDataMarshaller.JobDeactivateTsTraverseSetup(setupRecord);
            }
            public bool IsTraverseSetupActive()
            {
                return JobDataMarshaller.JobIsTsTraverseSetupActive(setupRecord);
            }
            /*
             * ******************************************************************************
             *                          Virtual TS Traverse Group Functions
             * ******************************************************************************
             * */
            public virtual bool SetTsTraverseSetupRecordIndex(int iRecordIndex)
            {
                // The base refuses both index operations; only IndexedTsSetupRecord keeps a
                // traverse record index.
                return false;
            }

            public virtual bool GetTsTraverseSetupRecordIndex(ref int iRecordIndex)
            {
                return false;
            }
            /*
             * *****************************************************************************************************************************************************
             *                                                        End Travese Station Setup Group Functions
             * *****************************************************************************************************************************************************
             * */
        }
        // A non-traverse Station Setup Record
        private class LoadedTsSetupRecord : TsSetupRecordBase
        {
            /// <summary>
            /// Station setups from CreateTsStationSetupRecord and LoadTsStationSetupRecord are
            /// saved and unloaded through the station-setup calls.
            /// </summary>
            public LoadedTsSetupRecord(JobDataMarshaller.DataSession document, JobDataMarshaller.IntRecordH record)
            {
                documentHandle = document;
                setupRecord = record;
            }
            public override void SaveTsSetup()
            {
                JobDataMarshaller.JobSaveTsStationSetup(documentHandle, setupRecord);
            }
            public override void UnloadTsSetup()
            {
                JobDataMarshaller.JobUnloadTsStationSetup(documentHandle, ref setupRecord);
            }
        }

        // A traverse Station Setup Record
        private class IndexedTsSetupRecord : TsSetupRecordBase
        {
            /// <summary>
            /// -1 means no index yet; the constructor overwrites it with the index it is given.
            /// </summary>
            private int _iRecordNdx = -1;

            public IndexedTsSetupRecord(JobDataMarshaller.DataSession document, int recordIndex, JobDataMarshaller.IntRecordH record)
            {
                documentHandle = document;
                _iRecordNdx = recordIndex;
                setupRecord = record;
            }
            /// <summary>
            /// Once the index is 0 or more it is fixed: a second call returns false without a
            /// marshaller call. The field changes only after the marshaller accepts the link.
            /// Example: a record from CreateTsTraverseSetupRecord starts at -1,
            /// SetTsTraverseSetupRecordIndex(4) succeeds, and a later call with 6 returns false.
            /// </summary>
            public override bool SetTsTraverseSetupRecordIndex(int iRecordIndex)
            {
                // the index can only be assigned once
                if (_iRecordNdx >= 0)
                    return false;

                if (JobDataMarshaller.JobSetTsTraverseSetupLinkedIndex(setupRecord, iRecordIndex) == false)
                    return false;

                _iRecordNdx = iRecordIndex;

                return true;
            }
            public override bool GetTsTraverseSetupRecordIndex(ref int iRecordIndex)
            {
                // Returns false while the index is -1 and leaves iRecordIndex untouched.
                if (_iRecordNdx < 0)
                    return false;

                iRecordIndex = _iRecordNdx;

                return true;
            }
            /// <summary>
            /// Traverse setups are saved and unloaded through the traverse-setup calls, the same
            /// unload LoadActiveTraverseSetupRecords uses for inactive records.
            /// </summary>
            public override void SaveTsSetup()
            {
                JobDataMarshaller.JobSaveTsTraverseSetup(documentHandle, setupRecord);
            }
            public override void UnloadTsSetup()
            {
                JobDataMarshaller.JobUnloadTsTraverseSetup(documentHandle, ref setupRecord);
            }
        }
        /*! \endcond */

        public class Json_TraverseSetupGroup
        {
            /// <summary>
            /// These classes fix the JSON layout shared by the export and the import. The property
            /// names with spaces are the keys in the file, and Required.Always makes
            /// deserialization throw when any of them is missing.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "Control Points", Required = Newtonsoft.Json.Required.Always)]
            public List<Json_TraverseControlPoint> ControlPoints;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Traverse Setups", Required = Newtonsoft.Json.Required.Always)]
            public List<Json_TraverseSetup> TraverseSetups;
        }

        public class Json_TraverseControlPoint
        {
            /// <summary>
            /// Coordinates are stored as plain numbers, unlike the heights and shots, which are
            /// formatted strings.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
            public string Name;

            [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
            public double N;

            [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
            public double E;

            [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
            public double Z;
        }

        public class Json_TraverseSetup
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "Instrument Point Name", Required = Newtonsoft.Json.Required.Always)]
            public string InstrumentPointName;

            /// <summary>
            /// Height strings must be readable by the Height formatter's FromString, which the
            /// import uses to parse them.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(PropertyName = "Instrument Height", Required = Newtonsoft.Json.Required.Always)]
            public string InstrumentHeight;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Foresight Point", Required = Newtonsoft.Json.Required.Always)]
            public Json_TraverseForesightPoint ForesightPoint;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Backsight Point", Required = Newtonsoft.Json.Required.Always)]
            public Json_TraverseBacksightPoint BacksightPoint;
        }

        public class Json_TraverseForesightPoint
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "Foresight Point Name", Required = Newtonsoft.Json.Required.Always)]
            public string ForesightName;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Foresight Target Height", Required = Newtonsoft.Json.Required.Always)]
            public string ForesightTargetHeight;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Foresight Shots", Required = Newtonsoft.Json.Required.Always)]
            public List<Json_TraverseRepetitionShot> ForesightRepetitionShots;
        }

        public class Json_TraverseBacksightPoint
        {
            [Newtonsoft.Json.JsonProperty(PropertyName = "Backsight Point Name", Required = Newtonsoft.Json.Required.Always)]
            public string BacksightName;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Backsight Target Height", Required = Newtonsoft.Json.Required.Always)]
            public string BacksightTargetHeight;

            [Newtonsoft.Json.JsonProperty(PropertyName = "Backsight Shots", Required = Newtonsoft.Json.Required.Always)]
            public List<Json_TraverseRepetitionShot> BacksightRepetitionShots;
        }

        public class Json_TraverseRepetitionShot
        {
            /// <summary>
            /// Angles and slope distance are formatted strings, parsed on import with the
            /// HorizontalAngle, VerticalAngle and SlopeDistance formatters.
            /// </summary>
            [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
            public string HA;
            [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
            public string VA;
            [Newtonsoft.Json.JsonProperty(Required = Newtonsoft.Json.Required.Always)]
            public string SD;
        }
        #endregion
    }
}
