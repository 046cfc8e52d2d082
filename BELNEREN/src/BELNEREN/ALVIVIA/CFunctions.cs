using System;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Microsoft.CSharp;
using System.Data.SqlServerCe;

using System.Collections;


using System.Data.SqlClient;
using System.Data;
using System.Data.Odbc;
namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// CFunctions calls implements system preset functions
    /// </summary>
    public class CFunctions
    {
        /// <summary>
        /// ScrubRecord returns this exact text instead of a value when the data path is missing
        /// from the input.
        /// </summary>
        public const string DataPathIsNotExistDoNotSetValueInOutputRecord = "DataPathIsNotExistDoNotSetValueInOutputRecord";
        /// <summary>
        /// Assigned only by the NodePath setter, together with msNodePath.
        /// </summary>
        private CINIAccessor moNodeINIAccessor;
        private string msNodePath;
        /// <summary>
        /// This table is static, so counters are shared by every CFunctions instance in the
        /// process. They are separated only by the thread prefix added to each name, and the
        /// table is synchronized, as threads add to it at the same time.
        /// </summary>
        private static Hashtable moCounters = Hashtable.Synchronized(new Hashtable(20));
        /// <summary>
        /// Loaded map tables are cached per instance, keyed by map file name. Each file is read
        /// once per CFunctions object.
        /// </summary>
        private Hashtable moValueMapTables = new Hashtable(20);
        #region Constructors

        /// <summary>
        /// CFunctions Constructor
        /// </summary>
        public CFunctions() {}

        /// <summary>
        /// CFunctions Constructor
        /// </summary>
        /// <param name="tsNodePath">node path</param>
        public CFunctions(string tsNodePath)
        {
            // The setter rejects a null or blank path, so this constructor throws for one.
            NodePath = tsNodePath;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Path of the node
        /// </summary>
        public string NodePath
        {
            get
            {
                return msNodePath;
            }
            set
            {
                // Setting the path also creates the node.ini accessor. Node-level functions use
                // that accessor, and with the parameterless constructor it stays null.
                if (value == null || value.Trim() == "")
                {
                    throw new CIFLException(eALVIVIAMessageCode.NodePathEmpty);
                }
                msNodePath = value;
                // A new accessor replaces the old one on every assignment, so node.ini is always
                // read from the latest path.
                moNodeINIAccessor = new CINIAccessor(Path.Combine(msNodePath, @"node.ini"));
            }
        }
        #endregion

        #region Mapping Functions

        #region Math Functions
        /// <summary>
        /// To return the absolute value of a specified number
        /// </summary>
        /// <param name="tnInput"></param>
        /// <param name="tsFormat">"c" : return currency value</param>
        /// <returns></returns>
        public static string ABS(float tnInput, string tsFormat)
        {
            // A null or blank format falls back to plain ToString. Any other format is passed to
            // float.ToString and must be a valid numeric format string, or it throws
            // FormatException. For example, 3.5 with "F2" gives "3.50" where the culture uses a
            // decimal point. "c" uses the current culture's currency pattern.
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                return Math.Abs(tnInput).ToString();
            }
            else
            {
                return Math.Abs(tnInput).ToString(tsFormat);
            }
        }

        /// <summary>
        /// Add 1st value to 2nd Value and return the added value
        /// </summary>
        /// <param name="tnValue1">1st value</param>
        /// <param name="tnValue2">2nd Value</param>
        /// <param name="tsFormat">"c" : return currency value</param>
        /// <returns></returns>
        public static string Add(float tnValue1, float tnValue2, string tsFormat)
        {
            // The same format rule as in ABS applies to every arithmetic and unit function in this
            // region.
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                // Operands and sum are single precision, so only about seven significant digits
                // survive. For example, 16777216 plus 1 is still 16777216.
                return (tnValue1 + tnValue2).ToString();
            }
            else
            {
                return (tnValue1 + tnValue2).ToString(tsFormat);
            }
        }

        /// <summary>
        ///  Rounds a double-precision floating-point number up to the nearest integer.
        /// </summary>
        /// <param name="tnValue"></param>
        /// <returns></returns>
        public static string Ceiling(float tnValue)
        {
            // Math.Ceiling works on the double form of the value, and the result is then converted
            // to an int. For example, 2.1 gives "3" and -2.1 gives "-2".
            return Convert.ToInt32(Math.Ceiling((double)tnValue)).ToString();
        }

        /// <summary>
        /// This function is used to determine what value to map a field to when 
        /// two or more fields map to the same field and some of those fields may 
        /// have empty values.  Multiple input fields to the same output field cannot all have values.
        /// Only one or zero fields can have values; the remaining fields should be blank.
        /// </summary>
        /// <param name="taStrings">an array of input strings (eg 'Xrec.field1,Xrec.field2') (at least one may have a value)</param>
        /// <returns>The first non-blank string in the input list</returns>
        public static string Coalesce(params string[] taStrings)
        {
            // If every entry is blank, the last entry itself is returned, which may be "" or null.
            if (taStrings == null || taStrings.Length == 0) return null;
            string lsString = null;
            for (int i = 0; i < taStrings.Length; i++)
            {
                lsString = taStrings[i];
                // Only null and "" count as blank. A string of spaces is returned as a value.
                if (lsString != null && lsString != "")
                {
                    return lsString;
                }
            }

            return lsString;

        }

        /// <summary>
        /// concatenates two strings with an intervening character
        /// </summary>
        /// <param name="tcDelimitingCharacter">intervening character</param>
        /// <param name="taStringArray">an array of input string </param>
        /// <returns>string with all input strings separated by the intervening character</returns>
        public static string CombineString(char tcDelimitingCharacter, params string[] taStringArray)
        {
            if (taStringArray == null)
                return null;
            if (taStringArray.Length == 0)
                return string.Empty;
            StringBuilder loSb = new StringBuilder();
            foreach (string ls in taStringArray)
            {
                // A delimiter is added only once something has been written. Leading empty or null
                // entries therefore add no delimiter, while later ones do. For example, ("", "a")
                // gives "a", and ("a", "", "b") gives "a,,b".
                if (loSb.Length > 0)
                    loSb.Append(tcDelimitingCharacter);
                loSb.Append(ls);
            }
            return loSb.ToString();
        }

        /// <summary>
        /// Compare two values, return the specified value
        /// </summary>
        /// <param name="tsLeftValue"></param>
        /// <param name="tsRightValue"></param>
        /// <param name="tsTrueValue"></param>
        /// <param name="tsFalseValue"></param>
        /// <returns></returns>
        public static string CompareEqual(string tsLeftValue, string tsRightValue, string tsTrueValue, string tsFalseValue)
        {
            // The == comparison is ordinal and case-sensitive. Two nulls are equal and give
            // tsTrueValue, while null and "" are not equal.
            if (tsLeftValue == tsRightValue)
                return tsTrueValue;
            else
                return tsFalseValue;
        }

        /// <summary>
        /// Divide 1st value to 2nd Value and return the divided value
        /// </summary>
        /// <param name="tnDividend"></param>
        /// <param name="tnDivisor"></param>
        /// <param name="tsFormat">"c" : return currency value</param>
        /// <returns></returns>
        public static string Divide(float tnDividend, float tnDivisor, string tsFormat)
        {
            // Dividing by zero returns the largest or smallest float as text instead of infinity.
            // The sign follows the dividend, and a dividend of zero counts as positive.
            if (tnDivisor == 0 && tnDividend >= 0) return float.MaxValue.ToString();
            // Neither zero-divisor result uses tsFormat, so float.MaxValue or float.MinValue comes
            // back in plain text.
            if (tnDivisor == 0 && tnDividend < 0) return float.MinValue.ToString();

            // A non-zero divisor can still leave the float range. float.MaxValue divided by 0.5 is
            // positive infinity.
            float result = tnDividend / tnDivisor;

            if (tsFormat == null || tsFormat.Trim() == "")
            {
                return (result).ToString();
            }
            else
            {
                return (result).ToString(tsFormat);
            }
        }
        /// <summary>
        /// Removes all occurrences of tsChar in tsString.  Will not touch characters to the left of
        /// tnStartingIndex
        /// </summary>
        /// <param name="tsString">String whiose characters need to be check for removing</param>
        /// <param name="tcChar">Character to remove</param>
        /// <param name="tnStartingIndex">The starting position to be check for removing character</param>
        /// <returns>Modified string </returns>
        public static string Eject(string tsString, char tcChar, int tnStartingIndex)
        {
            // A negative index is rejected before the null check, so it throws even for null
            // input.
            if (tnStartingIndex < 0)
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "Starting index can not be negative");

            if (tsString == null || tsString.Length == 0)
                return tsString;

            // This is a shortcut for input that does not contain the character at all.
            if (!tsString.Contains(tcChar.ToString()))
                return tsString;

            // A start index at or past the last character leaves nothing to remove, so the input
            // is returned unchanged.
            if (tsString.Length - 1 < tnStartingIndex)
                return tsString;

            char[] laChars = tsString.ToCharArray();
            StringBuilder loSB = new StringBuilder();
            // Every character up to and including tnStartingIndex is kept. For example, "a-b-c-d"
            // with '-' and index 1 gives "a-bcd".
            for (int i = 0; i < laChars.Length; i++)
            {
                //we don't want to remove the chars before tnStartingIndex position
                if (i <= tnStartingIndex)
                {
                    loSB.Append(laChars[i]);
                }
                else if (laChars[i] != tcChar)
                {
                    loSB.Append(laChars[i]);
                }
            }
            return loSB.ToString();
        }

        /// <summary>
        /// Escape control characters (line-feed and carriage-return) that can occur in an HL7 message.
        /// Replaces line-feeds with "`LF", carriage-returns with "`CR", and backquotes with "``".
        /// </summary>
        /// <param name="tsString">The string to escape</param>
        /// <returns>The escaped string</returns>
        public static string Escape(string tsString)
        {
            if (tsString == null || tsString == "") return tsString;

            // Backquotes are doubled first, so that the markers added for line feeds and carriage
            // returns are not doubled themselves. For example, "a`b\nc" becomes "a``b`LFc".
            tsString = tsString.Replace("`", "``");
            tsString = tsString.Replace("\n", "`LF");
            tsString = tsString.Replace("\r", "`CR");

            return tsString;
        }

        /// <summary>
        /// Round down a number
        /// </summary>
        /// <param name="tnValue">double number</param>
        /// <returns></returns>
        public static string Floor(float tnValue)
        {
            // Floor rounds toward negative infinity. For example, -2.1 gives "-3".
            return Convert.ToInt32(Math.Floor((double)tnValue)).ToString();
        }
        /// <summary>
        /// Get the next sequence value
        /// </summary>
        /// <param name="tsINIFilePath">A Path to the INI file with out extension</param>
        /// <param name="tsSectionName">Section name in the INI file</param>
        /// <param name="tsKeyName">Key name in the INI file</param>
        /// <returns>Next Sequence value</returns>
        public string GenerateSequenceNumber(string tsINIFilePath, string tsSectionName, string tsKeyName)
        {
            // This overload passes int.MinValue as the default, so a missing INI file throws
            // instead of being created, and a missing key starts from 0.
            return this.GenerateSequenceNumber(tsINIFilePath, tsSectionName, tsKeyName, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// Get the next sequence value
        /// </summary>
        /// <param name="tsINIFilePath">A Path to the INI file with out extension</param>
        /// <param name="tsSectionName">Section name in the INI file</param>
        /// <param name="tsKeyName">Key name in the INI file</param>
        /// <param name="tnDefaultValue">Number used as the default sequence number</param>
        /// <param name="tnMaxValue">Number indicating the maximum  value of a sequence number</param>
        /// <returns>Next Sequence value</returns>
        public string GenerateSequenceNumber(string tsINIFilePath, string tsSectionName, string tsKeyName, int tnDefaultValue, int tnMaxValue)
        {
            //if the path is relative
            if (!Path.IsPathRooted(tsINIFilePath) && this.msNodePath != null && this.msNodePath != String.Empty)
            {
                // Without a node path, a relative name is left as it is and resolves against the
                // process's current directory.
                tsINIFilePath = Path.Combine(this.msNodePath, tsINIFilePath);
            }

            //if tsINIFilePath doesn't exists and the default value is not set yet, throw exception; otherwise create an empty ini file
            if (!File.Exists(tsINIFilePath))
            {
                // int.MinValue means "no default given". Only when a real default is supplied is a
                // missing INI file created empty, so the first call starts from the default.
                if (tnDefaultValue != int.MinValue)
                {
                    // The stream returned by File.Create is disposed at once. That releases the
                    // file handle before CINIAccessor opens the same file below.
                    File.Create(tsINIFilePath).Dispose();
                }
                else
                {
                    // The path in the message is the resolved one, after any node path was added
                    // in front.
                    throw new CIFLException(eALVIVIAMessageCode.INIFileDoesNotExist, tsINIFilePath);
                }
            }

            CINIAccessor loINIAccessor = new CINIAccessor(tsINIFilePath);

            //read the current sequence value
            string lsSequenceValue = loINIAccessor.GetKeyValue(tsSectionName, tsKeyName, (tnDefaultValue == int.MinValue ? 0 : tnDefaultValue).ToString());
            int lnSequenceValue = 0;
            //if error occurs when try parse
            if (!int.TryParse(lsSequenceValue, out lnSequenceValue))
            {
                // A key that holds a non-integer stops sequencing rather than restarting it.
                throw new CIFLException(eALVIVIAMessageCode.InvalidINISequenceValue, "of key: " + tsKeyName);
            }
            lnSequenceValue++;
            // On wrap-around the stored and returned value is the default itself, not default + 1.
            // With default 0 and max 999, the number after 999 is "0". The one-argument overload
            // passes int.MaxValue as the maximum.
            if (lnSequenceValue > tnMaxValue)
            {
                lnSequenceValue = tnDefaultValue;
            }

            // The new value is written back before it is returned, so the next call continues from
            // it.
            loINIAccessor.SetKey(tsSectionName, tsKeyName, lnSequenceValue.ToString());
            return lnSequenceValue.ToString();
        }

        /// <summary>
        /// Return the age of an person given his date-of-birth in the format of YYYYMMDD
        /// </summary>
        /// <param name="tsDOB">date of birth</param>
        /// <returns>age</returns>
        public static string GetAge(string tsDOB)
        {
            // Exactly eight characters are required, so input with separators such as dashes is
            // rejected before any parsing.
            if (tsDOB == null || tsDOB.Length != 8)
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "DOB must be in the format of YYYYMMDD");
            }

            int lnYear = 0, lnMonth = 0, lnDay = 0;
            DateTime ldtDOB;

            try
            {
                // Each part must be all digits, or int.Parse fails. A value such as "12AB5678" is
                // caught below and reported with the format message.
                lnYear = int.Parse(tsDOB.Substring(0, 4));
                lnMonth = int.Parse(tsDOB.Substring(4, 2));
                lnDay = int.Parse(tsDOB.Substring(6, 2));
                // Out-of-range parts such as month 13 or day 31 in a 30-day month fail inside the
                // DateTime constructor. They are reported with the same format message as
                // non-numeric parts.
                ldtDOB = new DateTime(lnYear, lnMonth, lnDay);
            }
            catch
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "DOB must be in the format of YYYYMMDD");
            }


            // Age is measured against the local clock of the machine running the code.
            DateTime Now = DateTime.Now;
            int Years = Now.Year - ldtDOB.Year;

            // One year is taken off when this year's birthday has not come yet. For example, a
            // birth date of 15 June checked on 14 June of the year it turns 24 gives "23".
            if (DateTime.Now.Month < ldtDOB.Month || (DateTime.Now.Month == ldtDOB.Month && DateTime.Now.Day < ldtDOB.Day))
                Years--;

            // A birth date later than today yields a negative age, which is reported as an error.
            if (Years < 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, string.Format("DOB {0} is in the future!", tsDOB));
            }

            return Years.ToString();
        }

        /// <summary>
        /// Returns the batch id if the record is being converted
        /// </summary>
        /// <returns></returns>
        public static string GetBatchId()
        {
            // Calling this method always throws, with the SpecialRecordClassFunction code.
            throw new CIFLException(eALVIVIAMessageCode.SpecialRecordClassFunction);
        }

        /// <summary>
        /// Increment a named counter
        /// </summary>
        /// <param name="tsCounterName">A Counter Name</param>
        /// <param name="tnAdditive">The additive to be added to the current value before being returned. Negative number can be used for decrement.  Set an initial value is allowed when tnAdditive is 0 and the counter doesn't exist</param>
        /// <returns>The value after adding tnAdditive</returns>
        public string IncrementCounter(string tsCounterName, double tnAdditive)
        {
            if (moCounters == null)
            {
                // The table is created with the class, synchronized, so this no longer runs.
                moCounters = new Hashtable(20);
            }
            double lnCounterValue = 0d;

            // The counter key is prefixed with the current thread's hash code. Two threads using
            // the same counter name therefore count separately; for example, "Visits" on one
            // thread is stored as "<hash>_Visits". Only the same thread sees its own value again.
            tsCounterName = Thread.CurrentThread.GetHashCode() + "_" + tsCounterName;
            // The Hashtable indexer returns null for a missing key rather than throwing, and this
            // test relies on that.
            if (moCounters[tsCounterName] == null)
            {
                // The first call for a name stores 0 + tnAdditive. IncrementCounter("X", 5) on a
                // new counter returns "5", and GetCounter on a new counter stores and returns "0".
                moCounters.Add(tsCounterName, lnCounterValue + tnAdditive);
            }
            else
            {
                // Every stored value is a boxed double, because both this method and ResetCounter
                // store double values. This unboxing cast therefore matches what is in the table.
                lnCounterValue = (double)moCounters[tsCounterName];
                moCounters[tsCounterName] = lnCounterValue + tnAdditive;
            }

            // The returned value is the one just stored, not the value before the change.
            return (lnCounterValue + tnAdditive).ToString();
        }

        /// <summary>
        /// Increment a named counter by 1
        /// </summary>
        /// <param name="tsCounterName">A Counter Name</param>
        /// <returns>The value after addition</returns>
        public string IncrementCounter(string tsCounterName)
        {
            return IncrementCounter(tsCounterName, 1d);
        }

        /// <summary>
        /// Reset a named counter value
        /// </summary>
        /// <param name="tsCounterName">A Counter Name</param>
        /// <param name="tnResetToValue">The value to be reset to.</param>
        /// <returns>The value before reset</returns>
        public string ResetCounter(string tsCounterName, double tnResetToValue)
        {
            if (moCounters == null)
            {
                moCounters = new Hashtable(20);
            }
            double lnCounterValue = 1d;
            // The key is built exactly as in IncrementCounter, so reset and increment act on the
            // same per-thread counter.
            tsCounterName = Thread.CurrentThread.GetHashCode() + "_" + tsCounterName;
            if (moCounters[tsCounterName] == null)
            {
                moCounters.Add(tsCounterName, tnResetToValue);
                // When the counter did not exist, it is created at tnResetToValue and null is
                // returned because there was no previous value. Callers must allow for a null
                // result.
                return null;
            }
            else
            {
                lnCounterValue = (double)moCounters[tsCounterName];
                moCounters[tsCounterName] = tnResetToValue;
            }

            // For an existing counter, the value before the reset is returned. For example, a
            // counter at 7 reset to 0 returns "7".
            return (lnCounterValue).ToString();
        }

        /// <summary>
        /// Retrieve current counter value
        /// </summary>
        /// <param name="tsCounterName">A Counter Name</param>
        /// <returns>A counter value</returns>
        public string GetCounter(string tsCounterName)
        {
            // Adding zero reads the value without changing it, but it also creates the counter at
            // 0 if it does not exist yet.
            return IncrementCounter(tsCounterName, 0d);
        }

        /// <summary>
        /// Get the current sequence value
        /// </summary>
        /// <param name="tsINIFilePath">A Path to the INI file with out extension</param>
        /// <param name="tsSectionName">Section name in the INI file</param>
        /// <param name="tsKeyName">Key name in the INI file</param>
        /// <returns>Current Sequence value</returns>
        public string GetCurrentSequenceNumber(string tsINIFilePath, string tsSectionName, string tsKeyName)
        {
            //if the path is relative
            if (!Path.IsPathRooted(tsINIFilePath) && this.msNodePath != null && this.msNodePath != String.Empty)
            {
                tsINIFilePath = Path.Combine(this.msNodePath, tsINIFilePath);
            }
            CINIAccessor loINIAccessor = new CINIAccessor(tsINIFilePath);

            // Unlike GenerateSequenceNumber, this only reads the stored value. It does not check
            // that the file exists, does not parse the value and never writes.
            return loINIAccessor.GetKeyValue(tsSectionName, tsKeyName);
        }

        /// <summary>
        /// Returns the current timestamp formatted with tsDateTimeFormatter
        /// </summary>
        /// <param name="tsDateTimeFormatter"></param>
        /// <returns></returns>
        public static string GetCurrentTimeStamp(string tsDateTimeFormatter)
        {
            // A null or empty format gives the current culture's general date and time pattern.
            return DateTime.Now.ToString(tsDateTimeFormatter);
        }

        /// <summary>
        /// Returns the word at zero-based n position after tokenizing
        /// the passed value on the given delimitting string.
        /// </summary>
        /// <param name="tsString">String value to tokenize</param>
        /// <param name="tsDelimitingString">Delimitting characters</param>
        /// <param name="tnIndex">Zero-based position of word to return</param>
        /// <returns>The word as zero-base tnIndex positon from tokenizing the passed tsString by tsDelimitingString</returns>
        public static string GetDelimitedWord(string tsString, string tsDelimitingString, int tnIndex)
        {
            // The string-delimiter overload defaults to keeping empty entries.
            return GetDelimitedWord(tsString, tsDelimitingString, tnIndex, "0");
        }

        /// <summary>
        /// Returns the word at zero-based n position after tokenizing
        /// the passed value on the given delimitting string.
        /// </summary>
        /// <param name="tsString">String value to tokenize</param>
        /// <param name="tsDelimitingString">Delimitting characters</param>
        /// <param name="tnIndex">Zero-based position of word to return</param>
        /// <param name="tsRemoveEmptyEntries">Indicates whether removing the empty entry in the resulting string array after tokenizing, "1" removes, "0" not</param>
        /// <returns>The word as zero-base tnIndex positon from tokenizing the passed tsString by tsDelimitingString</returns>
        public static string GetDelimitedWord(string tsString, string tsDelimitingString, int tnIndex, string tsRemoveEmptyEntries)
        {
            if (tnIndex < 0)
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "Index can not be negative");

            // An empty delimiting string passes this check. Split with an empty character array
            // splits on white space instead, so "a b" with "" and index 1 gives "b".
            if (tsString == null || tsString == "" || tsDelimitingString == null)
                return null;

            string[] lsStringParts;
            // Only the exact text "1" removes empty entries. "true" or " 1" keep them.
            if (tsRemoveEmptyEntries == "1")
            {
                lsStringParts = tsString.Split(tsDelimitingString.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                // Each character of tsDelimitingString is a separate delimiter. For example, ",;"
                // splits "a,b;c" into "a", "b" and "c". Empty entries stay in this branch, so
                // "a,,b" has "" at index 1.
                lsStringParts = tsString.Split(tsDelimitingString.ToCharArray());
            }
            // An index past the last part gives null rather than throwing. For example, "a,b" with
            // index 2 gives null.
            if (lsStringParts.Length - 1 >= tnIndex)
                return lsStringParts[tnIndex];
            else
                return null;
        }

        /// <summary>
        ///  This method returns the Nth occurring token that is delimited by any of one has optional easily define 
        /// number of delimiters.  This method replaces GetDelimitedWord() when  more than one 
        /// delimiter is desired.  Note that the "remove empty entries" parameter has been 
        /// moved to the 3rd parameter position from the end.  
        /// </summary>
        /// <param name="tsString">Required:String data is to be parsed</param>
        /// <param name="tnIndex">Required:Numeric - 1st or 2nd or Nth occurring token</param>
        /// <param name="tnRemoveEmptyEntries">Optional:Numeric 1 if Yes, zero (or keep out of the parm list) 
        /// if you want empty entries</param>
        /// <param name="taDelimiters">Required:One or more extended ASCII character that 
        /// may appear in string data and which are not to be returned as part of tokens.</param>
        /// <returns>The nth occurring string between the search delimiters from the parsed string</returns>
        public static string GetDelimitedWord(string tsString, int tnIndex, int tnRemoveEmptyEntries, params string[] taDelimiters)
        {
            if (tnIndex < 0)
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "Index can not be negative");

            if (tsString == null || tsString == "" || taDelimiters == null)
                return null;

            string[] lsStringParts;
            // Only the value 1 removes empty entries, and any other number keeps them.
            if (tnRemoveEmptyEntries == 1)
            {
                // Here each array entry is a whole separator string, not a set of characters. For
                // example, "a<>b|c" with "<>" and "|" gives "a", "b" and "c".
                lsStringParts = tsString.Split(taDelimiters, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                lsStringParts = tsString.Split(taDelimiters, StringSplitOptions.None);
            }
            if (lsStringParts.Length - 1 >= tnIndex)
                return lsStringParts[tnIndex];
            else
                return null;
        }
        /// <summary>
        /// Returns the word at n-th position after tokenizing
        /// the passed value on the given delimitting string.
        /// </summary>
        /// <param name="tsString">String value to tokenize</param>
        /// <param name="tnIndex">N-th position of word to return</param>
        /// <param name="taDelimiters">Delimitting characters</param>
        /// <returns>The word as n-th occurance of a string from tokenizing the passed tsString by tsDelimitingString</returns>
        public static string GetDelimitedWord(string tsString, int tnIndex, params string[] taDelimiters)
        {
            // This overload always keeps empty entries, so "a,,b" with "," has "" at index 1.
            return GetDelimitedWord(tsString, tnIndex, 0, taDelimiters);//"0=don't remove empty entries"
        }

        /// <summary>
        /// Returns the id of the record
        /// </summary>
        /// <returns></returns>
        public static string GetRecordId()
        {
            // Calling this method always throws, with the SpecialRecordClassFunction code.
            throw new CIFLException(eALVIVIAMessageCode.SpecialRecordClassFunction);
        }

        /// <summary>
        /// Determine whether tsSearchString is contained in tsString, starting from the 0 position of tsString  
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsSearchString">A string to search for</param>
        /// <param name="tbIsCaseSensitive">false : Ignore</param>
        /// <returns>Zero-based position, -1 if this tsSearchString does not occur</returns>
        public static string IndexOf(string tsString, string tsSearchString, bool tbIsCaseSensitive)
        {
            return IndexOf(tsString, tsSearchString, tbIsCaseSensitive, 0);
        }

        /// <summary>
        /// Determine whether tsSearchString is contained in tsString, starting from tnStartIndex position of tsString  
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsSearchString">A string to search for</param>
        /// <param name="tbIsCaseSensitive">false : Ignore</param>
        /// <param name="tnStartIndex">Zero-based index position of the search</param>
        /// <returns>Zero-based position, -1 if this tsSearchString does not occur</returns>
        public static string IndexOf(string tsString, string tsSearchString, bool tbIsCaseSensitive, int tnStartIndex)
        {
            if (tsString == null)
                return "-1";

            if (tbIsCaseSensitive)
            {
                // String.IndexOf(string, int) compares with the current culture. A start index
                // greater than the string's length throws ArgumentOutOfRangeException, while
                // IndexOfReg returns "-1" for it.
                return tsString.IndexOf(tsSearchString, tnStartIndex).ToString();
            }
            else
            {
                // Case is ignored using the current culture's rules.
                return tsString.IndexOf(tsSearchString, tnStartIndex, StringComparison.CurrentCultureIgnoreCase).ToString();
            }
        }

        /// <summary>
        /// Determine whether tsRegularExpression is contained in tsString, starting from the 0 position of tsString  
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsRegularExpression">A regular expression to determine if its pattern is contained in tsString</param>
        /// <param name="tbIsCaseSensitive">false : Ignore</param>
        /// <returns>Zero-based position, -1 if the pattern does not occur</returns>
        public static string IndexOfReg(string tsString, string tsRegularExpression, bool tbIsCaseSensitive)
        {
            return IndexOfReg(tsString, tsRegularExpression, tbIsCaseSensitive, 0);
        }

        /// <summary>
        /// Determine whether tsRegularExpression is contained in tsString, starting from tnStartIndex position of tsString  
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsRegularExpression">A regular expression to determine if its pattern is contained in tsString</param>
        /// <param name="tbIsCaseSensitive">false : Ignore</param>
        /// <param name="tnStartIndex">Zero-based index position of the search</param>
        /// <returns>Zero-based position, -1 if the pattern does not occur</returns>
        public static string IndexOfReg(string tsString, string tsRegularExpression, bool tbIsCaseSensitive, int tnStartIndex)
        {
            if (tsString == null)
                return "-1";

            // A start index outside the string returns "-1" instead of throwing.
            if (tnStartIndex > tsString.Length - 1 || tnStartIndex < 0)
                return "-1";

            // The pattern runs on the substring, so ^ and lookbehinds treat tnStartIndex as the
            // start of the input. For example, "^b" finds "b" in "ab" from index 1 and reports 1.
            // Because the check above rejects a start equal to the length, an empty tsString
            // always gives "-1", even for a pattern that matches empty text.
            string lsSearchString = tsString.Substring(tnStartIndex);
            Match loMatch;
            if (tbIsCaseSensitive)
            {
                loMatch = Regex.Match(lsSearchString, tsRegularExpression, RegexOptions.Compiled);
            }
            else
            {
                loMatch = Regex.Match(lsSearchString, tsRegularExpression, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            if (!loMatch.Success)
            {
                return "-1";
            }
            else
            {
                // The match index is relative to the substring, so the start offset is added back.
                // For example, a match 2 characters into a search begun at 5 is reported as 7.
                return (tnStartIndex + loMatch.Index).ToString();
            }
        }

        /// <summary>
        /// Determine if an input value matches a provided value included in a list of values
        /// </summary>
        /// <param name="tsSearchString">A string that should be found in the StringArray</param>
        /// <param name="taStringArray">A listing of strings to be checked</param>
        /// <returns>1 if tsSearchString is found in taStringArray; 0 otherwise</returns>
        public static string IsInList(string tsSearchString, params string[] taStringArray)
        {
            // A null search value gives "0" even when the list holds a null entry.
            if (taStringArray == null || tsSearchString == null)
                return "0";
            foreach (string ls in taStringArray)
            {
                // Matching is ordinal and case-sensitive, so "abc" does not match "ABC".
                if (ls == tsSearchString)
                {
                    return "1";
                }
            }
            return "0";
        }


        /// <summary>
        /// This method does a mapping lookup in a mapTable file (tsMapName) where each 
        /// FROM value is expected to be unique OR each from-to pair is expected to be unique
        /// </summary>
        /// <param name="tsMapName">map name (a mapTable file)</param>
        /// <param name="tsFromValue">from value</param>
        /// <returns>mapped value for tsFromValue</returns>
        public string Map(string tsMapName, string tsFromValue)
        {
            if (tsMapName == null || tsMapName == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "tsMapName is a required input parameter.");
            }
            string lsValue = "";
            // The cache key is the resolved file name, not tsMapName. Two map names that resolve
            // to the same file therefore share one loaded table and see each other's added
            // entries.
            string lsMapFileName = CValueMapper.GetMapFileName(msNodePath, tsMapName);
            // Map and AddMapEntry share this cache, so an entry added at run time is seen by later
            // lookups on the same instance.
            if (moValueMapTables.ContainsKey(lsMapFileName))
            {
                ((CValueMapper)moValueMapTables[lsMapFileName]).MapValue(tsFromValue, out lsValue);
            }
            else
            {
                CValueMapper loMapper = new CValueMapper(msNodePath, tsMapName);
                // The mapper is cached before the lookup runs. If MapValue throws, the loaded
                // table stays cached for later calls. If the CValueMapper constructor throws,
                // nothing is cached, and the next call tries to load the file again.
                moValueMapTables.Add(lsMapFileName, loMapper);
                loMapper.MapValue(tsFromValue, out lsValue);
            }
            return lsValue;
        }

        /// <summary>
        /// This method adds an entry to a dynamic value mapping table file.
        /// </summary>
        /// <param name="tsMapName">A string used as a key for making unique pairing of tsFromValue and tsToValue.  For example, a node should have a unique tsMapName for each different tsFromValue mapping used in both the input and output procedures.</param>
        /// <param name="tsFromValue">Mapping table 'from' value</param>
        /// <param name="tsToValue">Mapping table 'to' value</param>
        /// <returns>None</returns>
        public void AddMapEntry(string tsMapName, string tsFromValue, string tsToValue)
        {
            // get the file name associated with the tsMapName.  There is a one-to-one relationship
            // between (tsMapName and the file) in all calls to this function.

            string lsMapFileName = CValueMapper.GetMapFileName(msNodePath, tsMapName);

            // if the table has already been loaded
            if (moValueMapTables.ContainsKey(lsMapFileName))
            {
                ((CValueMapper)moValueMapTables[lsMapFileName]).AddMapEntry(tsFromValue, tsToValue);
            }
            else
            {
                // else the table has not yet been loaded.
                CValueMapper loMapper = new CValueMapper(msNodePath, tsMapName);
                // As in Map, the new mapper is cached before the entry is added. An entry added
                // here is therefore visible to Map on this instance without reloading the file.
                moValueMapTables.Add(lsMapFileName, loMapper);
                loMapper.AddMapEntry(tsFromValue, tsToValue);
            }
        }

        /// <summary>
        /// Multiply 1st value to 2nd Value and return the multiplied value
        /// </summary>
        /// <param name="tnValue1">1st value</param>
        /// <param name="tnValue2">2nd Value</param>
        /// <param name="tsFormat">"c" : return currency value</param>
        /// <returns></returns>
        public static string Multiply(float tnValue1, float tnValue2, string tsFormat)
        {
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                return (tnValue1 * tnValue2).ToString();
            }
            else
            {
                return (tnValue1 * tnValue2).ToString(tsFormat);
            }
        }

        /// <summary>
        /// A method to get a string replacing format items in the tsString with elements in the taStrings
        /// </summary>
        /// <param name="tsString">A format string</param>
        /// <param name="taStrings">An array of strings to be plugged into the format string</param>
        /// <returns>A string</returns>
        public static string StringFormat(string tsString, params string[] taStrings)
        {
            // The string array converts to object[] by array covariance, so each entry becomes its
            // own format argument. For example, "{0}-{1}" with "a" and "b" gives "a-b". A format
            // index with no matching entry throws FormatException, and literal braces must be
            // doubled, as "{{" and "}}".
            return string.Format(tsString, taStrings);
        }

        /// <summary>
        /// Determine whether tsSearchString is contained in tsString
        /// </summary>
        /// <param name="tsString">A string to be seached</param>
        /// <param name="tsSearchString">A string to search for</param>
        /// <returns>"1" - tsSearchString is contained in tsString, "0" otherwise</returns>
        public static string StringContains(string tsString, string tsSearchString)
        {
            if (tsString == null || tsString == String.Empty)
                return "0";
            // String.Contains compares ordinally and is case-sensitive. An empty search string
            // counts as contained, so any non-empty tsString gives "1". A null search string
            // throws ArgumentNullException.
            if (!tsString.Contains(tsSearchString))
                return "0";
            return "1";
        }

        /// <summary>
        /// Determine whether tsSearchString is contained in tsString, starting from the 0 position of tsString  
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsSearchString">A string to search for</param>
        /// <returns>Zero-based position, -1 if this tsSearchString does not occur</returns>
        public static string StringIndexOf(string tsString, string tsSearchString)
        {
            // This overload compares with the current culture, not ordinally.
            if (tsString != null)
                return tsString.IndexOf(tsSearchString).ToString();
            return "-1";
        }

        /// <summary>
        /// Determine whether tsSearchString is contained in tsString, starting from tnStartIndex position of tsString  
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsSearchString">A string to search for</param>
        ///  <param name="tnStartIndex">Zero-based index position of the search</param>
        /// <returns>Zero-based position, -1 if this tsSearchString does not occur</returns>
        public static string StringIndexOf(string tsString, string tsSearchString, int tnStartIndex)
        {
            // A start index greater than the string's length throws ArgumentOutOfRangeException.
            if (tsString != null)
                return tsString.IndexOf(tsSearchString, tnStartIndex).ToString();
            return "-1";
        }

        /// <summary>
        /// Concatenates all members of taString, using tsStringSeparator as separator
        /// </summary>
        /// <param name="tsStringSeparator"></param>
        /// <param name="taStrings">A list of strings to be joined together</param>
        /// <returns>A string</returns>
        public static string StringJoin(string tsStringSeparator, params string[] taStrings)
        {
            // Null entries are written as empty text, and a null separator counts as empty. For
            // example, "," with "a", null and "b" gives "a,,b".
            return string.Join(tsStringSeparator, taStrings);
        }

        /// <summary>
        /// LastIndex of tsSearchString,starting from the last position of tsString
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsSearchString">A string to search</param>
        /// <returns>String</returns>
        public static string StringLastIndexOf(string tsString, string tsSearchString)
        {
            if (tsString != null)
                return tsString.LastIndexOf(tsSearchString).ToString();
            return "-1";
        }

        /// <summary>
        /// LastIndex of tsSearchString,starting from tnStartIndex of tsString
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsSearchString">A string to search</param>
        /// <param name="tnStartIndex">Zero-based starting index of the search</param>
        /// <returns>String</returns>
        public static string StringLastIndexOf(string tsString, string tsSearchString, int tnStartIndex)
        {
            // The search runs backward from tnStartIndex toward the start. For example, "abcabc"
            // with "b" and 3 gives "1".
            if (tsString != null)
                return tsString.LastIndexOf(tsSearchString, tnStartIndex).ToString();
            return "-1";
        }

        /// <summary>
        /// Keep the right part of the source string. The length of the result string is tnLengthToKeep
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tnLengthToKeep">The length of the result string</param>
        /// <returns>String</returns>
        public static string RightSubstring(string tsString, int tnLengthToKeep)
        {
            // Input no longer than the requested length is returned whole. For example, "ABCDEF"
            // with 3 gives "DEF".
            if (tsString == null || tsString.Length <= tnLengthToKeep)
                return tsString;
            // A negative length pushes the start past the end of the string, and Substring throws.
            return tsString.Substring(tsString.Length - tnLengthToKeep);
        }

        /// <summary>
        /// Right-aligns and pads characters in this instance. The length of the result string is tnTotalWidth
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tnTotalWidth">The length of the result string</param>
        /// <param name="tcPaddingChar">The padding character</param>
        /// <returns>String</returns>
        public static string StringPadLeft(string tsString, int tnTotalWidth, char tcPaddingChar)
        {
            // A width at or below the current length returns the string unchanged, and a negative
            // width throws. For example, "42" with 5 and '0' gives "00042".
            if (tsString != null)
                return tsString.PadLeft(tnTotalWidth, tcPaddingChar);
            return tsString;
        }

        /// <summary>
        /// Left-aligns and pads characters in this instance. The length of the result string is tnTotalWidth
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tnTotalWidth">The length of the result string</param>
        /// <param name="tcPaddingChar">The padding character</param>
        /// <returns>String</returns>
        public static string StringPadRight(string tsString, int tnTotalWidth, char tcPaddingChar)
        {
            // For example, "42" with 5 and '*' gives "42***".
            if (tsString != null)
                return tsString.PadRight(tnTotalWidth, tcPaddingChar);
            return tsString;
        }

        /// <summary>
        /// Replace the old string with the new string
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <param name="tsOldValue">The string to be replaced</param>
        /// <param name="tsNewValue">The string to replace the old string with</param>
        /// <returns>String</returns>
        public static string StringReplace(string tsString, string tsOldValue, string tsNewValue)
        {
            // Matching is ordinal and case-sensitive. An empty or null tsOldValue throws, and a
            // null tsNewValue removes every occurrence.
            if (tsString != null)
                return tsString.Replace(tsOldValue, tsNewValue);
            return tsString;
        }

        /// <summary>
        /// To lower case
        /// </summary>
        /// <param name="tsString">A string to be operated</param>
        /// <returns>String</returns>
        public static string StringToLower(string tsString)
        {
            // Casing follows the current culture's rules.
            if (tsString != null)
                return tsString.ToLower();
            return tsString;
        }

        /// <summary>
        /// To upper case
        /// </summary>
        /// <param name="tsString">A string to be operated</param>
        /// <returns>String</returns>
        public static string StringToUpper(string tsString)
        {
            // As in StringToLower, casing follows the current culture's rules.
            if (tsString != null)
                return tsString.ToUpper();
            return tsString;
        }

        /// <summary>
        /// StringTrim()
        /// </summary> 
        /// <param name="tsString">A string to be operated</param>
        /// <returns>Trim any string</returns> 
        public static string StringTrim(string tsString)
        {
            // Only white space is removed, and only at both ends. Inner spaces stay.
            if (tsString != null)
                return tsString.Trim();
            return tsString;
        }

        /// <summary>
        /// StringTrimEnd()
        /// </summary> 
        /// <param name="tsString">A string to be operated</param>
        /// <returns>Trim any string</returns> 
        public static string StringTrimEnd(string tsString)
        {
            if (tsString != null)
                return tsString.TrimEnd();
            return tsString;
        }

        /// <summary>
        /// StringTrimEnd()
        /// </summary> 
        /// <param name="tsString">A string to be operated</param>
        /// <param name="tcCharToTrim">A character to be trimmed from the passed tsString</param>
        /// <returns>Trim any string</returns> 
        public static string StringTrimEnd(string tsString, char tcCharToTrim)
        {
            // Every trailing copy of the character is removed, not just one. For example, "a--"
            // with '-' gives "a".
            if (tsString != null)
                return tsString.TrimEnd(tcCharToTrim);
            return tsString;
        }

        /// <summary>
        /// StringTrimStart()
        /// </summary> 
        /// <param name="tsString">A string to be operated</param>
        /// <returns>Trim any string</returns> 
        public static string StringTrimStart(string tsString)
        {
            if (tsString != null)
                return tsString.TrimStart();
            return tsString;
        }

        /// <summary>
        /// StringTrimStart()
        /// </summary> 
        /// <param name="tsString">A string to be operated</param>
        /// <param name="tcCharToTrim">A character to be trimmed from the passed tsString</param>
        /// <returns>Trim any string</returns> 
        public static string StringTrimStart(string tsString, char tcCharToTrim)
        {
            // For example, "00123" with '0' gives "123".
            if (tsString != null)
                return tsString.TrimStart(tcCharToTrim);
            return tsString;
        }

        /// <summary>
        /// StringSubstring
        /// </summary>
        /// <param name="tsString">A string to be operated</param>
        /// <param name="tnStartIndex">Zero-based starting index</param>
        /// <param name="tnLength">Length of the substring</param>
        /// <returns></returns>
        public static string StringSubstring(string tsString, int tnStartIndex, int tnLength)
        {
            if (tsString != null)
            {
                // A start index or length that goes past the end of the string throws an
                // ArgumentOutOfRangeException.
                return tsString.Substring(tnStartIndex, tnLength);
            }
            return tsString;
        }

        /// <summary>
        /// StringSubstring
        /// </summary>
        /// <param name="tsString">A string to be operated</param>
        /// <param name="tnStartIndex">Zero-based starting index</param>
        /// <returns></returns>
        public static string StringSubstring(string tsString, int tnStartIndex)
        {
            if (tsString != null)
            {
                // A start index equal to the length gives an empty string, and a larger one throws
                // ArgumentOutOfRangeException.
                return tsString.Substring(tnStartIndex);
            }
            return tsString;
        }

        /// <summary>
        /// This method parses out a string (ParsedValue) that exists in another string (tsString) between 
        /// a start token (tsStartString) and an end token (tsEndString).  The characters in tsStartString 
        /// and tsEndString are not to be considered part of the string returned 
        /// </summary>
        /// <param name="tsString">String from which value is to be parsed</param>
        /// <param name="tsStartString">Parsing start token string.  If not found, start token = 0 and a value is still returned if tsEndString is specified.  If not found, null is returned.</param>
        /// <param name="tsEndString">Parsing ending token string.  If ending token not found, end token = length of tsString and a value is still returned if tsStartString is specified.  If not found, null is returned.</param>
        /// <returns>A string</returns>
        public static string ParseString(string tsString, string tsStartString, string tsEndString)
        {
            // Null and empty input come back unchanged rather than as null.
            if (tsString == null || tsString == "") return tsString;

            int lnStartIdx = (tsStartString == null) ? 0 : tsString.IndexOf(tsStartString);

            // A start token that is given but not found returns null.
            if (lnStartIdx < 0) return null;

            lnStartIdx = (tsStartString == null) ? 0 : lnStartIdx + tsStartString.Length;

            // The end token is searched after the start token (from the second character when
            // there is none). For example, "No: 4711 Date" with "No: " and " " returns "4711".
            int lnEndIdx = (tsEndString == null) ? tsString.Length : tsString.IndexOf(tsEndString, (tsStartString == null) ? 1 : lnStartIdx);

            // For example, "|AB|" with no start token and "|" finds the end token at 3, not at 0,
            // and returns "|AB".
            if (lnEndIdx < 0) return null;

            if (lnEndIdx >= lnStartIdx)
            {
                // With both tokens null, the whole string is returned.
                return tsString.Substring(lnStartIdx, lnEndIdx - lnStartIdx);
            }
            return null;
        }
        /// <summary>
        /// Without an end token, everything after the start token is returned. For example,
        /// "key=value" with "key=" gives "value".
        /// </summary>
        public static string ParseString(string tsString, string tsStartString)
        {
            return ParseString(tsString, tsStartString, null);
        }

        /// <summary>
        /// This method parses out a string (ParsedValue) that exists in another string (tsString) after 
        /// a start token (tsStartString) with the length of tnLength.  The characters in tsStartString 
        /// are not to be considered part of the string returned 
        /// </summary>
        /// <param name="tsString">String from which value is to be parsed</param>
        /// <param name="tsStartString">Parsing start token string.  If not found, start token = 0 and a value is still returned if tsEndString is specified.  If not found, null is returned.</param>
        /// <param name="tnLength">Length of the returned string</param>
        /// <returns>A string</returns>
        public static string ParseFromString(string tsString, string tsStartString, int tnLength)
        {
            if (tsString == null || tsString == "") return tsString;

            int lnStartIdx = (tsStartString == null) ? 0 : tsString.IndexOf(tsStartString);

            if (lnStartIdx < 0) return null;

            // For example, "ID:12345X" with "ID:" and 5 gives "12345".
            lnStartIdx = (tsStartString == null) ? 0 : lnStartIdx + tsStartString.Length;
            // A start token at the very end of the string leaves nothing after it, so an empty
            // string is returned.
            if (lnStartIdx >= tsString.Length)
                return "";
            // If fewer than tnLength characters follow the start token, Substring throws an
            // ArgumentOutOfRangeException.
            return tsString.Substring(lnStartIdx, tnLength);
        }

        /// <summary>
        /// This method parses out a string (ParsedValue) that exists in another string (tsString) between 
        /// a start index (tnStartIndex) and an end token (tsEndString).  
        /// </summary>
        /// <param name="tsString">String from which value is to be parsed</param>
        /// <param name="tnStartIndex">Parsing start index.SECond parameter is 1 or greater; does not allow zero-length results to ensure that ParsedValue result is distinct</param>
        /// <param name="tsEndString">Parsing ending token string.  If ending token not found, end token = length of tsString and a value is still returned if tsStartString is specified.  If not found, null is returned.</param>
        /// <returns>A string</returns>
        public static string ParseToString(string tsString, int tnStartIndex, string tsEndString)
        {
            if (tsString == null || tsString == "") return tsString;
            // The end token is searched from tnStartIndex + 1, so an end token sitting exactly at
            // tnStartIndex is skipped. For example, "ABC|DE" with 0 and "|" returns "ABC".
            int lnEndIdx = (tsEndString == null) ? tsString.Length : tsString.IndexOf(tsEndString, tnStartIndex + 1);

            if (lnEndIdx < 0) return null;

            if (tnStartIndex < 0) return null;


            if (lnEndIdx >= tnStartIndex)
            {
                // With a null end token, everything from tnStartIndex on is returned. For example,
                // "ABCDE" with 2 gives "CDE".
                return tsString.Substring(tnStartIndex, lnEndIdx - tnStartIndex);
            }

            return null;
        }

        /// <summary>
        /// Subtract 1st value to 2nd Value and return the subtracted value
        /// </summary>
        /// <param name="tnValue1">1st value</param>
        /// <param name="tnValue2">2nd Value</param>
        /// <param name="tsFormat">"c" : return currency value</param>
        /// <returns></returns>
        public static string Subtract(float tnValue1, float tnValue2, string tsFormat)
        {
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                return (tnValue1 - tnValue2).ToString();
            }
            else
            {
                return (tnValue1 - tnValue2).ToString(tsFormat);
            }
        }

        /// <summary>
        /// Convert a person name of the format "LName, FName MName" or "LName, FName" into
        /// its components separated by tcEscapeCharacter.
        /// </summary>
        /// <param name="tsTokenValue">the person name</param>
        /// <param name="tcEscapeCharacter">the component separator</param>
        /// <returns></returns>
        public static string ToHL7PersonName(string tsTokenValue, System.Char tcEscapeCharacter)
        {
            // The pattern is not anchored, so any comma between non-space runs is enough to pass
            // this check.
            Regex loRegex = new Regex(@"\S+,\s*\S+\s*\S*");
            // A null token value throws ArgumentNullException from IsMatch, not the format error
            // below.
            if (!loRegex.IsMatch(tsTokenValue))
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "tsTokenValue must be this format: LName, FName MName or LName, FName");
            }

            // Every comma splits, but only the first two parts are used. For example, "Doe, John,
            // Jr" with '^' gives "Doe^John", and "Jr" is dropped.
            string[] lsParts = tsTokenValue.Split(',');
            string lsFNAMEMNAME = lsParts[1].Trim();
            // Runs of spaces produce empty entries, and these are skipped. Only the first two
            // words count. For example, "Doe,  John  A" with '^' gives "Doe^John^A", and any third
            // word is dropped.
            string[] lsFIRSTMIDDLE = lsFNAMEMNAME.Split(' ');
            // Only the space character separates first and middle names, so a tab stays inside a
            // word.
            string lsFIRST = "";
            string lsMIDDLE = "";
            foreach (string s in lsFIRSTMIDDLE)
            {
                if (s != "")
                {
                    if (lsFIRST == "")
                    {
                        lsFIRST = s;
                    }
                    else
                    {
                        lsMIDDLE = s;
                        break;
                    }
                }
            }
            // Without a middle name, no trailing separator is added. For example, "Doe, John" with
            // '^' gives "Doe^John".
            if (lsMIDDLE != "")
                return lsParts[0].Trim() + tcEscapeCharacter + lsFIRST + tcEscapeCharacter + lsMIDDLE;
            else
                return lsParts[0].Trim() + tcEscapeCharacter + lsFIRST;
        }

        /// <summary>
        /// Convert a physician name of the format "(ID) LName, FName MName" or "(ID) LName, FName" into
        /// its components separated by tcEscapeCharacter.
        /// </summary>
        /// <param name="tsTokenValue">the physician name</param>
        /// <param name="tcEscapeCharacter">the component separator</param>
        /// <returns></returns>
        public static string ToHL7PhysicianName(string tsTokenValue, System.Char tcEscapeCharacter)
        {
            Regex loRegex = new Regex(@"\s*(\s*\S+\s*)\s*\S+");
            if (!loRegex.IsMatch(tsTokenValue))
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "tsTokenValue must be this format:(ID) LName, FName MName or (ID) LName, FName");
            }

            // Everything after the first ")" is treated as the person name.
            string lsTokenValue = tsTokenValue.Substring(tsTokenValue.IndexOf(')') + 1).Trim();
            // The part after ")" goes through the person-name check as well, so its comma is
            // required even when the check above passes.
            string lsHL7PersonName = ToHL7PersonName(lsTokenValue, tcEscapeCharacter);
            // The ID is the trimmed text between the first "(" and the first ")". For example,
            // "(123) Doe, John A" with '^' gives "123^Doe^John^A".
            string lsID = tsTokenValue.Substring(tsTokenValue.IndexOf('(') + 1, tsTokenValue.IndexOf(')') - tsTokenValue.IndexOf('(') - 1).Trim();
            return lsID + tcEscapeCharacter + lsHL7PersonName;
        }

        /// <summary>
        /// Restore control characters (line-feed and carriage-return) that have been escaped by
        /// the ESCAPE transformation.  UnEscape is invoked by the CTokenProcessor's ToString function.
        /// Replaces "`LF" with line-feed, "`CR" with carriage-return, and "``" with backquote.
        /// </summary>
        /// <param name="tsString">The string to unescape</param>
        /// <returns>The unescaped string</returns>
        public static string UnEscape(string tsString)
        {
            if (tsString == null) return tsString;

            // The markers are restored in the reverse order of Escape: the line-break markers
            // first, then the doubled backquotes.
            tsString = tsString.Replace("`CR", "\r");
            tsString = tsString.Replace("`LF", "\n");
            tsString = tsString.Replace("``", "`");

            return tsString;
        }

        /// <summary>
        /// Convert centimeters to feet
        /// </summary>
        /// <param name="tnCentimeters">Centimeter quantity</param>
        /// <param name="tsFormat"></param>
        /// <returns>Feet quantity</returns>
        public static string UnitCMtoFT(float tnCentimeters, string tsFormat)
        {
            // The double constant widens the float, so the division is done in double precision.
            // The text can therefore show more digits than the float-only functions.
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                // There are 30.48 centimetres in a foot. For example, 180 cm gives about 5.9055
                // ft.
                return (tnCentimeters / 30.48).ToString();
            }
            else
            {
                return (tnCentimeters / 30.48).ToString(tsFormat);
            }
        }

        /// <summary>
        /// Convert feet to centimeters
        /// </summary>
        /// <param name="tnFeet">Feet quantity</param>
        /// <param name="tsFormat"></param>
        /// <returns>Centimeter quantity</returns>
        public static string UnitFTtoCM(float tnFeet, string tsFormat)
        {
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                // For example, 6 ft gives about 182.88 cm.
                return (tnFeet * 30.48).ToString();
            }
            else
            {
                return (tnFeet * 30.48).ToString(tsFormat);
            }
        }

        /// <summary>
        /// Convert kilograms to pounds
        /// </summary>
        /// <param name="tnKilograms">Kilogram quantity</param>
        /// <param name="tsFormat"></param>
        /// <returns>Pounds quantity</returns>
        public static string UnitKGtoLB(float tnKilograms, string tsFormat)
        {
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                // 2.2 is used as the pound-per-kilogram factor. For example, 70 kg gives 154 lb,
                // and UnitLBtoKG divides by the same factor, so the two conversions undo each
                // other.
                return (tnKilograms * 2.2).ToString();
            }
            else
            {
                return (tnKilograms * 2.2).ToString(tsFormat);
            }
        }

        /// <summary>		
        /// Convert pounds to kilograms
        /// </summary>
        /// <param name="tnPounds">Pounds quantity</param>
        /// <param name="tsFormat"></param>
        /// <returns>Kilogram quantity</returns>
        public static string UnitLBtoKG(float tnPounds, string tsFormat)
        {
            if (tsFormat == null || tsFormat.Trim() == "")
            {
                // For example, 154 lb gives about 70 kg.
                return (tnPounds / 2.2).ToString();
            }
            else
            {
                return (tnPounds / 2.2).ToString(tsFormat);
            }
        }
        /// <summary>
        /// Replace the node level key names by their respective values defined in SubstituteString section of the node.ini file
        /// Please do not remove this method. This method will be called in CXMPTranslator outside the Rules
        /// </summary>
        /// <param name="tsString">A string to be searched</param>
        /// <returns>A modified string after key name replacement</returns>
        public string SubstituteString(string tsString)
        {
            // The section named SubstituteString is used when none is given.
            return SubstituteString("SubstituteString", tsString);
        }
        /// <summary>
        /// Replace the node level key names by their respective values defined in SubstituteString section of the node.ini file
        /// </summary>
        /// <param name="tsINISectionName"></param>
        /// <param name="tsString"></param>
        /// <returns></returns>
        public string SubstituteString(string tsINISectionName, string tsString)
        {
            if (tsString == null || tsString.Length == 0)
                return tsString;
            // Node-level functions need a node path. With the parameterless constructor it is
            // never set.
            if (msNodePath == null || msNodePath.Trim() == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.NodePathEmpty);
            }
            // Past the node path check this accessor always exists, because the NodePath setter
            // assigns the path and the accessor together.
            if (moNodeINIAccessor != null)
            {
                string[] lsKeyNames = moNodeINIAccessor.GetKeys(tsINISectionName);
                if (lsKeyNames == null || lsKeyNames.Length == 0)
                {
                    // A missing or empty section is an error, not a no-op.
                    throw new CIFLException(eALVIVIAMessageCode.INISectionOrKeyNamesEmpty);
                }

                // Keys are replaced one after another in the order returned, so a later key also
                // matches text produced by an earlier replacement.
                for (int i = 0; i < lsKeyNames.Length; i++)
                {
                    // Matching is ordinal and case-sensitive, and every occurrence is replaced.
                    // With key {SITE} set to North, "at {SITE}" becomes "at North".
                    tsString = tsString.Replace(lsKeyNames[i], moNodeINIAccessor.GetKeyValue(tsINISectionName, lsKeyNames[i]));
                }
            }
            return tsString;
        }

        /// <summary>
        /// Format a float number
        /// </summary>
        /// <param name="tsFloatNumber"></param>
        /// <param name="tsFormatString"></param>
        /// <returns></returns>
        public static string FormatFloat(string tsFloatNumber, string tsFormatString)
        {
            // A missing value is formatted as zero rather than rejected.
            if (tsFloatNumber == null || tsFloatNumber == String.Empty)
            {
                float value = 0F;
                // With a null or empty tsFormatString, the zero is written in the general format,
                // as "0".
                return value.ToString(tsFormatString);
            }
            float lnValue;
            // float.TryParse uses the current culture, so the decimal separator expected depends
            // on the machine's settings.
            bool lbIsValid = float.TryParse(tsFloatNumber, out lnValue);
            if (lbIsValid)
            {
                return lnValue.ToString(tsFormatString);
            }
            else
            {
                throw new CIFLException(eALVIVIAMessageCode.InvalidFloatNumber, tsFloatNumber);
            }
        }

        /// <summary>
        /// Get the value of the pair of section name and key name in the INI file
        /// </summary>
        /// <param name="tsSectionName">Section name</param>
        /// <param name="tsKeyName">Key name</param>
        /// <returns>The value of the pair of section name and key name in the INI file</returns>
        public string GetNodeIniSetting(string tsSectionName, string tsKeyName)
        {
            if (msNodePath == null || msNodePath.Trim() == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.NodePathEmpty);
            }

            return moNodeINIAccessor.GetKeyValue(tsSectionName, tsKeyName);
        }

        /// <summary>
        /// Get the value of the pair of section name and key name in the INI file
        /// </summary>
        /// <param name="tsSectionName">Section name</param>
        /// <param name="tsKeyName">Key name</param>
        /// <param name="tsDefaultKeyValue">Default value of the key</param>
        /// <returns>The value of the pair of section name and key name in the INI file</returns>
        public string GetNodeIniSetting(string tsSectionName, string tsKeyName, string tsDefaultKeyValue)
        {
            string ls = moNodeINIAccessor.GetKeyValue(tsSectionName, tsKeyName);
            if (ls == null)
            {
                // On the first miss, the default is written back into node.ini, so later reads
                // find it there.
                moNodeINIAccessor.SetKey(tsSectionName, tsKeyName, tsDefaultKeyValue);
                return tsDefaultKeyValue;
            }
            else
            {
                return ls;
            }
        }

        /// <summary>
        /// This function used to get information to indentify a record. In HL7 2.3.1 version, OBR-4 (Universal Service Identifier) field is an information 
        /// filed that is used to indentify a record. This function first goes through OBR segments to find first OBR segment whose the second component 
        /// of OBR-4 matches  tsObservationIdentifier, then use tokenValueFieldPath to get the observation value from the OBX segment. 
        /// The structure of OBR-4 field is like this (12345^Heart Arrest Release Time^Heart Arrest Time). The second component of the OBR-4 field will be used 
        /// to compare to tsObservationIdentifier. In our case, tsObservationIdentifier is "Heart Arrest Time", if the second component of a OBR-4 field equals 
        /// the "Heart Arrest Time", then we will use tokenValueDataPath to get the value of OBR-3 field. If all OBR segments can't find such a 
        /// OBR-4 field that the second component of the OBR-4 field equals tsObservationIdentifier, then we will use tokenValueDataPath to find the value 
        /// directly from the first OBX segment. 
        /// </summary>
        /// <param name="tiInputHL7Record">The input record</param>
        /// <param name="tsObservationIdentifier">The ObservationIdentifier that the second component of the OBR-4 will compare to</param>
        /// <param name="tsObservationIdentifierDataPath">The path used to get the ObservationValueSubpart. E.g. OBR-4.1 (The identifier used to findout the correct observation value)</param>
        /// <param name="tsObservationValueDataPath">The path used to get the ObservationValue, e.g. OBX-5.1 (The observation value)</param>
        /// <returns></returns>
        public static string HL7GetObservationResult(IDataProcessor tiInputHL7Record, string tsObservationIdentifier, string tsObservationIdentifierDataPath,
            string tsObservationValueDataPath)
        {
            // The HL7 functions accept only HL7 records. Any other processor type is reported by
            // its type name.
            if (!(tiInputHL7Record is CHL7Processor))
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionIsNotInTheRecordClass, tiInputHL7Record.GetType().Name);
            }
            return ((CHL7Processor)tiInputHL7Record).GetObservationResult(tsObservationIdentifier, tsObservationIdentifierDataPath, tsObservationValueDataPath);
        }

        /// <summary>
        /// Returns "1" when the pattern matches anywhere in tsString and "0" otherwise. A null
        /// string is tested as empty, so the pattern "^$" gives "1" for null.
        /// </summary>
        public static string IsRegexMatch(string tsString, string tsRegularExpression, bool tbCaseSensitive)
        {
            if (tsString == null)
            {
                tsString = string.Empty;
            }
            Regex loRegex = null;
            if (tbCaseSensitive)
            {
                // The pattern is not anchored, so "\d" matches "a1b". Any anchors must be part of
                // tsRegularExpression. An invalid pattern throws ArgumentException here.
                loRegex = new Regex(tsRegularExpression);
            }
            else
            {
                loRegex = new Regex(tsRegularExpression, RegexOptions.IgnoreCase);
            }
            if (!loRegex.IsMatch(tsString))
            {
                return "0";
            }
            else
            {
                return "1";
            }
        }

        /// <summary>
        /// Format a DateTime token like this: yyyyMMddHHmmssff
        /// </summary>
        /// <param name="tsDateTimeTokenValue">The token to be formatted</param>
        /// <param name="tsDateTimeFormatString">The output format</param>
        /// <returns>Formatted DateTime string</returns>
        public static string FormatDateTimeToken(string tsDateTimeTokenValue, string tsDateTimeFormatString)
        {
            // Null and empty input give an empty string, not null.
            if (tsDateTimeTokenValue == null || tsDateTimeTokenValue == String.Empty)
                return String.Empty;
            // The token must be exactly in the 16-character form yyyyMMddHHmmssff. Any other
            // length or layout throws a FormatException from ParseExact.
            DateTime ldtDateTime = DateTime.ParseExact(tsDateTimeTokenValue, "yyyyMMddHHmmssff", null);
            return ldtDateTime.ToString(tsDateTimeFormatString);
        }
        /// <summary>
        /// Concatenates the given hl7 field value with the intervening character specified in the tsDelimiter.
        /// </summary>
        /// <param name="tiInputHL7Record">An Input Hl7 Record</param>
        /// <param name="tsSegmentName">The segment name</param>
        /// <param name="tsDataPath">The data path of a field</param>
        /// <param name="tsDelimiter">The field separator</param>
        /// <param name="tsDefault">default string if a field value is not available</param>
        /// <returns></returns>
        public static string ConcatenateHL7Fields(IDataProcessor tiInputHL7Record, string tsSegmentName,
            string tsDataPath, string tsDelimiter, string tsDefault)
        {
            if (!(tiInputHL7Record is CHL7Processor))
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionIsNotInTheRecordClass, tiInputHL7Record.GetType().Name);
            }
            return ((CHL7Processor)tiInputHL7Record).ConcatenateFields(tsSegmentName, tsDataPath, tsDelimiter, tsDefault);
        }

        /// <summary>
        /// Concatenates the given hl7 field value with the intervening character specified in the tsDelimiter.
        /// </summary>
        /// <param name="tiInputHL7Record">An Input Hl7 Record</param>
        /// <param name="tsSegmentName">The segment name</param>
        /// <param name="tsDataPath">The data path of a field</param>
        /// <param name="tsDelimiter">The field separator</param>
        /// <param name="tsDefault">default string if a field value is not available</param>
        /// <param name="tsSegFlagName">The name of the segmnet containing thr 1st field of the record</param>
        /// <param name="tsSegFlagPath">The path of the 1st field of the segmnet containing thr 1st field of the record</param>
        /// <param name="tsCriteria">Criteria to be used before concatentating the records</param>
        /// <returns></returns>
        public static string ConcatenateHL7Fields(IDataProcessor tiInputHL7Record, string tsSegmentName,
            string tsDataPath, string tsDelimiter, string tsDefault, string tsSegFlagName, string tsSegFlagPath, string tsCriteria)
        {
            if (!(tiInputHL7Record is CHL7Processor))
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionIsNotInTheRecordClass, tiInputHL7Record.GetType().Name);
            }

            // The same one-based index i is inserted into tsSegFlagPath, tsDataPath and tsDefault.
            // The i-th flag segment therefore decides what happens to the i-th data segment.
            int lnCount = ((CHL7Processor)tiInputHL7Record).GetSegmentCount(tsSegFlagName);
            if (lnCount > 0)
            {
                for (int i = 1; i <= lnCount; i++)
                {
                    // The one-based segment index is inserted before the first "." of the path.
                    // For example, "SEG-1.1" becomes "SEG-1[2].1" for the second segment.
                    string ls = tsSegFlagPath.Insert(tsSegFlagPath.IndexOf('.'), string.Format("[{0}]", i));
                    string lsValue = ((CHL7Processor)tiInputHL7Record).Get(ls);

                    // In a segment whose flag value is non-empty and does not match tsCriteria
                    // (compared without case), the data and default fields are removed. These
                    // segments therefore drop out of the concatenation below.
                    if (lsValue != string.Empty && lsValue != null && lsValue.ToUpper() != tsCriteria.ToUpper())
                    {
                        if (((CHL7Processor)tiInputHL7Record).IsValidDataPath(tsDataPath))
                        {
                            // For example, with i = 3, "SEG-2.1" becomes "SEG-2[3].1", the path of
                            // the third segment.
                            ls = tsDataPath.Insert(tsDataPath.IndexOf('.'), string.Format("[{0}]", i));
                            ((CHL7Processor)tiInputHL7Record).Remove(ls);
                        }
                        // tsDefault is removed only when IsValidDataPath accepts it as a data
                        // path.
                        if (((CHL7Processor)tiInputHL7Record).IsValidDataPath(tsDefault))
                        {
                            ls = tsDefault.Insert(tsDefault.IndexOf('.'), string.Format("[{0}]", i));
                            ((CHL7Processor)tiInputHL7Record).Remove(ls);
                        }
                    }
                }
            }
            // The concatenation runs over the record as changed above. The removals stay in the
            // record after this call returns.
            return ((CHL7Processor)tiInputHL7Record).ConcatenateFields(tsSegmentName, tsDataPath, tsDelimiter, tsDefault);
        }

        /// <summary>
        /// Retrieves a data field value from a given hl7 record.
        /// </summary>
        /// <param name="tiInputHL7Record">An Input Hl7 Record</param>
        /// <param name="tsDataPath">The data path of a field</param>
        /// <returns>Hl7 field value</returns>
        public string GetHL7FieldValue(IDataProcessor tiInputHL7Record, string tsDataPath)
        {
            if (!(tiInputHL7Record is CHL7Processor))
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionIsNotInTheRecordClass, tiInputHL7Record.GetType().Name);
            }
            return ((CHL7Processor)tiInputHL7Record).Get(tsDataPath);
        }

        /// <summary>
        /// Return the length of tsString
        /// </summary>
        /// <param name="tsString">tsString</param>
        /// <returns>The length of tsString</returns>
        public static string StringLength(string tsString)
        {
            return tsString.Length.ToString();
        }

        /// <summary>
        /// Comparison function used to compare two tokens.
        /// if Float compare it as float
        /// else compare it as a string
        /// </summary>
        /// <param name="tsLeftValue">The left value to be compared</param>
        /// <param name="tsRightValue">The right value to be compared</param>
        /// <returns>Return "1" when tsLeftValue > tsRightValue. Return "0" otherwise.</returns>
        public static string GreaterThan(string tsLeftValue, string tsRightValue)
        {

            if (tsLeftValue == null && tsRightValue == null)
                return "1";
            if (tsLeftValue != null && tsRightValue == null)
                return "0";
            if (tsLeftValue == null && tsRightValue != null)
                return "0";


            // double.TryParse uses the current culture and accepts exponents and group separators.
            // "1e3" therefore counts as 1000 and is greater than "999".
            double lnLeftValue, lnRightValue;
            // Numeric comparison is used only when both values parse as numbers. For example, "10"
            // is greater than "9" numerically, but a string comparison would put it first.
            if (double.TryParse(tsLeftValue, out lnLeftValue) && double.TryParse(tsRightValue, out lnRightValue))
            {
                if (lnLeftValue > lnRightValue)
                    return "1";
                else
                    return "0";
            }

            // When either side is not numeric, the culture-aware string comparison of
            // String.CompareTo decides.
            if (tsLeftValue.CompareTo(tsRightValue) <= 0) return "0";
            return "1";
        }

        /// <summary>
        /// Comparison function used to compare two tokens.
        /// if Float compare it as float
        /// else compare it as a string
        /// </summary>
        /// <param name="tsLeftValue">The left value to be compared</param>
        /// <param name="tsRightValue">The right value to be compared</param>
        /// <returns>Return "1" when tsLeftValue >= tsRightValue. Return "0" otherwise.</returns>
        public static string GreaterThanOrEqual(string tsLeftValue, string tsRightValue)
        {
            if (tsLeftValue == null && tsRightValue == null)
                return "1";
            if (tsLeftValue != null && tsRightValue == null)
                return "0";
            if (tsLeftValue == null && tsRightValue != null)
                return "0";

            double lnLeftValue, lnRightValue;
            if (double.TryParse(tsLeftValue, out lnLeftValue) && double.TryParse(tsRightValue, out lnRightValue))
            {
                if (lnLeftValue >= lnRightValue)
                    return "1";
                else
                    return "0";
            }

            // On the text path, equal text gives "1" as well as greater text, since only a
            // negative CompareTo result gives "0".
            if (tsLeftValue.CompareTo(tsRightValue) < 0) return "0";
            return "1";
        }

        /// <summary>
        /// Comparison function used to compare two tokens.
        /// if Float compare it as float
        /// else compare it as a string
        /// </summary>
        /// <param name="tsLeftValue">The left value to be compared</param>
        /// <param name="tsRightValue">The right value to be compared</param>
        /// <returns>Return "1" when tsLeftValue < tsRightValue. Return "0" otherwise.</returns>
        public static string LessThan(string tsLeftValue, string tsRightValue)
        {
            if (tsLeftValue == null && tsRightValue == null)
                return "1";
            if (tsLeftValue != null && tsRightValue == null)
                return "0";
            if (tsLeftValue == null && tsRightValue != null)
                return "0";

            double lnLeftValue, lnRightValue;
            if (double.TryParse(tsLeftValue, out lnLeftValue) && double.TryParse(tsRightValue, out lnRightValue))
            {
                if (lnLeftValue < lnRightValue)
                    return "1";
                else
                    return "0";
            }

            // Equal text gives "0", since only a negative CompareTo result counts as less.
            if (tsLeftValue.CompareTo(tsRightValue) >= 0) return "0";
            return "1";
        }

        /// <summary>
        /// Comparison function used to compare two tokens.
        /// if Float compare it as float
        /// else compare it as a string
        /// </summary>
        /// <param name="tsLeftValue">The left value to be compared</param>
        /// <param name="tsRightValue">The right value to be compared</param>
        /// <returns>Return "1" when tsLeftValue <= tsRightValue. Return "0" otherwise.</returns>
        public static string LessThanOrEqual(string tsLeftValue, string tsRightValue)
        {
            if (tsLeftValue == null && tsRightValue == null)
                return "1";
            if (tsLeftValue != null && tsRightValue == null)
                return "0";
            if (tsLeftValue == null && tsRightValue != null)
                return "0";

            double lnLeftValue, lnRightValue;
            if (double.TryParse(tsLeftValue, out lnLeftValue) && double.TryParse(tsRightValue, out lnRightValue))
            {
                if (lnLeftValue <= lnRightValue)
                    return "1";
                else
                    return "0";
            }
            // Equal text gives "1", since only a positive CompareTo result counts as greater.
            if (tsLeftValue.CompareTo(tsRightValue) > 0) return "0";
            return "1";
        }

        /// <summary>
        /// Comparison function used to compare two tokens.
        /// if Float compare it as float
        /// else compare it as a string
        /// </summary>
        /// <param name="tsLeftValue">The left value to be compared</param>
        /// <param name="tsRightValue">The right value to be compared</param>
        /// <returns>Return "1" when tsLeftValue = tsRightValue. Return "0" otherwise.</returns>
        public static string IsEqual(string tsLeftValue, string tsRightValue)
        {
            if (tsLeftValue == null && tsRightValue == null)
                return "1";
            if (tsLeftValue != null && tsRightValue == null)
                return "0";
            if (tsLeftValue == null && tsRightValue != null)
                return "0";

            double lnLeftValue, lnRightValue;
            // Numbers compare by value, so "1.0" and "01" both equal "1".
            if (double.TryParse(tsLeftValue, out lnLeftValue) && double.TryParse(tsRightValue, out lnRightValue))
            {
                if (lnLeftValue != lnRightValue)
                    return "0";
                else
                    return "1";
            }
            // For text, CompareTo is culture-aware, so the result can differ from the ordinal ==
            // used by CompareEqual. "abc" and "ABC" are still unequal here.
            if (tsLeftValue.CompareTo(tsRightValue) != 0) return "0";
            return "1";
        }

        /// <summary>
        /// And operator
        /// </summary>
        /// <param name="taLogicals">An array of logical strings</param>
        /// <returns>Return "1" if all logical strings are "1", "0" otherwise.</returns>
        public static string And(params string[] taLogicals)
        {
            bool lbTmp = true;
            // With no arguments the result is "1", and only the exact string "1" counts as true.
            foreach (string ls in taLogicals)
            {
                // Once lbTmp is false it stays false. The remaining entries are still visited, but
                // && no longer tests them.
                lbTmp = lbTmp && (ls == "1");
            }

            if (!lbTmp) return "0";
            return "1";

        }

        /// <summary>
        /// Or operator
        /// </summary>
        /// <param name="taLogicals">An array of logical strings</param>
        /// <returns>Return "1" if one or more logical string in taLogicals is "1", "0" otherwise.</returns>
        public static string Or(params string[] taLogicals)
        {
            // With no arguments the result is "0". Values such as "true" or " 1" count as false.
            bool lbTmp = false;
            foreach (string ls in taLogicals)
            {
                lbTmp = lbTmp || (ls == "1");
            }
            if (!lbTmp) return "0";
            return "1";
        }

        /// <summary>
        /// Not operator
        /// </summary>
        /// <param name="tsLogical">A logical string</param>
        /// <returns>Return "0" if tsLogical is "1", "1" otherwise</returns>
        public static string Not(string tsLogical)
        {
            // Anything other than the exact string "1", including null, counts as false and
            // becomes "1".
            if (tsLogical == "1")
                return "0";
            else
                return "1";
        }

        /// <summary>
        /// Return tsTrueValue when tsLogical = 1;
        /// Return tsFalseValue when tsLogical is not 1.
        ///  if tsFolseValue is null and tsLogical is not 1, will both set field to null and cause mapping Error.
        /// </summary>
        /// <param name="tsLogical">The logical string to check</param>
        /// <param name="tsTrueValue">The string to be return when tsLogical = 1</param>
        /// <param name="tsFalseValue">The string to be return when tsLogical != 1</param>
        /// <returns></returns>
        public static string IfTrue(string tsLogical, string tsTrueValue, string tsFalseValue)
        {
            // The value is trimmed before the test, so " 1 " counts as true, unlike in And, Or and
            // Not.
            if (tsLogical.Trim() == "1")
            {
                return tsTrueValue;
            }
            else
            {
                return tsFalseValue;
            }
        }



        /// <summary>
        /// Always return null. This function is designed for XMP template test.
        /// </summary>
        /// <param name="tsString">tsString</param>
        /// <returns></returns>
        public static string NullFunction(string tsString)
        {
            return null;
        }

        /// <summary>
        /// Build medication order control in XML format
        /// </summary>
        /// <param name="toRecord">Input HL7 record</param>
        /// <param name="tsXMPPath">XMP path</param>
        /// <returns>Medication order control in XML format</returns>
        public string Buildmoc(CRecord toRecord, string tsXMPPath)
        {
            StringBuilder loXML = new StringBuilder();
            if (toRecord.DataProcessor is CHL7Processor)
            {
                CHL7Processor loHL7Processor = (CHL7Processor)toRecord.DataProcessor;
                // One translator serves every RXC segment, and its input record is set once before
                // the loop.
                CXMPTranslator loXMPTranslator = new CXMPTranslator(tsXMPPath, this.NodePath);
                loXMPTranslator.InputRecord = toRecord;
                // Only RXC segments are counted. Each one gives exactly one translation pass and
                // one appended item.
                int lnCount = loHL7Processor.GetSegmentCount("RXC");
                if (lnCount > 0)
                {
                    Hashtable laParameters = new Hashtable();
                    // Index is one-based and tells the translation which RXC segment to use. One
                    // "meditem" element is appended for each segment.
                    laParameters.Add("Index", 0);

                    CRecord lCRecord = null;
                    for (int i = 1; i <= lnCount; i++)
                    {
                        // The same parameter table is reused, and only Index changes between
                        // passes. Each translation sees the segment number of its own pass.
                        laParameters["Index"] = i;
                        lCRecord = loXMPTranslator.Translate(toRecord, laParameters);
                        if (lCRecord.DataProcessor is CTokenProcessor)
                        {
                            // The items are appended back to back with no enclosing root element.
                            // A record with two RXC segments therefore yields two sibling meditem
                            // elements in one string.
                            loXML.Append(((CTokenProcessor)lCRecord.DataProcessor).ToXML("meditem"));
                        }
                        else
                        {
                            // The translation must produce a token record. Otherwise there is no
                            // XML to build.
                            throw new CIFLException(eALVIVIAMessageCode.XMPHL7TransformationNotDefined, tsXMPPath);
                        }
                    }
                    return loXML.ToString();
                }
                // A record with no RXC segments yields null instead of an empty string.
                return null;
            }
            // Any record that is not HL7 is rejected with the function name, the parameter and the
            // expected type.
            throw new CIFLException(eALVIVIAMessageCode.FunctionParameterTypeMismatch, "Buildmoc", "toRecord.DataProcessor", "CHL7Processor");
        }

        static readonly string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Method to decrypt the token value 
        /// </summary>
        /// <param name="cypherText">the token value to be decrypted</param>
        /// <returns>Decrypted token value</returns>
        public static string Decrypt(string cypherText)
        {
            VelriVia.Security.CEncryption loEncrypt = new VelriVia.Security.CEncryption(CFunctions.EncryptionKey);
            string plainText = string.Empty;
            loEncrypt.DecryptData(cypherText, ref plainText);
            return plainText;
        }

        /// <summary>
        /// Method to Convert IDataProcessor as String 
        /// </summary>
        /// <param name="toDataProcessor">the data processor</param>
        /// <returns>IDataProcessor as string</returns>
        public static string RecordToString(IDataProcessor toDataProcessor)
        {
            // A null processor gives an empty string, not null.
            if (toDataProcessor != null)
                return toDataProcessor.ToString();

            return string.Empty;
        }

        /// <summary>
        /// This is a single dictionary shared by every instance and thread in the process. Values
        /// stay until they are cleared.
        /// </summary>
        private class CVariable : CThreadSafeGenericSingleton<Dictionary<string, string>>
        {
            /// <summary>
            /// Created once, when this nested type is first used. Every XMPGlobalVariable method
            /// works on this one instance.
            /// </summary>
            public static readonly CVariable GetInstance = new CVariable();

            public CVariable()
            {

            }
        }
        /// <summary>
        /// Get Patient Type
        /// </summary>
        /// <param name="tsAreaMapName"></param>
        /// <param name="tsPatientTypeMapName"></param>
        /// <param name="tsArea"></param>
        /// <param name="tsPatientType"></param>
        /// <returns></returns>
        public string PatientType(string tsAreaMapName, string tsPatientTypeMapName, string tsArea, string tsPatientType)
        {
            string lsArea = null;
            // string.IsNullOrEmpty lets a value of spaces through, so such a value is still looked
            // up as a key.
            if (!string.IsNullOrEmpty(tsArea))
            {
                // The area map file is read as an INI file. The section is the map name and the
                // key is the area, and the value found is the final area code.
                lsArea = GetCurrentSequenceNumber(CValueMapper.GetMapFileName(msNodePath, tsAreaMapName), tsAreaMapName, tsArea);
            }

            // now search the final_PatientType map file to find the value of Key(key of Final_AreaCode) to
            // fetch the final_PatientType
            string lsPatientTypeCombine = moNodeINIAccessor.GetKeyValue("General", "VALID_PATIENT_TYPES", ",CF1,CF2,CF3,CF4,ERM,INP,MS1,MS2,MS3,MS4,OP1,OPB,REC,SDS,TMP,");
            // When tsArea is empty, the area lookups are skipped and only the patient-type map is
            // used.
            if (lsArea != null)
            {
                // The patient-type map file is also read as an INI file, with the area code found
                // above as the key.
                string lsCurrentSeqNum = GetCurrentSequenceNumber(CValueMapper.GetMapFileName(msNodePath, tsPatientTypeMapName), tsPatientTypeMapName, lsArea);
                // The patient type found via the area is used only when it appears in the
                // valid-type list. Otherwise the code falls through to an ordinary Map of
                // tsPatientType.
                if (lsCurrentSeqNum != null && lsPatientTypeCombine.Contains(lsCurrentSeqNum))
                {
                    return lsCurrentSeqNum;
                }
            }

            // An empty or null patient type is returned unchanged, without a map lookup.
            if (tsPatientType == null || tsPatientType == string.Empty)
                return tsPatientType;

            // Map is given the same map name, so it resolves the same file name that the INI
            // lookup above used.
            return Map(tsPatientTypeMapName, tsPatientType);
        }

        /// <summary>
        /// Truncate extra characters which exceedes the maximun field length, append the default string to the result and return it.
        /// </summary>
        /// <param name="tsField">The string to be checked.</param>
        /// <param name="tiFieldMaxLength">The maximum length that the output string should be.</param>
        /// <param name="tsDefaultString">The string that will be appended to the result.</param>
        /// <returns>The string that extra characters are truncated and the default string is appended.</returns>
        public static string StringTruncateAndAppend(string tsField, int tiFieldMaxLength, string tsDefaultString)
        {
            if (tiFieldMaxLength <= 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "The maximum length (tiFieldMaxLength) should be a positive value.");
            }
            // A null suffix is rejected even for input short enough to need no truncation.
            if (tsDefaultString == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "tsDefaultString is required.");
            }
            string lsTruncatedString = null;
            if (tsField != null && tsField.Length > tiFieldMaxLength)
            {
                // Remove(n) keeps the first n characters. This first cut only serves to measure
                // how much room is left for the suffix.
                lsTruncatedString = tsField.Remove(tiFieldMaxLength);
                // The suffix must fit inside the maximum length, or nothing would be left of the
                // field.
                if (lsTruncatedString.Length - tsDefaultString.Length < 0)
                {
                    throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "Length of tsDefaultString cannot be greater than tsFieldMaxLength.");
                }
                // The cut is made early enough to make room for the suffix. For example,
                // "ABCDEFGHIJ" with max 8 and "..." becomes "ABCDE...", which is exactly 8
                // characters.
                lsTruncatedString = tsField.Remove(lsTruncatedString.Length - tsDefaultString.Length);
                lsTruncatedString += tsDefaultString;
                // The returned string is always exactly tiFieldMaxLength characters long.
                return lsTruncatedString;
            }
            // Input at or under the maximum, or null, is returned without the suffix.
            return tsField;

        }

        /// <summary>
        /// Add hours to a string whose format is YYYYMMDDHHmmss
        /// </summary>
        /// <param name="tsDateTime">String whose format is YYYYMMDDHHmmss</param>
        /// <param name="tiHours">number of hours to be added. Could be negative number.</param>
        /// <param name="tsDateTimeFormatter"></param>
        /// <returns></returns>
        public static string AddHours(string tsDateTime, int tiHours, string tsDateTimeFormatter)
        {
            if (tsDateTime == null || tsDateTime.Length < 10)
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "Date time must be in the format of YYYYMMDDHH");
            }
            int lnYear = 0, lnMonth = 0, lnDay = 0, lnHour = 0, lnMin = 0, lnSecond = 0;

            if (tsDateTimeFormatter == null || tsDateTimeFormatter == string.Empty)
            {
                // Without a format, the result is always written in the full 14-digit form.
                tsDateTimeFormatter = "yyyyMMddHHmmss";
            }

            DateTime ldtDateTime;
            try
            {
                lnYear = int.Parse(tsDateTime.Substring(0, 4));
                lnMonth = int.Parse(tsDateTime.Substring(4, 2));
                lnDay = int.Parse(tsDateTime.Substring(6, 2));
                lnHour = int.Parse(tsDateTime.Substring(8, 2));
                // Minutes and seconds are optional and default to zero, so a 10-character input is
                // read as whole hours. Adding 2 hours to 23:00 rolls over the day, and the month
                // too when needed.
                if (tsDateTime.Length >= 12)
                {
                    // An 11- or 13-character input leaves its last single digit unread, and any
                    // characters after the 14th are ignored.
                    lnMin = int.Parse(tsDateTime.Substring(10, 2));
                }
                if (tsDateTime.Length >= 14)
                {
                    lnSecond = int.Parse(tsDateTime.Substring(12, 2));
                }
                // Out-of-range parts, such as hour 24 or month 13, throw inside the DateTime
                // constructor. They are caught below and reported with the format message.
                ldtDateTime = new DateTime(lnYear, lnMonth, lnDay, lnHour, lnMin, lnSecond, 0);
                // Negative hours move backward and cross day, month and year boundaries the same
                // way positive ones do.
                ldtDateTime = ldtDateTime.AddHours(tiHours);
            }
            catch
            {
                throw new CIFLException(eALVIVIAMessageCode.FunctionExecutionError, "Date Time must be in the format of YYYYMMDDHHmmss");
            }
            // An invalid output format throws here, outside the try, so it is not turned into the
            // input-format error.
            return ldtDateTime.ToString(tsDateTimeFormatter);
        }

        /// <summary>
        /// Return the instance count of a segment in a record
        /// </summary>
        /// <param name="toRecord">Input HL7 record</param>
        /// <param name="tsSegmentName">The name of the segment to count</param>
        /// <returns>Segment instance count</returns>
        public string GetSegmentCount(CRecord toRecord, string tsSegmentName)
        {
            if (toRecord.DataProcessor is CHL7Processor)
            {
                CHL7Processor loHL7Processor = (CHL7Processor)toRecord.DataProcessor;
                int lnCount = loHL7Processor.GetSegmentCount(tsSegmentName);
                return lnCount.ToString();
            }
            throw new CIFLException(eALVIVIAMessageCode.FunctionParameterTypeMismatch, "GetSegmentCount", "toRecord.DataProcessor", "CHL7Processor");
        }

        /// <summary>
        /// Check if a string empty
        /// </summary>
        /// <param name="tsInString">input string</param>
        /// <returns>1 for empty string, 0 for non-empty string</returns>
        public static string IsEmpty(string tsInString)
        {
            // White space does not count as empty, so " " gives "0".
            if (tsInString == null || tsInString == string.Empty)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// Check if the data path exists in the input record
        /// </summary>
        /// <param name="toInputProcessor">An input processor object</param>
        /// <param name="tsDataPath">The data path to the location in the input record</param>
        /// <returns>"1" if the data path exists in the input record. "0" otherwise</returns>
        public string IsExist(IDataProcessor toInputProcessor, string tsDataPath)
        {
            if (toInputProcessor.Exists(tsDataPath))
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// Check if a string is a valid number
        /// </summary>
        /// <param name="tsString">input string</param>
        /// <returns>1 for a number, 0 for a non-number</returns>
        public static string IsNumber(string tsString)
        {
            if (tsString == null || tsString == string.Empty)
            {
                return "0";
            }
            // float.Parse accepts surrounding white space, a sign, an exponent and group
            // separators, so " 12 " and "1e5" both give "1".
            try
            {
                // The same culture rule applies here. Any text that float.Parse rejects gives "0".
                float.Parse(tsString);
                return "1";
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        ///  This function helps to retrieve a column from a query based on XMP rule and XMP Template.Each rule and template in XMP is unique. Hence the query retrieved using OCQueryController and Query section of node.ini will always return additional data based on the uniqueness of Rule and Template in XMP . Please ensure all database calls related to one instance of rule and template has been set in the node.ini file with unique QueryId.
        /// For staggered files this becomes important as we need to ensure that all columns are populated based on the same id listed in the header of the staggered file.
        /// </summary>
        /// <param name="tsQuerySectionName">Section Name in node.ini file to retrieve Sql Connection . Please refer to OCQuery node for user documentation to how to set Query Section in the node.ini file.</param>
        /// <param name="tsSQLSelectStatement">Sql Statement to be executed </param>
        /// <param name="tsColumnName">Column Name to be return from the SQL Statement. It is mandatory to provide an alias to the column name specified in the Select statement in the field "SQLSelectStatement".The value retrieved from the column will be used to substitute value of Token in the record.</param>
        /// <param name="toInputRecord"> Input Record used for parsing and set parameters value in the Sql Statement</param>
        /// <returns>value of columnName as specified from SQLStatement</returns>
        public string GetQueryData(string tsQuerySectionName, string tsSQLSelectStatement, string tsColumnName, CRecord toInputRecord)
        {
            // always get only 1 row of data from OCJobQuery
            string lsColumnData = string.Empty;

            // At most one row is asked for, so only the first row's value can be returned.
            List<DataRow> lRows =
                Query.OCQueryController.GetInstance.GetData(
                    moNodeINIAccessor,
                    tsQuerySectionName,
                    tsSQLSelectStatement,
                    1,
                    toInputRecord); // get only 1 row

            // When no row comes back, an empty string is returned.
            if (lRows.Count > 0)
            {
                // The column is looked up by name, which is why the SELECT must alias it to
                // tsColumnName.
                lsColumnData = lRows[0][tsColumnName].ToString();
            }

            return lsColumnData;
        }
        /// <summary>
        /// Global variable is not permitted by C# language.  Use class static variable to simulate global variable.
        /// As of Ver 1.14 this method cannot access static variables of the calling XMP. This method now also caches compiled modules that match the first arg.  This allows out-of-line XMP-invoked C# to mimic ITL.
        /// </summary>
        /// <param name="taStrings">variable arguments, minimum zero, maximum number defined in CDynamicCSharp</param>
        /// <returns></returns>
        public string CSharpSig1(params string[] taStrings)
        {
            // The current instance is handed on, so the dynamic code can call these functions with
            // the same node path.
            return CDynamicCSharp.Instance(this.msNodePath).RunCSharp(null, null, this, taStrings);
        }
        /// <summary>
        /// Global variable is not permitted by C# language.  Use class static variable to simulate global variable.
        /// As of Ver 1.14 this method cannot access static variables of the calling XMP. This method now also caches compiled modules that match the first arg.  This allows out-of-line XMP-invoked C# to mimic ITL.
        /// </summary>
        /// <param name="toInputRecord">Input processor</param>
        /// <param name="toOutputRecord">Output processor</param>
        /// <param name="taStrings">variable arguments, minimum zero, maximum number defined in CDynamicCSharp</param>
        /// <returns></returns>
        public string CSharpSig2(CRecord toInputRecord, CRecord toOutputRecord, params string[] taStrings)
        {
            // This works like CSharpSig1 but passes the input and output records through to the
            // dynamic code.
            return CDynamicCSharp.Instance(this.msNodePath).RunCSharp(toInputRecord, toOutputRecord, this, taStrings);
        }

        /// <summary>
        /// Breaks tokenized IDEAS data stream into messages and inserts
        /// desired delimeter between fields delimited by |
        /// can easily be modified to breaking it into multiple records.
        /// </summary>
        public string DelimitIdeasRecords(string inputRecord)
        {
            // The default "13,10" becomes a carriage return followed by a line feed. This sequence
            // is appended after every message.
            string blockingChars = ConvertBlockingChars(moNodeINIAccessor.GetKeyValue("IDEAS", "BlockingChars", @"13,10"));
            string fieldSeperator = moNodeINIAccessor.GetKeyValue("IDEAS", "FieldSeperator", @"|");
            // The default header has 19 fields totalling 85 characters. The ninth field onward
            // still matters, because every header field is written back out with separators.
            string[] headerFieldLengths = moNodeINIAccessor.GetKeyValue("IDEAS", "HEADER", @"2,2,3,3,3,3,1,8,8,8,8,4,4,4,4,4,4,5,7").Split(",".ToCharArray());

            string messageType;
            string remainingMessage;
            // The header is split before the body because its eighth field names the message type,
            // and that type selects the body's field lengths. The returned header text already
            // ends with a separator, so it can be placed directly in front of each delimited
            // message.
            string headerFields = DelimitIdeasHeader(inputRecord, fieldSeperator, headerFieldLengths, out messageType, out remainingMessage);

            // message-specific field lengths
            string msgFldLens = string.Empty;
            // Built-in field lengths are used only when node.ini has no key of that name. A key in
            // the IDEAS section always takes precedence over these defaults.
            if (messageType == "C_SQUI")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, @"7,20,25,25,5,4,4,10,1,8");

            if (messageType == "D_MVTO")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, @"1,7,20,20,20,10,1,23,12,10,1,6,4,4,10,4,60,6,4,4");

            if (messageType == "P_SCLIN")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, @"7,9,6,4");

            if (messageType == "C_SCLIN")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, @"7,20,20,20,10,1,23,12,10,2,9,10,4,4,10,4,6,4,4,60,5");

            if (messageType == "C_ERROR")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, "1");

            if (messageType == "D_REPOSI")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, "16,6,10,4,6,6");

            if (messageType == "Q_REPOSI")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, "1");

            if (messageType == "D_CONSPA")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, "7,20,20,20,10,4,4,5,6,6,6,9,20,20,20");

            if (messageType == "Q_CONSPA")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, "1");

            if (messageType == "D_COSTAR")
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType, "6,9");

            // If the message type has no built-in default, the lengths must come from a key in the
            // IDEAS section named exactly after the message type.
            if (msgFldLens == string.Empty)
                msgFldLens = moNodeINIAccessor.GetKeyValue("IDEAS", messageType);

            // When no lengths are found, the message cannot be split, so processing stops here
            // instead of writing an undelimited record.
            if (msgFldLens == null || msgFldLens == string.Empty)
                throw new Exception(string.Format("No field lengths for message type {0} found in IDEAS section of node.ini", messageType));

            StringBuilder result = new StringBuilder();

            // Each pass takes one message off the front of the body and writes the same delimited
            // header before it and the blocking characters after it. The loop ends when
            // DelimitIdeasMessage hands back an empty remainder. A leftover shorter than the
            // message pattern throws instead.
            while (remainingMessage.Length > 0)
            {
                result.Append(headerFields);
                // remainingMessage is passed in by value and also receives the out result. The
                // argument is read before the call runs, so each pass hands over the current
                // remainder and gets back only what follows the message it just split off.
                result.Append(DelimitIdeasMessage(remainingMessage, fieldSeperator, msgFldLens, out remainingMessage));
                result.Append(blockingChars);
            }

            return result.ToString();

        }



        /// <summary>
        /// converts comma-delimited byte values into character representation
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ConvertBlockingChars(string value)
        {
            StringBuilder blockingChars = new StringBuilder();

            // Empty entries are dropped, so "13,,10" gives the same two characters as "13,10".
            string[] lineEndingChars = value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (string x in lineEndingChars)
            {
                // Each entry is a byte value from 0 to 255, turned into a single character. A
                // value outside that range or a non-number throws from Convert.ToByte.
                if (x.Trim() != string.Empty)
                    blockingChars.Append(Convert.ToChar(Convert.ToByte(x.Trim())));
            }

            return blockingChars.ToString();
        }

        /// <summary>
        /// Inserts fieldseperator between all fields of 'msg' fldLengths  - delimited 
        /// comma list of the field lengths returns 
        /// </summary>
        /// <param name="msg">the input string</param>
        /// <param name="encChar">the field separator</param>
        /// <param name="fldLengths">comma-delimited list of the field lengths</param>
        /// <param name="remainingMsg">the part of msg after the matched message</param>
        /// <returns>the delimited message</returns>
        private string DelimitIdeasMessage(string msg, string encChar, string fldLengths, out string remainingMsg)
        {
            string[] fieldLengths = fldLengths.Split(",".ToCharArray());
            StringBuilder pattern = new StringBuilder();

            // Each comma-separated length becomes one capture group. For example, "7,9,6,4" builds
            // "(.{7})(.{9})(.{6})(.{4})", which matches the first 26 characters. Because "." does
            // not match a line feed, a line feed inside that span makes the match start later or
            // fail.
            foreach (string len in fieldLengths)
                pattern.Append(string.Format("{0}{1}{2}", @"(.{", len, @"})"));

            Regex re = new Regex(pattern.ToString());
            Match match = re.Match(msg);

            if (!match.Success)
                throw new Exception("Incomplete message, the input record is shorter than the pattern match");

            StringBuilder newMsg = new StringBuilder();

            //'match.Groups[0]' contains the whole matched string so exclude that from reconstruction
            for (int i = 1; i < match.Groups.Count; i++)
            {
                // A separator is added after every field, including the last one. With "|", the
                // fields "AB" and "C" come out as "AB|C|".
                newMsg.Append(match.Groups[i].ToString());
                newMsg.Append(encChar);
            }

            // The remainder defaults to empty, so the out parameter is always assigned, even when
            // msg is used up exactly.
            remainingMsg = string.Empty;

            // The remainder is whatever follows the matched span. An exact-length message leaves
            // an empty remainder, and that ends the caller's loop.
            if (msg.Length > match.Length)
                remainingMsg = msg.Substring(match.Length);

            return newMsg.ToString();
        }

        /// <summary>
        /// Splits the fixed-width header by fldLengths and returns it with encChar after every
        /// field. It also hands back the trimmed message type and the rest of the record. If fewer
        /// than eight lengths are configured, the match has no group 8. Groups[8] then yields an
        /// empty value, msgType comes back empty, and DelimitIdeasRecords finds no field lengths
        /// for it.
        /// </summary>
        private string DelimitIdeasHeader(string record, string encChar, string[] fldLengths, out string msgType, out string remainingMsg)
        {
            StringBuilder pattern = new StringBuilder();

            foreach (string len in fldLengths)
                pattern.Append(string.Format("{0}{1}{2}", @"(.{", len, @"})"));

            Regex re = new Regex(pattern.ToString());
            Match match = re.Match(record);

            if (!match.Success)
                throw new Exception("Incomplete header, the input record is shorter than the pattern match");

            StringBuilder newMsg = new StringBuilder();

            for (int i = 1; i < match.Groups.Count; i++)
            {
                newMsg.Append(match.Groups[i].ToString());
                newMsg.Append(encChar);
            }

            // The message type is the eighth fixed-width header field. With the default header
            // lengths it starts at offset 17 (2+2+3+3+3+3+1) and is 8 characters wide. It is
            // trimmed, so a padded value such as "P_SCLIN " still matches the message-type checks
            // in DelimitIdeasRecords.
            msgType = match.Groups[8].ToString().Trim();
            remainingMsg = string.Empty;

            if (record.Length > match.Length)
                remainingMsg = record.Substring(match.Length);

            return newMsg.ToString();
        }

        /// <summary>
        ///  dataName - like "PCS_CODE"
        /// origValue - Edit Discharge Disposition Code value (from which map value will be searched in lookup table)
        /// lookupDBPath - path of the lookup database
        /// lookupTable - Edit Discharge Disposition Code map file
        /// </summary>
        /// <param name="dataName"></param>
        /// <param name="origValue"></param>
        /// <param name="lookupDBPath"></param>
        /// <param name="lookupTable"></param>
        private string CheckSCRExist(string dataName, string origValue, string lookupDBPath, string lookupTable)
        {
            string lsScrubbedValue = "";
            SqlCeConnection loConnection = null;
            SqlCeCommand loCommand = null;
            SqlCeDataReader loReader = null;

            string lsConnString = string.Format(@"Data Source = ""{0} """, lookupDBPath);
            string lsDBTable = Path.GetFileNameWithoutExtension(lookupDBPath);
            // A null lookup table name becomes empty, which then fails the existence check below.
            string lsLookupTable = lookupTable ?? string.Empty;
            // The table names are bracket-quoted, and any "]" is doubled so it cannot end the
            // quoted identifier. The cache table is named after the database file without its
            // extension; for example, "scrub.sdf" uses table [scrub].
            string lsDBTableName = "[" + lsDBTable.Replace("]", "]]") + "]";
            string lsLookupTableName = "[" + lsLookupTable.Replace("]", "]]") + "]";
            // The table name is passed as a parameter for the existence checks. Only the
            // identifiers in the later statements have to be spliced into the SQL text.
            string lsCheckTableExistsCmd = @"Select * From INFORMATION_SCHEMA.TABLES Where TABLE_NAME = @TableName";

            string lsSQLSelectStmt = string.Format(@"Select MapValue From {0} Where DataName=@DataName and OriginValue=@OriginValue", lsDBTableName);
            try
            {
                loConnection = new SqlCeConnection(lsConnString);
                // The connection stays open for all the statements below and is closed in the
                // finally block.
                loConnection.Open();
                loCommand = loConnection.CreateCommand();


                //check if the db table exist
                loCommand.CommandText = lsCheckTableExistsCmd;
                // The bare file name, without brackets, is compared, because INFORMATION_SCHEMA
                // holds names without quoting.
                loCommand.Parameters.AddWithValue("@TableName", lsDBTable);
                loReader = loCommand.ExecuteReader();
                bool lbExists = false;
                while (loReader.Read())
                {
                    lbExists = true;
                }

                // The cache table is created on first use. Its primary key on (DataName,
                // OriginValue) allows one stored mapping per original value per data name.
                if (!lbExists)
                {
                    loCommand = loConnection.CreateCommand();
                    loCommand.CommandText =
                        string.Format("CREATE TABLE {0} (DataName nvarchar(1000), OriginValue nvarchar(1000), MapValue nvarchar(1000), Primary Key(DataName,OriginValue))", lsDBTableName);
                    loCommand.ExecuteNonQuery();
                }

                //check exists of lookup table
                loCommand = loConnection.CreateCommand();
                loCommand.CommandText = lsCheckTableExistsCmd;
                loCommand.Parameters.AddWithValue("@TableName", lsLookupTable);
                loReader = loCommand.ExecuteReader();
                lbExists = false;
                while (loReader.Read())
                {
                    lbExists = true;
                }
                if (!lbExists)
                {
                    // The lookup table must already exist. Unlike the cache table, it is never
                    // created here.
                    throw new CIFLException(eALVIVIAMessageCode.ScrubDBTableNotExist, lookupTable, lookupDBPath);
                }

                //lookup the corresponding value
                loCommand = loConnection.CreateCommand();
                loCommand.CommandText = lsSQLSelectStmt;
                // A null data name is stored and searched as an empty string, so null and "" share
                // the same mappings.
                loCommand.Parameters.AddWithValue("@DataName", dataName ?? string.Empty);
                // The original value is compared exactly as read from the record, with no
                // trimming.
                loCommand.Parameters.AddWithValue("@OriginValue", origValue);
                loReader = loCommand.ExecuteReader();
                lbExists = false;
                // An existing mapping is reused, so the same original value always scrubs to the
                // same replacement.
                while (loReader.Read())
                {
                    // At most one row can match, because (DataName, OriginValue) is the cache
                    // table's primary key.
                    lsScrubbedValue = loReader[0].ToString();
                    lbExists = true;
                }
                if (!lbExists)
                {
                    //generate a random map value
                    loCommand.Parameters.Clear();
                    // Ordering by NEWID() shuffles the lookup rows, and the first column of the
                    // first row becomes the replacement.
                    loCommand.CommandText = string.Format("SELECT * FROM {0} ORDER BY NEWID()", lsLookupTableName);

                    // SingleRow tells the provider that only the first row is wanted, and the loop
                    // below also stops after the first read.
                    loReader =
                        loCommand.ExecuteReader(CommandBehavior.SingleRow);
                    while (loReader.Read())
                    {
                        // The replacement is trimmed, because fixed-width lookup columns may carry
                        // padding.
                        lsScrubbedValue = loReader[0].ToString().Trim();
                        lbExists = true;
                        break;
                    }

                    // An empty lookup table gives nothing to substitute, so it throws.
                    if (!lbExists)
                    {
                        throw new CIFLException(eALVIVIAMessageCode.ScrubDBRecordsEmpty, lookupTable);
                    }

                    // The random choice is stored so that later records with the same original
                    // value get the same replacement.
                    loCommand = loConnection.CreateCommand();
                    loCommand.CommandText = string.Format("Insert into {0} (DataName,OriginValue,MapValue) values(@DataName,@OriginValue,@MapValue)", lsDBTableName);
                    loCommand.Parameters.AddWithValue("@DataName", dataName ?? string.Empty);
                    loCommand.Parameters.AddWithValue("@OriginValue", origValue);
                    loCommand.Parameters.AddWithValue("@MapValue", lsScrubbedValue);
                    // The primary key on (DataName, OriginValue) rejects a second insert of the
                    // same pair. If that pair was stored by someone else after the lookup above,
                    // the insert throws and the exception reaches the caller.
                    loCommand.ExecuteNonQuery();
                }
                // The value returned is either the stored mapping or the random choice that was
                // just stored.
                return lsScrubbedValue;

            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                // The reader, command and connection are closed on every path, including when an
                // exception is thrown.
                if (loReader != null)
                    loReader.Close();
                if (loCommand != null)
                    loCommand.Dispose();
                if (loConnection != null)
                    loConnection.Close();

            }

        }

        /// <summary>
        /// This function used to scrub data with a lookup file.
        /// </summary>
        /// <param name="toInputProcessor">Input token to scrub</param>
        /// <param name="tsDataName">Unique name for value map</param>
        /// <param name="tsDataPath">Data to scrub in input token</param>
        /// <param name="tsLookupTable">Lookup table in sdf database</param>
        /// <param name="tsSDFPath">The full path to the sdf db</param>
        /// <param name="tbAppendDataName">Indicates whether datanName string should be appended to the map value;true : Append</param>
        /// <returns></returns>
        public string ScrubRecord(IDataProcessor toInputProcessor, string tsDataName, string tsDataPath, string tsLookupTable, string tsSDFPath, bool tbAppendDataName)
        {
            // The path resolution and the file check run only when the data path exists. A missing
            // field returns the marker even when the database file is absent.
            if (toInputProcessor.Exists(tsDataPath))
            {    // check the dependent attributes
                // A relative database path is resolved under the node folder, the same way
                // sequence INI paths are.
                if (!Path.IsPathRooted(tsSDFPath) && this.msNodePath != null && this.msNodePath != String.Empty)
                {
                    tsSDFPath = Path.Combine(this.msNodePath, tsSDFPath);
                }

                //if tsSCRFilePath doesn't exists
                if (!File.Exists(tsSDFPath))
                {
                    throw new CIFLException(eALVIVIAMessageCode.ScrubDBDoNotExist, tsSDFPath);
                }

                // SELECT DataFromMapFile from tsSCRFilePath Where DataName == tsDataName and DataInFeed == DataInInputFeed
                string lsValue = CheckSCRExist(tsDataName, toInputProcessor.Get(tsDataPath), tsSDFPath, tsLookupTable);

                // With appending on, data name "MRN" and replacement "4711" give "MRN_4711".
                if (tbAppendDataName)
                {
                    return string.Format("{0}_{1}", tsDataName, lsValue);
                }
                return lsValue;

            }
            else
            {
                // This marker tells the caller not to write the output field at all, rather than
                // writing an empty value.
                return DataPathIsNotExistDoNotSetValueInOutputRecord;
            }
        }
        /// <summary>
        /// Copy input processor data bytes to output processor. 
        /// No clean up output processor. No parse for output processor.
        /// </summary>
        /// <param name="toInputProcessor">Input processor</param>
        /// <param name="toOutputProcessor">Output processor</param>
        public static void CopyRecord(IDataProcessor toInputProcessor, IDataProcessor toOutputProcessor)
        {
            // The processor types must match, because the output re-parses the input's text form.
            if (toInputProcessor.DataProcessorType != toOutputProcessor.DataProcessorType)
            {
                throw new CIFLException(eALVIVIAMessageCode.XMPFunctionProcessorTypeDoNotMatch,
                    toInputProcessor.DataProcessorType.ToString(),
                    toOutputProcessor.DataProcessorType.ToString());
            }
            // The encoding characters must match as well, or the re-parse would split fields
            // differently.
            if (toInputProcessor.EncodingCharacters != toOutputProcessor.EncodingCharacters)
            {
                throw new CIFLException(eALVIVIAMessageCode.XMPFunctionEncodingCharactersDoNotMatch,
                    toInputProcessor.EncodingCharacters,
                    toOutputProcessor.EncodingCharacters);
            }

            //no clean up output processor
            //no parse for invalid input processor
            toOutputProcessor.Parse(toInputProcessor.ToString());
        }

        /// <summary>
        /// Checks if variable exists.
        /// </summary>
        /// <param name="tsVariableName">Variable name</param>
        /// <returns></returns>
        public string XMPGlobalVariableIsSet(string tsVariableName)
        {
            // Variables are checked by exact, case-sensitive name.
            if (!CVariable.GetInstance.GetGeneric().ContainsKey(tsVariableName))
                return "0";
            return "1";
        }

        /// <summary>
        /// Set a variable.
        /// </summary>
        /// <param name="tsVariableName">Variable name</param>
        /// <param name="tsValue">Value</param>
        /// <returns></returns>
        public void XMPGlobalVariableSet(string tsVariableName, string tsValue)
        {
            // A null name throws ArgumentNullException from the dictionary, here and in the other
            // variable methods.
            Dictionary<string, string> loVariables = CVariable.GetInstance.GetGeneric();
            // Setting an existing name overwrites its value.
            loVariables[tsVariableName] = tsValue;
        }

        /// <summary>
        /// Returns the value of a variable.
        /// </summary>
        /// <param name="tsVariableName">Variable name</param>
        /// <returns>Value</returns>
        public string XMPGlobalVariableGet(string tsVariableName)
        {
            Dictionary<string, string> loVariables = CVariable.GetInstance.GetGeneric();
            string lsValue;
            if (loVariables.ContainsKey(tsVariableName))
            {
                // A stored null is returned as null, and IsSet still reports "1" for that name.
                lsValue = loVariables[tsVariableName];
            }
            else
            {
                // Reading an unset variable is an error, unlike the IsSet check.
                throw new CIFLException(eALVIVIAMessageCode.VariableDoesNotExistInGlobalVariableList, tsVariableName);
            }
            return lsValue;
        }

        /// <summary>
        /// Clear a variable.
        /// </summary>
        /// <param name="tsVariableName">Variable name</param>
        /// <returns></returns>
        public void XMPGlobalVariableClear(string tsVariableName)
        {
            Dictionary<string, string> loVariables = CVariable.GetInstance.GetGeneric();
            // Clearing a name that was never set does nothing.
            loVariables.Remove(tsVariableName);
        }

        /// <summary>
        /// Clear all variables.
        /// </summary>
        /// <returns></returns>
        public void XMPGlobalVariableClearAll()
        {
            Dictionary<string, string> loVariables = CVariable.GetInstance.GetGeneric();
            // This removes the variables of every node in the process, not just this one.
            loVariables.Clear();
        }
        #endregion

        #endregion
    }
}
