/*
 * Moves FXL feature-code data between an FxlFile model and a GC job file, doing every job-file
 * access through JobDataMarshaller calls on the session object taken from a GCJobDocument. Layer
 * and line style definitions go through a session in three steps. LoadLayerDefinitions or
 * LoadLineStyleDefinitions reads the job's existing definitions into a LayerState or
 * LineStyleState. AddFxlLayerDefinition or AddFxlLineStyleDefinition queues each incoming
 * definition as a new or replacement entry. EndAddingFxlLayerDefinition or
 * EndAddingFxlLineStyleDefinition writes the queue, saves, unloads and resets the state, and
 * TransferDefinitionsInternal runs these steps in that order. Point records are loaded, given a
 * per-code dataset found or created by FindOrAddCodeDataSetId, filled with attribute values, saved
 * and unloaded, while the reading methods turn a point's dataset parameters back into an
 * FxlCodeAttribute.
 */
namespace Brimeto.TELMELIX.Data.JobData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brimeto.Notelib;
    using Brimeto.TELMELIX.Framework.Data;

    /// <summary>
    /// Handles all the reading and writing between a GC job file and a FxlFile associated 
    /// with the current job file.
    /// </summary>
    public class FxlJobFileHandler
    {
        /// <summary>
        /// The job file FXL namespace name.
        /// </summary>
        public const string FXL_NAMESPACE = "FXL";

        /// <summary>
        /// A list of all the codes synchronized with the current job file and the 
        /// dataset ID that were assigned.
        /// </summary>
        protected Dictionary<string, int> m_SynchedCodeJobFileIdList;

        /// <summary>
        /// Layer session state shared by LoadLayerDefinitions, AddFxlLayerDefinition,
        /// FindLayerDefinitionIndex and EndAddingFxlLayerDefinition; IsLayerLoaded is true only
        /// between a successful load and the next EndAddingFxlLayerDefinition call.
        /// </summary>
        private LayerState m_DataSetLayerHandler;
        /// <summary>
        /// Line style session state, used the same way as the layer state by the line style load,
        /// add, find and end methods.
        /// </summary>
        private LineStyleState m_DataSetLineStyleHandler;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FxlJobFileHandler()
        {
            // Keys are code names and values are the job dataset ids chosen for them;
            // FindOrAddCodeDataSetId fills it and ClearList empties it, so an id found once is
            // reused for every later point written with the same code name.
            m_SynchedCodeJobFileIdList = new Dictionary<string,int>();
            m_DataSetLayerHandler = new LayerState();
            m_DataSetLineStyleHandler = new LineStyleState();
            // Both states start unloaded, so the AddFxl and EndAdding methods return false until
            // the matching Load method has succeeded.
            m_DataSetLayerHandler.IsLayerLoaded = false;
            m_DataSetLayerHandler.LayerRecord = default(JobDataMarshaller.IntRecordI);
            m_DataSetLayerHandler.DocumentHandle = default(JobDataMarshaller.DataSession);
            m_DataSetLineStyleHandler.IsLineStyleLoaded = false;
            m_DataSetLineStyleHandler.LineStyleRecord = default(JobDataMarshaller.IntRecordL);
            m_DataSetLineStyleHandler.DocumentHandle = default(JobDataMarshaller.DataSession);
        }

        #region "Layer Code Specific Methods"

        /// <summary>
        /// Initializes a synchronization session with a job file.
        /// </summary>
        /// <returns>void.</returns>
        public void InitList()
        {
        }

        /// <summary>
        /// Called to clear the code layer handler after the FXL synchronization session 
        /// has ended.
        /// </summary>
        /// <returns>void</returns>
        public void ClearList()
        {
            // With the map empty, the next FindOrAddCodeDataSetId call for each code searches the
            // job file datasets again instead of reusing a cached id.
            m_SynchedCodeJobFileIdList.Clear();
        }

        /// <summary>
        /// Called by the Reports dialog to query the current job file point record and 
        /// determine if there is a dataset attribute table entry associated with the point 
        /// record.
        /// </summary>
        /// <param name="pointRecord">The current point record to query.</param>
        /// <returns>true if an FXL attribute dataset entry is found.</returns>
        public bool HasJobFileAttributeDataSet(GCJobPoint pointRecord)
        {
            // Stays false for a null record, a point record that fails to load, a point with no
            // dataset object named after its description, or a dataset with no parameters.
            bool bHasDataSet = false;
            if (pointRecord != null)
            {
                JobDataMarshaller.FeatureSession stRecord = default(JobDataMarshaller.FeatureSession);
                // The job session is the internal object of the point's owner GCJobDocument; every
                // marshaller call below goes through it.
                JobDataMarshaller.DataSession jobSession = 
                    (JobDataMarshaller.DataSession)((GCJobDocument)pointRecord.OwnerDocument).GetInternalObject();
                // The point record is unloaded at the end of this block only when this load
                // succeeded, so a failed load leaves nothing to release.
                if (JobDataMarshaller.JobLoadPointRecord(jobSession, pointRecord.RecordID, ref stRecord))
                {
                    int nDataSetId = -1;
                    // The point's description is used as the dataset name;
                    // EditFxlCodeToPointRecord sets the description to the code name, which is how
                    // a point and its code dataset stay paired.
                    string sDescription = (string)pointRecord[PointAttributes.Description];
                    if (JobDataMarshaller.JobHasPointDataSetObjectByName(stRecord, 
                        StringXorHelper.XorChars("", 62607), sDescription, ref nDataSetId))
                    {
                        int nDataCnt = -1;
                        // A dataset whose parameter count cannot be read, or that has zero
                        // parameters, does not count as an attribute dataset.
                        if (JobDataMarshaller.JobGetDataSetParamCount(jobSession, nDataSetId, ref nDataCnt) 
                            && (nDataCnt > 0))
                        {
                            bHasDataSet = true;
                        }
                    }
                    JobDataMarshaller.JobUnloadPointRecord(jobSession, ref stRecord);
                }
            }
            return bHasDataSet;
        }

        /// <summary>
        /// Opens the job's layer definition record and copies each readable entry, with the dataset
        /// id the marshaller reports for it, into LayerEntries for later lookups by name. It
        /// returns false and changes nothing when a layer session is already open or the record
        /// cannot be loaded. On success the record and session handle stay in m_DataSetLayerHandler
        /// until EndAddingFxlLayerDefinition unloads them.
        /// </summary>
        internal bool LoadLayerDefinitions(JobDataMarshaller.DataSession jobSession)
        {
            // A second load without EndAddingFxlLayerDefinition in between is refused, so the open
            // record and its queued mappings are not replaced mid-session.
            if (m_DataSetLayerHandler.IsLayerLoaded)
            {
                return false;
            }
            JobDataMarshaller.IntRecordI curDefinition = default(JobDataMarshaller.IntRecordI);
            // A zero result from the load call means failure; the state stays unloaded, so later
            // AddFxlLayerDefinition calls also return false.
            if (JobDataMarshaller.JobLoadLayerDefinition(jobSession, ref curDefinition) == 0)
            {
                return false;
            }
            int nCount = 0;
            // When the count cannot be read or is zero, the session still opens with no entries,
            // so every queued definition becomes an addition.
            if (JobDataMarshaller.JobGetLayerDefinitionTotalCount(curDefinition, ref nCount) && (nCount > 0))
            {
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    LayerEntry entry = new LayerEntry();
                    // An entry that fails to read is skipped, so LayerEntries can hold fewer items
                    // than nCount; DataSetId and LayerRecord are filled in place by the ref call.
                    if (JobDataMarshaller.GetLayerDefinitionByIndex(curDefinition, nIndex, ref entry.DataSetId, 
                        ref entry.LayerRecord))
                    {
                        m_DataSetLayerHandler.LayerEntries.Add(entry);
                    }
                }
            }
            // These three assignments mark the session open; EndAddingFxlLayerDefinition needs the
            // stored handle and record to write, save and unload.
            m_DataSetLayerHandler.DocumentHandle = jobSession;
            m_DataSetLayerHandler.LayerRecord = curDefinition;
            m_DataSetLayerHandler.IsLayerLoaded = true;
            return true;
        }

        /// <summary>
        /// Opens the job's line style definition record and copies each readable entry into
        /// LineStyleEntries, following the same rules as LoadLayerDefinitions: it refuses while a
        /// session is open, it fails without state change when a zero load result is returned, and
        /// it stays open with no entries when the count is zero.
        /// </summary>
        internal bool LoadLineStyleDefinitions(JobDataMarshaller.DataSession jobSession)
        {
            if (m_DataSetLineStyleHandler.IsLineStyleLoaded)
            {
                return false;
            }
            JobDataMarshaller.IntRecordL curDataSetDef = default(JobDataMarshaller.IntRecordL);
            // A zero result means the line style record could not be loaded, and the session stays
            // closed.
            if (JobDataMarshaller.JobLoadLineStyleDefinition(jobSession, ref curDataSetDef) == 0)
            {
                return false;
            }
            int nCount = 0;
            if (JobDataMarshaller.JobGetLineStyleDefinitionTotalCount(curDataSetDef, ref nCount) && (nCount > 0))
            {
                for (int nIndex = 0; nIndex < nCount; nIndex++)
                {
                    LineStyleEntry entry = new LineStyleEntry();
                    // Unreadable entries are skipped, so later name lookups only see the entries
                    // read here.
                    if (JobDataMarshaller.GetLineStyleDefinitionByIndex(curDataSetDef, nIndex, ref entry.DataSetId, 
                        ref entry.LineStyleRecord))
                    {
                        m_DataSetLineStyleHandler.LineStyleEntries.Add(entry);
                    }
                }
            }
            // Marks the session open; EndAddingFxlLineStyleDefinition uses the stored handle and
            // record.
            m_DataSetLineStyleHandler.DocumentHandle = jobSession;
            m_DataSetLineStyleHandler.LineStyleRecord = curDataSetDef;
            m_DataSetLineStyleHandler.IsLineStyleLoaded = true;
            return true;
        }

        /// <summary>
        /// Adds an FXL layer definition to the session.
        /// </summary>
        /// <param name="layerDefinition">The layer definition to add or update.</param>
        /// <returns>true if the layer definition was queued to be added or updated; false 
        /// if no session is open or an identical definition already exists.</returns>
        public bool AddFxlLayerDefinition(FxlCodeLayerDefinition layerDefinition)
        {
            // Without an open layer session there is no record to compare against or to write into
            // later.
            if (!m_DataSetLayerHandler.IsLayerLoaded)
            {
                return false;
            }
            int nIndex = -1;
            // FindLayerDefinitionIndex sets nIndex to the id of the first job entry with the same
            // name, ignoring case. For example, when the job has "Roads" at id 3 and the incoming
            // "ROADS" differs only in color, the call returns false with nIndex 3, so the
            // definition is queued to overwrite id 3. An identical one returns true and is not
            // queued, and a name not found leaves nIndex at -1.
            if (FindLayerDefinitionIndex(m_DataSetLayerHandler.LayerRecord, layerDefinition, 
                ref nIndex))
            {
                return false;
            }
            LayerMapping newDef = new LayerMapping();
            newDef.LayerDefinition = layerDefinition;
            // A DataSetId of -1 makes EndAddingFxlLayerDefinition add a new definition; any other
            // value makes it overwrite that index.
            newDef.DataSetId = nIndex;
            // The search above only covers definitions read at load time, not mappings queued
            // earlier in this session, so the same new name queued twice is added twice.
            m_DataSetLayerHandler.LayerMappings.Add(newDef);
            return true;
        }

        /// <summary>
        /// Adds an FXL line style definition to the session. A line style is required for 
        /// layers.
        /// </summary>
        /// <param name="lineStyleDefinition">The line style definition to add or update.</param>
        /// <returns>true if the line style definition was queued to be added or updated; 
        /// false if no session is open or an identical definition already exists.</returns>
        public bool AddFxlLineStyleDefinition(FxlCodeLineStyleDefinition lineStyleDefinition)
        {
            // Without an open line style session there is nothing to compare or write into, so
            // nothing is queued.
            if (!m_DataSetLineStyleHandler.IsLineStyleLoaded)
            {
                return false;
            }
            int nIndex = -1;
            // Same lookup as for layers: the first same-named entry decides, an identical one
            // returns true and is skipped, and a different one yields its id for overwriting.
            if (FindLineStyleDefinitionIndex(m_DataSetLineStyleHandler.LineStyleRecord,
                lineStyleDefinition, ref nIndex))
            {
                return false;
            }
            LineStyleMapping newDef = new LineStyleMapping();
            newDef.LineStyleDefinition = lineStyleDefinition;
            // -1 here means the line style is new and will be appended by
            // EndAddingFxlLineStyleDefinition.
            newDef.DataSetId = nIndex;
            m_DataSetLineStyleHandler.LineStyleMappings.Add(newDef);
            return true;
        }

        /// <summary>
        /// Called in the transfer of FXL json data from a job file to a PC folder. Takes all 
        /// the FXL layer and line style definitions contained in the ".fxl" json stream file 
        /// and adds/updates the job file's definition
        /// with the additional or newly updated JSON dataset definition.
        /// </summary>
        /// <param name="internalJobDoc">This is the internal job document associated with 
        /// the job file.</param>
        /// <param name="fxlFile">The FXL file object containing the definitions and 
        /// attributes read from the FXL stream.</param>
        /// <returns>true if the dataset definitions were transferred successfully.</returns>
        public bool TransferFxlDefinitions(object internalJobDoc, FxlFile fxlFile)
        {
            // Only a JobDataMarshaller.DataSession is accepted; a null or any other object raises
            // ArgumentException before any job data is touched.
            if ((internalJobDoc == null) || !(internalJobDoc is JobDataMarshaller.DataSession))
            {
                throw new ArgumentException("Unknown document object passed into " + 
                    "TransferFxlDefinitions");
            }
            return TransferDefinitionsInternal((JobDataMarshaller.DataSession)internalJobDoc, fxlFile);
        }

        /// <summary>
        /// Called by TransferFxlDefinitions to read each layer and line style from the FXL 
        /// stream file and add/update each definition to the job file.
        /// </summary>
        /// <param name="jobSession">The job file internal document.</param>
        /// <param name="fxlFile">The FXL file.</param>
        /// <returns>true if the definitions were successfully transferred.</returns>
        internal bool TransferDefinitionsInternal(JobDataMarshaller.DataSession jobSession, FxlFile fxlFile)
        {
            // Layers are loaded, queued, written and closed before line styles are loaded. If the
            // layer load is refused or fails, nothing is transferred.
            if (!LoadLayerDefinitions(jobSession))
            {
                return false;
            }
            // Definitions the FxlFile cannot return are skipped. The AddFxlLayerDefinition result
            // is ignored, so definitions identical to ones already in the job are passed over
            // without error.
            for (int i = 0; i < fxlFile.GetLayerDefinitionCount(); i++)
            {
                FxlCodeLayerDefinition newLayerDefinition;
                if (!fxlFile.GetLayerDefinition(i, out newLayerDefinition))
                {
                    continue;
                }
                AddFxlLayerDefinition(newLayerDefinition);
            }
            // Writing and closing the layer session here also resets its state, so a later
            // transfer can load layers again.
            EndAddingFxlLayerDefinition();
            // If the line style load fails, the layer changes above have already been saved, and
            // the method still returns false.
            if (!LoadLineStyleDefinitions(jobSession))
            {
                return false;
            }
            for (int i = 0; i < fxlFile.GetLineStyleDefinitionCount(); i++)
            {
                FxlCodeLineStyleDefinition newLineStyleDef;
                if (!fxlFile.GetLineStyleDefinition(i, out newLineStyleDef))
                {
                    continue;
                }
                AddFxlLineStyleDefinition(newLineStyleDef);
            }
            // Returns true once both sessions have been closed; the results of the individual add
            // and write calls do not affect the return value.
            EndAddingFxlLineStyleDefinition();
            return true;
        }

        #endregion

        #region "Layer Code Write Methods"
            
        /// <summary>
        /// Called to write all new or update existing layer definitions to the job file.
        /// </summary>
        /// <returns>true if the layer definitions are written successfully.</returns>
        public bool EndAddingFxlLayerDefinition()
        {
            // Returns false without touching the job when no layer session is open, for example
            // after a failed load or a second EndAdding call.
            if (!m_DataSetLayerHandler.IsLayerLoaded)
            {
                return false;
            }
            for (int nIndex = 0; 
                nIndex < m_DataSetLayerHandler.LayerMappings.Count(); 
                nIndex = nIndex + 1)
            {
                // Each queued mapping becomes a RecordBuffer that holds only name, line style name
                // and color; all other fields keep their default values.
                FxlCodeLayerDefinition layerDef = m_DataSetLayerHandler.LayerMappings[nIndex].LayerDefinition;
                int nTableIndex = m_DataSetLayerHandler.LayerMappings[nIndex].DataSetId;
                JobDataMarshaller.RecordBuffer tableConfig = default(JobDataMarshaller.RecordBuffer);
                tableConfig.Name = layerDef.sName;
                tableConfig.LineStyleName = layerDef.sLineStyleName;
                tableConfig.Color = layerDef.dwColor;
                // A -1 index marks a definition with no same-named job entry, so it is appended;
                // otherwise the existing entry at that index is overwritten in place.
                if (nTableIndex == -1)
                {
                    JobDataMarshaller.AddLayerDefinition(m_DataSetLayerHandler.LayerRecord, ref tableConfig);
                }
                else
                {
                    JobDataMarshaller.SetLayerDefinition(m_DataSetLayerHandler.LayerRecord, nTableIndex, 
                        ref tableConfig);
                }
            }
            // The layer record is saved only when at least one mapping was queued, but it is
            // unloaded in every case so the native record is released.
            if (m_DataSetLayerHandler.LayerMappings.Count() > 0)
            {
                JobDataMarshaller.JobSaveLayerDefinition(m_DataSetLayerHandler.DocumentHandle, 
                    m_DataSetLayerHandler.LayerRecord);
            }
            JobDataMarshaller.JobUnloadLayerDefinition(m_DataSetLayerHandler.DocumentHandle, 
                ref m_DataSetLayerHandler.LayerRecord);
            
            // Resetting every field returns the handler to its constructor state, which is what
            // allows the next LoadLayerDefinitions call to proceed.
            m_DataSetLayerHandler.LayerEntries.Clear();
            m_DataSetLayerHandler.LayerMappings.Clear();
            m_DataSetLayerHandler.DocumentHandle = default(JobDataMarshaller.DataSession);
            m_DataSetLayerHandler.LayerRecord = default(JobDataMarshaller.IntRecordI);
            m_DataSetLayerHandler.IsLayerLoaded = false;
            return true;
        }
        #endregion

        #region "Line Style Code Specific Methods and Support Methods"

        /// <summary>
        /// Called to write all new or update existing line style definitions to the job 
        /// file.
        /// </summary>
        /// <returns>true if the line style definitions are 
        /// written successfully.</returns>
        public bool EndAddingFxlLineStyleDefinition()
        {
            // Returns false when no line style session is open; otherwise it always finishes by
            // unloading and resetting, and it returns true.
            if (!m_DataSetLineStyleHandler.IsLineStyleLoaded)
            {
                return false;
            }
            for (int nIndex = 0; 
                nIndex < m_DataSetLineStyleHandler.LineStyleMappings.Count();
                nIndex = nIndex + 1)
            {
                FxlCodeLineStyleDefinition lineStyleDef = 
                    m_DataSetLineStyleHandler.LineStyleMappings[nIndex].LineStyleDefinition;
                int nTableIndex = m_DataSetLineStyleHandler.LineStyleMappings[nIndex].DataSetId;
                // All seven text fields of the queued definition are copied into the TableBuffer,
                // the same fields that IsJobDataSame compares when deciding whether an update is
                // needed.
                JobDataMarshaller.TableBuffer tableConfig = default(JobDataMarshaller.TableBuffer);
                tableConfig.Name = lineStyleDef.sName;
                tableConfig.Description = lineStyleDef.sDescription;
                tableConfig.UnitReference = lineStyleDef.sUnitReference;
                tableConfig.UnitLength = lineStyleDef.sUnitLength;
                tableConfig.PatternType = lineStyleDef.sPatternType;
                tableConfig.ColorXml = lineStyleDef.sColorXML;
                tableConfig.PatternXml = lineStyleDef.sPatternXML;
                // As with layers, -1 appends a new line style and any other index overwrites that
                // job entry.
                if (nTableIndex == -1)
                {
                    JobDataMarshaller.AddLineStyleDefinition(m_DataSetLineStyleHandler.LineStyleRecord, ref tableConfig);
                }
                else
                {
                    JobDataMarshaller.SetLineStyleDefinition(m_DataSetLineStyleHandler.LineStyleRecord, 
                        nTableIndex, ref tableConfig);
                }
            }
            // The save is skipped when nothing was queued; the unload below still runs so the
            // record is released.
            if (m_DataSetLineStyleHandler.LineStyleMappings.Count() > 0)
            {
                JobDataMarshaller.JobSaveLineStyleDefinition(m_DataSetLineStyleHandler.DocumentHandle,
                    m_DataSetLineStyleHandler.LineStyleRecord);
            }
            JobDataMarshaller.JobUnloadLineStyleDefinition(m_DataSetLineStyleHandler.DocumentHandle,
                ref m_DataSetLineStyleHandler.LineStyleRecord);

            // Clearing the entries, mappings and handles returns the handler to its unloaded
            // state, so LoadLineStyleDefinitions can run again.
            m_DataSetLineStyleHandler.LineStyleEntries.Clear();
            m_DataSetLineStyleHandler.LineStyleMappings.Clear();
            m_DataSetLineStyleHandler.DocumentHandle = default(JobDataMarshaller.DataSession);
            m_DataSetLineStyleHandler.LineStyleRecord = default(JobDataMarshaller.IntRecordL);
            m_DataSetLineStyleHandler.IsLineStyleLoaded = false;
            return true;
        }
        #endregion

        #region "Point Record Code Writing Specific Methods"

        #region "Assign FXL Code and Write FXL Attribute to GCJobPolyline Point Record"

        /// <summary>
        /// This method adds an FXL code to a GC Job Polyline Header Point Record.
        /// </summary>
        /// <param name="record"> point record for the polyline header you have read from the job file.</param>
        /// <param name="sLineCode"> line code to assign to the job file point record.</param>
        /// <returns>true if the code has been successfully assigned to the job file point record.</returns>
        public bool AddFxlCodeToPolyHeaderRecord(GCJobPolyline record, string sLineCode)
        {
            // A null polyline returns false; a header record that fails to load, or an extended
            // header that cannot be set, also leaves the result false.
            if (record == null)
            {
                return false;
            }
            bool bIsCodeCurrent = false;
            JobDataMarshaller.IntRecordD stPoly = default(JobDataMarshaller.IntRecordD);
            JobDataMarshaller.DataSession jobSession = 
                (JobDataMarshaller.DataSession)((GCJobDocument)record.OwnerDocument).GetInternalObject();
            if (JobDataMarshaller.JobLoadPolylineHeaderRecord(jobSession, record.RecordId, ref stPoly))
            {
                // The NameBuffer starts from its default value, so only LineCode carries data into
                // the extended header write.
                JobDataMarshaller.NameBuffer polylineHeader = default(JobDataMarshaller.NameBuffer);
                polylineHeader.LineCode = sLineCode;
                // The header record is saved only after the extended data is set successfully, and
                // it is unloaded whether or not the set worked.
                if (JobDataMarshaller.JobSetPolylineExtendedHeaderData(stPoly, ref polylineHeader))
                {
                    JobDataMarshaller.JobSavePolylineHeaderRecord(jobSession, stPoly);
                    bIsCodeCurrent = true;
                }
                JobDataMarshaller.JobUnloadPolylineHeaderRecord(jobSession, ref stPoly);
            }
            return bIsCodeCurrent;
        }
        #endregion

        #region "Assign FXL Code and Write FXL Attribute to GCJobPoint Point Record"

        /// <summary>
        /// This method adds an FXL code and attribute data to a GCJobPoint Point Record.
        /// </summary>
        /// <param name="pointRecord">point record containing GCJobPoint data.</param>
        /// <param name="codeAttribute">code attribute object containing the code attribute attribute data 
        /// to write into the job file point record.</param>
        /// <returns>true if the point record has been successfully written to the job file.</returns>
        public bool AddFxlCodeToPointRecord(GCJobPoint pointRecord, FxlCodeAttribute codeAttribute)
        {
            // Returns false for a null point or a point record that fails to load; otherwise the
            // result comes from FindFxlCodeAndWrite.
            if (pointRecord == null)
            {
                return false;                
            }
            bool bIsCodeCurrent = false;
            JobDataMarshaller.FeatureSession stRecord = default(JobDataMarshaller.FeatureSession);
            JobDataMarshaller.DataSession jobSession = 
                (JobDataMarshaller.DataSession)((GCJobDocument)pointRecord.OwnerDocument).GetInternalObject();
            if (JobDataMarshaller.JobLoadPointRecord(jobSession, pointRecord.RecordID, ref stRecord))
            {
                // The loaded record is unloaded right after the write, whatever its result,
                // because FindFxlCodeAndWrite saves but never unloads.
                bIsCodeCurrent = FindFxlCodeAndWrite(stRecord, jobSession, codeAttribute);
                JobDataMarshaller.JobUnloadPointRecord(jobSession, ref stRecord);
            }
            return bIsCodeCurrent;
        }

        /// <summary>
        /// Checks the attribute, resolves the dataset for its code through FindOrAddCodeDataSetId,
        /// and writes the values without clearing the dataset first. It returns false for a null or
        /// invalid attribute, or when no dataset id can be found or created, and true after the
        /// write call otherwise.
        /// </summary>
        private bool FindFxlCodeAndWrite(JobDataMarshaller.FeatureSession stRecord, 
            JobDataMarshaller.DataSession jobSession, FxlCodeAttribute codeAttribute)
        {
            if (codeAttribute == null)
            {
                return false;
            }

            if (!codeAttribute.IsDataValid())
            {
                return false;
            }

            FxlCode fxlCode = codeAttribute.GetFxlCode();

            // FindOrAddCodeDataSetId may create a new dataset definition in the job file as a side
            // effect; -1 means no matching dataset exists and adding one failed.
            int nDataSetId = FindOrAddCodeDataSetId(stRecord, jobSession, fxlCode);
            if (nDataSetId == -1)
            {
                return false;
            }
            WriteFxlAttributesToJobFile(stRecord, jobSession, nDataSetId, codeAttribute, false);
            return true;
        }

        /// <summary>
        /// Copies every attribute of codeAttribute that has a usable user value into the point's
        /// dataset object named by nDataSetId, then puts the object back on the point record and
        /// saves it. It returns false only when the optional removal or the object fetch fails. The
        /// caller still owns the loaded record and must unload it.
        /// </summary>
        private bool WriteFxlAttributesToJobFile(JobDataMarshaller.FeatureSession stRecord, 
            JobDataMarshaller.DataSession jobSession, int nDataSetId,
            FxlCodeAttribute codeAttribute, bool bClearDataSetFirst)
        {
            // With the flag set, the point's dataset object is removed before the object is
            // fetched again, so values absent from codeAttribute are not carried over; without it,
            // existing values not written below remain.
            if (bClearDataSetFirst)
            {
                if (!JobDataMarshaller.JobRemovePointDataSetObject(stRecord, nDataSetId))
                {
                    return false;
                }
            }
            JobDataMarshaller.DataSetObject dataSetObject = default(JobDataMarshaller.DataSetObject);
            if (!JobDataMarshaller.JobGetPointDataSetObject(stRecord, nDataSetId, ref dataSetObject))
            {
                return false;
            }
            // Attributes are written by name, so order does not matter. An index the code
            // attribute cannot return is skipped.
            for (int i = 0; i < codeAttribute.GetAttributeCount(); i++)
            {
                FXLAttribute curAttribute = null;
                if (!codeAttribute.GetAttribute(i, out curAttribute))
                {
                    continue;
                }
                if (curAttribute == null)
                {
                    continue;
                }
                // Attributes with no user value available are skipped, so only values the user
                // supplied reach the job file.
                if (!curAttribute.IsUserValueAvailable())
                {
                    continue;
                }
                switch (curAttribute.Type())
                {
                    case FXLAttribute.AttributeType.FxlDouble:
                        FXLDoubleAttribute dblAttrib = (FXLDoubleAttribute)curAttribute;
                        if (dblAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        // A double equal to NLConstants.MissingValue is treated as no value and
                        // not written, and neither is an empty one; the stored precision travels
                        // with the value.
                        if (dblAttrib.GetUserValue() == NLConstants.MissingValue)
                        {
                            continue;
                        }
                        JobDataMarshaller.JobSetDataDoubleValueByName(dataSetObject, curAttribute.m_sName,
                            dblAttrib.GetUserValue(), dblAttrib.m_nPrecision);
                        break;
                    case FXLAttribute.AttributeType.FxlInteger:
                        FXLIntegerAttribute intAttrib = (FXLIntegerAttribute)curAttribute;
                        if (intAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        // int.MinValue is treated as no value for integers, so an attribute
                        // holding it leaves the job value untouched.
                        if (intAttrib.GetUserValue() == int.MinValue)
                        {
                            continue;
                        }
                        JobDataMarshaller.JobSetDataInt32ValueByName(dataSetObject, curAttribute.m_sName, 
                            intAttrib.GetUserValue());
                        break;
                    case FXLAttribute.AttributeType.FxlString:
                        FXLStringAttribute stringAttrib = (FXLStringAttribute)curAttribute;
                        if (stringAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        JobDataMarshaller.JobSetDataStringValueByName(dataSetObject, curAttribute.m_sName, 
                            stringAttrib.GetUserValue());
                        break;
                    case FXLAttribute.AttributeType.FxlFile:
                        FXLFileAttribute fileAttrib = (FXLFileAttribute)curAttribute;
                        if (fileAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        JobDataMarshaller.JobSetDataFileValueByName(dataSetObject, curAttribute.m_sName, 
                            fileAttrib.GetUserValue());
                        break;
                    case FXLAttribute.AttributeType.FxlPhoto:
                        FXLPhotoAttribute photoAttrib = (FXLPhotoAttribute)curAttribute;
                        if (photoAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        JobDataMarshaller.JobSetDataPhotoValueByName(dataSetObject, curAttribute.m_sName, 
                            photoAttrib.GetUserValue());
                        break;
                    case FXLAttribute.AttributeType.FxlList:
                        FXLListAttribute listAttrib = (FXLListAttribute)curAttribute;
                        if (listAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        JobDataMarshaller.JobSetDataListValueByName(dataSetObject, curAttribute.m_sName,
                            listAttrib.GetUserValue());
                        break;
                    case FXLAttribute.AttributeType.FxlDate:
                        FXLDateAttribute dateAttrib = (FXLDateAttribute)curAttribute;
                        if (dateAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        // The date attribute's DateTime is converted to a SYSTEMTIME for the
                        // marshaller, which takes it by reference.
                        SYSTEMTIME writeDate = new SYSTEMTIME(dateAttrib.GetUserValue());
                        JobDataMarshaller.JobSetDataDateValueByName(dataSetObject, curAttribute.m_sName, ref writeDate);
                        break;
                    case FXLAttribute.AttributeType.FxlTime:
                        FXLTimeAttribute timeAttrib = (FXLTimeAttribute)curAttribute;
                        if (timeAttrib.IsUserValueEmpty())
                        {
                            continue;
                        }
                        // Only hour, minute and second are copied; the date part of the time
                        // attribute's DateTime is dropped, which is why the readers below must
                        // supply a date when reading it back.
                        JobDataMarshaller.TimeValue writeTime = default(JobDataMarshaller.TimeValue);
                        DateTime userTime = timeAttrib.GetUserValue();
                        writeTime.Hour = (uint)userTime.Hour;
                        writeTime.Minute = (uint)userTime.Minute;
                        writeTime.Second = (uint)userTime.Second; 
                        JobDataMarshaller.JobSetDataTimeValueByName(dataSetObject, curAttribute.m_sName, ref writeTime);
                        break;
                    // Attribute types outside the eight handled here are skipped without error.
                    default:
                        continue;
                }
            }
            // The object is set back on the record before the save; values set on the object are
            // only stored once both calls run.
            JobDataMarshaller.JobSetPointDataSetObject(stRecord, dataSetObject);
            JobDataMarshaller.JobSavePointRecord(jobSession, stRecord);
            return true;
        }

        #endregion

        /// <summary>
        /// Called to write an FXL code and associated attribute data to a preexisting 
        /// job file point record.
        /// </summary>
        /// <param name="pointRecord">The point record where the point code and atribute 
        /// data needs to be written.</param>
        /// <param name="codeAttribute">The FXL code attribute containing the attribute 
        /// data.</param>
        /// <returns>false if the input is invalid; otherwise true.</returns>
        /// <remarks>
        /// Existing attribute data is not removed before applying the attribute values.
        /// </remarks>
        public bool EditFxlCodeToPointRecord(GCJobPoint pointRecord,
            FxlCodeAttribute codeAttribute)
        {
            // Null or invalid input returns false before the point record is loaded.
            if (pointRecord == null)
            {
                return false;
            }
            if (codeAttribute == null)
            {
                return false;
            }
            if (!codeAttribute.IsDataValid())
            {
                return false;
            }
            // Only survey data groups have a point record type that follows the code; for any
            // other group only the dataset and the description change.
            jobDataGroup eDataGroup = (jobDataGroup)pointRecord[PointAttributes.DataGroup];
            bool bIsSurveyGroup =
                (eDataGroup == jobDataGroup.Topo)
                ||
                (eDataGroup == jobDataGroup.KnownPoint)
                ||
                (eDataGroup == jobDataGroup.BackSight)
                ||
                (eDataGroup == jobDataGroup.ForeSight)
                ||
                (eDataGroup == jobDataGroup.ThreeDLine);
            // bStatus tracks whether the attribute data was written; bWriteRecord tracks whether a
            // record-type change still needs its own save.
            bool bStatus = false;
            bool bWriteRecord = false;
            JobDataMarshaller.FeatureSession stRecord = default(JobDataMarshaller.FeatureSession);
            JobDataMarshaller.DataSession jobSession = 
                (JobDataMarshaller.DataSession)((GCJobDocument)pointRecord.OwnerDocument).GetInternalObject();
            // A code attribute without an FxlCode returns false before any job access.
            FxlCode newFxlCode = codeAttribute.GetFxlCode();
            if (newFxlCode == null)
            {
                return false;
            }
            if (JobDataMarshaller.JobLoadPointRecord(jobSession, pointRecord.RecordID, ref stRecord))
            {
                if (bIsSurveyGroup)
                {
                    JOB_POINT_RECORD_TYPE newPtRecType = new JOB_POINT_RECORD_TYPE();
                    // The record type is rewritten only when the current type and subtype do not
                    // already fit the new code, as judged by IsJobDataSame; a record whose type
                    // cannot be read keeps it.
                    if (JobDataMarshaller.GetPointRecType(stRecord, ref newPtRecType))
                    {
                        if (!IsJobDataSame(newPtRecType, newFxlCode))
                        {
                            // EditJobPointRecordType adjusts type and subtype in the local copy,
                            // and SetPointRecType pushes it back onto the loaded record, which is
                            // saved later.
                            EditJobPointRecordType(ref newPtRecType, newFxlCode);
                            JobDataMarshaller.SetPointRecType(stRecord, ref newPtRecType);
                            bWriteRecord = true;
                        }
                    }
                }
                // The point's description still holds the old code name here, because it is only
                // changed at the end of this method, so this removes the dataset object of the
                // previous code.
                int nOldDataSetId = -1;
                if (JobDataMarshaller.JobHasPointDataSetObjectByName(stRecord, StringXorHelper.XorChars("", 62607),
                    (string)pointRecord[PointAttributes.Description], ref nOldDataSetId) 
                    && (nOldDataSetId > -1))
                {
                    JobDataMarshaller.JobRemovePointDataSetObject(stRecord, nOldDataSetId);
                }

                bool bCodeNotFound = true;
                int nDataSetCount = 0;
                int nDataSetId = -1;
                // Looks for a job dataset under the new code name whose properties, symbols and
                // attributes match the code; only the outcome, found or not, is kept.
                if (JobDataMarshaller.JobGetDataSetCount(jobSession, StringXorHelper.XorChars("", 62607),
                    newFxlCode.GetCodeName(), ref nDataSetCount) && (nDataSetCount > 0))
                {
                    for (int nIndex = 0; nIndex < nDataSetCount; nIndex++)
                    {
                        SYSTEMTIME stCreated = default(SYSTEMTIME);
                        jobDataSetType eDataSetType = default(jobDataSetType);
                        if (!JobDataMarshaller.JobGetDataSet(jobSession, StringXorHelper.XorChars("", 62607), 
                            newFxlCode.GetCodeName(), nIndex, ref nDataSetId, ref stCreated, ref eDataSetType))
                        {
                            continue;
                        }
                        if (nDataSetId <= -1)
                        {
                            continue;
                        }
                        // Datasets with the right name but different content are skipped, so a
                        // stale definition left from an older FXL file is not reused here.
                        if (!IsCodeDataSetSame(nDataSetId, jobSession, newFxlCode))
                        {
                            continue;
                        }
                        bCodeNotFound = false;
                        break;
                    }
                }
                // Both branches finish through FindOrAddCodeDataSetId and
                // WriteFxlAttributesToJobFile without clearing the dataset first; the second one
                // goes through FindFxlCodeAndEditAttribute.
                if (bCodeNotFound)
                {
                    if (FindFxlCodeAndWrite(stRecord, jobSession, codeAttribute))
                    {
                        bStatus = true;
                        // The attribute write has already saved the record, including any
                        // record-type change, so the separate save below is skipped.
                        bWriteRecord = false;
                    }
                }
                else if (FindFxlCodeAndEditAttribute(stRecord, jobSession, codeAttribute, false))
                {
                    bStatus = true;
                    bWriteRecord = false;
                }
                // This save only happens when the record type changed but the attribute write did
                // not succeed.
                if (bWriteRecord)
                {
                    JobDataMarshaller.JobSavePointRecord(jobSession, stRecord);
                }
                JobDataMarshaller.JobUnloadPointRecord(jobSession, ref stRecord);
            }
            // When no attribute write succeeded, the GCJobPoint description and data group are
            // left as they were.
            if (!bStatus)
            {
                return true;
            }
            // The description now names the new code, which is the name later lookups use to find
            // this point's dataset.
            pointRecord.TrySetAttribute(PointAttributes.Description, codeAttribute.GetCodeName());
            if (!bIsSurveyGroup)
            {
                return true;
            }
            // Survey points move to Topo when the code is included in the surface, and to
            // KnownPoint otherwise.
            pointRecord.TrySetAttribute(PointAttributes.DataGroup,
                newFxlCode.IsCodeInSurface() ? jobDataGroup.Topo : jobDataGroup.KnownPoint);
            return true;
        }

        /// <summary>
        /// This method edits an FXL code attribute in a point record already assigned an FXL code
        /// attribute. This could have been done from a GCFXLAttributes or an SCAttributeData or 
        /// any other data analysis point code modification dialog.
        /// </summary>
        /// <param name="pointRecord">point record to write the FXL attribute to.</param>
        /// <param name="codeAttribute">code attribute associated with the point record to write.</param>
        /// <param name="bClearDataSetFirst">true so as to remove the existing
        /// attributes before copying the updated attribute values.</param>
        /// <returns>true if the attribute has been successfully updated.</returns>
        public bool EditFxlAttributeToPointRecord(GCJobPoint pointRecord, 
            FxlCodeAttribute codeAttribute, bool bClearDataSetFirst)
        {
            // Returns false for a null point or a point record that fails to load; otherwise the
            // result is that of FindFxlCodeAndEditAttribute, and the record is unloaded
            // afterwards.
            if (pointRecord == null)
            {
                return false;
            }
            bool bStatus = false;
            JobDataMarshaller.FeatureSession stRecord = default(JobDataMarshaller.FeatureSession);
            JobDataMarshaller.DataSession jobSession = 
                (JobDataMarshaller.DataSession)((GCJobDocument)pointRecord.OwnerDocument).GetInternalObject();
            if (JobDataMarshaller.JobLoadPointRecord(jobSession, pointRecord.RecordID, ref stRecord))
            {
                bStatus = FindFxlCodeAndEditAttribute(stRecord, jobSession, codeAttribute, 
                    bClearDataSetFirst);
                JobDataMarshaller.JobUnloadPointRecord(jobSession, ref stRecord);
            }
            return bStatus;
        }

        /// <summary>
        /// Same lookup as FindFxlCodeAndWrite, but it passes the clear flag through and returns the
        /// actual result of WriteFxlAttributesToJobFile, so a failed removal or object fetch
        /// reports false.
        /// </summary>
        private bool FindFxlCodeAndEditAttribute(JobDataMarshaller.FeatureSession stRecord, 
            JobDataMarshaller.DataSession jobSession, 
            FxlCodeAttribute codeAttribute, bool bClearDataSetFirst)
        {
            if (codeAttribute == null)
            {
                return false;
            }
            if (!codeAttribute.IsDataValid())
            {
                return false;
            }
            FxlCode fxlCode = codeAttribute.GetFxlCode();
            // May add a new code dataset to the job file when none matches, and may cache the id
            // in m_SynchedCodeJobFileIdList.
            int nDataSetId = FindOrAddCodeDataSetId(stRecord, jobSession, fxlCode);
            if (nDataSetId == -1)
            {
                return false;
            }
            return WriteFxlAttributesToJobFile(stRecord, jobSession, nDataSetId, codeAttribute, 
                bClearDataSetFirst);
        }
        #endregion

        #region "Read FXL Code and/or FXL Attributes from a Point Record"

        #region "Return Job File Point Record Associated Code Name from a Given Job File Point Record"

        /// <summary>
        /// This method extracts the name of the FXL code name from a job file polyline header point record.
        /// </summary>
        /// <param name="record">point record containing the polyline header.</param>
        /// <returns>A string containing the polyline header code name. Empty string if 
        /// unsuccessfull.</returns>
        public string ReadCodeNameFromPolyHeaderRecord(GCJobPolyline record)
        {
            // Stays empty for a null polyline, a header that fails to load, unreadable extended
            // data, or a null or empty LineCode.
            string sCodeName = "";
            if (record != null)
            {
                JobDataMarshaller.IntRecordD stPoly = default(JobDataMarshaller.IntRecordD);
                JobDataMarshaller.DataSession jobSession = 
                    (JobDataMarshaller.DataSession)((GCJobDocument)record.OwnerDocument).GetInternalObject();
                if (JobDataMarshaller.JobLoadPolylineHeaderRecord(jobSession, record.RecordId, ref stPoly))
                {
                    JobDataMarshaller.NameBuffer polylineHeader = default(JobDataMarshaller.NameBuffer);
                    if (JobDataMarshaller.GetPolylineExtendedHeaderData(stPoly, ref polylineHeader))
                    {
                        if (!string.IsNullOrEmpty(polylineHeader.LineCode))
                        {
                            sCodeName = polylineHeader.LineCode;
                        }
                    }
                    // The header record is unloaded whenever it was loaded, including when the
                    // extended data could not be read.
                    JobDataMarshaller.JobUnloadPolylineHeaderRecord(jobSession, ref stPoly);
                }
            }
            return sCodeName;
        }
        #endregion

        #region "Return FXL Attribute Values from a GC Job File Point Record"

        /// <summary>
        /// This method extracts the FXL code attribute information from a job file point record
        /// and returns an instantiated FXL code attribute containing that attribute's data.
        /// </summary>
        /// <param name="pointRecord">point record containing FXL code attribute data.</param>
        /// <param name="bIsCodeCurrent">A boolean value indicating whether the FXL code information
        /// corresponds to the most current version in the FXL file, or is a stale copy because the 
        /// FXL file has been subsequently changed. True, if the code matches the most recent version,
        /// otherwise false.</param>
        /// <param name="fxlFile">The FXL file holding the current code definitions.</param>
        /// <returns>An FXL code attribute value containing all the attribute data from the job file point 
        /// record.</returns>
        public FxlCodeAttribute ReadAttributeFromPointRecord(GCJobPoint pointRecord,
            ref bool bIsCodeCurrent, FxlFile fxlFile)
        {
            // For a null point or a point record that fails to load, null is returned and
            // bIsCodeCurrent is left exactly as the caller passed it.
            if (pointRecord == null)
            {
                return null;
            }
            FxlCodeAttribute fxlCodeAttribute = null;
            JobDataMarshaller.FeatureSession stRecord = default(JobDataMarshaller.FeatureSession);
            JobDataMarshaller.DataSession jobSession = 
                (JobDataMarshaller.DataSession)((GCJobDocument)pointRecord.OwnerDocument).GetInternalObject();
            if (JobDataMarshaller.JobLoadPointRecord(jobSession, pointRecord.RecordID, ref stRecord))
            {
                // The point's description is the code name used to find both its dataset and the
                // matching code in fxlFile.
                fxlCodeAttribute = FindFxlCodeAndReadAttributes(stRecord, jobSession, 
                    (string)pointRecord[PointAttributes.Description], 
                    ref bIsCodeCurrent, fxlFile);
                JobDataMarshaller.JobUnloadPointRecord(jobSession, ref stRecord);
            }
            return fxlCodeAttribute;
        }

        /// <summary>
        /// Reads a point's attribute dataset, preferring the FXL file's definition of the code.
        /// When the code is missing from fxlFile, or the job dataset no longer matches it, it falls
        /// back to ReadFxlAttributesFromJobFile and reports bIsCodeCurrent false. When it matches,
        /// it fills a new FxlCodeAttribute built from the file's code and sets bIsCodeCurrent true.
        /// </summary>
        private FxlCodeAttribute FindFxlCodeAndReadAttributes(JobDataMarshaller.FeatureSession stRecord, 
            JobDataMarshaller.DataSession jobSession,
            string sDescription, ref bool bIsCodeCurrent, FxlFile fxlFile)
        {
            // Reset first so that every early return, including the fallbacks, reports the code as
            // not current.
            bIsCodeCurrent = false;
            int nDataSetId = -1;
            if (!JobDataMarshaller.JobHasPointDataSetObjectByName(stRecord, StringXorHelper.XorChars("", 62607), 
                sDescription, ref nDataSetId))
            {
                return null;
            }
            FxlCode fxlFileCode = null;
            // A null fxlFile or an unknown code name still yields the job's stored values, as
            // read-only attributes, rather than null.
            if ((fxlFile == null) || !fxlFile.FindCode(sDescription, out fxlFileCode) || (fxlFileCode == null))
            {
                return ReadFxlAttributesFromJobFile(nDataSetId, stRecord, jobSession, sDescription);
            }
            // A dataset whose properties, symbols or attribute types differ from the file's
            // current code is treated as stale and read as stored.
            if (!IsCodeDataSetSame(nDataSetId, jobSession, fxlFileCode))
            {
                return ReadFxlAttributesFromJobFile(nDataSetId, stRecord, jobSession, sDescription);
            }
            JobDataMarshaller.DataSetObject dataSetObject = default(JobDataMarshaller.DataSetObject);
            if (!JobDataMarshaller.JobGetPointDataSetObject(stRecord, nDataSetId, ref dataSetObject))
            {
                return null;
            }
            int nCount = 0;
            if (!JobDataMarshaller.JobGetDataSetParamCount(jobSession, nDataSetId, ref nCount))
            {
                return null;
            }
            // The attribute set, and everything about each attribute other than its value, comes
            // from the FXL file's code; only the values are taken from the job dataset.
            FxlCodeAttribute codeAttribute = new FxlCodeAttribute(fxlFileCode);
            if (!codeAttribute.IsDataValid())
            {
                return null;
            }
            FXLAttribute curAttribute = null;
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                int nParamId = 0;
                JobDataMarshaller.LabeledOption curParameter = default(JobDataMarshaller.LabeledOption);
                if (!JobDataMarshaller.GetDataSetParam(jobSession, nDataSetId, nIndex, ref nParamId, 
                    ref curParameter))
                {
                    continue;
                }
                string sName = curParameter.Label;
                // Job parameters whose label is not an attribute of the code are skipped.
                if (!codeAttribute.GetAttribute(sName, out curAttribute))
                {
                    continue;
                }
                // The casts in these branches rely on IsCodeDataSetSame having confirmed, through
                // AreCodeAttributesSame, that each label's job option matches the attribute type.
                if (curParameter.Option == JobDataMarshaller.LevelOption.Double)
                {
                    // Starts at MissingValue and only replaces the user value when the read
                    // succeeds, so a failed read leaves the attribute as the constructor made it.
                    double curDoubleVal = NLConstants.MissingValue;
                    int curPrecision = 0;
                    if (JobDataMarshaller.JobGetDataDoubleValueByID(dataSetObject, nParamId, ref curDoubleVal, 
                        ref curPrecision))
                    {
                        ((FXLDoubleAttribute)curAttribute).SetUserValue(curDoubleVal);
                        ((FXLDoubleAttribute)curAttribute).m_nPrecision = curPrecision;
                    }
                }
                if (curParameter.Option == JobDataMarshaller.LevelOption.Integer)
                {
                    int curIntVal = 0;
                    if (JobDataMarshaller.JobGetDataInt32ValueByID(dataSetObject, nParamId, ref curIntVal))
                    {
                        ((FXLIntegerAttribute)curAttribute).SetUserValue(curIntVal);
                    }
                }
                if (curParameter.Option == JobDataMarshaller.LevelOption.String)
                {
                    string curStringVal = null;
                    if (JobDataMarshaller.GetDataStringValueByID(dataSetObject, nParamId, ref curStringVal))
                    {
                        ((FXLStringAttribute)curAttribute).SetUserValue(curStringVal);
                    }
                }
                if (curParameter.Option == JobDataMarshaller.LevelOption.File)
                {
                    string curFileVal = null;
                    if (JobDataMarshaller.GetDataFileValueByID(dataSetObject, nParamId, ref curFileVal))
                    {
                        FXLStringAttribute fileAttrib = (FXLFileAttribute)curAttribute;
                        fileAttrib.SetUserValue(curFileVal);
                    }
                }
                if (curParameter.Option == JobDataMarshaller.LevelOption.Photo)
                {
                    string curPhotoVal = null;
                    if (JobDataMarshaller.GetDataPhotoValueByID(dataSetObject, nParamId, ref curPhotoVal))
                    {
                        FXLStringAttribute photoAttrib = (FXLPhotoAttribute)curAttribute;
                        photoAttrib.SetUserValue(curPhotoVal);
                    }
                }
                if (curParameter.Option == JobDataMarshaller.LevelOption.List)
                {
                    string curListString = null;
                    if (JobDataMarshaller.GetDataListValueByID(dataSetObject, nParamId, ref curListString))
                    {
                        FXLStringAttribute listAttrib = (FXLListAttribute)curAttribute;
                        listAttrib.SetUserValue(curListString);
                    }
                }
                if (curParameter.Option == JobDataMarshaller.LevelOption.Date)
                {
                    SYSTEMTIME curDateVal = default(SYSTEMTIME);
                    if (JobDataMarshaller.JobGetDataDateValueByID(dataSetObject, nParamId, ref curDateVal))
                    {
                        ((FXLDateAttribute)curAttribute).SetUserValue(curDateVal.DateTime());
                    }
                }
                if (curParameter.Option == JobDataMarshaller.LevelOption.Time)
                {
                    JobDataMarshaller.TimeValue curTimeVal = default(JobDataMarshaller.TimeValue);
                    // Time parameters that cannot be read are skipped; this is the last branch, so
                    // the continue has the same effect as falling through.
                    if (!JobDataMarshaller.JobGetDataTimeValueByID(dataSetObject, nParamId, ref curTimeVal))
                    {
                        continue;
                    }
                    SYSTEMTIME userTime = default(SYSTEMTIME);
                    // Job time values carry no date, so today's date is combined with the stored
                    // hour, minute and second; for example 14:05:09 read today becomes today at
                    // 14:05:09.
                    DateTime nowTime = DateTime.Now;
                    userTime.Year = (short)nowTime.Year;
                    userTime.Month = (short)nowTime.Month;
                    userTime.Day = (short)nowTime.Day;
                    userTime.Hour = (short)curTimeVal.Hour;
                    userTime.Minute = (short)curTimeVal.Minute;
                    userTime.Second = (short)curTimeVal.Second;
                    ((FXLTimeAttribute)curAttribute).SetUserValue(userTime.DateTime());
                }
            }
            // Reached only when the file's code matched the job dataset, even if some parameter
            // reads failed along the way.
            bIsCodeCurrent = true;
            return codeAttribute;
        }

        #endregion

        /// <summary>
        /// This method extracts the FXL code attribute information from a job file point record
        /// and returns an instantiated FXL code attribute containing that attribute's data.
        /// </summary>
        /// <param name="pointRecord">point record containing FXL code attribute data.</param>
        /// <returns>An FXL code attribute value containing all the attribute data from the job file point 
        /// record.</returns>
        public FxlCodeAttribute ReadAttributeFromPointRecord(GCJobPoint pointRecord)
        {
            // Returns null for a null point, a point record that fails to load, or a point without
            // a dataset named after its description.
            if (pointRecord == null)
            {
                return null;
            }
            FxlCodeAttribute foundCodeAttribute = null;
            JobDataMarshaller.FeatureSession stRecord = default(JobDataMarshaller.FeatureSession);
            JobDataMarshaller.DataSession jobSession = 
                (JobDataMarshaller.DataSession)((GCJobDocument)pointRecord.OwnerDocument).GetInternalObject();
            if (JobDataMarshaller.JobLoadPointRecord(jobSession, pointRecord.RecordID, ref stRecord))
            {
                // This overload never consults an FXL file, so the result is built only from the
                // job dataset and every attribute is read-only.
                foundCodeAttribute = FindFxlCodeAndReadAttributes(stRecord, jobSession, 
                    (string)pointRecord[PointAttributes.Description]);
                JobDataMarshaller.JobUnloadPointRecord(jobSession, ref stRecord);
            }
            return foundCodeAttribute;
        }

        /// <summary>
        /// Looks up the dataset named after the description and returns null when none exists;
        /// otherwise all its parameters are read through ReadFxlAttributesFromJobFile.
        /// </summary>
        private FxlCodeAttribute FindFxlCodeAndReadAttributes(JobDataMarshaller.FeatureSession stRecord, 
            JobDataMarshaller.DataSession jobSession, string sDescription)
        {
            int nDataSetId = -1;
            if (!JobDataMarshaller.JobHasPointDataSetObjectByName(stRecord, StringXorHelper.XorChars("", 62607), 
                sDescription, ref nDataSetId))
            {
                return null;
            }
            return ReadFxlAttributesFromJobFile(nDataSetId, stRecord, jobSession, sDescription);
        }

        /// <summary>
        /// This method clears an FXL code and attriubte data from a GCJobPoint Point Record.
        /// </summary>
        /// <param name="pointRecord">point record to clear the FXL code and associated 
        /// attribute data.</param>
        /// <returns>true if the FXL code and associated attribute data were successfully 
        /// removed; otherwise false.</returns>
        public bool RemoveFxlAttributeDataFromPointRecord(GCJobPoint pointRecord)
        {
            // Returns false for a null point or a point record that fails to load; the
            // GCJobPoint's own description is not changed here.
            if (pointRecord == null)
            {
                return false;
            }
            bool bStatus = false;
            JobDataMarshaller.FeatureSession stRecord = default(JobDataMarshaller.FeatureSession);
            JobDataMarshaller.DataSession jobSession = 
                (JobDataMarshaller.DataSession)((GCJobDocument)pointRecord.OwnerDocument).GetInternalObject();
            if (JobDataMarshaller.JobLoadPointRecord(jobSession, pointRecord.RecordID, ref stRecord))
            {
                bStatus = FindFxlCodeAndRemoveAttribute(stRecord, jobSession, 
                    (string)pointRecord[PointAttributes.Description]);
                JobDataMarshaller.JobUnloadPointRecord(jobSession, ref stRecord);
            }
            return bStatus;
        }
        
        /// <summary>
        /// Removes the dataset object named after the description from the loaded record. It
        /// returns false when there is none or the removal fails, and saves the record only after a
        /// successful removal; the caller unloads it.
        /// </summary>
        private bool FindFxlCodeAndRemoveAttribute(JobDataMarshaller.FeatureSession stRecord, 
            JobDataMarshaller.DataSession jobSession, string sDescription)
        {
            int nDataSetId = -1;
            if (!JobDataMarshaller.JobHasPointDataSetObjectByName(stRecord, StringXorHelper.XorChars("", 62607),
                sDescription, ref nDataSetId))
            {
                return false;
            }
            if (!JobDataMarshaller.JobRemovePointDataSetObject(stRecord, nDataSetId))
            {
                return false;
            }
            JobDataMarshaller.JobSavePointRecord(jobSession, stRecord);
            return true;
        }

        /// <summary>
        /// StringCompare.
        /// </summary>
        /// <param name="str1">First string param.</param>
        /// <param name="str2">Second string param.</param>
        /// <param name="ignoreCase">Flag to ignore case or case sensitive.</param>
        /// <returns>Comparison results.</returns>
        protected int StringCompare(string str1, string str2, bool ignoreCase)
        {
            // Equal strings give 0 at once. When they differ, 0 is still returned if neither has
            // content, so null and "" compare equal. Otherwise string.Compare decides; for example
            // "abc" and "ABC" with ignoreCase give 0, and "abc" against null gives a nonzero
            // result.
            if (str1 != str2)
            {
                if ((!string.IsNullOrEmpty(str1)) || (!string.IsNullOrEmpty(str2)))
                {
                    return (string.Compare(str1, str2, ignoreCase));
                }
                return 0;
            }
            return 0;        
        }

        // Compare the job point code properties with the FXL code properties.
        private bool IsJobDataSame(JobDataMarshaller.LocatorFileEntry jbProperties, FxlCodeProperty fxlProperty)
        {
            // Point code properties match when the surface flag and color are equal and name,
            // layer and category are equal ignoring case.
            if (jbProperties.IncludeInSurface == fxlProperty.bIncludeInSurface)
            {
                if ((StringCompare(jbProperties.Name, fxlProperty.sName, true) == 0)
                    && (jbProperties.Color == fxlProperty.dwColor)
                    && (StringCompare(jbProperties.Layer, fxlProperty.sLayer, true) == 0)
                    && (StringCompare(jbProperties.Category, fxlProperty.sCategory, true) == 0))
                {
                    return true;
                }
            }
            return false;
        }

        // Compare the job line code properties with the FXL code properties.
        private bool IsJobDataSame(JobDataMarshaller.ExtendedFileEntry jbLineProperties, FxlCodeProperty fxlProperty)
        {
            // Line code properties match only when all nine fields agree; the strings are compared
            // ignoring case, and LineStyleScale is compared as an exact double.
            if (jbLineProperties.IncludeInSurface == fxlProperty.bIncludeInSurface)
            {
                if ((StringCompare(jbLineProperties.Name, fxlProperty.sName, true) == 0)
                    && (jbLineProperties.Color == fxlProperty.dwColor)
                    && (StringCompare(jbLineProperties.Category, fxlProperty.sCategory, true) == 0)
                    && (StringCompare(jbLineProperties.Layer, fxlProperty.sLayer, true) == 0)
                    && (StringCompare(jbLineProperties.FieldLineStyle, fxlProperty.sFieldLineStyle, true) == 0)
                    && (StringCompare(jbLineProperties.LineStyleName, fxlProperty.sLineStyleName, true) == 0)
                    && (jbLineProperties.IsBreakline == fxlProperty.bIsBreakline)
                    && (jbLineProperties.LineStyleScale == fxlProperty.dLineStyleScale)
                    && (jbLineProperties.ReverseDirection == fxlProperty.bReverseDirection))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IsJobDataSame.
        /// </summary>
        /// <param name="jbSymbol">GCJobPoint symbol.</param>
        /// <param name="fxlSymbol">FXL formatted symbol.</param>
        /// <returns>true if equal, else false.</returns>
        protected bool IsJobDataSame(JOB_DATA_SYMBOL jbSymbol, 
            FxlCodeSymbol fxlSymbol)
        {
            // Every text field of the symbol is compared ignoring case, while the flags, color and
            // double values must match exactly, so 1.0 and 1.0000001 count as different.
            if (jbSymbol.bDimensionOneValueFixed == fxlSymbol.bDimensionOneValueFixed)
            {
                if ((StringCompare(jbSymbol.wzName, fxlSymbol.sName, true) == 0)
                    && (StringCompare(jbSymbol.wzDescription, fxlSymbol.sDescription, true) == 0)
                    && (StringCompare(jbSymbol.wzDimensioning, fxlSymbol.sDimensioning, true) == 0)
                    && (StringCompare(jbSymbol.wzSymbolName, fxlSymbol.sSymbolName, true) == 0)
                    && (StringCompare(jbSymbol.wzDimensionOneValueParamName, fxlSymbol.sDimensionOneValueParamName, true) == 0)
                    && (StringCompare(jbSymbol.wzDimensionThreeValueParamName, fxlSymbol.sDimensionThreeValueParamName, true) == 0)
                    && (StringCompare(jbSymbol.wzDimensionTwoValueParamName, fxlSymbol.sDimensionTwoValueParamName, true) == 0)
                    && (StringCompare(jbSymbol.wzRotationValueParamName, fxlSymbol.sRotationValueParamName, true) == 0)
                    && (StringCompare(jbSymbol.wzScaleValueParamName, fxlSymbol.sScaleValueParamName, true) == 0)
                    && (jbSymbol.bDimensionThreeValueFixed == fxlSymbol.bDimensionThreeValueFixed)
                    && (jbSymbol.bDimensionTwoValueFixed == fxlSymbol.bDimensionTwoValueFixed)
                    && (jbSymbol.bRotationValueFixed == fxlSymbol.bRotationValueFixed)
                    && (jbSymbol.bScaleValueFixed == fxlSymbol.bScaleValueFixed)
                    && (jbSymbol.dwColor == fxlSymbol.dwColor)
                    && (jbSymbol.dDimensionOneValue == fxlSymbol.dDimensionOneValue)
                    && (jbSymbol.dDimensionThreeValue == fxlSymbol.dDimensionThreeValue)
                    && (jbSymbol.dDimensionTwoValue == fxlSymbol.dDimensionTwoValue)
                    && (jbSymbol.dRotationValue == fxlSymbol.dRotationValue)
                    && (jbSymbol.dScaleValue == fxlSymbol.dScaleValue))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IsJobDataSame.
        /// </summary>
        /// <param name="jbRecType">GCJobPoint job record type.</param>
        /// <param name="pointFeatureCode">Point feature/Line code.</param>
        /// <returns>true if equal, else false.</returns>
        protected bool IsJobDataSame(JOB_POINT_RECORD_TYPE jbRecType, FxlCode pointFeatureCode)
        {
            // The first switch checks that the record type fits the code's surface flag:
            // backsight, foresight and topo records need a surface code, and 3D line records need
            // a non-surface code; other record types pass this step.
            switch (jbRecType.ePointRecType)
            {
                case jobPointRecType.BackSightObservation:
                case jobPointRecType.ForeSightObservation:
                    if (!pointFeatureCode.IsCodeInSurface())
                    {
                        return false;
                    }
                    break;
                case jobPointRecType.Topo:
                    if (!pointFeatureCode.IsCodeInSurface())
                    {
                        return false;
                    }
                    break;
                case jobPointRecType.ThreeDLine:
                    if (pointFeatureCode.IsCodeInSurface())
                    {
                        return false;
                    }
                    break;
            }
            // The second switch ties the subtype to the code kind. For example a Topo record with
            // GridPointFeature subtype and a surface line code passes every check and returns
            // true, while the same record with a point feature code returns false.
            switch (jbRecType.ePointRecSubType)
            {
                case jobPointSubType.PointFeature:
                    if (!pointFeatureCode.IsPointFeatureCode())
                    {
                        return false;
                    }
                    break;
                
                case jobPointSubType.GridPointFeature:
                case jobPointSubType.CorrectionPointFeature:
                case jobPointSubType.SideShotPointFeature:
                    if (pointFeatureCode.IsPointFeatureCode())
                    {
                        return false;
                    }
                    if (jbRecType.ePointRecType != jobPointRecType.Topo)
                    {
                        return false;
                    }
                    if (!pointFeatureCode.IsCodeInSurface())
                    {
                        return false;
                    }
                    break;
                case jobPointSubType.LinePointFeature:
                case jobPointSubType.ArcPointFeature:
                    if (pointFeatureCode.IsPointFeatureCode())
                    {
                        return false;
                    }
                    if (jbRecType.ePointRecType != jobPointRecType.ThreeDLine)
                    {
                        return false;
                    }
                    if (pointFeatureCode.IsCodeInSurface())
                    {
                        return false;
                    }
                    break;
                // Any subtype not listed counts as different, so EditFxlCodeToPointRecord always
                // rewrites such a record's type.
                default:
                    return false;
            }
            return true;
        }        

        #region "Layer and Line Style Attribute Related Private Methods"

        // This method takes a FxlCodeLayerDefinition and compares it with
        // the job file layer record and determines if
        // they are the same; if they are then returns true.
        private bool IsJobDataSame(JobDataMarshaller.RecordBuffer jobLayer, 
            FxlCodeLayerDefinition fxlLayerDef)
        {
            // Layer definitions match on name and line style name ignoring case, and on exactly
            // equal color.
            if (StringCompare(jobLayer.Name, fxlLayerDef.sName, true) == 0 &&
                StringCompare(jobLayer.LineStyleName, fxlLayerDef.sLineStyleName, true) == 0 &&
                jobLayer.Color == fxlLayerDef.dwColor)
            {
                return true;
            }
            return false;
        }

        // This method takes a FxlCodeLineStyleDefinition and compares it with
        // the job file line style record and determines if
        // they are the same; if they are then returns true.
        private bool IsJobDataSame(JobDataMarshaller.TableBuffer jobLineStyle, 
            FxlCodeLineStyleDefinition fxlLineStyleDef)
        {
            // Line style definitions match only when all seven text fields are equal ignoring
            // case; null and empty count as equal through StringCompare.
            if (StringCompare(jobLineStyle.Name, fxlLineStyleDef.sName, true) == 0 &&
                StringCompare(jobLineStyle.Description, fxlLineStyleDef.sDescription, true) == 0 &&
                StringCompare(jobLineStyle.UnitReference, fxlLineStyleDef.sUnitReference, true) == 0 &&
                StringCompare(jobLineStyle.UnitLength, fxlLineStyleDef.sUnitLength, true) == 0 &&
                StringCompare(jobLineStyle.PatternType, fxlLineStyleDef.sPatternType, true) == 0 &&
                StringCompare(jobLineStyle.PatternXml, fxlLineStyleDef.sPatternXML, true) == 0 &&
                StringCompare(jobLineStyle.ColorXml, fxlLineStyleDef.sColorXML, true) == 0)
            {
                return true;
            }
            return false;
        }

        // This method reads the FXL attribute values from a point record and populates an   
        // FXLCodeAttribute with those values.
        private FxlCodeAttribute ReadFxlAttributesFromJobFile(int nDataSetId, 
            JobDataMarshaller.FeatureSession stRecord, JobDataMarshaller.DataSession jobSession, 
            string sDescription)
        {
            // Builds a stand-alone FxlCodeAttribute from whatever parameters the job dataset
            // holds, without any FXL file definition. Each parameter becomes a new read-only
            // attribute of the matching type, appended in parameter order. An attribute is
            // appended even when its value read fails, in which case it only carries its name.
            JobDataMarshaller.DataSetObject dataSetObject = default(JobDataMarshaller.DataSetObject);
            if (!JobDataMarshaller.JobGetPointDataSetObject(stRecord, nDataSetId, ref dataSetObject))
            {
                return null;
            }
            int nCount = 0;
            if (!JobDataMarshaller.JobGetDataSetParamCount(jobSession, nDataSetId, ref nCount))
            {
                return null;
            }
            // The code attribute is named after the description and given a default
            // FXLFILE_FEATURE, because no file definition is available here.
            FxlCodeAttribute codeAttribute = new FxlCodeAttribute(sDescription, default(FXLFILE_FEATURE));
            for (int nIndex = 0; nIndex < nCount; ++nIndex)
            {
                int nParamId = 0;
                JobDataMarshaller.LabeledOption curValue = default(JobDataMarshaller.LabeledOption);
                if (!JobDataMarshaller.GetDataSetParam(jobSession, nDataSetId, nIndex, ref nParamId, 
                    ref curValue))
                {
                    continue;
                }
                string sName = curValue.Label;
                if (curValue.Option == JobDataMarshaller.LevelOption.Double)
                {
                    double curDoubleVal = NLConstants.MissingValue;
                    int curPrecision = 0;
                    FXLDoubleAttribute fxlDblAttrib = new FXLDoubleAttribute();
                    fxlDblAttrib.m_sName = sName;
                    fxlDblAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                    if (JobDataMarshaller.JobGetDataDoubleValueByID(dataSetObject, nParamId, ref curDoubleVal, 
                        ref curPrecision))
                    {
                        fxlDblAttrib.SetUserValue(curDoubleVal);
                        fxlDblAttrib.m_nPrecision = curPrecision;
                    }
                    codeAttribute.AppendAttribute(fxlDblAttrib);
                }
                if (curValue.Option == JobDataMarshaller.LevelOption.Integer)
                {
                    FXLIntegerAttribute fxlIntAttrib = new FXLIntegerAttribute();
                    fxlIntAttrib.m_sName = sName;
                    fxlIntAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                    int curIntVal = 0;
                    if (JobDataMarshaller.JobGetDataInt32ValueByID(dataSetObject, nParamId, ref curIntVal))
                    {
                        fxlIntAttrib.SetUserValue(curIntVal);
                    }
                    codeAttribute.AppendAttribute(fxlIntAttrib);
                }
                if (curValue.Option == JobDataMarshaller.LevelOption.List)
                {
                    FXLListAttribute fxlListAttrib = new FXLListAttribute();
                    fxlListAttrib.m_sName = sName;
                    fxlListAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                    string curListString = "";
                    if (JobDataMarshaller.GetDataListValueByID(dataSetObject, nParamId, ref curListString))
                    {
                        // The single stored value is also added as the list's only item, so the
                        // user value is one of the list's items.
                        fxlListAttrib.m_items.Add(curListString);
                        fxlListAttrib.SetUserValue(curListString);
                    }
                    codeAttribute.AppendAttribute(fxlListAttrib);
                }
                if (curValue.Option == JobDataMarshaller.LevelOption.String)
                {
                    FXLStringAttribute fxlStringAttrib = new FXLStringAttribute();
                    fxlStringAttrib.m_sName = sName;
                    fxlStringAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                    string curStringVal = "";
                    if (JobDataMarshaller.GetDataStringValueByID(dataSetObject, nParamId, ref curStringVal))
                    {
                        fxlStringAttrib.SetUserValue(curStringVal);
                    }
                    codeAttribute.AppendAttribute(fxlStringAttrib);
                }
                if (curValue.Option == JobDataMarshaller.LevelOption.File)
                {
                    FXLFileAttribute fxlFileAttrib = new FXLFileAttribute();
                    fxlFileAttrib.m_sName = sName;
                    fxlFileAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                    string curFileVal = "";
                    if (JobDataMarshaller.GetDataFileValueByID(dataSetObject, nParamId, ref curFileVal))
                    {
                        fxlFileAttrib.SetUserValue(curFileVal);
                    }
                    codeAttribute.AppendAttribute(fxlFileAttrib);
                }
                if (curValue.Option == JobDataMarshaller.LevelOption.Photo)
                {
                    FXLPhotoAttribute fxlPhotoAttrib = new FXLPhotoAttribute();
                    fxlPhotoAttrib.m_sName = sName;
                    fxlPhotoAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                    string curPhotoVal = "";
                    if (JobDataMarshaller.GetDataPhotoValueByID(dataSetObject, nParamId, ref curPhotoVal))
                    {
                        fxlPhotoAttrib.SetUserValue(curPhotoVal);
                    }
                    codeAttribute.AppendAttribute(fxlPhotoAttrib);
                }
                if (curValue.Option == JobDataMarshaller.LevelOption.Date)
                {
                    FXLDateAttribute fxlDateAttrib = new FXLDateAttribute();
                    fxlDateAttrib.m_sName = sName;
                    fxlDateAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                    SYSTEMTIME curDateVal = default(SYSTEMTIME);
                    if (JobDataMarshaller.JobGetDataDateValueByID(dataSetObject, nParamId, ref curDateVal))
                    {
                        fxlDateAttrib.SetUserValue(curDateVal.DateTime());
                    }
                    codeAttribute.AppendAttribute(fxlDateAttrib);
                }
                // Any option other than Time ends this pass here; a parameter with an unhandled
                // option adds no attribute.
                if (curValue.Option != JobDataMarshaller.LevelOption.Time)
                {
                    continue;
                }
                FXLTimeAttribute fxlTimeAttrib = new FXLTimeAttribute();
                fxlTimeAttrib.m_sName = sName;
                fxlTimeAttrib.m_eKeyinProperties = FXLAttribute.KeyinProperties.ReadOnly;
                JobDataMarshaller.TimeValue curTimeVal = default(JobDataMarshaller.TimeValue);
                if (JobDataMarshaller.JobGetDataTimeValueByID(dataSetObject, nParamId, ref curTimeVal))
                {
                    SYSTEMTIME userTime = default(SYSTEMTIME);
                    userTime.Hour = (short)curTimeVal.Hour;
                    userTime.Minute = (short)curTimeVal.Minute;
                    userTime.Second = (short)curTimeVal.Second;
                    // The date part is fixed at DateTime.MinValue's year, month, day and weekday,
                    // since the job stores only hour, minute and second; this differs from the
                    // code-aware reader, which uses today's date.
                    DateTime minDate = DateTime.MinValue;
                    userTime.Year = (short)minDate.Year;
                    userTime.Month = (short)minDate.Month;
                    userTime.Day = (short)minDate.Day;
                    userTime.DayOfWeek = (short)minDate.DayOfWeek;
                    fxlTimeAttrib.SetUserValue(userTime.DateTime());
                }
                codeAttribute.AppendAttribute(fxlTimeAttrib);
            }
            return codeAttribute;
        }

        // Returns the job file dataset ID matching the FXL code, adding a new dataset to the
        // job file when no matching one exists.
        private int FindOrAddCodeDataSetId(JobDataMarshaller.FeatureSession stRecord, 
            JobDataMarshaller.DataSession jobSession, FxlCode fxlCode)
        {
            // The lookup order is the cached id first, then a same-named job dataset whose content
            // matches, and finally a newly added dataset.
            int nDataSetId = -1;
            // A cached id below 0 is ignored, so a code whose earlier add failed is searched for
            // again.
            if (GetIdFromList(fxlCode.GetCodeName(), ref nDataSetId) && (nDataSetId > -1))
            {
                return nDataSetId;
            }
            int nDataSetCount = 0;
            // Several datasets can share a code name, for example from different FXL file
            // versions; the first one whose properties, symbols and attribute types match the code
            // is chosen and cached.
            if (JobDataMarshaller.JobGetDataSetCount(jobSession, StringXorHelper.XorChars("", 62607), 
                fxlCode.GetCodeName(), ref nDataSetCount) && (nDataSetCount > 0))
            {
                for (int nIndex = 0; nIndex < nDataSetCount; nIndex++)
                {
                    SYSTEMTIME stCreated = default(SYSTEMTIME);
                    jobDataSetType eDataSetType = default(jobDataSetType);
                    if (!JobDataMarshaller.JobGetDataSet(jobSession, StringXorHelper.XorChars("", 62607), 
                        fxlCode.GetCodeName(), nIndex, ref nDataSetId, ref stCreated, ref eDataSetType)
                        || (nDataSetId <= -1))
                    {
                        continue;
                    }
                    if (!IsCodeDataSetSame(nDataSetId, jobSession, fxlCode))
                    {
                        continue;
                    }
                    m_SynchedCodeJobFileIdList[fxlCode.GetCodeName()] = nDataSetId;
                    return nDataSetId;
                }
            }
            // A failed add returns -1, and that -1 is also stored in the map.
            nDataSetId = StuffNewAssociatedCodeToJobFile(fxlCode, jobSession);
            m_SynchedCodeJobFileIdList[fxlCode.GetCodeName()] = nDataSetId;
            return nDataSetId;
        }

        /// <summary>
        /// Adds a dataset for the code under its name, then writes its properties, its symbols and
        /// one parameter per attribute. It returns -1 only when the dataset itself cannot be added;
        /// the results of the property and symbol writes do not change the returned id.
        /// </summary>
        private int StuffNewAssociatedCodeToJobFile(FxlCode fxlCode, JobDataMarshaller.DataSession jobSession)
        {
            // The current local time is recorded as the dataset's creation time.
            SYSTEMTIME updTime = new SYSTEMTIME(DateTime.Now.ToLocalTime());
            // Point feature codes get an Associated dataset, and every other code gets a Surface
            // dataset.
            jobDataSetType eDataSetType = fxlCode.IsPointFeatureCode() ?
                jobDataSetType.Associated : jobDataSetType.Surface;
            int nDataSetId = JobDataMarshaller.JobAddDataSet(jobSession, StringXorHelper.XorChars("", 62607),
                fxlCode.GetCodeName(), ref updTime, eDataSetType);
            if (nDataSetId < 0)
            {
                return -1;
            }
            WriteCodeProperties(jobSession, nDataSetId, fxlCode);
            StuffAssociateCodeSymbolsToJobFile(jobSession, nDataSetId, fxlCode);
            // A code without attributes still gets its dataset, with properties and symbols but no
            // parameters.
            if (fxlCode.GetAttributeCount() <= 0)
            {
                return nDataSetId;
            }
            for (int i = 0; i < fxlCode.GetAttributeCount(); ++i)
            {
                FXLAttribute curAttribute = null;
                if (!fxlCode.GetAttribute(i, out curAttribute))
                {
                    continue;
                }
                if (curAttribute == null)
                {
                    continue;
                }
                // An attribute type outside the eight cases leaves Option at its default value,
                // and the parameter is still added under the attribute's name.
                JobDataMarshaller.LabeledOption updDataSetValue = default(JobDataMarshaller.LabeledOption);
                switch (curAttribute.Type())
                {
                    case FXLAttribute.AttributeType.FxlDouble:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.Double;
                        break;
                    case FXLAttribute.AttributeType.FxlInteger:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.Integer;
                        break;
                    case FXLAttribute.AttributeType.FxlList:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.List;
                        break;
                    case FXLAttribute.AttributeType.FxlString:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.String;
                        break;
                    case FXLAttribute.AttributeType.FxlFile:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.File;
                        break;
                    case FXLAttribute.AttributeType.FxlPhoto:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.Photo;
                        break;
                    case FXLAttribute.AttributeType.FxlDate:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.Date;
                        break;
                    case FXLAttribute.AttributeType.FxlTime:
                        updDataSetValue.Option = JobDataMarshaller.LevelOption.Time;
                        break;
                }
                updDataSetValue.Label = curAttribute.m_sName;
                // Parameters are created with an empty description; only label and option are used
                // by the matching and reading code.
                updDataSetValue.Description = "";
                JobDataMarshaller.AddDataSetParam(jobSession, nDataSetId, ref updDataSetValue);
            }
            return nDataSetId;
        }

        // Determines whether the job file dataset matches the FXL code's properties, symbols
        // and attributes.
        private bool IsCodeDataSetSame(int nDataSetId, JobDataMarshaller.DataSession jobSession, FxlCode fxlCode)
        {
            // The comparison uses the point property layout for point feature codes and the line
            // layout otherwise, so a point code never matches a line dataset whose properties
            // cannot be read as point properties.
            if (fxlCode.IsPointFeatureCode())
            {
                JobDataMarshaller.LocatorFileEntry properties = default(JobDataMarshaller.LocatorFileEntry);
                if (!JobDataMarshaller.GetDataSetPointProperties(jobSession, nDataSetId, ref properties))
                {
                    return false;
                }
                if (!IsJobDataSame(properties, fxlCode.GetProperty()))
                {
                    return false;
                }
            }
            else
            {
                JobDataMarshaller.ExtendedFileEntry lineProperties = default(JobDataMarshaller.ExtendedFileEntry);
                if (!JobDataMarshaller.GetDataSetLineProperties(jobSession, nDataSetId, ref lineProperties))
                {
                    return false;
                }
                if (!IsJobDataSame(lineProperties, fxlCode.GetProperty()))
                {
                    return false;
                }
            }
            int nNumSymbols = -1;
            if (!JobDataMarshaller.JobGetDataSetSymbolCount(jobSession, nDataSetId, ref nNumSymbols))
            {
                return false;
            }
            // The symbol counts must be equal before any symbol is compared, so a missing or extra
            // symbol fails at once.
            if (nNumSymbols != fxlCode.GetSymbolCount())
            {
                return false;
            }
            // Symbols are compared by position, so the same symbols in a different order do not
            // match.
            for (int nIndex = 0; nIndex < nNumSymbols; nIndex++)
            {
                JOB_DATA_SYMBOL symbol = default(JOB_DATA_SYMBOL);
                FxlCodeSymbol tempFxlSymbol = new FxlCodeSymbol();
                if (!JobDataMarshaller.GetDataSetSymbol(jobSession, nDataSetId, nIndex, ref symbol))
                {
                    return false;
                }
                if (!fxlCode.GetSymbol(nIndex, out tempFxlSymbol))
                {
                    return false;
                }
                if (!IsJobDataSame(symbol, tempFxlSymbol))
                {
                    return false;
                }
            }
            // Properties and symbols agree at this point, so the final answer depends only on the
            // attribute names and types.
            return AreCodeAttributesSame(jobSession, nDataSetId, fxlCode);
        }

        // Determines whether the job file dataset parameters match the FXL code's attributes
        // by name and type.
        private bool AreCodeAttributesSame(JobDataMarshaller.DataSession jobSession, int nDataSetId, FxlCode fxlCode)
        {
            // The counts must match and every job parameter must name an attribute of the code
            // with the corresponding type. For example, a dataset with parameters "Depth" (Double)
            // and "Note" (String) matches a code with Double "Depth" and String "Note" in any
            // order, but not one where "Depth" is an FxlInteger.
            int nCount = -1;
            if (!JobDataMarshaller.JobGetDataSetParamCount(jobSession, nDataSetId, ref nCount))
            {
                return false;
            }
            if (nCount != fxlCode.GetAttributeCount())
            {
                return false;
            }
            for (int nIndex = 0; nIndex < nCount; nIndex++)
            {
                int nParamId = -1;
                JobDataMarshaller.LabeledOption curParameter = default(JobDataMarshaller.LabeledOption);
                FXLAttribute ourAttribute = null;
                if (!JobDataMarshaller.GetDataSetParam(jobSession, nDataSetId, nIndex, ref nParamId, 
                    ref curParameter))
                {
                    return false;
                }
                // Labels are looked up by name, so the dataset's parameter order does not need to
                // follow the code's attribute order.
                if (!fxlCode.GetAttribute(curParameter.Label, out ourAttribute))
                {
                    return false;
                }
                FXLAttribute.AttributeType eType = ourAttribute.Type();
                JobDataMarshaller.LevelOption eOption = curParameter.Option;
                if ((eOption == JobDataMarshaller.LevelOption.Double && eType == FXLAttribute.AttributeType.FxlDouble)
                    || (eOption == JobDataMarshaller.LevelOption.Integer && eType == FXLAttribute.AttributeType.FxlInteger)
                    || (eOption == JobDataMarshaller.LevelOption.Date && eType == FXLAttribute.AttributeType.FxlDate)
                    || (eOption == JobDataMarshaller.LevelOption.Time && eType == FXLAttribute.AttributeType.FxlTime)
                    || (eOption == JobDataMarshaller.LevelOption.List && eType == FXLAttribute.AttributeType.FxlList)
                    || (eOption == JobDataMarshaller.LevelOption.String && eType == FXLAttribute.AttributeType.FxlString)
                    || (eOption == JobDataMarshaller.LevelOption.File && eType == FXLAttribute.AttributeType.FxlFile)
                    || (eOption == JobDataMarshaller.LevelOption.Photo && eType == FXLAttribute.AttributeType.FxlPhoto))
                {
                    continue;
                }
                return false;
            }
            return true;
        }

        // Writes the FXL code properties into the job file dataset definition.
        private bool WriteCodeProperties(JobDataMarshaller.DataSession jobSession, int nDataSetId, FxlCode fxlCode)
        {
            // Point feature codes store only surface flag, color, name, category and layer, and
            // line codes also store breakline, reverse direction, line style scale and the two
            // line style names; these are the same field sets compared by the two IsJobDataSame
            // property overloads.
            FxlCodeProperty fxlProperty = fxlCode.GetProperty();
            if (fxlCode.IsPointFeatureCode())
            {
                JobDataMarshaller.LocatorFileEntry properties = default(JobDataMarshaller.LocatorFileEntry);
                properties.IncludeInSurface = fxlProperty.bIncludeInSurface;
                properties.Color = fxlProperty.dwColor;
                properties.Name = fxlProperty.sName;
                properties.Category = fxlProperty.sCategory;
                properties.Layer = fxlProperty.sLayer;
                return JobDataMarshaller.SetDataSetPointProperties(jobSession, nDataSetId, ref properties);
            }
            JobDataMarshaller.ExtendedFileEntry lineProperties = default(JobDataMarshaller.ExtendedFileEntry);
            lineProperties.IncludeInSurface = fxlProperty.bIncludeInSurface;
            lineProperties.IsBreakline = fxlProperty.bIsBreakline;
            lineProperties.ReverseDirection = fxlProperty.bReverseDirection;
            lineProperties.LineStyleScale = fxlProperty.dLineStyleScale;
            lineProperties.Color = fxlProperty.dwColor;
            lineProperties.Name = fxlProperty.sName;
            lineProperties.Category = fxlProperty.sCategory;
            lineProperties.Layer = fxlProperty.sLayer;
            lineProperties.FieldLineStyle = fxlProperty.sFieldLineStyle;
            lineProperties.LineStyleName = fxlProperty.sLineStyleName;
            return JobDataMarshaller.SetDataSetLineProperties(jobSession, nDataSetId, ref lineProperties);
        }

        // This method takes the FXL code symbols and writes them to the dataset definition
        // in the current open job file.
        private bool StuffAssociateCodeSymbolsToJobFile(JobDataMarshaller.DataSession jobSession, int nDataSetId, 
            FxlCode fxlCode)
        {
            // Symbols the code cannot return are skipped. The first symbol the job refuses stops
            // the loop with false, and symbols already added stay in the dataset.
            for (int nIndex = 0; nIndex < fxlCode.GetSymbolCount(); ++nIndex)
            {
                FxlCodeSymbol fxlSymbol;
                if (!fxlCode.GetSymbol(nIndex, out fxlSymbol))
                {
                    continue;
                }
                JOB_DATA_SYMBOL curSymbol = default(JOB_DATA_SYMBOL);
                curSymbol.wzName = fxlSymbol.sName;
                curSymbol.wzDescription = fxlSymbol.sDescription;
                curSymbol.wzSymbolName = fxlSymbol.sSymbolName;
                curSymbol.wzDimensioning = fxlSymbol.sDimensioning;
                curSymbol.dwColor = fxlSymbol.dwColor;
                curSymbol.bRotationValueFixed = fxlSymbol.bRotationValueFixed;
                curSymbol.dRotationValue = fxlSymbol.dRotationValue;
                curSymbol.wzRotationValueParamName = fxlSymbol.sRotationValueParamName;
                curSymbol.bScaleValueFixed = fxlSymbol.bScaleValueFixed;
                curSymbol.dScaleValue = fxlSymbol.dScaleValue;
                curSymbol.wzScaleValueParamName = fxlSymbol.sScaleValueParamName;
                curSymbol.bDimensionOneValueFixed = fxlSymbol.bDimensionOneValueFixed;
                curSymbol.dDimensionOneValue = fxlSymbol.dDimensionOneValue;
                curSymbol.wzDimensionOneValueParamName = fxlSymbol.sDimensionOneValueParamName;
                curSymbol.bDimensionTwoValueFixed = fxlSymbol.bDimensionTwoValueFixed;
                curSymbol.dDimensionTwoValue = fxlSymbol.dDimensionTwoValue;
                curSymbol.wzDimensionTwoValueParamName = fxlSymbol.sDimensionTwoValueParamName;
                curSymbol.bDimensionThreeValueFixed = fxlSymbol.bDimensionThreeValueFixed;
                curSymbol.dDimensionThreeValue = fxlSymbol.dDimensionThreeValue;
                curSymbol.wzDimensionThreeValueParamName = fxlSymbol.sDimensionThreeValueParamName;
                if (!JobDataMarshaller.AddDataSetSymbol(jobSession, nDataSetId, ref curSymbol))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region "Job Point Record Type Specific Support Methods"
        /// <summary>
        /// EditJobPointRecordType.
        /// </summary>
        /// <param name="curPointRec">GCPoint job record type.</param>
        /// <param name="pointFeatureCode">Point feature/Line code.</param>
        protected void EditJobPointRecordType(ref JOB_POINT_RECORD_TYPE curPointRec, 
            FxlCode pointFeatureCode)
        {
            // The new record type is Topo for surface codes and ThreeDLine otherwise. For example,
            // a point feature code that is not in the surface sets type ThreeDLine and subtype
            // PointFeature.
            jobPointRecType newPointRecType = pointFeatureCode.IsCodeInSurface() ?
                jobPointRecType.Topo : jobPointRecType.ThreeDLine;
            if (pointFeatureCode.IsPointFeatureCode())
            {
                curPointRec.ePointRecSubType = jobPointSubType.PointFeature;
                curPointRec.ePointRecType = newPointRecType;
                return;
            }
            // For line codes a PointFeature subtype becomes GridPointFeature under Topo or
            // LinePointFeature under ThreeDLine, and line subtypes are mapped onto the pair that
            // fits the new type.
            curPointRec.ePointRecType = newPointRecType;
            if (curPointRec.ePointRecSubType == jobPointSubType.PointFeature)
            {
                curPointRec.ePointRecSubType = (newPointRecType == jobPointRecType.Topo) ?
                    jobPointSubType.GridPointFeature : jobPointSubType.LinePointFeature;
                return;
            }
            switch (curPointRec.ePointRecSubType)
            {
                case jobPointSubType.GridPointFeature:
                case jobPointSubType.LinePointFeature:
                    curPointRec.ePointRecSubType = (newPointRecType == jobPointRecType.Topo) ?
                        jobPointSubType.GridPointFeature : jobPointSubType.LinePointFeature;
                    return;
                case jobPointSubType.CorrectionPointFeature:
                case jobPointSubType.ArcPointFeature:
                    curPointRec.ePointRecSubType = (newPointRecType == jobPointRecType.Topo) ?
                        jobPointSubType.CorrectionPointFeature : jobPointSubType.ArcPointFeature;
                    return;
                // A SideShotPointFeature stays as it is under Topo but becomes ArcPointFeature
                // under ThreeDLine; a subtype not listed keeps its value while the type still
                // changes.
                case jobPointSubType.SideShotPointFeature:
                    curPointRec.ePointRecSubType = (newPointRecType == jobPointRecType.Topo) ?
                        jobPointSubType.SideShotPointFeature : jobPointSubType.ArcPointFeature;
                    return;
                default:
                    return;
            }
        }
        #endregion

        #endregion

        #region "Miscellaneous Support Methods"

        /// <summary>
        /// Scans LayerEntries for the first name equal ignoring case, sets nIndex to that entry's
        /// dataset id and returns whether the whole definition is identical. When no name matches,
        /// nIndex stays -1 and false is returned. The record parameter is not read; only the loaded
        /// entries are searched.
        /// </summary>
        private bool FindLayerDefinitionIndex(JobDataMarshaller.IntRecordI curFxlLayerConfig,
            FxlCodeLayerDefinition newFxlLayerDef, ref int nIndex)
        {
            nIndex = -1;
            for (int nEntry = 0; nEntry < m_DataSetLayerHandler.LayerEntries.Count(); ++nEntry)
            {
                JobDataMarshaller.RecordBuffer testFxlLayerConfig = 
                    m_DataSetLayerHandler.LayerEntries[nEntry].LayerRecord;
                if (StringCompare(testFxlLayerConfig.Name, newFxlLayerDef.sName, true) != 0)
                {
                    continue;
                }
                nIndex = m_DataSetLayerHandler.LayerEntries[nEntry].DataSetId;
                return IsJobDataSame(testFxlLayerConfig, newFxlLayerDef);
            }
            return false;
        }

        /// <summary>
        /// Same search over LineStyleEntries: the first same-named entry sets nIndex and decides
        /// the result through IsJobDataSame, and no match leaves nIndex at -1 with false returned.
        /// </summary>
        private bool FindLineStyleDefinitionIndex(JobDataMarshaller.IntRecordL curFxlLineStyleConfig,
            FxlCodeLineStyleDefinition newFxlLineStyleDef, ref int nIndex)
        {
            nIndex = -1;
            for (int nEntry = 0; nEntry < m_DataSetLineStyleHandler.LineStyleEntries.Count(); ++nEntry)
            {
                JobDataMarshaller.TableBuffer testFxlLineStyleConfig = 
                    m_DataSetLineStyleHandler.LineStyleEntries[nEntry].LineStyleRecord;
                if (StringCompare(testFxlLineStyleConfig.Name, newFxlLineStyleDef.sName, true) != 0)
                {
                    continue;
                }
                nIndex = m_DataSetLineStyleHandler.LineStyleEntries[nEntry].DataSetId;
                return IsJobDataSame(testFxlLineStyleConfig, newFxlLineStyleDef);
            }
            return false;
        }

        /// <summary>
        /// GetIdFromList.
        /// </summary>
        /// <param name="sCode">Feature code.</param>
        /// <param name="nDataSetId">Job dataset id.</param>
        /// <returns>true if success.</returns>
        protected bool GetIdFromList(string sCode, ref int nDataSetId)
        {
            // Returns true and sets nDataSetId when sCode is a key of the synchronized map; with
            // an empty map it returns false without any lookup and leaves nDataSetId unchanged.
            int nIndex = 0;
            int nDataSetTotalCount = m_SynchedCodeJobFileIdList.Count();

            while (nIndex < nDataSetTotalCount)
            {
                if (m_SynchedCodeJobFileIdList.TryGetValue(sCode, out nDataSetId))
                {
                    return true;
                }
                nIndex++;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// One layer definition read from the job file at load time, with the dataset id the
        /// marshaller reported for it.
        /// </summary>
        internal class LayerEntry
        {
            public JobDataMarshaller.RecordBuffer LayerRecord;
            public int DataSetId;

            public LayerEntry()
            {
                LayerRecord = default(JobDataMarshaller.RecordBuffer);
            }
        }

        /// <summary>
        /// A layer definition queued for writing; DataSetId is the job index to overwrite, or -1 to
        /// append.
        /// </summary>
        private class LayerMapping
        {
            public FxlCodeLayerDefinition LayerDefinition;
            public int DataSetId;
        }

        /// <summary>
        /// State of one layer session: the loaded native record and session handle, the job's
        /// existing entries, and the definitions queued for EndAddingFxlLayerDefinition.
        /// </summary>
        private class LayerState
        {
            public bool IsLayerLoaded;
            public JobDataMarshaller.IntRecordI LayerRecord;
            public JobDataMarshaller.DataSession DocumentHandle;
            public List<LayerEntry> LayerEntries = new List<LayerEntry>();
            public List<LayerMapping> LayerMappings = new List<LayerMapping>();
        }

        /// <summary>
        /// One line style definition read from the job file at load time, with its reported dataset
        /// id.
        /// </summary>
        private class LineStyleEntry
        {
            public int DataSetId;
            public JobDataMarshaller.TableBuffer LineStyleRecord = default(JobDataMarshaller.TableBuffer);
        }

        /// <summary>
        /// A line style queued for writing; DataSetId is the index to overwrite, or -1 to append.
        /// </summary>
        private class LineStyleMapping
        {
            public FxlCodeLineStyleDefinition LineStyleDefinition;
            public int DataSetId;
        }

        /// <summary>
        /// State of one line style session, with the same roles as LayerState.
        /// </summary>
        private class LineStyleState
        {
            public bool IsLineStyleLoaded;
            public JobDataMarshaller.IntRecordL LineStyleRecord;
            public JobDataMarshaller.DataSession DocumentHandle;
            public List<LineStyleEntry> LineStyleEntries = new List<LineStyleEntry>();
            public List<LineStyleMapping> LineStyleMappings = new List<LineStyleMapping>();
        }
    }
}
