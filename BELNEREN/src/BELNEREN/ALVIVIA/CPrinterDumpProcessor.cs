using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Data.SqlServerCe;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Read-only view of a printer dump: the text is split into lines once, and paths of the form
    /// "line [selector]" read from it. Every editing member throws BadMethodCall.
    /// </summary>
    public class CPrinterDumpProcessor : IDataProcessor
    {
        #region Member Variables

        /// <summary>
        /// Default encoding character.
        /// </summary>
        private string msEncodingCharacters = "\r\n";

        /// <summary>
        /// List of strings, which is the ordered printer dump lines.
        /// </summary>
        private string[] maLines;

        #endregion
        #region Constructors

        /// <summary>
        /// Construct a CPrinterDumpProcessor.
        /// </summary>
        public CPrinterDumpProcessor()
        {
        }
        /// <summary>
        /// Construct a CPrinterDumpProcessor with the given encoding character.
        /// </summary>
        /// <param name="tsEncodingCharacters">The given encoding character.</param>
        public CPrinterDumpProcessor(string tsEncodingCharacters)
        {
            // A null or empty separator keeps the default CR LF, so maLines is never split on an
            // empty separator.
            if (tsEncodingCharacters != null && tsEncodingCharacters != string.Empty)
            {
                msEncodingCharacters = tsEncodingCharacters;
            }
        }

        /// <summary>
        /// Construct a CPrinterDumpProcessor with the given encoding character and printer dump.
        /// </summary>
        /// <param name="tsEncodingCharacters">The given encoding character.</param>
        /// <param name="tsPrinterDumpMessage">The given printer dump message.</param>
        public CPrinterDumpProcessor(string tsEncodingCharacters, string tsPrinterDumpMessage)
        {
            if (tsEncodingCharacters != null && tsEncodingCharacters != string.Empty)
            {
                msEncodingCharacters = tsEncodingCharacters;
            }
            // An empty message is not parsed, so maLines stays null and Get and ToString throw
            // EmptyPrinterDumpProcessor until Parse is called.
            if (tsPrinterDumpMessage != null && tsPrinterDumpMessage != string.Empty)
            {
                Parse(tsPrinterDumpMessage);
            }
        }

        #endregion
        #region IDataProcessor Members

        /// <summary>
        /// Append data to the end of the printer dump message.
        /// </summary>
        /// <param name="tsDataValue">The data to append to the printer dump message.</param>
        public void Append(string tsDataValue)
        {
            throw new CIFLException(eALVIVIAMessageCode.BadMethodCall, "CPrinterDumpProcessor:Append");
        }

        /// <summary>
        /// Clear the portions of the PrinterDump message being managed by this DataProcessor.
        /// </summary>
        public void Clear()
        {
            // After Clear, Get and ToString throw EmptyPrinterDumpProcessor, and DeepCopy returns
            // an unparsed copy, until Parse is called again.
            maLines = null;
        }

        /// <summary>
        /// Returns a deep copy of the IDataProcessor.
        /// </summary>
        /// <returns></returns>
        public IDataProcessor DeepCopy()
        {
            // The copy is rebuilt from ToString, which joins with the same separator, so it splits
            // into the same lines. A message holding one empty line copies as unparsed, because
            // the constructor skips Parse for an empty string.
            if (maLines == null)
            {
                return new CPrinterDumpProcessor(msEncodingCharacters);
            }
            return new CPrinterDumpProcessor(msEncodingCharacters, ToString());
        }

        /// <summary>
        /// Gets and sets the encoding character used wihtin the system.
        /// </summary>
        public string EncodingCharacters
        {
            get { return msEncodingCharacters; }
            // The separator is fixed at construction; this setter always throws.
            set { throw new CIFLException(eALVIVIAMessageCode.SetEncodingCharOnceOnly); }
        }

        /// <summary>
        /// Check if a given data path exists.
        /// </summary>
        /// <param name="tsDataPath">The given data path.</param>
        /// <returns>Whether the given data path exists.</returns>
        public bool Exists(string tsDataPath)
        {
            // Only a line index past the end gives null here. A character position past the end of
            // a line throws from Substring, so that case throws instead of returning false.
            return !(Get(tsDataPath) == null);
        }

        /// <summary>
        /// Get the data value at the given path in the PrinterDump message.
        /// </summary>
        /// <param name="tsPath">The path relative to the start of the message.</param>
        /// <returns>The data at that path.</returns>
        public string Get(string tsDataPath)
        {
            if (maLines == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyPrinterDumpProcessor);
            }

            // A path is a zero-based line number followed by a bracketed selector, for example "3
            // [0,4]". Surrounding spaces are allowed because the test runs on the trimmed path. A
            // null path throws NullReferenceException.
            Regex loXPathRegex = new Regex(@"^\d+\s*\[.+\]$");

            if (!loXPathRegex.IsMatch(tsDataPath.Trim()))
            {
                throw new CIFLException(eALVIVIAMessageCode.XPathInvalid,
                    string.Format("{0} is not a valid format in CPrinterDumpProcessor:Get()", tsDataPath));
            }

            int ciPosBracket = tsDataPath.IndexOf('[');
            // The line index is zero-based. "2 [5,3]" reads maLines[2], and an index equal to
            // maLines.Length or more returns null.
            int ciLocate = int.Parse(tsDataPath.Substring(0, ciPosBracket).Trim());

            // The regex allows digits only, so ciLocate is never negative and only the upper bound
            // needs checking. A number too large for int makes int.Parse throw OverflowException.
            if (ciLocate > maLines.Length - 1)
            {
                return null;
            }

            string csValue = maLines[ciLocate];
            // The selector is the trimmed text between the first '[' and the last ']'. "2 [ 5,3 ]"
            // gives "5,3".
            string csXp = tsDataPath.Substring(ciPosBracket + 1, tsDataPath.LastIndexOf(']') - ciPosBracket - 1).Trim();

            // The format check accepts "3 [ ]" because a space satisfies .+, but that trims to
            // empty here.
            if (csXp == "")
            {
                throw new CIFLException(eALVIVIAMessageCode.XPathInvalid,
                    string.Format("{0} is not a valid format in CPrinterDumpProcessor:Get()", tsDataPath));
            }

            // Check for format start, length
            loXPathRegex = new Regex(@"^\d+\s*,\s*\d+$");
            if (loXPathRegex.IsMatch(csXp))
            {
                string[] values = csXp.Split(',');
                // Start and length are zero-based character counts: "5,3" on "ABCDEFGHIJ" returns
                // "FGH". int.Parse accepts the spaces left around the comma. A range past the end
                // of the line throws ArgumentOutOfRangeException.
                return csValue.Substring(int.Parse(values[0]), int.Parse(values[1]));
            }
            // Check for format start-"text"
            loXPathRegex = new Regex(@"^\d+\s*-\s*'.+'");
            if (loXPathRegex.IsMatch(csXp))
            {
                // Only values[0] is used, so a dash inside the quoted text does not affect the
                // start position.
                string[] values = csXp.Split('-');
                // The text between the first quote and the last character is used, with \' turned
                // back into '. "4-'X'" passes start 4 and text "X".
                return CFunctions.ParseToString(csValue, int.Parse(values[0]),
                    csXp.Substring(csXp.IndexOf('\'') + 1, csXp.Length - csXp.IndexOf('\'') - 2)
                    .Replace("\\'", "'"));
            }

            // Check for start format
            loXPathRegex = new Regex(@"^\d+$");
            if (loXPathRegex.IsMatch(csXp))
            {
                // A start equal to the line length returns an empty string. A larger start throws.
                return csValue.Substring(int.Parse(csXp));
            }
            // Check for "text", start format             
            loXPathRegex = new Regex(@"'.+'\s*,\s*\d+");
            // This pattern is not anchored. Any selector with a quoted part followed by a comma
            // and digits is handled here, before the quote scan below.
            if (loXPathRegex.IsMatch(csXp))
            {
                // The text runs from after the leading quote to the last quote; the number after
                // the last comma is the second argument.
                string cssString = csXp.Substring(1, csXp.LastIndexOf('\'') - 1);
                return CFunctions.ParseFromString(csValue, cssString.Replace("\\'", "'"),
                    int.Parse(csXp.Substring(csXp.LastIndexOf(',') + 1)));
            }
            // Check for "text"-"text"
            if (csXp.StartsWith("'"))
            {
                char[] csChars = csXp.ToCharArray();
                StringBuilder loTargetString = new StringBuilder();
                bool inQuote = false;
                // i holds the position of the latest backslash, so a quote directly after it
                // (ciIndex == i + 1) is kept as text rather than closing the quote. The backslash
                // is appended too and removed by the later Replace.
                int i = -1;
                int ciIndex = 0;
                foreach (char item in csChars)
                {
                    ciIndex++;
                    // Because csXp starts with a quote here, the first character only opens the
                    // quote, and the text is collected from the second character on.
                    if (item == '\'' && !inQuote)
                    {
                        inQuote = true;
                        continue;
                    }
                    else if (inQuote)
                    {
                        if (item == '\\')
                        {
                            i = ciIndex;
                        }
                        if (item == '\'' && ciIndex != i + 1)
                        {
                            inQuote = false;
                            break;
                        }
                        loTargetString.Append(item);
                    }
                }

                // ciIndex counts characters up to and including the closing quote. For "'AB'" the
                // loop stops at 4, which equals the length, so it is a single text. For "'A'-'B'"
                // it stops at 3 and the rest "-'B'" gives the second text "B".
                if (ciIndex == csXp.Length) // "text"
                {
                    return CFunctions.ParseString(csValue, loTargetString.ToString().Replace("\\'", "'"));
                }
                else // "text"-"text"
                {
                    string cssString = csXp.Substring(ciIndex).Trim();
                    loXPathRegex = new Regex(@"-\s*'.+'");
                    // The test runs on the whole selector. When no dash and quoted text follow the
                    // first text, control reaches the XPathInvalid throw below.
                    if (loXPathRegex.IsMatch(csXp))
                    {
                        int lnQuoteIndex = cssString.IndexOf('\'');
                        string s2 = cssString.Substring(lnQuoteIndex + 1, cssString.Length - lnQuoteIndex - 2).Replace("\\'", "'");
                        return CFunctions.ParseString(csValue, loTargetString.ToString().Replace("\\'", "'"), s2);
                    }
                }
            }
            // enter wrong format, throw a exception.
            throw new CIFLException(eALVIVIAMessageCode.XPathInvalid,
                string.Format("{0} is not a valid format in CPrinterDumpProcessor:Get()", tsDataPath));
        }

        /// <summary>
        /// Get the data in the Printer Dump message which surrounds the specified range.
        /// </summary>
        /// <param name="tsFromPath">The from where data read begins.and untill the tsToPath.</param>
        /// <param name="tsToPath">The path to the data where the final data is to be read.</param>
        /// <returns>The specified range of data as found in the Printer Dump message.</returns>
        public string Get(string tsFromPath, string tsToPath)
        {
            // Ranges across two paths are not supported. Only the single-path Get reads data.
            throw new CIFLException(eALVIVIAMessageCode.BadMethodCall, "CPrinterDumpProcessor:Get");
        }

        /// <summary>
        /// Insert data into the printer dump message.
        /// </summary>
        /// <param name="tsDataPath">The path to where the data is to be inserted.</param>
        /// <param name="tsDataValue">The data to insert.</param>
        public void Insert(string tsDataPath, string tsDataValue)
        {
            throw new CIFLException(eALVIVIAMessageCode.BadMethodCall, "CPrinterDumpProcessor:Insert");
        }

        /// <summary>
        /// Parse a Printer Dump message for use within this IDataProcessor.
        /// </summary>
        /// <param name="tsPrinterDumpMessage">The string containing the printer dump to convert to 
        /// a format able to be processed by this IDataProcessor.</param>
        public void Parse(string tsPrinterDumpMessage)
        {
            // StringSplitOptions.None keeps empty lines, so line numbers match the source.
            // "a\r\nb\r\n" gives three lines, the last one empty.
            maLines = tsPrinterDumpMessage.Split(new string[] { msEncodingCharacters }, StringSplitOptions.None);
        }

        /// <summary>
        /// Remove data from the IDataProcessor found at the given path.
        /// </summary>
        /// <param name="tsDataPath">The data path of the data to remove.</param>
        public void Remove(string tsDataPath)
        {
            throw new CIFLException(eALVIVIAMessageCode.BadMethodCall, "CPrinterDumpProcessor:Remove");
        }

        /// <summary>
        /// Set data in the IDataProcessor at the given path to the given value.
        /// </summary>
        /// <param name="tsDataPath">The path of the data to change.</param>
        /// <param name="tsDataValue">The value to set the data to.</param>
        public void Set(string tsDataPath, string tsDataValue)
        {
            throw new CIFLException(eALVIVIAMessageCode.BadMethodCall, "CPrinterDumpProcessor:Set");
        }

        /// <summary>
        /// Get a string representation of the data in the IDataProcessor.
        /// </summary>
        /// <returns>A string representation of the data in the IDataProcessor.</returns>
        public override string ToString()
        {
            if (maLines == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyPrinterDumpProcessor);
            }

            StringBuilder loSB = new StringBuilder();

            // Separators go between lines only, which makes this the inverse of Parse.
            // ["a","b",""] joins back to "a\r\nb\r\n".
            for (int lnIndex = 0; lnIndex < maLines.Length; lnIndex++)
            {

                if (lnIndex != 0)
                {
                    loSB.Append(msEncodingCharacters);
                }
                loSB.Append(maLines[lnIndex]);
            }

            return loSB.ToString();
        }
        #endregion

        #region IDataProcessor Members

        public eDataProcessorType DataProcessorType
        {
            // The enum member is found by this class's name, so renaming the class requires a
            // matching eDataProcessorType member.
            get { return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), this.GetType().Name); }
        }

        #endregion
    }
}
