using System;
using System.Collections;
using System.Text;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// This data processor is used for data processing for external system with delimited outbound queues.
    /// </summary>
    public class CDelimitedProcessor : IDataProcessor
    {
        /// <summary>
        /// Field values in order; a field's position is its data path number. No entry holds the
        /// delimiter: Append, Insert and Parse split on it and Set refuses it. Removed fields stay
        /// in the list as empty strings.
        /// </summary>
        private ArrayList maFields;

        /// <summary>
        /// Delimiter, possibly several characters long. Null or empty means it is not yet set. Once
        /// set, it cannot change.
        /// </summary>
        private string msEncodingCharacters;

        /// <summary>
        /// Appends the specified data value to the end of the delimited field.
        /// </summary>
        /// <param name="tsDataValue">String value of data.</param>
        public void Append(string tsDataValue)
        {
            // Null and empty both count as no delimiter. Every method that adds fields checks this
            // first.
            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            // A value holding the delimiter becomes several fields, and empty pieces are kept.
            // With "|", "a||b" adds "a", "", "b", and "|" alone adds two empty fields.
            if (tsDataValue.Contains(msEncodingCharacters))
            {
                string[] laFields = tsDataValue.Split(new string[] { msEncodingCharacters }, StringSplitOptions.None);
                foreach (string lsField in laFields)
                {
                    maFields.Add(lsField);
                }
            }
            else
            {
                maFields.Add(tsDataValue);
            }
        }

        /// <summary>
        /// Removes all the values in a message container.
        /// </summary>
        public void Clear()
        {
            // Only the fields are dropped. The delimiter stays set, so the object can be filled
            // again.
            maFields.Clear();
        }

        /// <summary>
        /// Returns a copy of the current CDelimitedProcessor object.
        /// </summary>
        /// <returns>
        /// A copy of the CDelimitedProcessor object.
        /// </returns>
        public IDataProcessor DeepCopy()
        {
            // Without a delimiter no field can have been added, so an empty copy loses nothing.
            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                return new CDelimitedProcessor();
            }
            else
            {
                if (maFields.Count > 0)
                {
                    // The fields are copied as they are: a round trip through ToString and Parse
                    // would refuse a blank message and cut line breaks off the last field.
                    CDelimitedProcessor loCopy = new CDelimitedProcessor(msEncodingCharacters);
                    // This is a new list, so adding or changing fields on either object leaves the
                    // other alone. The strings are immutable and can be shared.
                    loCopy.maFields = new ArrayList(maFields);
                    return loCopy;
                }
                else
                {
                    return new CDelimitedProcessor(msEncodingCharacters);
                }
            }
        }

        /// <summary>
        /// Set the delimiter of the delimited message.
        /// </summary>
        /// <exception cref="CIFLException">Value of the encoding characters can be set one;EncodingCharacterCanNotBeNull</exception>
        public string EncodingCharacters
        {
            get
            {
                return msEncodingCharacters;
            }
            set
            {
                // Null or empty throws.
                if (value != null && value != "")
                {
                    // A second assignment throws even with the same value, so a delimiter given to
                    // a constructor is permanent.
                    if (msEncodingCharacters != null && msEncodingCharacters != "")
                    {
                        throw new CIFLException(eALVIVIAMessageCode.SetEncodingCharOnceOnly);
                    }
                    else
                    {
                        msEncodingCharacters = value;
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
        /// <param name="tsDataPath">The value of data path in string that is used for delimited fields search.</param>
        /// <returns>
        ///   <c>true</c> if the specified tsDataPath exists; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="CIFLException">DataPathMustBeIntegerAndGreaterThan0</exception>
        public bool Exists(string tsDataPath)
        {
            int lnIndex;

            try
            {
                // Paths are "n" or "d.n", with the prefix matched case-insensitively. "d." alone
                // is not stripped and fails in int.Parse. Null also fails there and is reported as
                // the same path error.
                if (tsDataPath != null && tsDataPath.Length > 2 && tsDataPath.StartsWith("d.", StringComparison.CurrentCultureIgnoreCase))
                {
                    tsDataPath = tsDataPath.Substring(2);
                }
                // int.Parse accepts surrounding white space and a sign, so " +2 " reads as 2.
                lnIndex = int.Parse(tsDataPath);
            }
            catch (Exception)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathMustBeIntegerAndGreaterThan0, tsDataPath);
            }

            if (lnIndex < 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathMustBeIntegerAndGreaterThan0, tsDataPath);
            }

            // Negative paths throw. Paths at or past the end only return false.
            return lnIndex < maFields.Count;
        }

        /// <summary>
        /// Gets the value of the specified field.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string that indicates which field's value is retrieved.</param>
        /// <returns>Returns the value of the specified field. Returns null for path out of range.</returns>
        /// <exception cref="CIFLException">EmptyDelimitedProcessor;DataPathMustBeIntegerAndGreaterThan0</exception>
        public string Get(string tsDataPath)
        {
            // An empty processor throws here, instead of returning null as it does for an
            // out-of-range path.
            if (maFields.Count == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyDelimitedProcessor);
            }

            if (tsDataPath != null && tsDataPath.Length > 2 && tsDataPath.StartsWith("d.", StringComparison.CurrentCultureIgnoreCase))
            {
                tsDataPath = tsDataPath.Substring(2);
            }

            if (Exists(tsDataPath))
            {
                return maFields[int.Parse(tsDataPath)].ToString();
            }

            return null;
        }

        /// <summary>
        /// Gets the sub-string of the full message begins with field <paramref name="tsFromPath"/> til field <paramref name="tsToPath"/>. 
        /// The sub-string consists of the content of fields <paramref name="tsFromPath"/>, all encoding characters and the content of <paramref name="tsToPath"/>;
        /// </summary>
        /// <param name="tsFromPath">The value of data path in string that indicates the beginning of the specified field. This parameter is optional and can be set to <c>null</c>.</param>
        /// <param name="tsToPath">The value of data path in string that indicates the end of the specified field. This parameter is optional and can be set to <c>null</c>.</param>
        /// <returns>Returns the value of the specified fields of the message; Returns <c>null</c> if the start path is out of the message scope or lies behind the end path.</returns>
        public string Get(string tsFromPath, string tsToPath)
        {
            // With fields a, b, c, d and delimiter "|": Get("1", "2") gives "b|c", Get("d.2", "9")
            // gives "c|d", Get(null, "1") gives "a|b", and Get("3", "1") gives null.
            if (maFields.Count == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyDelimitedProcessor);
            }

            if (tsFromPath == null && tsToPath == null)
            {
                return ToString(); // Return with the full message.
            }

            if (tsFromPath != null && tsFromPath.Length > 2 && tsFromPath.StartsWith("d.", StringComparison.CurrentCultureIgnoreCase))
            {
                tsFromPath = tsFromPath.Substring(2);
            }

            int lnFromIndex;
            try
            {
                lnFromIndex = (tsFromPath == null) ? 0 : int.Parse(tsFromPath);
            }
            catch (Exception)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathMustBeIntegerAndGreaterThan0, tsFromPath);
            }

            if (tsToPath != null && tsToPath.Length > 2 && tsToPath.StartsWith("d.", StringComparison.CurrentCultureIgnoreCase))
            {
                tsToPath = tsToPath.Substring(2);
            }

            int lnToIndex;
            try
            {
                lnToIndex = (tsToPath == null) ? maFields.Count - 1 : int.Parse(tsToPath);
            }
            catch (Exception)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathMustBeIntegerAndGreaterThan0, tsToPath);
            }

            if (lnFromIndex > lnToIndex)
            {
                return null;
            }

            if (!Exists(lnFromIndex.ToString()))
            {
                return null;
            }

            // An end past the last field is cut back to the last field rather than refused.
            if (!Exists(lnToIndex.ToString()))
            {
                lnToIndex = maFields.Count - 1;
            }

            string lsRange = "";
            for (int i = lnFromIndex; i <= lnToIndex; i++)
            {
                lsRange = lsRange + maFields[i] + msEncodingCharacters;
            }

            // Each pass appends a trailing delimiter, and the last one is cut off here. At least
            // one field was added, so the length never goes below zero.
            return lsRange.Substring(0, lsRange.Length - msEncodingCharacters.Length);
        }

        /// <summary>
        /// Insert a field into the delimited message and specify where to insert the field by data path. 
        /// Insert will move the origin message content behind the data path,including the filed indicates by data path,to the end.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string to specify the insertion location.</param>
        /// <param name="tsDataValue">The value of the field that is to insert to the message.</param>
        /// <exception cref="CIFLException">PathIsNullOrNotExists;RequiresEncodingCharacters;DataPathMustBeIntegerAndGreaterThan0;</exception>
        public void Insert(string tsDataPath, string tsDataValue)
        {
            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            // The position must already exist, so Insert cannot add at the end; Append or Set do
            // that. Exists removes the "d." prefix itself.
            if (!Exists(tsDataPath))
            {
                throw new CIFLException(eALVIVIAMessageCode.PathIsNullOrNotExists, tsDataPath);
            }

            if (tsDataPath.Length > 2 && tsDataPath.StartsWith("d.", StringComparison.CurrentCultureIgnoreCase))
            {
                tsDataPath = tsDataPath.Substring(2);
            }

            if (tsDataValue.Contains(msEncodingCharacters))
            {
                string[] laFields = tsDataValue.Split(new string[] { msEncodingCharacters }, StringSplitOptions.None);
                // Inserting the pieces back to front at the same index keeps their order: "x|y" at
                // 1 into a, b, c gives a, x, y, b, c.
                for (int i = laFields.Length - 1; i >= 0; i--)
                {
                    maFields.Insert(int.Parse(tsDataPath), laFields[i]);
                }
            }
            else
            {
                maFields.Insert(int.Parse(tsDataPath), tsDataValue);
            }
        }

        /// <summary>
        /// Parses the specified tsMessage to data fields by the given delimiter.
        /// </summary>
        /// <param name="tsMessage">The message string that is going to parse to fields.</param>
        /// <exception cref="CIFLException">ParseMessageIsRequired;RequiresEncodingCharacters</exception>
        public void Parse(string tsMessage)
        {
            // A message of only white space is refused. Both checks come before the fields are
            // cleared, so a refused call leaves the current content as it was.
            if (tsMessage == null || tsMessage.Trim() == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.ParseMessageIsRequired);
            }

            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            maFields.Clear();
            // Only the line break is cut off: trimming whitespace would change the first and last
            // fields, and with a tab delimiter drop empty first or last fields.
            string lsMessageTrimmed = tsMessage.TrimEnd('\r', '\n');

            // Empty fields are kept, so the count follows the delimiters: "a||b|" gives four
            // fields, the last one empty. A message always yields at least one field.
            maFields = new ArrayList(lsMessageTrimmed.Split(new string[] { msEncodingCharacters }, StringSplitOptions.None));
        }

        /// <summary>
        /// Removes the specified data path.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string.</param>
        /// <remarks>
        /// This method does nothing if the tsDataPath doesn't exist.
        /// </remarks>
        public void Remove(string tsDataPath)
        {
            // A path past the end does nothing, but a non-numeric or negative path still throws
            // from Exists.
            if (Exists(tsDataPath))
            {
                if (tsDataPath.Length > 2 && tsDataPath.StartsWith("d.", StringComparison.CurrentCultureIgnoreCase))
                {
                    tsDataPath = tsDataPath.Substring(2);
                }
                // The field is blanked rather than taken out, so later paths and the field count
                // do not shift.
                maFields[int.Parse(tsDataPath)] = "";
            }
        }

        /// <summary>
        /// Sets the specified value to the message container identified by the data path.
        /// </summary>
        /// <param name="tsDataPath">The value of data path in string that is going to set a new value.</param>
        /// <param name="tsDataValue">String value of data. If null, string.Empty will be used.</param>
        public void Set(string tsDataPath, string tsDataValue)
        {
            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            if (tsDataValue == null)
            {
                tsDataValue = "";
            }

            // Unlike Append and Insert, this refuses a value containing the delimiter, since one
            // path must name one field.
            if (tsDataValue.Contains(msEncodingCharacters))
            {
                throw new CIFLException(eALVIVIAMessageCode.TsdataValueCannotContainSeparator, tsDataValue, msEncodingCharacters);
            }

            if (tsDataPath != null && tsDataPath.Length > 2 && tsDataPath.StartsWith("d.", StringComparison.CurrentCultureIgnoreCase))
            {
                tsDataPath = tsDataPath.Substring(2);
            }

            // Exists throws for non-numeric and negative paths, so only a valid path past the end
            // reaches the else branch.
            if (Exists(tsDataPath))
            {
                maFields[int.Parse(tsDataPath)] = tsDataValue;
            }
            else
            {
                int i = 0;
                try
                {
                    i = int.Parse(tsDataPath);
                }
                catch (Exception)
                {
                    throw new CIFLException(eALVIVIAMessageCode.SetDataPathMustBeNonNegativeInteger, tsDataPath);
                }

                if (i < 0)
                {
                    throw new CIFLException(eALVIVIAMessageCode.SetDataPathMustBeNonNegativeInteger, tsDataPath);
                }

                // A path past the end pads with empty fields. With two fields, Set("5", "x") adds
                // empty fields at 2 to 4, then "x" at 5, six fields in all.
                for (int j = maFields.Count; j < i; j++)
                {
                    maFields.Add("");
                }
                maFields.Add(tsDataValue);
            }
        }

        /// <summary>
        /// Converts message elements into a message container in a delimited format.
        /// </summary>
        /// <returns>Returns a string representing the message in a delimited format.</returns>
        /// <exception cref="CIFLException">EncodingCharactersCanNotBeNull;EmptyDelimitedProcessor</exception>
        public override string ToString()
        {
            if (msEncodingCharacters == null || msEncodingCharacters == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.EncodingCharactersCanNotBeNull);
            }

            // An empty processor throws. One holding a single empty field returns "", which Parse
            // would then refuse.
            if (maFields.Count > 0)
            {
                StringBuilder loMessage = new StringBuilder();
                for (int i = 0; i < maFields.Count; i++)
                {
                    if (i != 0)
                    {
                        loMessage.Append(msEncodingCharacters);
                    }
                    loMessage.Append(maFields[i]);
                }
                return loMessage.ToString();
            }
            else
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyDelimitedProcessor);
            }
        }

        /// <summary>
        /// This constructor leaves the delimiter unset. EncodingCharacters must be set before
        /// anything adds fields or calls ToString.
        /// </summary>
        public CDelimitedProcessor()
        {
            maFields = new ArrayList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CDelimitedProcessor"/> class.
        /// </summary>
        /// <param name="tsEncodingCharacters">The string that is used to set encoding characters.</param>
        public CDelimitedProcessor(string tsEncodingCharacters)
            : this()
        {
            // This goes through the setter, so null or empty throws here.
            EncodingCharacters = tsEncodingCharacters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CDelimitedProcessor"/> class.
        /// </summary>
        /// <param name="tsEncodingCharacters">The string that is used to set encoding characters.</param>
        /// <exception cref="EncodingCharactersCanNotBeNull">The specified parameter tsEncodingCharacters is null or a empty string.</exception>
        /// <param name="tsDelimitedMessage">The string that will be divided by encoding characters.</param>
        /// <exception cref="ParseMessageIsRequired">The specified parameter tsDelimitedMessage is null or a empty string.</exception>
        public CDelimitedProcessor(string tsEncodingCharacters, string tsDelimitedMessage)
            : this(tsEncodingCharacters)
        {
            Parse(tsDelimitedMessage); // if the msg is invalid, life cycle of the object will be interrupted
        }

        /// <summary>
        /// Get the count of the fields in the MessageContainer
        /// </summary>
        /// <returns> the count of the fields in the MessageContainer </returns>
        public int GetFieldCount()
        {
            return maFields.Count;
        }

        /// <summary>
        /// Gets the type of DataProcessor
        /// </summary>
        public eDataProcessorType DataProcessorType
        {
            get
            {
                // eDataProcessorType needs a member spelled exactly like the runtime class name. A
                // subclass without its own member makes Enum.Parse throw.
                return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), this.GetType().Name);
            }
        }
    }
}
