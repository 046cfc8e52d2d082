/*
 * Turns an input message into an output message by following a field mapping held in an XML file
 * that is deserialized into CXMPConfiguration. Translate builds the output record and then, for
 * each configured field, evaluates the field's data expression and writes the result to the
 * field's output path. parseDataExpression decides whether an expression is a function call or a
 * simple value. Calls are resolved by reflection against CFunctions or CCustomFunctions, and their
 * arguments are parsed recursively. Simple values go to getInputValue, which returns constants or
 * variables or reads a path from the input record. The current records, the debug trace writer,
 * the trace buffer and the call counter live in fields that Translate sets up before the loop and
 * clears afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Each Translate call overwrites the input record, output record, trace writer and nest
    /// counter fields, so one instance holds the state of only one translation at a time.
    /// </summary>
    public class CXMPTranslator
    {
        /// <summary>
        /// Called with no arguments after every tenth successfully processed field. A result that
        /// converts to true stops the translation with NodeStoppedDuringXMPTranslate.
        /// </summary>
        private Delegate mdUpdateTimestampDelegate;
        /// <summary>
        /// Holds the path after a relative path has been combined with the node path. Before each
        /// translation this file is reloaded if it has been written since the last load.
        /// </summary>
        private String msXMPFileName;
        private bool mbDebug;
        /// <summary>
        /// Stays null when the constructor gets no file path. In that case Translate(CRecord,
        /// Hashtable) passes the input through unchanged.
        /// </summary>
        private CXMPConfiguration moXMPConfiguration;
        /// <summary>
        /// Starts at MinValue so the first check loads the file. After a load it holds the time of
        /// the load, not the file's write time.
        /// </summary>
        private DateTime mdLastXMPConfigurationLoadTime = DateTime.MinValue;
        /// <summary>
        /// Directory where node.ini is read and where trace files are written. It is also passed to
        /// the CFunctions and CCustomFunctions constructors. When no node path is given, it
        /// defaults to the directory of the XMP file.
        /// </summary>
        private String msNodePath;
        private CRecord moInputRecord;
        private CRecord moOutputRecord;
        /// <summary>
        /// While true, getInputValue returns unquoted expressions as literal text instead of
        /// reading them from the input record. SimulateTranslate sets this flag and clears it in a
        /// finally block.
        /// </summary>
        private bool inSimulationMode = false;
        /// <summary>
        /// Target object for non-static CFunctions methods. Static methods are invoked without it.
        /// </summary>
        private CFunctions moFunctions;
        /// <summary>
        /// Built lazily on the first call to a non-static CCustomFunctions method, using the
        /// constructor that takes the node path string. The same instance is then reused for all
        /// later calls and translations.
        /// </summary>
        private Object moCustomFunctions;
        private bool mbSimulateOnStart = false;
        /// <summary>
        /// Collects the trace lines that parseDataExpression writes for one field. Translate writes
        /// the buffer to the trace file and replaces it after each field, whether the field
        /// succeeded or a muted exception occurred.
        /// </summary>
        private StringBuilder moDebugMessage = new StringBuilder();
        /// <summary>
        /// Non-null only during a Translate call that has debug enabled. Every trace write checks
        /// this field rather than mbDebug.
        /// </summary>
        private StreamWriter moStreamWriter = null;
        /// <summary>
        /// Incremented on every parseDataExpression call and reset to 0 before each field, so the
        /// logged "nesting level" is the order of the call within the field. For F(G(a)), F logs 0,
        /// G logs 1 and a logs 2.
        /// </summary>
        private int mnNestLevel = 0;
        
        public CXMPTranslator(String tsXMPFilePath)
            : this(tsXMPFilePath, null)
        {
        }

        public CXMPTranslator(String tsXMPFilePath, String tsNodePath)
            : this(tsXMPFilePath, tsNodePath, null)
        {
        }

        /// <summary>
        /// The node path given here is kept even when the file path is empty. When a file path is
        /// given, the XMP configuration is loaded straight away, so a missing or malformed file
        /// throws from the constructor.
        /// </summary>
        public CXMPTranslator(String tsXMPFilePath, String tsNodePath, Delegate tdUpdateTimestampDelegate)
        {
            this.msNodePath = tsNodePath;

            // With a null or empty path, no configuration is loaded, node.ini is not read and the
            // delegate argument is not stored. It can still be assigned through
            // UpdateTimestampDelegate.
            if (tsXMPFilePath != null && tsXMPFilePath != String.Empty)
            {
                // A relative file name is resolved against the node path. For example, "map.xmp"
                // with node path C:\node becomes C:\node\map.xmp. Rooted paths are used as given.
                if (!Path.IsPathRooted(tsXMPFilePath) && tsNodePath != null && tsNodePath != String.Empty)
                {
                    tsXMPFilePath = Path.Combine(tsNodePath, tsXMPFilePath);
                }

                this.msXMPFileName = tsXMPFilePath;
                this.LoadXMPConfigurationFile(msXMPFileName);
                this.mdUpdateTimestampDelegate = tdUpdateTimestampDelegate;
                
                // Only a null node path is replaced here. An empty string stays empty.
                if (this.msNodePath == null)
                {
                    this.msNodePath = Path.GetDirectoryName(tsXMPFilePath);
                }

                // LoadXMPConfigurationFile already called LoadDebugConfiguration, but it ran
                // before msNodePath was defaulted. This second call is what reads node.ini when no
                // node path was passed in.
                this.LoadDebugConfiguration();
            }
            
            // Built after msNodePath has its final value, because CFunctions receives it in its
            // constructor. The simulation below needs this object for instance functions.
            this.moFunctions = new CFunctions(this.msNodePath);

            // SimulateOnStart runs one translation with an empty input record during
            // construction, once moFunctions is there for the instance functions.
            if (this.mbSimulateOnStart)
            {
                this.SimulateTranslate();
            }
        }

        /// <summary>
        /// Reads IsDebug and SimulateOnStart from the CXMPTranslator section of node.ini in the
        /// node directory. Only the exact value "1" sets a flag, and a flag that is already true is
        /// not cleared by any other value. An exception while reading resets both flags to false.
        /// This runs on every configuration check, so turning debug on in node.ini takes effect at
        /// the next translation.
        /// </summary>
        private void LoadDebugConfiguration()
        {
            if (this.msNodePath != null)
            {
                try
                {
                    CINIAccessor loINIAccessor = new CINIAccessor(Path.Combine(this.msNodePath, "node.ini"));
                    if (loINIAccessor.GetKeyValue("CXMPTranslator", "IsDebug") == "1")
                    {
                        this.mbDebug = true;
                    }
                    if (loINIAccessor.GetKeyValue("CXMPTranslator", "SimulateOnStart") == "1")
                    {
                        this.mbSimulateOnStart = true;
                    }
                }
                catch (Exception)
                {
                    this.mbDebug = false;
                    this.mbSimulateOnStart = false;
                }
            }
        }

        /// <summary>
        /// Returns the resolved path, not the name passed to the constructor.
        /// </summary>
        public String XMPFileName
        {
            get
            {
                return this.msXMPFileName;
            }
        }

        /// <summary>
        /// Re-reads node.ini and then reloads the mapping only if the file's last write time is
        /// later than the previous load. FileShare.ReadWrite lets the file be read while another
        /// process has it open for writing. A deserialization failure propagates and leaves the
        /// previous configuration and load time in place.
        /// </summary>
        private void LoadXMPConfigurationFile(String tsXMPFilePath)
        {
            this.LoadDebugConfiguration();
            if (tsXMPFilePath != null && 
                tsXMPFilePath != String.Empty && 
                File.GetLastWriteTime(tsXMPFilePath) > this.mdLastXMPConfigurationLoadTime)
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(CXMPConfiguration));
                using (FileStream loFileStream = new FileStream(tsXMPFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    this.moXMPConfiguration = (CXMPConfiguration)xmlSerializer.Deserialize(loFileStream);
                }

                this.mdLastXMPConfigurationLoadTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Setting this after construction replaces or supplies the stop check used in the field
        /// loop.
        /// </summary>
        public Delegate UpdateTimestampDelegate
        {
            get
            {
                return this.mdUpdateTimestampDelegate;
            }
            set
            {
                this.mdUpdateTimestampDelegate = value;
            }
        }

        /// <summary>
        /// A value set here can be switched back to true by node.ini on the next configuration
        /// check, because LoadDebugConfiguration only ever sets the flag to true.
        /// </summary>
        public bool IsDebug
        {
            get
            {
                return this.mbDebug;
            }
            set
            {
                this.mbDebug = value;
            }
        }

        /// <summary>
        /// Translate replaces this with the record it is working on, so a value set here is used
        /// only by code that reads the field before the next Translate call.
        /// </summary>
        public CRecord InputRecord
        {
            get
            {
                return moInputRecord;
            }
            set
            {
                moInputRecord = value;
            }
        }

        /// <summary>
        /// Holds the record produced by the most recent Translate call. It is also the record that
        /// functions receive when an argument evaluates to "Output".
        /// </summary>
        public CRecord OutputRecord
        {
            get
            {
                return moOutputRecord;
            }
        }

        /// <summary>
        /// Runs the mapping against an empty input record built with the configured input processor
        /// and encoding characters. Because simulation mode makes every unquoted data path come
        /// back as its own text, the returned output shows which path or literal reached each
        /// field. No XMP variables are passed in. The string returned is the output record rendered
        /// by its data processor.
        /// </summary>
        public string SimulateTranslate()
        {
            
            string lsOutput;
            this.inSimulationMode = true;
            try
            {
                CRecord loTempInputRecord = new CRecord(null,
                                                    null,
                                                    this.moXMPConfiguration.InputDataProcessorName,
                                                    this.moXMPConfiguration.InputDataEncodingCharacters);
                CRecord loOutputRecord = this.Translate(loTempInputRecord);
                lsOutput = loOutputRecord.DataProcessor.ToString();
                
            }
            finally
            {
                // Runs even when Translate throws, so later translations do not stay in simulation
                // mode.
                this.inSimulationMode = false;
            }
            return lsOutput;
        }
        /// <summary>
        /// Reloads the mapping before checking it, so a configuration that was null because the
        /// file was missing can appear here. If it is still null, this overload throws instead of
        /// passing the message through. The input message is parsed with the configured input
        /// processor and encoding characters, and that record becomes InputRecord.
        /// </summary>
        public CRecord Translate(String tsRecordId, String tsBatchId, String tsInputMessage, Hashtable toXMPVariables)
        {
            this.LoadXMPConfigurationFile(this.msXMPFileName);
            if (this.moXMPConfiguration == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorXMPPathMissing, new String[] { "XMP file path" });
            }
            
            this.moInputRecord = new CRecord(tsRecordId,
                                             tsBatchId,
                                             this.moXMPConfiguration.InputDataProcessorName,
                                             this.moXMPConfiguration.InputDataEncodingCharacters,
                                             tsInputMessage);
           
            return Translate(this.moInputRecord, toXMPVariables);
        }

        public CRecord Translate(String tsRecordId, String tsBatchId, String tsInputMessage)
        {
            return Translate(tsRecordId, tsBatchId, tsInputMessage, null);
        }

        public CRecord Translate(CRecord toInputRecord)
        {
            return Translate(toInputRecord, null);
        }


        /// <summary>
        /// Central translation. It stores the input record, creates an empty output record with the
        /// configured output processor, optionally opens a trace file, and then evaluates every
        /// field in configuration order, so later fields can rely on output paths set by earlier
        /// ones. It returns the output record, which is also kept in OutputRecord.
        /// </summary>
        public CRecord Translate(CRecord toInputRecord, Hashtable toXMPVariables)
        {
            this.moInputRecord = toInputRecord;
            // Without a configuration, the output is a new record with the input's ids, processor
            // type and encoding characters. It is built from the rendered input text, so it is a
            // parsed copy rather than the same object.
            if (this.moXMPConfiguration == null)
            {
                this.moOutputRecord = new CRecord(this.moInputRecord.RecordId,
                                                  this.moInputRecord.BatchId,
                                                  this.moInputRecord.DataProcessor.DataProcessorType,
                                                  this.moInputRecord.DataProcessor.EncodingCharacters,
                                                  this.moInputRecord.DataProcessor.ToString());
                return this.moOutputRecord;
            }

            // Reloading here means edits to the mapping file apply to the next translation without
            // rebuilding the translator.
            this.LoadXMPConfigurationFile(this.msXMPFileName);
            this.moOutputRecord = new CRecord(this.moInputRecord.RecordId,
                                              this.moInputRecord.BatchId,
                                              this.moXMPConfiguration.OutputDataProcessorName,
                                              this.moXMPConfiguration.OutputDataEncodingCharacters);
            // The trace file name is the XMP base name followed by the current date as yyyyMMdd,
            // then a dot, the tick count and .TRC. For map.xmp this gives
            // map<yyyyMMdd>.<ticks>.TRC. The file is placed in the node directory, or next to the
            // XMP file when there is no node path. It is opened for append with AutoFlush, so
            // lines reach disk even if the process stops mid-translation.
            if (this.IsDebug)
            {
                string lsDebugLogFileName = String.Format("{0}{1}.{2}.TRC",
                                                           Path.GetFileNameWithoutExtension(msXMPFileName),
                                                           DateTime.Now.ToString("yyyyMMdd"),
                                                           Environment.TickCount);
                if (this.msNodePath != null)
                {
                    lsDebugLogFileName = Path.Combine(this.msNodePath, lsDebugLogFileName);
                }
                else
                {
                    lsDebugLogFileName = Path.Combine(Path.GetDirectoryName(this.msXMPFileName), lsDebugLogFileName);
                }
                this.moStreamWriter = new StreamWriter(lsDebugLogFileName, true);
                this.moStreamWriter.AutoFlush = true;
                this.moStreamWriter.WriteLine(String.Format("XMP File Name: '{0}'.", this.msXMPFileName));

                // In simulation, the input record is empty, so only a marker line is written in
                // place of the input message.
                if (this.inSimulationMode)
                {
                    this.moStreamWriter.WriteLine("SIMULATION MODE IS ON.");
                }
                else
                {
                    this.moStreamWriter.WriteLine("Input message is as follows:");
                    this.moStreamWriter.WriteLine(toInputRecord.DataProcessor.ToString());
                    this.moStreamWriter.WriteLine("End of input message.");
                }

                if (toXMPVariables != null)
                {
                    this.moStreamWriter.WriteLine("XMP variables:");
                    foreach (DictionaryEntry loVariableEntry in toXMPVariables)
                    {
                        this.moStreamWriter.WriteLine("Variable Name: {0}; Variable Value: {1}", loVariableEntry.Key, loVariableEntry.Value);
                    }
                    this.moStreamWriter.WriteLine("End of XMP variables.");
                }
            }

            try
            {
                try
                {
                    // Counts fields that completed without an exception. The check fires when the
                    // count reaches 10: after the 10th field, then after the 19th, the 28th and so
                    // on, because the counter is reset to 1 rather than 0. Fields that end in a
                    // muted exception skip this code and are not counted.
                    int lnTimestampFrequency = 1;

                    for (int n = 0; n < moXMPConfiguration.Field.Length; n++)
                    {
                        CXMPConfigurationField loXMPConfigurationField = moXMPConfiguration.Field[n];
                        try
                        {
                            // Resets the counter so the nesting labels in the trace start at 0 for
                            // each field.
                            mnNestLevel = 0;
                            // MuteException is passed down so that any failing nested expression
                            // in this field returns an empty string instead of throwing.
                            String lsValue = this.parseDataExpression(loXMPConfigurationField.Value,
                                                                      toXMPVariables,
                                                                      loXMPConfigurationField.MuteException);

                            // A result equal to this marker string leaves the output path
                            // untouched. The field is still traced and still counted for the
                            // timestamp check. Any other result, including null, goes on to
                            // escaping and Set.
                            if (lsValue != "DataPathIsNotExistDoNotSetValueInOutputRecord")
                            {
                                //on an HL7 message, encode all reserved special characters in the value
                                //but leave fields starting with MSH.1, FHS.1 and BHS.1 unescaped.

                                if ((this.moOutputRecord.DataProcessor is CHL7Processor) &&
                                    !(loXMPConfigurationField.Path != null &&
                                      loXMPConfigurationField.Path.Length > 4 &&
                                      CFunctions.IsInList(loXMPConfigurationField.Path.Substring(0, 5), new string[] { "MSH.1", "FHS.1", "BHS.1" }) == "1"))
                                {
                                    // Reaching here means the output is HL7 and the path's first
                                    // five characters are not MSH.1, FHS.1 or BHS.1. Since only
                                    // five characters are compared, MSH.10 to MSH.19 are also left
                                    // unescaped. A path of four characters or fewer is escaped.
                                    // Expressions that mention ToHL7PersonName or
                                    // ToHL7PhysicianName anywhere in their text, even inside a
                                    // nested call, are written without escaping.
                                    if (!(loXMPConfigurationField.Value.Contains("ToHL7PersonName") || loXMPConfigurationField.Value.Contains("ToHL7PhysicianName")))
                                        lsValue = CHL7Processor.Escape(this.moOutputRecord.DataProcessor.EncodingCharacters,
                                                                          lsValue);
                                }

                                // With no path, the expression is still evaluated, so the
                                // functions it calls still run, but nothing is written to the
                                // output.
                                if (loXMPConfigurationField.Path != null && loXMPConfigurationField.Path != String.Empty)
                                {
                                    this.moOutputRecord.DataProcessor.Set(loXMPConfigurationField.Path, lsValue);
                                }
                            }

                            // Writes the field result and the nested-call trace buffered for this
                            // field, then starts a fresh buffer for the next field.
                            if (this.moStreamWriter != null)
                            {
                                this.moStreamWriter.WriteLine("Path {0} is set to {1}.", loXMPConfigurationField.Path, lsValue);
                                this.moStreamWriter.WriteLine("\tInput data expression is {0}", loXMPConfigurationField.Value);
                                this.moStreamWriter.Write(this.moDebugMessage.ToString());
                                this.moDebugMessage = new StringBuilder();
                            }

                            if (this.mdUpdateTimestampDelegate != null && lnTimestampFrequency == 10)
                            {
                                // The stop request is thrown inside the per-field try block. On a
                                // field with MuteException, it is therefore handled by the catch
                                // below like any other failure.
                                if (Convert.ToBoolean(this.mdUpdateTimestampDelegate.DynamicInvoke(null)))
                                {
                                    throw new CIFLException(eALVIVIAMessageCode.NodeStoppedDuringXMPTranslate, new String[] { "XMPTranslate" });
                                }
                                lnTimestampFrequency = 1;
                            }
                            else
                            {
                                lnTimestampFrequency++;
                            }
                           
                        }
                        catch (Exception ex)
                        {
                            // A muted field gets an empty string at its path and the loop moves on
                            // to the next field. The exception details and the buffered nested
                            // trace are written to the trace file.
                            if (loXMPConfigurationField.MuteException)
                            {
                                if (loXMPConfigurationField.Path != null && loXMPConfigurationField.Path != String.Empty)
                                {
                                    this.moOutputRecord.DataProcessor.Set(loXMPConfigurationField.Path, String.Empty);
                                }

                                if (this.moStreamWriter != null)
                                {
                                    this.moStreamWriter.WriteLine("Exception Muted! Path {0} is set to String.Empty.", loXMPConfigurationField.Path);
                                    this.moStreamWriter.WriteLine("Exception message: {0}.", ex.Message);
                                    this.moStreamWriter.WriteLine("Exception stack trace: {0}", ex.StackTrace);
                                    this.moStreamWriter.WriteLine("\tInput data expression is {0}", loXMPConfigurationField.Value);
                                    this.moStreamWriter.Write(this.moDebugMessage.ToString());
                                    this.moDebugMessage = new StringBuilder();
                                }
                            }
                            else
                            {
                                // An unmuted failure ends the whole translation. The exception is
                                // wrapped with the XMP file name, the field path and the original
                                // message. The outer catch logs it and rethrows it unchanged.
                                throw new CIFLException(ex, eALVIVIAMessageCode.XMPTranslateFailedDueToException,
                                                                        new String[]{Path.GetFileName(this.msXMPFileName),
                                                                                   loXMPConfigurationField.Path,
                                                                                   ex.Message});
                            }
                        }
                    }

                    // Reached only when every field either succeeded or was muted. The trace then
                    // ends with the full rendered output message.
                    if (this.moStreamWriter != null)
                    {
                        this.moStreamWriter.WriteLine("Output message is as follows:");
                        this.moStreamWriter.WriteLine(this.moOutputRecord.DataProcessor.ToString());
                        this.moStreamWriter.WriteLine("End of output message.");
                        this.moStreamWriter.WriteLine("XMP translate completed.");
                        this.moStreamWriter.WriteLine("*****************************************************");
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failure and uses a bare throw so the CIFLException created above
                    // reaches the caller with its own stack trace.
                    if (this.moStreamWriter != null)
                    {
                        this.moStreamWriter.WriteLine(String.Format("XMP translate failed due to exception: '{0}'.", ex.Message));
                        this.moStreamWriter.WriteLine("*****************************************************");
                    }
                    throw;
                }
            }
            finally
            {
                // Closing the writer here means each Translate call gets its own trace file, and
                // later trace checks see null until the next debug translation opens a new one.
                if (this.moStreamWriter != null)
                {
                    this.moStreamWriter.Flush();
                    this.moStreamWriter.Close();
                    this.moStreamWriter = null;
                }
                // Resets the counter even after a failure, so a later parseDataExpression call
                // made from outside Translate starts its labels at 0.
                this.mnNestLevel = 0;
            }
            return this.moOutputRecord;
        }

        /// <summary>
        /// Converts one argument for an Int16, Int32, Int64, Single, Double or Boolean parameter
        /// and appends the result to taParameters. It first tries to parse the argument text
        /// directly. If that fails, it evaluates the text as a data expression and parses the
        /// result. If both fail, it adds 0 or false rather than rejecting the method. For example,
        /// 5 parses directly, while "7" in quotes fails, is evaluated to 7 and then parses.
        /// </summary>
        private void GetArgument(String tsParameterType, 
                                 String tsNumber, 
                                 Hashtable toXMPVariables, 
                                 bool tbMuteException,
                                 ArrayList taParameters)
        {
            switch (tsParameterType)
            {
                case "Int16":
                    { 
                        Int16 lnShort;
                        // Direct parsing lets a bare number like 12 be used without a lookup. Bare
                        // numbers would come back as themselves from getInputValue anyway.
                        if (!Int16.TryParse(tsNumber, out lnShort))
                        {
                            if (!Int16.TryParse(this.parseDataExpression(tsNumber, toXMPVariables, tbMuteException), out lnShort))
                            {
                                // Zero is also what an empty field value produces, so an unset
                                // input path reaches the function as 0.
                                lnShort = 0;
                            }
                        }

                        taParameters.Add(lnShort);
                        break;
                    }
                case "Int32":
                    {
                        Int32 lnInt;
                        if (!Int32.TryParse(tsNumber, out lnInt))
                        {
                            if (!Int32.TryParse(this.parseDataExpression(tsNumber, toXMPVariables, tbMuteException), out lnInt))
                            {
                                lnInt = 0;
                            }
                        }
                        taParameters.Add(lnInt);
                        break;
                    }
                case "Int64":
                    {
                        Int64 lnLong;
                        if (!Int64.TryParse(tsNumber, out lnLong))
                        {
                            if (!Int64.TryParse(this.parseDataExpression(tsNumber, toXMPVariables, tbMuteException), out lnLong))
                            {
                                lnLong = 0;
                            }
                        }
                        taParameters.Add(lnLong);
                        break;
                    }
                case "Single":
                    {
                        Single lnFloat;
                        // Single and Double parsing follow the current culture's number format, so
                        // the accepted decimal separator depends on the machine.
                        if (!Single.TryParse(tsNumber, out lnFloat))
                        {
                            if (!Single.TryParse(this.parseDataExpression(tsNumber, toXMPVariables, tbMuteException), out lnFloat))
                            {
                                lnFloat = 0;
                            }
                        }
                        taParameters.Add(lnFloat);
                        break;
                    }
                case "Double":
                    {
                        Double lnDouble;
                        if (!Double.TryParse(tsNumber, out lnDouble))
                        {
                            if (!Double.TryParse(this.parseDataExpression(tsNumber, toXMPVariables, tbMuteException), out lnDouble))
                            {
                                lnDouble = 0;
                            }
                        }
                        taParameters.Add(lnDouble);
                        break;
                    }
                case "Boolean":
                    {
                        Boolean lbBoolean;
                        // Boolean.TryParse accepts only "true" or "false" in any letter case. A
                        // value like "1" or "Y" ends up as false.
                        if (!Boolean.TryParse(tsNumber, out lbBoolean))
                        {
                            if (!Boolean.TryParse(this.parseDataExpression(tsNumber, toXMPVariables, tbMuteException), out lbBoolean))
                            {
                                lbBoolean = false;
                            }
                        }
                        taParameters.Add(lbBoolean);
                        break;
                    }
                default:
                    {
                        // The caller only passes the six type names above. This plain Exception is
                        // caught by the caller, which then treats the method as not a candidate.
                        throw new Exception();
                    }
            }
        }

        /// <summary>
        /// Evaluates one data expression and returns its string value. An expression that contains
        /// "(" and ends with ")" is a function call. The call's arguments are split at top level,
        /// each argument is evaluated recursively according to the chosen parameter's type, and the
        /// method is invoked by reflection. Any other expression is handed to getInputValue. When
        /// tbMuteException is true, any failure at this level returns an empty string, so the
        /// enclosing call continues with "" as that argument.
        /// </summary>
        public String parseDataExpression(String tsDataExpression, Hashtable toXMPVariables, bool tbMuteException)
        {
            try
            {
                // Captures the call's label before incrementing, so nested calls made while
                // evaluating the arguments get higher numbers.
                int lnCurrentNestLevel = mnNestLevel++;
                if (tsDataExpression == null || tsDataExpression == string.Empty)
                {
                    // A null or empty expression becomes the empty quoted constant, so it
                    // evaluates to an empty string instead of being looked up as a path.
                    tsDataExpression = "\"\"";
                }
                tsDataExpression = tsDataExpression.Trim();
                // Detection only needs one "(" somewhere and a final ")". Concat("a",PID.5) is a
                // call, while PID.5 and "a" in quotes are not.
                if (tsDataExpression.Contains("(") && tsDataExpression.EndsWith(")"))
                {
                    // The function name is the text before the first "(". Leading spaces were
                    // trimmed above, but spaces before the "(" remain part of the name and will
                    // not match any method.
                    String lsFunctionName = tsDataExpression.Substring(0, tsDataExpression.IndexOf("("));
                    String lsResult = null;
                    ArrayList loParameters = new ArrayList();
                    // These two names are answered from the input record directly. Anything
                    // written between their parentheses is ignored and not evaluated.
                    if (lsFunctionName == "GetRecordId")
                    {
                        lsResult = this.moInputRecord.RecordId;
                    }
                    else if (lsFunctionName == "GetBatchId")
                    {
                        lsResult = this.moInputRecord.BatchId;
                    }
                    else
                    {
                        //get the arguments.
                        MethodInfo[] aoMethodInfo = this.GetFunction(lsFunctionName);
                        // Null means no public method with this exact name exists in CFunctions or
                        // in any CCustomFunctions type that was searched.
                        if (aoMethodInfo == null)
                        {
                            throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorCanNotFindTheDesiredFunction, new String[] { lsFunctionName });
                        }
                        
                        // Takes the text between the first "(" and the final ")". For F(a,b), the
                        // start is index 2 and the length is 6 - 1 - 2 = 3, which gives "a,b".
                        String lsArguments = tsDataExpression.Substring(tsDataExpression.IndexOf("(") + 1,
                                                                        tsDataExpression.Length - tsDataExpression.IndexOf("(") - 2).Trim();


                        // Splits the argument text at top-level commas. Quoted constants are taken
                        // whole, bracketed sections are skipped over so their commas do not split,
                        // and nested calls are kept whole, including their names. Each piece is
                        // evaluated later, once a parameter type is known.
                        StringCollection loArgs = new StringCollection();
                        if (lsArguments != String.Empty)
                        {
                            loArgs.Clear();

                            // lbInsideFunction and lnOpenParanthesisCount track nested calls.
                            // lnCommaStart marks where the current piece began.
                            bool lbInsideFunction = false;
                            int lnCommaStart = 0;
                            int lnOpenParanthesisCount = 0;
                            //get the number of parameters.
                            for (int n = 0; n < lsArguments.Length; n++)
                            {
                                Char ch = lsArguments[n];
                                switch (ch)
                                {
                                    case ',':
                                        {
                                            if (!lbInsideFunction)
                                            {
                                                // Empty pieces are dropped. This happens when a
                                                // comma directly follows a quoted constant or a
                                                // nested call that was already added. For "a",b in
                                                // quotes, the constant is added at its closing
                                                // quote, the comma sees a zero-length piece, and "b"
                                                // is added after the loop.
                                                if ((n - lnCommaStart) != 0)
                                                {
                                                    String lsArg = lsArguments.Substring(lnCommaStart,
                                                                                         n - lnCommaStart);
                                                    lsArg = lsArg.Trim();
                                                    if (lsArg != string.Empty)
                                                    {
                                                        loArgs.Add(lsArg);
                                                    }
                                                }
                                                lnCommaStart = n + 1;
                                            }
                                            break;
                                        }
                                    case '"':
                                        {
                                            // A quote directly after a backslash is escaped and
                                            // does not open a constant.
                                            if (n - 1 < 0 || lsArguments[n - 1] != '\\')
                                            {
                                                int lnEndQuoteIndex = CUtil.StringIndexOfWithEscape(
                                                                                    lsArguments, 
                                                                                    "\"", 
                                                                                    @"\",
                                                                                    n + 1);
                                                // -1 means the closing quote was not found, so the
                                                // constant is unterminated.
                                                if (lnEndQuoteIndex == -1)
                                                {
                                                    throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidFormat,
                                                                    new String[] { "constant is not closed with '\"' character" });
                                                }

                                                // Inside a nested call, a quoted constant is only
                                                // skipped so its commas and parentheses are ignored.
                                                // The whole nested call is added as one piece when
                                                // its final ")" is reached.
                                                if (!lbInsideFunction)
                                                {
                                                    String lsArg = lsArguments.Substring(n, lnEndQuoteIndex - n + 1);
                                                    // Escaped quotes inside the constant become plain
                                                    // quotes. The constant keeps its surrounding quotes
                                                    // so getInputValue still treats it as a constant.
                                                    loArgs.Add(lsArg.Replace("\\\"", "\""));
                                                    lnCommaStart = lnEndQuoteIndex + 1;
                                                }
                                                n = lnEndQuoteIndex;
                                            }
                                            break;
                                        }
                                    // Skips ahead to the closing "]". Any "]" inside quotes is
                                    // ignored. A bracketed section stays part of the surrounding
                                    // piece, so in Get(PID[1,2],x) the first argument is PID[1,2].
                                    case '[':
                                        {
                                            int lnEndBracketIndex = -1;
                                            for (int m = n + 1; m < lsArguments.Length; m++)
                                            {
                                                if (lsArguments[m] == '"')
                                                {
                                                    m = CUtil.StringIndexOfWithEscape(lsArguments, "\"", @"\", m + 1);

                                                    if (m == -1)
                                                    {
                                                        throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidFormat,
                                                                    new String[] { "(\") is not closed with end (\")" });
                                                    }
                                                }
                                                else if (lsArguments[m] == ']')
                                                {
                                                    lnEndBracketIndex = m;
                                                    break;
                                                }
                                            }

                                            if (lnEndBracketIndex == -1)
                                            {
                                                throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidFormat, 
                                                                        new String[]{"bracket([) is not closed with end bracket(]) character"});
                                            }
                                            n = lnEndBracketIndex;
                                            break;
                                        }
                                    // Every "(" deepens the nesting. Only the ")" that returns the
                                    // depth from 1 to 0 ends a nested argument.
                                    case '(':
                                        {
                                            lbInsideFunction = true;
                                            ++lnOpenParanthesisCount;
                                            break;
                                        }
                                    case ')':
                                        {
                                            if (lbInsideFunction)
                                            {
                                                if (lnOpenParanthesisCount == 1)
                                                {
                                                    // The piece runs from the last split point through
                                                    // this ")", so it includes the function name. In
                                                    // F(G(x),y), the first argument is G(x).
                                                    loArgs.Add(lsArguments.Substring(lnCommaStart,
                                                                                      n - lnCommaStart + 1)
                                                                           .Trim());
                                                    lnCommaStart = n+1;
                                                    lbInsideFunction = false;
                                                }
                                                --lnOpenParanthesisCount;
                                            }
                                            else
                                            {
                                                // A ")" outside any nested call means the
                                                // parentheses are unbalanced, because the outer pair
                                                // was already removed.
                                                throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidFormat,
                                                                     new String[] { "function is not closed with ')' character" });
                                            }
                                            break;
                                        }
                                }
                            }

                            // Whatever follows the last split point is the final argument. It is
                            // trimmed later, when parseDataExpression evaluates it.
                            if (lnCommaStart < lsArguments.Length)
                            {
                                loArgs.Add(lsArguments.Substring(lnCommaStart));
                            }
                        }

                        // Tries each method with the requested name in the order reflection
                        // returns them and picks the first one whose parameters accept the pieces.
                        // When two overloads both fit, that order decides which one is used.
                        MethodInfo loMethod = null;
                        ParameterInfo[] loMethodParameters = null;
                        for (int l = 0; l < aoMethodInfo.Length; l++)
                        {
                            loParameters.Clear();
                            loMethodParameters = aoMethodInfo[l].GetParameters();
                            // A call with no arguments matches only methods that take no
                            // parameters.
                            if (loArgs.Count == 0 && loMethodParameters.Length == 0)
                            {
                                loMethod = aoMethodInfo[l];
                                break;
                            }
                            else if (loArgs.Count == 0 && loMethodParameters.Length > 0)
                            {
                                continue;
                            }

                            bool lbCandidateFunction = true;
                            int m = 0;
                            // A method is considered when it has no more parameters than there are
                            // pieces, or exactly one more if its last parameter is String[].
                            // F(a,b,c) fits F(String, String[]), with b and c collected into the
                            // array. F(a) fits F(String, String[]) too.
                            if (loMethodParameters.Length <= loArgs.Count + 1 &&
                                (loMethodParameters.Length <= loArgs.Count || 
                                 loMethodParameters[loMethodParameters.Length - 1].ParameterType.Name == "String[]"))
                            {
                                for (int n = 0; n < loMethodParameters.Length; n++)
                                {
                                    ParameterInfo loParameter = loMethodParameters[n];
                                    // An out parameter throws immediately instead of moving on to
                                    // the next overload.
                                    if (loParameter.IsOut)
                                    {
                                        throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidFunctionArgument, 
                                                                            new String[] { lsFunctionName, 
                                                                                           loParameter.Name});
                                    }
                                    Type loParameterType = loParameter.ParameterType;
                                    switch (loParameterType.Name)
                                    {
                                        // Takes every remaining piece, evaluates each one and
                                        // passes them as a single array. After this, no pieces are
                                        // left for later parameters.
                                        case "String[]":
                                            {
                                                ArrayList loArgumentList = new ArrayList();
                                                for (int k = m; k < loArgs.Count; k++)
                                                {
                                                    loArgumentList.Add(this.parseDataExpression(loArgs[k],
                                                                                                toXMPVariables,
                                                                                                tbMuteException));
                                                }
                                                loParameters.Add((String[])loArgumentList.ToArray(typeof(String)));
                                                m = loArgs.Count;
                                                break;
                                            }
                                        // A String parameter receives the evaluated piece. An
                                        // exception here is not turned into a rejection. It
                                        // escapes the whole expression unless it is muted at this
                                        // level.
                                        case "String":
                                            {
                                                loParameters.Add(this.parseDataExpression(loArgs[m], 
                                                                                          toXMPVariables, 
                                                                                          tbMuteException));
                                                m++;
                                                break;
                                            }
                                        case "Int16":
                                        case "Int32":
                                        case "Int64":
                                        case "Single":
                                        case "Double":
                                        case "Boolean":
                                            {
                                                // Only a failure inside GetArgument rejects the
                                                // overload. Unparsable values still become 0 or
                                                // false, so they do not reject it.
                                                try
                                                {
                                                    String lsNumber = loArgs[m];
                                                    this.GetArgument(loParameterType.Name,
                                                                     lsNumber, 
                                                                     toXMPVariables, 
                                                                     tbMuteException, 
                                                                     loParameters);
                                                    m++;
                                                }
                                                catch (Exception)
                                                {
                                                    lbCandidateFunction = false;
                                                }
                                                break;
                                            }
                                        // The piece is evaluated first, so it has to produce the
                                        // text Input or Output. A quoted "Input" works, while bare
                                        // Input is read as a data path, except in simulation mode.
                                        case "IDataProcessor":
                                            {
                                                String lsNumber = this.parseDataExpression(loArgs[m],
                                                                                        toXMPVariables,
                                                                                        tbMuteException);
                                                if (lsNumber == "Input")
                                                {
                                                    loParameters.Add(this.moInputRecord.DataProcessor);
                                                }
                                                else if (lsNumber == "Output")
                                                {
                                                    loParameters.Add(this.moOutputRecord.DataProcessor);
                                                }
                                                else
                                                {
                                                    throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidDataProcessor, new String[] { lsNumber });
                                                }
                                                m++;
                                                break;
                                            }
                                        case "CRecord":
                                            {
                                                String lsNumber = this.parseDataExpression(loArgs[m],
                                                                                        toXMPVariables,
                                                                                        tbMuteException);
                                                if (lsNumber == "Input")
                                                {
                                                    loParameters.Add(this.moInputRecord);
                                                }
                                                else if (lsNumber == "Output")
                                                {
                                                    loParameters.Add(this.moOutputRecord);
                                                }
                                                else
                                                {
                                                    throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidRecord, new String[] { lsNumber });
                                                }
                                                m++;
                                                break;
                                            }
                                        // Passes the first character of the evaluated piece, or
                                        // '\0' when the result is null or empty.
                                        case "Char":
                                            {
                                                String lsNumber = this.parseDataExpression(loArgs[m],
                                                                                           toXMPVariables,
                                                                                           tbMuteException);
                                                if (lsNumber == null || lsNumber.Length < 1)
                                                {
                                                    loParameters.Add('\0');
                                                }
                                                else
                                                {
                                                    loParameters.Add(lsNumber[0]);
                                                }
                                                m++;
                                                break;
                                            }
                                        default:
                                            {
                                                //unexpected argument type.
                                                lbCandidateFunction = false;
                                                break;
                                            }
                                    }

                                    // Once every piece is used, the remaining parameters are left
                                    // unfilled. The arity check above allows this only for a
                                    // trailing String[], which is filled below.
                                    if (m == loArgs.Count)
                                    {
                                        break;
                                    }
                                }

                                // Leftover pieces mean the method has too few parameters, for
                                // example F(a,b) against F(String).
                                if (m < loArgs.Count)
                                {
                                    lbCandidateFunction = false;
                                }

                                // The first overload that passes is used, and no later overload is
                                // examined.
                                if (lbCandidateFunction)
                                {
                                    loMethod = aoMethodInfo[l];
                                    break;
                                }
                            }
                        }

                        // When every argument went to earlier parameters, the trailing String[]
                        // gets an empty array so the parameter count matches. F(a) on F(x,
                        // String[]) is invoked as (a, new String[0]). This reads the parameters of
                        // the last method examined, which is the chosen one, so it is skipped when
                        // no match was found.
                        if (loMethod != null && loMethodParameters.Length > 0 &&
                            loMethodParameters[loMethodParameters.Length - 1].ParameterType.Name == "String[]")
                        {
                            Object loTemp = loParameters[loParameters.Count - 1];
                            if (!(loTemp is String[]))
                            {
                                loParameters.Add(new String[0]);
                            }
                        }

                        // Raised when methods with this name exist but none accepts the given
                        // arguments.
                        if (loMethod == null)
                        {
                            throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorCannotFindFunction, new String[] { lsFunctionName });
                        }

                        try
                        {
                            Object loFunction = null;
                            // Static methods are invoked with a null target. Instance methods run
                            // on either the shared CFunctions object or the lazily created custom
                            // object.
                            if (!loMethod.IsStatic)
                            {
                                if (loMethod.ReflectedType.Name == "CCustomFunctions")
                                {
                                    if (this.moCustomFunctions == null)
                                    {
                                        Type loType = loMethod.ReflectedType;
                                        //Init instance with the parameter(nodepath).
                                        ConstructorInfo loInit = loType.GetConstructor(
                                                                            new Type[] { typeof(String) });
                                        if (loInit == null)
                                        {
                                            throw new CIFLException(eALVIVIAMessageCode.CCustomFunctionCannotBeInstantiated);
                                        }
                                        // The custom object is created once per translator with
                                        // the node path and then reused across all later
                                        // translations.
                                        this.moCustomFunctions = loInit.Invoke(new Object[] { this.msNodePath });
                                    }
                                    loFunction = this.moCustomFunctions;
                                }
                                else
                                {
                                    loFunction = this.moFunctions;
                                }
                            }
                            try
                            {
                                if (loParameters.Count == 0)
                                {
                                    // The result is cast to String. A method with a non-string
                                    // return type fails here with an InvalidCastException.
                                    lsResult = (String)loMethod.Invoke(loFunction, null);
                                }
                                else
                                {
                                    lsResult = (String)loMethod.Invoke(loFunction, loParameters.ToArray());
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Reflection wraps a function's own exception in
                            // TargetInvocationException. Throwing the inner exception puts the
                            // function's message in the trace and in the wrapping CIFLException.
                            if (ex.InnerException != null)
                            {
                                throw ex.InnerException;
                            }
                            else
                            {
                                throw;
                            }
                        }



                    }

                    // Writes a per-call trace line to the buffer. Array arguments are flattened
                    // into the comma list, so parameters ("a", ["b","c"]) appear as a,b,c, and an
                    // empty array adds nothing.
                    if (this.moStreamWriter != null)
                    {
                        String lsPrefix = String.Format("\t\tNesting Level {0}:", 
                                                        lnCurrentNestLevel);

                        if (loParameters.Count == 0)
                        {
                            this.moDebugMessage.AppendLine(String.Format("{0}Function '{1}' is called with 0 arguments.", 
                                                                         lsPrefix, 
                                                                         lsFunctionName));
                        }
                        else
                        {
                            String lsArgs = string.Empty;
                            for (int m = 0; m < loParameters.Count; m++)
                            {
                                if (loParameters[m] == null || 
                                    loParameters[m].GetType().Name != "String[]")
                                {
                                    if (lsArgs != string.Empty)
                                    {
                                        lsArgs += ",";
                                    }
                                    lsArgs += loParameters[m] == null ? "NULL VALUE" : loParameters[m].ToString();
                                }
                                else
                                {
                                    String[] strings = loParameters[m] as String[];
                                    if (strings.Length > 0)
                                    {
                                        if (lsArgs != string.Empty)
                                        {
                                            lsArgs += ",";
                                        }
                                        for (int m1 = 0; m1 < strings.Length; m1++)
                                        {
                                            if (m1 > 0)
                                            {
                                                lsArgs += ",";
                                            }
                                            lsArgs += strings[m1];
                                        }
                                    }
                                }
                            }
                            this.moDebugMessage.AppendLine(String.Format("{0}Function {1} is called with the following arguments: {2}.",
                                                                         lsPrefix,
                                                                         lsFunctionName,
                                                                         lsArgs));
                        }
                        this.moDebugMessage.AppendLine(String.Format("{0}Result is {1}.",
                                                                     lsPrefix,
                                                                     (lsResult == null ? "NULL" : lsResult)));
                    }

                    return lsResult;
                }
                else
                {
                    // Constants, variables, numbers and data paths are all resolved by
                    // getInputValue against the current input record.
                    String input = getInputValue(tsDataExpression, toXMPVariables);
                    if (this.moStreamWriter != null)
                    {
                        String lsPrefix = String.Format("\t\tNesting Level {0}:", lnCurrentNestLevel);

                        this.moDebugMessage.AppendLine(String.Format("{0}Expression {1} is a data path or constant.",
                                                                     lsPrefix, tsDataExpression));
                        this.moDebugMessage.AppendLine(String.Format("{0}Result is {1}.",
                                                                     lsPrefix,
                                                                     (input == null ? "NULL" : input)));
                    }

                    return input;
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded in the buffer so the field's trace shows it, and the
                // expression evaluates to an empty string. Unmuted failures propagate upward until
                // a muted level or the field loop catches them.
                if (tbMuteException)
                {
                    this.moDebugMessage.AppendLine(String.Format("Exception was caught for the above XMP expression.  Exception message is: {0}.",
                                                                  ex.Message));
                    this.moDebugMessage.AppendLine(String.Format("Exception stacktrace is: {0}.", ex.StackTrace));
                    return string.Empty;
                }
                else
                {
                    throw ex;
                }
            }
        }
       
        
        /// <summary>
        /// Resolves a non-call expression. The checks run in this order: quoted constant,
        /// simulation literal, the keyword null, a whole $variable$, embedded $variables$, numeric
        /// text, and finally a data path read from the input record.
        /// </summary>
        private String getInputValue(String tsInputData, Hashtable toXMPVariables)
        {
            if (tsInputData.StartsWith("\"") && tsInputData.EndsWith("\""))
            {
                // Strips the outer quotes and unescapes inner quotes. So "x" in quotes becomes x,
                // and an empty pair of quotes becomes an empty string.
                return tsInputData.Substring(1, tsInputData.Length - 2).Replace("\\\"", "\"");
            }
            else if (this.inSimulationMode)
            {
                // In simulation, every unquoted expression, including the keyword null, variables
                // and paths, comes back as its own text.
                return tsInputData;
            }
            else if (tsInputData == "null")
            {
                return null;
            }
            else
            {
                String lsVarName = String.Empty;

                // The whole expression is one variable, so its value is returned directly. For
                // $a$b$, the name is taken between the first and last $, which gives a$b. A
                // missing or null entry throws XMPTranslatorInvalidXMPVariable. The value is cast
                // to String, so it must already be a string.
                if (tsInputData.Trim().StartsWith("$") && tsInputData.Trim().EndsWith("$"))
                {
                    lsVarName = tsInputData.Substring(tsInputData.IndexOf("$") + 1,
                                                      tsInputData.LastIndexOf("$") - tsInputData.IndexOf("$") - 1);

                    if (toXMPVariables == null || toXMPVariables[lsVarName] == null)
                    {
                        throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidXMPVariable, 
                                                new String[] { lsVarName });
                    }

                    return (String)toXMPVariables[lsVarName];
                }

                //Replace each embedded $variable$ to build the full string, e.g. MSH^$test$|$var1$^2.5
                int lnStartIndex = 0;
                int lnEndIndex = 0;
                // Each pass replaces every occurrence of the first variable found, using
                // Convert.ToString for its value. With test=A and var1=B, MSH^$test$|$var1$^2.5
                // becomes MSH^A|B^2.5. A lone $ with no closing $ makes the Substring call throw.
                while (tsInputData.Contains("$"))
                {
                    lnStartIndex = tsInputData.IndexOf("$");
                    lnEndIndex = tsInputData.IndexOf("$", lnStartIndex + 1);

                    lsVarName = tsInputData.Substring(lnStartIndex + 1, lnEndIndex - (lnStartIndex+1));

                    if (toXMPVariables == null || toXMPVariables[lsVarName] == null)
                    {
                        throw new CIFLException(eALVIVIAMessageCode.XMPTranslatorInvalidXMPVariable, 
                                                new String[] { lsVarName });
                    }

                    tsInputData = tsInputData.Replace("$" + lsVarName + "$", 
                                                      Convert.ToString(toXMPVariables[lsVarName]));
                }

                Double lnOut;
                // Numeric text is returned as it is and never looked up. For example, 2.5, or 42
                // after variable substitution.
                if (Double.TryParse(tsInputData, out lnOut))
                {
                    return tsInputData;
                }
                else
                {
                    if (this.moInputRecord.DataProcessor is CDelimitedProcessor ||
                        this.moInputRecord.DataProcessor is CFixedLengthProcessor)
                    {
                        // For delimited and fixed-length input, the first two characters are
                        // dropped before the lookup. A path written as X.12 is looked up as 12.
                        // Paths of two characters or fewer are used unchanged.
                        if (tsInputData.Length > 2)
                        {
                            tsInputData = tsInputData.Substring(2);
                        }
                    }

                    // HL7 values are unescaped with the input's encoding characters. This mirrors
                    // the Escape applied to HL7 output in Translate.
                    if (this.moInputRecord.DataProcessor is CHL7Processor)
                        return CHL7Processor.UnEscape(this.moInputRecord.DataProcessor.EncodingCharacters, 
                                                            this.moInputRecord.DataProcessor.Get(tsInputData));
                    else if (this.moInputRecord.DataProcessor is CFixedLengthProcessor)
                    {
                        // Fixed-length values are trimmed of padding. A null value stays null.
                        string lsValue = this.moInputRecord.DataProcessor.Get(tsInputData);

                        if (lsValue == null)
                        {
                            return null;
                        }
                        else
                        {
                            return lsValue.Trim();
                        }
                    }
                    else
                    {
                        return this.moInputRecord.DataProcessor.Get(tsInputData);

                    }

                }
            }
        }

        /// <summary>
        /// CFunctions is searched first, so a custom method with the same name as a built-in one is
        /// never reached. Custom helpers are found only in types named CCustomFunctions in this
        /// assembly whose namespace starts with BELNEREN., and the first such type holding the name
        /// wins.
        /// </summary>
        private MethodInfo[] GetFunction(String tsFunctionName)
        {
            Type loType = typeof(CFunctions);
            MethodInfo[] loMethodList = GetFunctionHelper(loType, tsFunctionName);
            if (loMethodList == null)
            {
                // Scans the types of the assembly that contains this class's runtime type. The
                // scan runs on every lookup that CFunctions does not satisfy.
                Type[] loAllTypes = (System.Reflection.Assembly.GetAssembly(this.GetType())).GetTypes();
                for (int n = 0; n < loAllTypes.Length; n++)
                {
                    String lsNameSpace = loAllTypes[n].Namespace;
                    String lsName = loAllTypes[n].Name;
                    if (lsNameSpace != null &&
                        lsName != null &&
                        lsNameSpace.StartsWith("BELNEREN.") &&
                        lsName == "CCustomFunctions")
                    {
                        loMethodList = GetFunctionHelper(loAllTypes[n], tsFunctionName);
                        if (loMethodList != null)
                        {
                            break;
                        }
                    }
                }
            }

            // Null when no type in the search defines a public method with this name.
            return loMethodList;
        }


        /// <summary>
        /// Collects the public methods of the type, static or instance and including inherited
        /// ones, whose name matches exactly, with case counting. Returning null instead of an empty
        /// array lets GetFunction tell "none here" apart and continue searching.
        /// </summary>
        private MethodInfo[] GetFunctionHelper(Type toFunctionClass, String tsFunctionName)
        {
            MethodInfo[] allMethodInfos = toFunctionClass.GetMethods();
            ArrayList loMethodList = new ArrayList();
            for (int k = 0; k < allMethodInfos.Length; k++)
            {
                if (allMethodInfos[k].Name == tsFunctionName)
                {
                    loMethodList.Add(allMethodInfos[k]);
                }
            }

            if (loMethodList.Count == 0)
            {
                return null;
            }
            return (MethodInfo[])loMethodList.ToArray(typeof(MethodInfo));
        }
    }
}
