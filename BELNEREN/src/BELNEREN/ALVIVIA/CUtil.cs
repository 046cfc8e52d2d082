using System;
using System.Diagnostics;
using System.Text;
using System.Linq;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Collection of string and record utility methods
    /// </summary>
    public class CUtil
    {
        #region Extension Methods

        /// <summary>
        ///  
        ///  This method will automatically apply the escape sequence and then split the string into an
        ///  array of string basedupon the regular expression parameter.
        ///  The string "Test | This | String" will have the split character " | " removed.  Do not
        ///  include the split character in the escapeSequence.
        ///  EscapeSequence will not be outputted in resulting strings.
        /// </summary>
        internal static string[] SplitWithEscape(string tsOriginalString, char tcDelimitingCharacter,
            char tcEscapingCharacter)
        {
            // The char overloads pass the delimiter as a one-character string. Without the flag
            // the escape character is kept, and StringSplitOptions.None keeps empty entries, so
            // "a||b" gives ["a", "", "b"].
            return SplitWithEscape(tsOriginalString, tcDelimitingCharacter.ToString(), tcEscapingCharacter,
                StringSplitOptions.None, false);
        }

        internal static string[] SplitWithEscape(string tsOriginalString, char tcDelimitingCharacter,
            char tcEscapingCharacter, bool tbRemoveEscapingCharacter)
        {
            return SplitWithEscape(tsOriginalString, tcDelimitingCharacter.ToString(), tcEscapingCharacter,
                StringSplitOptions.None, tbRemoveEscapingCharacter);
        }

        internal static string[] SplitWithEscape(string tsOriginalString, string tsDelimitingString, char tcEscapingCharacter)
        {
            return SplitWithEscape(tsOriginalString, tsDelimitingString, tcEscapingCharacter, StringSplitOptions.None);
        }
        
        internal static string[] SplitWithEscape(string tsOriginalString, string tsDelimitingString, char tcEscapingCharacter, bool tbRemoveEscapingCharacter)
        {
            return SplitWithEscape(tsOriginalString, tsDelimitingString, tcEscapingCharacter, StringSplitOptions.None, tbRemoveEscapingCharacter);
        }
        
        internal static string[] SplitWithEscape(string tsOriginalString, char tcDelimitingCharacter,
            char tcEscapingCharacter, StringSplitOptions teStringSplitOption)
        {
            return SplitWithEscape(tsOriginalString, tcDelimitingCharacter.ToString(), tcEscapingCharacter,
                teStringSplitOption, false);
        }

        internal static string[] SplitWithEscape(string tsOriginalString, char tcDelimitingCharacter,
            char tcEscapingCharacter, StringSplitOptions teStringSplitOption, bool tbRemoveEscapingCharacter)
        {
            return SplitWithEscape(tsOriginalString, tcDelimitingCharacter.ToString(), tcEscapingCharacter,
                teStringSplitOption, tbRemoveEscapingCharacter);
        }

        internal static string[] SplitWithEscape(string tsOriginalString, string tsDelimitingString, char tcEscapingCharacter,
            StringSplitOptions teStringSplitOption)
        {
            return SplitWithEscape(tsOriginalString, tsDelimitingString, tcEscapingCharacter,
                teStringSplitOption, false);
        }

        /// <summary>
        /// Both placeholders are random numbers from 100000 to 999998 that do not occur in the
        /// input. Doubled escapes are hidden first, so "\\|" splits after "\\". Escaped delimiters
        /// are hidden next, then the string is split and the placeholders are restored. With '|'
        /// and '\', "a\|b|c" gives ["a\|b", "c"], or ["a|b", "c"] when the escape character is
        /// removed.
        /// </summary>
        public static string[] SplitWithEscape(string tsOriginalString, string tsDelimitingString, char tcEscapingCharacter,
            StringSplitOptions teStringSplitOption, bool tbRemoveEscapingCharacter)
        {

            Random loRandomNumberGenerator = new Random();
            int lnEscapedCharacter = loRandomNumberGenerator.Next(100000, 999999);

            // The number is drawn again until the input does not contain it. A null input throws
            // here.
            while (tsOriginalString.Contains(lnEscapedCharacter.ToString()))
            {
                lnEscapedCharacter = loRandomNumberGenerator.Next(100000, 999999);
            }

            string lsEscapedCharacter = lnEscapedCharacter.ToString();
            // This must run before the escaped-delimiter replace. In the other order, "\\|" would
            // read as a backslash followed by an escaped delimiter and would not split. Replace
            // works left to right, so "\\\|" hides one pair and leaves an escaped delimiter.
            tsOriginalString = tsOriginalString.Replace(string.Format("{0}{0}", tcEscapingCharacter), lsEscapedCharacter);

            // If there were no doubled escapes, this may reuse the first number. That causes no
            // harm, because the first placeholder then has no occurrences.
            while (tsOriginalString.Contains(lnEscapedCharacter.ToString()))
            {
                lnEscapedCharacter = loRandomNumberGenerator.Next(100000, 999999);
            }

            string lsEscapedDelimitingCharacter = lnEscapedCharacter.ToString();
            // A lone escape that is not followed by the delimiter is left as it is and stays in
            // the output, e.g. "a\b", whatever the removal flag.
            tsOriginalString = tsOriginalString.Replace(tcEscapingCharacter + tsDelimitingString, lsEscapedDelimitingCharacter);

            // With StringSplitOptions.None the result has one more entry than there are unescaped
            // delimiters. An empty input gives [""].
            string[] laReturnArray = tsOriginalString.Split(new string[] { tsDelimitingString}, teStringSplitOption);

            for (int i = 0; i < laReturnArray.Length; i++)
            {
                if (tbRemoveEscapingCharacter)
                {
                    laReturnArray[i] = laReturnArray[i].Replace(lsEscapedDelimitingCharacter, tsDelimitingString);
                }
                else
                {
                    laReturnArray[i] = laReturnArray[i].Replace(lsEscapedDelimitingCharacter, tcEscapingCharacter + tsDelimitingString);
                }

                // Doubled escapes are always restored as pairs, even when
                // tbRemoveEscapingCharacter is set.
                laReturnArray[i] = laReturnArray[i].Replace(lsEscapedCharacter, string.Format("{0}{0}", tcEscapingCharacter));
            }

            return laReturnArray;
        }// end SplitWithEscape()

        #endregion

        /// <summary>
        /// Reads the one-letter prefix of a record. "D|abc" gives RawMessageData with "abc",
        /// "X|abc" gives Unknown with "abc", and "abc" gives Unknown with "abc".
        /// </summary>
        public static eRecordType GetIFSRecordType(string tsIFSRecord, out string tsRawRecord)
        {
            eRecordType leRecordType = eRecordType.Unknown;
            tsRawRecord = tsIFSRecord;
            
            // A record must start with a type letter followed by '|'; anything else is Unknown and
            // is returned unchanged.
            if (tsIFSRecord != null && tsIFSRecord.Length >= 2 && tsIFSRecord[1] == '|')
            {
				switch( tsIFSRecord[0] )
				{
                    case 'F':
					    leRecordType = eRecordType.FilePointer;
					    break;
                    case 'B':
					    leRecordType = eRecordType.EndOfBatch;
					    break;
                    case 'D':
					    leRecordType = eRecordType.RawMessageData;
					    break;
			        case 'G':
					    leRecordType = eRecordType.RegenerateBatch;
					    break;
                    // S is read as TimerRecord, but SetIFSRecordType writes no prefix for it, so
                    // "S|x" written back comes out as "x".
                    case 'S':
					    leRecordType = eRecordType.TimerRecord;
					    break;
		            default:
					    leRecordType = eRecordType.Unknown;
					    break;
				}
				
		        // The prefix is stripped even for an unrecognized letter. A record that is only
		        // "F|" keeps the full input as its raw record.
		        if( tsIFSRecord.Length > 2 )
		        {
			        tsRawRecord = tsIFSRecord.Substring( 2 );
                }
			}
			return leRecordType;
        }

        /// <summary>
        /// Reverses GetIFSRecordType for F, B, D and G. An empty or null raw record gives e.g.
        /// "F|", which GetIFSRecordType reads as FilePointer with the raw record "F|", not an empty
        /// string.
        /// </summary>
        public static string SetIFSRecordType(eRecordType teIFSRecordType, string tsRawRecord)
        {
	        // Only the F, B, D and G prefixes are written. Every other type returns the raw record
	        // unchanged.
	        switch( teIFSRecordType )
	        {
		        case eRecordType.FilePointer:
			        return "F|" + tsRawRecord;
                case eRecordType.EndOfBatch:
			        return "B|" + tsRawRecord;
                case eRecordType.RawMessageData:
			        return "D|" + tsRawRecord;
                case eRecordType.RegenerateBatch:
			        return "G|" + tsRawRecord;
		        case eRecordType.Unknown:
		        default:
			        return tsRawRecord;
	        }
        }

        /// <summary>
        /// 
        /// This checks if a string's substring matches a sub string while ignoring the search string
        /// if it is preceeded with an escape sequence.
        /// 
        /// Inputs:
        ///  string tsString - the sting to look in
        ///  tsSearchString - the substring to look for
        ///  tsEscapeSequence - the sequence that escapes the search string
        /// 
        /// Outputs:
        /// 
        ///  bool - returns true if a substring other than the escaped sequence(s)
        ///  exists in the string
        /// 
        /// Algorithm: 
        /// </summary>
        public static bool StringContainsWithEscape(string tsString,
           string tsSearchString, string tsEscapeSequence)
        {
            // Searches from index 0. The result is true only for an occurrence that is not
            // preceded by the escape sequence.
            return !(StringIndexOfWithEscape(tsString, tsSearchString, tsEscapeSequence) == -1);
        }

        /// <summary>
        /// 
        /// This checks if a string's substring matches a sub string while ignoring the search string
        /// if it is preceeded with an escape sequence.
        /// 
        /// Inputs:
        ///  string tsString - the sting to look in
        ///  tsSearchString - the substring to look for
        ///  tsEscapeSequence - the sequence that escapes the search string
        ///  tnStartingLocation - the location in the search string to start looking for tsSearchString
        /// Outputs:
        /// 
        ///  int - the index of the first occurance of tsSearchString in tsString.  returns -1 if the string
        ///  is not found
        /// 
        /// Algorithm: 
        /// </summary>
        public static int StringIndexOfWithEscape(string tsString, string tsSearchString, string tsEscapeSequence,
            int tnStartingLocation) 
        {
            Random loRandomNumberGenerator = new Random();
            // The placeholder has the same length as escape plus search, so indexes after it do
            // not move. With "|" and "\", "a\|b|c" becomes "a48b|c", giving 4. If more than six
            // characters are needed, it is left-padded with spaces.
            int lnUniqueStringLength = (tsSearchString + tsEscapeSequence).Length;
            int lnEscapedCharacter;
            string lsEscapedCharacter;

            do
            {
                lnEscapedCharacter = loRandomNumberGenerator.Next(100000, 999999);

                if (lnEscapedCharacter.ToString().Length >= lnUniqueStringLength)
                {
                    lsEscapedCharacter = lnEscapedCharacter.ToString().Substring(0, lnUniqueStringLength);
                }
                else
                {
                    lsEscapedCharacter = lnEscapedCharacter.ToString().PadLeft(lnUniqueStringLength);
                }
            }
            // Check to see if the search string also has the escape sequence
            while (lsEscapedCharacter == tsSearchString);

            // Doubled escapes get no special treatment here, so in "\\|" the delimiter still
            // counts as escaped, unlike SplitWithEscape. tnStartingLocation is applied after the
            // replace, which holds because lengths are kept.
            tsString = tsString.Replace(tsEscapeSequence + tsSearchString, lsEscapedCharacter);
            return tsString.IndexOf(tsSearchString, tnStartingLocation);
        }
        
        /// <summary>
        /// 
        /// Searches for tsSearchString in tsString using the escape sequence
        /// 
        /// 
        /// Inputs:
        ///  string tsString - string to search the string in
        ///  string tsSearchString - the string to search for
        ///  string tsEscapeSequence - the escape sequence before the search string
        /// 
        /// Outputs:
        /// 
        /// Return: position of the searchstring
        /// </summary>
        public static int StringIndexOfWithEscape(string tsString,
           string tsSearchString, string tsEscapeSequence)
        {
            return StringIndexOfWithEscape(tsString, tsSearchString, tsEscapeSequence, 0);
        }

        /// <summary>
        /// 
        /// This function replaces all blocking characters of value with blank spaces or EOT.
        /// 
        /// Inputs:
        /// value, a string
        /// 
        /// Outputs: 
        /// 
        /// Return: Returns the value of the input where the blocking characters were replaced in the string
        /// with the retVal value (normally a blank space or EOT.).
        /// 
        /// Algorithm: 
        /// </summary>
        public static string ConvertBlockingChars(string value, System.Text.Encoding encod)
        {
            string retVal = "";

            if (value != null && value.Trim() != string.Empty)
            {
                // Split out the blocking chars.
                int lnCount = 0;
                // value is a comma-separated list of decimal byte values, such as "2,3". Each
                // entry must fit in a byte, or Convert.ToByte throws. Null or blank input gives an
                // empty string.
                byte[] laBlockingChars = new byte[value.Split(',').Length];

                foreach (string lsVal in value.Split(','))
                {
                    if (lsVal.Trim() != "")
                    {
                        // Convert.ToByte accepts surrounding spaces, so "2, 3" parses the same as
                        // "2,3".
                        laBlockingChars[lnCount] = Convert.ToByte(lsVal);
                        lnCount++;
                    }
                }

                // The bytes are taken as ASCII and converted into encod before decoding, so "2,3"
                // yields the control characters 0x02 and 0x03.
                retVal = encod.GetString(System.Text.Encoding.Convert(System.Text.Encoding.ASCII, encod, laBlockingChars, 0, lnCount));
            }
            else
            {
                // replace with a null value
                retVal = string.Empty;
            }

            return retVal;
        }//end ConvertBlockingChars()

        #region Surgery   

        /// <summary>
        /// 
        /// Connects to a mapped drive using credentials from an external provider.
        /// 
        /// Inputs:
        /// string UserName - user account whith rights to the directory
        /// string Password - password for the user account
        /// string Domain - domain to which the user account belongs
        /// string DirectoryPath - the directory being connected to
        /// 
        /// Outputs: 
        /// 
        /// Return: none
        /// 
        /// Algorithm: Runs the net use command described by the parameters and
        /// waits for it to terminate.
        /// </summary>
        public static void NetUse(string UserName, string Password, string Domain, string DirectoryPath)
        {
            string lsCommandText = "USE {0} {1} /USER:{2}";
            // All trailing backslashes are removed, so "\\srv\share\" is passed as "\\srv\share".
            if (DirectoryPath.EndsWith(@"\"))
            {
                DirectoryPath = DirectoryPath.TrimEnd(new char[] { '\\' });
            }

            if (Domain == null || Domain == string.Empty)
            {
                // An empty or null domain gives a user of the form ".\UserName".
                Domain = ".";
            }

            // With path P, password W and user U in domain D, the arguments are: USE "P" "W"
            // /USER:"D\U".
            string lsFinalCommand = string.Format(lsCommandText, _QuoteArgument(DirectoryPath), _QuoteArgument(Password),
                _QuoteArgument(Domain + "\\" + UserName));

            Process loRunner = new Process();
            ProcessStartInfo loRunnerInfo = new ProcessStartInfo();
            loRunnerInfo.FileName = "net";
            loRunnerInfo.Arguments = lsFinalCommand;
            loRunnerInfo.CreateNoWindow = true;
            loRunnerInfo.UseShellExecute = false;
            loRunnerInfo.RedirectStandardOutput = true;
            loRunner.StartInfo = loRunnerInfo;

            // Start throws if net cannot be launched. The timeout and exit-code checks below run
            // only once it has started.
            loRunner.Start();

            int lnMaxTries = 20;
            int lnSleepInterval = 1;
            int lnCounter = 0;

            // Polls once a second for up to 20 tries, about 20 seconds. A non-zero exit code is
            // raised as an error.
            while (!loRunner.HasExited && lnCounter < lnMaxTries)
            {
                lnCounter++;
                System.Threading.Thread.Sleep(lnSleepInterval * 1000);
            }

            if (!loRunner.HasExited)
            {
                throw new ApplicationException(string.Format("Net use timed out in {0} seconds.", lnMaxTries * lnSleepInterval));
            }
            else
            {
                if (loRunner.ExitCode != 0)
                {
                    throw new ApplicationException(string.Format("Net Use failed with exit code of '{0}'."
                        , loRunner.ExitCode));
                }
            }
        }

        /// <summary>
        /// Wraps a value in quotes so that it is passed to the command as a single argument.
        /// </summary>
        private static string _QuoteArgument(string tsValue)
        {
            // Embedded quotes become \" and trailing backslashes are doubled, so the closing quote
            // is not read as escaped: C:\dir\ gives "C:\dir\\". Null gives "".
            string lsValue = (tsValue ?? string.Empty).Replace("\"", "\\\"");
            int lnTrailingBackslashes = lsValue.Length - lsValue.TrimEnd('\\').Length;
            return "\"" + lsValue + new string('\\', lnTrailingBackslashes) + "\"";
        }
        #endregion
    }
}
