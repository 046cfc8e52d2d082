using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Web;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// This data processor is used for data processing for external system with database inbound/outbound queues.
    /// </summary>
    public class CDatabaseProcessor : IDataProcessor
    {
        private const string msWHERE_CLAUSE = "WhereClause";

        /// <summary>
        /// Used only for its length when stripping the "Key." prefix.
        /// </summary>
        private const string msKEY_DATA_PATH = "Key";

        private string msEncodingCharacters;
        private IDictionary<string, string> maFields;

        private enum DataPathType
        {
            Column,
            Key,
            WhereClause,
            StoredProcedure
        }

        /// <summary>
        /// CDatabaseProcessor Append method is not supported. 
        /// As a matter of fact, there is no need to call the Append method due to the fact that the data processor does not support any user-defined mapping other then the internal format.
        /// </summary>
        /// <param name="tsDataValue"> Data value to be appended </param>
        /// <exception cref="CIFLException">MethodNotSupported</exception>
        public void Append(string tsDataValue)
        {
            throw new CIFLException(eALVIVIAMessageCode.MethodNotSupported, "CDatabaseProcessor:Append");
        }

        /// <summary>
        /// Removes all the values in a message container.
        /// </summary>
        public void Clear()
        {
            this.maFields.Clear();
        }

        /// <summary>
        /// Returns a copy of the current CDatabaseProcessor object.
        /// </summary>
        /// <returns>
        /// A copy of the CDatabaseProcessor object.
        /// </returns>
        public IDataProcessor DeepCopy()
        {
            // Without encoding characters the copy is a fresh, empty processor. Fields added
            // through Insert or Set are not carried over in that case.
            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                return new CDatabaseProcessor();
            }
            else
            {
                // The fields are copied one by one: only a Select message parses back from ToString,
                // and even that form keeps only the column paths.
                CDatabaseProcessor loCopy = new CDatabaseProcessor(msEncodingCharacters);
                foreach (KeyValuePair<string, string> loItem in maFields)
                {
                    loCopy.Set(loItem.Key, loItem.Value);
                }
                return loCopy;
            }
        }

        /// <summary>
        /// Set the statement of database operation in the format like "Select" or "Update,tableName"
        /// </summary>
        /// <exception cref="EncodingCharactersCanNotBeNull">Encoding characters cannot be null!</exception>
        /// <exception cref="CIFLException">UnrecognizedEncodingCharacters</exception>
        public string EncodingCharacters
        {
            get
            {
                return this.msEncodingCharacters;
            }
            set
            {
                // The emptiness check uses the trimmed value, but the setter stores the value as
                // given. Only the one-argument constructor trims before storing.
                if (value != null && value.Trim() != "")
                {
                    // The encoding can be set only once per instance. Clear does not reset it, so
                    // a new operation type needs a new processor.
                    if (this.msEncodingCharacters != null && this.msEncodingCharacters != "")
                    {
                        throw new CIFLException(eALVIVIAMessageCode.SetEncodingCharOnceOnly);
                    }
                    else
                    {
                        // Only the text before the first comma is validated, and the comparison is
                        // case-sensitive. Anything after the comma is stored unchecked.
                        switch (value.Split(',')[0])
                        {
                            case "Select":
                            case "Update":
                            case "Insert":
                            case "InsertUpdate":
                            case "UpdateInsert":
                            case "Delete":
                            case "StoredProcedure":
                                this.msEncodingCharacters = value;
                                return;
                            default:
                                throw new CIFLException(eALVIVIAMessageCode.UnrecognizedEncodingCharacters, value);
                        }
                    }
                }
                else
                {
                    throw new CIFLException(eALVIVIAMessageCode.EncodingCharactersCanNotBeNull);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified tsDataPath exists in the current data processing object.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string that is used for database data search.</param>
        /// <returns>
        ///   <c>true</c> if the specified tsDataPath exists; otherwise, <c>false</c>.
        /// </returns>
        public bool Exists(string tsDataPath)
        {
            return maFields.ContainsKey(tsDataPath);
        }

        /// <summary>
        /// Gets the value of the specified datapath.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string that indicates which data value is retrieved. </param>
        /// <returns>
        /// The value of the specified datapath.
        /// </returns>
        public string Get(string tsDataPath)
        {
            // A missing path throws KeyNotFoundException. Call Exists first when the path may be
            // absent.
            return maFields[tsDataPath];
        }
        #region Get
        /// <summary>
        /// CDatabaseProcessor Get method overload with two parameters is not supported. 
        /// As a matter of fact, there is no need to call the Get method overload with two parameters due to the fact that the data processor does not support any user-defined Get for a range of data.
        /// </summary>
        /// <param name="tsFromPath"> Start point of data to be retrieved </param>
        /// <param name="tsToPath"> End point of data to be retrieved </param>
        /// <returns> N/A </returns>
        /// <exception cref="CIFLException">MethodNotSupported</exception>
        public string Get(string tsFromPath, string tsToPath)
        {
            throw new CIFLException(eALVIVIAMessageCode.MethodNotSupported, "CDatabaseProcessor:Get(string tsFromPath, string tsToPath)");
        }
        #endregion Get
        /// <summary>
        /// Inserts the specified data value to the specified message container.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string that is going to insert a new value.</param>
        /// <param name="tsDataValue">String value of data.</param>
        public void Insert(string tsDataPath, string tsDataValue)
        {
            // Unlike Set, Insert throws ArgumentException when the path already exists.
            this.maFields.Add(tsDataPath, tsDataValue);
        }
        #region Parse
        /// <summary>
        /// Parses the specified query message that is in the format of an xml fragment.
        /// </summary>
        /// <param name="tsMessage">The message string that is going to parse. Each element other than "Record" is taken as a data path with its text as the value.</param>
        /// <exception cref="CIFLException">ParseMessageIsRequired;CDataProcessorInputEncodingCharacterMustEqualSelect</exception>
        /// <exception cref="RequiresEncodingCharacters">This process requires setting encoding characters.</exception>
        public void Parse(string tsMessage)
        {
            if (tsMessage == null || tsMessage.Trim() == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.ParseMessageIsRequired);
            }

            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }
            else
            {
                // Only the exact string "Select" is accepted here. The setter also accepts
                // "Select,xxx", but such a processor cannot Parse.
                if (msEncodingCharacters != "Select")
                {
                    throw new CIFLException(eALVIVIAMessageCode.CDataProcessorInputEncodingCharacterMustEqualSelect);
                }

            }
            // Parse replaces the content rather than merging it: existing fields are removed
            // before reading.
            this.Clear();
            XmlReaderSettings loSettings = new XmlReaderSettings();
            loSettings.ConformanceLevel = ConformanceLevel.Fragment;
            XmlReader loReader = XmlReader.Create(new StringReader(tsMessage), loSettings);
            while (loReader.Read())
            {
                switch (loReader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (loReader.Name)
                        {
                            // The Record wrapper is skipped so that the Select form produced by
                            // ToString can be parsed back into fields.
                            case "Record":
                                //record is ignored
                                break;
                            default:
                                string lsElementName = loReader.Name;
                                // ReadString returns the element's text and moves the reader past
                                // it. A nested child element ends the text early.
                                string lsValue = loReader.ReadString();
                                // Add throws ArgumentException when the same element name appears
                                // twice in one message.
                                this.maFields.Add(lsElementName, lsValue);
                                break;
                        }
                        break;
                }
            }
        }
        #endregion Parse
        /// <summary>
        /// Removes the specified data path.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string.</param>
        /// <remarks>
        /// This method does nothing if the tsDataPath doesn't exist.
        /// </remarks>
        public void Remove(string tsDataPath)
        {
            // Removing a missing path is a no-op.
            this.maFields.Remove(tsDataPath);
        }

        /// <summary>
        /// Sets the specified value to the message container identified by the data path.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string that is going to set a new value.</param>
        /// <param name="tsDataValue">String value of data.</param>
        public void Set(string tsDataPath, string tsDataValue)
        {
            // Set adds a new path or overwrites an existing value, and it never throws for
            // duplicates.
            this.maFields[tsDataPath] = tsDataValue;
        }
        #region GetDataPathType
        /// <summary>
        /// Gets the type of the data path.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string.</param>
        /// <returns>
        /// The type of  data path.
        /// </returns>
        private CDatabaseProcessor.DataPathType GetDataPathType(string tsDataPath)
        {
            // The match is exact and case-sensitive, so "whereclause" is treated as an ordinary
            // column.
            if (tsDataPath == msWHERE_CLAUSE)
            {
                return CDatabaseProcessor.DataPathType.WhereClause;
            }
            else if (tsDataPath.StartsWith("Key."))
            {
                return CDatabaseProcessor.DataPathType.Key;
            }
            else if (tsDataPath.Split('.').Length == 3 || tsDataPath.Split('.').Length == 4)
            {
                //Data.Column1.N.200
                return CDatabaseProcessor.DataPathType.StoredProcedure;
            }
            else
            {
                return CDatabaseProcessor.DataPathType.Column;
            }
        }
        #endregion GetDataPathType
        #region trimKeyDataPath
        /// <summary>
        /// Trims the key data path.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string.</param>
        /// <returns>
        /// value without "Key."
        /// </returns>
        private string trimKeyDataPath(string tsDataPath)
        {
            // Skips "Key" plus the dot. For example, "Key.OrderId" becomes "OrderId". Callers only
            // pass paths already classified as Key, so the prefix is always present.
            return tsDataPath.Substring(msKEY_DATA_PATH.Length + 1);
        }
        #endregion trimKeyDataPath

        /// <summary>
        /// Converts message elements into a message container in an xml format.(when multiple statements are required,the order of the produced statements will follow "Delete-Insert-Update";
        /// if a specific order is required, please use the "Clear" method to clear the database processor and set a new order each time.
        /// </summary>
        /// <returns>Returns a string representing the message in an xml format.</returns>
        public override string ToString()
        {
            StringBuilder loMessage = new StringBuilder();
            // EncodingCharacters must be set before calling ToString. If it is null, Split fails
            // here.
            switch (EncodingCharacters.Split(',')[0])
            {
                #region Select
                case "Select":
                    loMessage.Append("<Record>");
                    foreach (KeyValuePair<string, string> item in maFields)
                    {
                        // Only Column paths are written for Select. Key, WhereClause and stored
                        // procedure entries are silently left out of the output.
                        if (GetDataPathType(item.Key) == DataPathType.Column)
                        {
                            // The key is written unescaped as the element name. Only the value is
                            // HTML-encoded, so the Record stays well-formed for values containing
                            // characters like '<' or '&'.
                            loMessage.Append(string.Format("<{0}>{1}</{0}>", item.Key, HttpUtility.HtmlEncode(item.Value)));
                        }
                    }
                    loMessage.Append("</Record>");
                    break;
                #endregion Select
                #region Update
                case "Update":
                    loMessage.Append(buildUpdateCommand());
                    break;
                #endregion Update
                #region Insert
                case "Insert":
                    loMessage.Append(buildInsertCommand());
                    break;
                #endregion Insert
                #region InsertUpdate
                // Both statements are concatenated as sibling Text elements with no common root,
                // so the result is an XML fragment. The element order gives the order of the
                // statements.
                case "InsertUpdate":
                    loMessage.Append(buildInsertCommand());
                    loMessage.Append(buildUpdateCommand());
                    break;
                #endregion InsertUpdate
                #region UpdateInsert
                case "UpdateInsert":
                    loMessage.Append(buildUpdateCommand());
                    loMessage.Append(buildInsertCommand());
                    break;
                #endregion UpdateInsert
                #region Delete
                case "Delete":
                    loMessage.Append(buildDeleteCommand());
                    break;
                #endregion Delete
                #region StoredProcedure
                case "StoredProcedure":
                    loMessage.Append(buildStoreprocedureCommand());
                    break;
                #endregion StoredProcedure
                default:
                    throw new CIFLException(eALVIVIAMessageCode.UnrecognizedEncodingCharacters, EncodingCharacters);
            }

            return loMessage.ToString();
        }
        #region buildUpdateCommand
        /// <summary>
        /// Builds the update command.
        /// </summary>
        /// <returns>
        /// update command text.
        /// </returns>
        private StringBuilder buildUpdateCommand()
        {
            StringBuilder loMessage = new StringBuilder();
            StringBuilder loDataValue = new StringBuilder();
            StringBuilder loWhereClause = new StringBuilder();
            foreach (KeyValuePair<string, string> item in maFields)
            {
                if (GetDataPathType(item.Key) == DataPathType.Column)
                {
                    loDataValue.Append(string.Format("{0}={1},", item.Key, HttpUtility.HtmlEncode(item.Value)));
                }
            }
            if (loDataValue.Length > 0)
            {
                // This drops the trailing comma. For example, "A=1,B=2," becomes "A=1,B=2".
                loDataValue.Remove(loDataValue.Length - 1, 1);
            }
            // A "WhereClause" entry replaces the condition built from Key entries, and all Key
            // entries are then ignored. Without either, no Where text is appended at all.
            if (!maFields.ContainsKey(msWHERE_CLAUSE))
            {
                foreach (KeyValuePair<string, string> item in maFields)
                {
                    if (GetDataPathType(item.Key) == DataPathType.Key)
                    {
                        loWhereClause.Append(string.Format("{0}={1} and ", trimKeyDataPath(item.Key), HttpUtility.HtmlEncode(item.Value)));
                    }
                }
                if (loWhereClause.Length > 0)
                {
                    // This drops the trailing " and " (five characters). For example, "Id=5 and
                    // Type=2 and " becomes "Id=5 and Type=2", then "Where Id=5 and Type=2".
                    loWhereClause.Remove(loWhereClause.Length - 5, 5);
                    loWhereClause.Insert(0, "Where ");
                }
            }
            else
            {
                // The raw WhereClause value is HTML-encoded like any other value. For example,
                // "a<b" is written as "a&lt;b" inside the Text element.
                loWhereClause = new StringBuilder("Where " + HttpUtility.HtmlEncode(maFields[msWHERE_CLAUSE]));
            }
            loMessage.Append("<Text>");
            // The encoding characters need a second comma-separated part holding the table name,
            // as in "Update,Orders". With "Update" alone, index 1 does not exist and Split(',')[1]
            // throws.
            loMessage.Append("Update " + EncodingCharacters.Split(',')[1] + " Set ");
            loMessage.Append(loDataValue);
            if (loWhereClause.Length > 0)
            {
                loMessage.Append(" " + loWhereClause);
            }
            loMessage.Append("</Text>");
            return loMessage;
        }
        #endregion buildUpdateCommand
        #region buildInsertCommand
        /// <summary>
        /// Builds the insert command.
        /// </summary>
        /// <returns>
        /// Insert command text
        /// </returns>
        private StringBuilder buildInsertCommand()
        {
            StringBuilder loMessage = new StringBuilder();
            StringBuilder loColumnName = new StringBuilder();
            StringBuilder loDataValue = new StringBuilder();
            foreach (KeyValuePair<string, string> item in maFields)
            {
                if (GetDataPathType(item.Key) == DataPathType.Column)
                {
                    // Column names and values are appended in the same pass, so the nth name
                    // always pairs with the nth value.
                    loColumnName.Append(string.Format("{0},", item.Key));
                    loDataValue.Append(string.Format("{0},", HttpUtility.HtmlEncode(item.Value)));
                }
            }
            if (loColumnName.Length > 0)
            {
                loColumnName.Remove(loColumnName.Length - 1, 1);
            }
            if (loDataValue.Length > 0)
            {
                loDataValue.Remove(loDataValue.Length - 1, 1);
            }

            loMessage.Append("<Text>");
            loMessage.Append("Insert into " + EncodingCharacters.Split(',')[1] + " (");
            loMessage.Append(loColumnName);
            loMessage.Append(") Values (");
            loMessage.Append(loDataValue);
            loMessage.Append(")");
            loMessage.Append("</Text>");
            return loMessage;
        }
        #endregion buildInsertCommand
        #region buildDeleteCommand
        /// <summary>
        /// Builds the delete command.
        /// </summary>
        /// <returns>
        /// Delete command text
        /// </returns>
        private StringBuilder buildDeleteCommand()
        {
            StringBuilder loMessage = new StringBuilder();
            StringBuilder loWhereClause = new StringBuilder();
            if (!maFields.ContainsKey(msWHERE_CLAUSE))
            {
                foreach (KeyValuePair<string, string> item in maFields)
                {
                    if (GetDataPathType(item.Key) == DataPathType.Key)
                    {
                        loWhereClause.Append(string.Format("{0}={1} and ", trimKeyDataPath(item.Key), HttpUtility.HtmlEncode(item.Value)));
                    }
                }
                if (loWhereClause.Length > 0)
                {
                    loWhereClause.Remove(loWhereClause.Length - 5, 5);
                    loWhereClause.Insert(0, "Where ");
                }
            }
            else
            {
                loWhereClause = new StringBuilder("Where " + HttpUtility.HtmlEncode(maFields[msWHERE_CLAUSE]));
            }

            loMessage.Append("<Text>");
            // The trailing space is emitted even when there is no Where clause. For example, a
            // Delete with no keys yields "Delete from Orders ".
            loMessage.Append("Delete from " + EncodingCharacters.Split(',')[1] + " ");
            loMessage.Append(loWhereClause);
            loMessage.Append("</Text>");
            return loMessage;
        }
        #endregion buildDeleteCommand
        #region buildStoreprocedureCommand
        /// <summary>
        /// Builds the storedprocedure command.
        /// </summary>
        /// <returns>
        /// Storedprocedure command text
        /// </returns>
        private StringBuilder buildStoreprocedureCommand()
        {
            StringBuilder loMessage = new StringBuilder();
            StringBuilder loParameterList = new StringBuilder();

            foreach (KeyValuePair<string, string> item in maFields)
            {
                if (GetDataPathType(item.Key) == DataPathType.StoredProcedure)
                {
                    string[] parameters = item.Key.Split('.');
                    // The key parts map by position. For example, "Data.Column1.N.200" gives
                    // name='Data' dbtype='Column1' direction='N' size='200'. With three parts the
                    // size attribute is an empty string, leaving a space before '>'.
                    loParameterList.Append(string.Format("<Parameter name='{0}' dbtype='{1}' direction='{2}' {3}>{4}</Parameter>"
                        , parameters[0]
                        , parameters[1]
                        , parameters[2]
                        , parameters.Length == 4 ? string.Format("size='{0}'", parameters[3]) : ""
                        , HttpUtility.HtmlEncode(item.Value)));
                }
            }

            // The procedure name is the second comma-separated part of the encoding characters, as
            // in "StoredProcedure,MyProc".
            loMessage.Append(string.Format("<StoredProcedure name='{0}'>", EncodingCharacters.Split(',')[1]));
            loMessage.Append(loParameterList);
            loMessage.Append(string.Format("</StoredProcedure>"));
            return loMessage;
        }
        #endregion buildStoreprocedureCommand
        /// <summary>
        /// Initializes a new instance of the <see cref="CDatabaseProcessor"/> class.
        /// </summary>
        public CDatabaseProcessor()
        {
            // SortedList keeps the fields ordered by key, not by insertion order. Every builder
            // iterates this collection, so the column order in Insert and Update text and the
            // Select elements always follows the sorted keys.
            this.maFields = new SortedList<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CDatabaseProcessor"/> class.
        /// </summary>
        /// <param name="tsEncodingCharacters">The string that is used to set encoding characters.</param>
        public CDatabaseProcessor(string tsEncodingCharacters)
            : this()
        {
            // Surrounding spaces are removed before the value reaches the setter, so the stored
            // text has none.
            this.EncodingCharacters = tsEncodingCharacters.Trim();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CDatabaseProcessor"/> class.
        /// </summary>
        /// <param name="tsEncodingCharacters">The string that is used to set encoding characters.</param>
        /// <exception cref="EncodingCharactersCanNotBeNull">The specified parameter tsEncodingCharacters is null or a empty string.</exception>
        /// <exception cref="CIFLException">UnrecognizedEncodingCharacters</exception>
        /// <param name="tsMessage">The tsMessage represents the content that to be set into its data fields, 
        /// given as an xml fragment that is parsed by the Parse method.</param>
        /// <exception cref="ParseMessageIsRequired">The specified parameter tsMessage is null or a empty string.</exception>
        /// <remarks>
        ///  The constructor initializes the CDatabaseProcessor instance and sets the message container.
        /// </remarks>
        public CDatabaseProcessor(string tsEncodingCharacters, string tsMessage)
            : this(tsEncodingCharacters)
        {
            // The encoding is set by the chained constructor before Parse runs, so Parse's
            // encoding checks see it. Only "Select" succeeds here.
            this.Parse(tsMessage);
        }

        /// <summary>
        /// Gets the type of DataProcessor
        /// </summary>
        public eDataProcessorType DataProcessorType
        {
            get
            {
                // eDataProcessorType needs a member named exactly like the runtime class name. A
                // subclass with another name makes Enum.Parse throw ArgumentException.
                return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), this.GetType().Name);
            }
        }
    }
}
