using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Parses an HL7 message into segments and fields, and allows getting, setting,
    /// inserting and removing values by using HL7 data paths.
    /// </summary>
    public class CHL7Processor : IDataProcessor
    {
        /// <summary>
        /// Text that starts with a header re-reads the separators, and every segment is written
        /// with them afterwards. Other text must use the separators already set, otherwise
        /// parseHelper throws. Null or blank text changes nothing.
        /// </summary>
        public void Append(string tsDataValue)
        {
            List<List<string>> loNewSegments = parseHelper(tsDataValue);
            if (loNewSegments != null)
            {
                if (maSegments == null)
                {
                    maSegments = new List<List<string>>();
                }
                maSegments.AddRange(loNewSegments);
                // The last appended segment becomes current.
                mnCurrentSegment = maSegments.Count - 1;
            }
        }

        /// <summary>
        /// The separators are kept, so text without a header can still be appended or parsed after
        /// a Clear. maSegments stays as an empty list, and methods that require segments then
        /// report an empty processor.
        /// </summary>
        public void Clear()
        {
            if (maSegments != null)
            {
                foreach (List<string> loSegment in maSegments)
                {
                    if (loSegment != null)
                    {
                        loSegment.Clear();
                    }
                }
                maSegments.Clear();
            }
            mnCurrentSegment = -1;
        }

        public IDataProcessor DeepCopy()
        {
            if (maSegments != null)
            {
                // The copy is made by writing the message out and parsing it again, so it shares
                // no lists with this instance.
                return new CHL7Processor(ToString());
            }
            return new CHL7Processor();
        }

        public string EncodingCharacters
        {
            get
            {
                // (char)0 and null mean "not yet set". Until a header has been parsed or the
                // setter has run, this returns null and most operations throw.
                if (mcEscapeCharacter == ((char)0)
                    || mcFieldSeparator == ((char)0)
                    || mcRepeatSeparator == ((char)0)
                    || mcSubFieldSeparator == ((char)0)
                    || mcSubSubFieldSeparator == ((char)0)
                    || msSegmentSeparator == null)
                {
                    return null;
                }
                // The output order is field, subfield, repeat, escape, sub-subfield, then segment
                // separator. The setter reads the same order, so a value read here can be assigned
                // back unchanged.
                return string.Format("{0}{1}{2}{3}{4}{5}",
                    mcFieldSeparator,
                    mcSubFieldSeparator,
                    mcRepeatSeparator,
                    mcEscapeCharacter,
                    mcSubSubFieldSeparator,
                    msSegmentSeparator);
            }
            set
            {
                // Six characters are the minimum: five single separators plus a segment separator
                // of at least one character.
                if (value.Length < 6)
                {
                    throw new CIFLException(eALVIVIAMessageCode.EncodingCharaterStringIsNotValid,
                        value,
                        "6");
                }
                // Assigning new separators does not rewrite stored field text. Only the joins
                // between fields and segments, and header field 2 of each first header occurrence,
                // use the new characters on output.
                mcFieldSeparator = value[0];
                mcSubFieldSeparator = value[1];
                mcRepeatSeparator = value[2];
                mcEscapeCharacter = value[3];
                mcSubSubFieldSeparator = value[4];
                // The segment separator is everything from position 5 onward, so it may be two
                // characters long, such as "\r\n".
                msSegmentSeparator = value.Substring(5);
            }
        }

        /// <summary>
        /// An absent or empty value reads as null and does not exist. A value sent as the explicit
        /// null token reads as an empty string and does exist. Get moves the current segment, and
        /// on an empty processor or a malformed path it throws rather than returning false.
        /// </summary>
        public bool Exists(string tsDataPath)
        {
            if (Get(tsDataPath) == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Parses segment, fields, and return the value of the referred variable
        /// Example of path => "MSH.1, MSH.1.2, PID[2].3[1].3, PID.1[2].3, PV1.1[1].18.2[1].1.1.[1]"		
        /// 
        /// </summary>
        public string Get(string tsDataPath)
        {
            // Checking for empty data processor

            if (maSegments == null || maSegments.Count == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyHL7DataProcessor);
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating data path
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // 4. If segment is not found, returning null
            if (lnSegmentIndex == Int32.MinValue)
            {
                return null;
            }

            // Checking for Segment index against existing data processor count
            if (lnSegmentIndex >= maSegments.Count)
            {
                throw new CIFLException(eALVIVIAMessageCode.SegmentIndexOutOfRange,
                    lnSegmentIndex.ToString(),
                    maSegments.Count.ToString());
            }

            // From here the resolved segment becomes current, even when the field turns out to be
            // missing and null is returned.
            List<string> loSegment = maSegments[lnSegmentIndex];


            // 5. Returning the entire segment and exiting the method if the path do not point to any field
            mnCurrentSegment = lnSegmentIndex;
            if (lnFieldIndex == Int32.MinValue)
            {
                // TrimEnd takes the separator's characters as a set, so any trailing mix of them
                // is removed, not only one exact separator.
                return buildHL7Message(mnCurrentSegment, mnCurrentSegment).TrimEnd(msSegmentSeparator.ToCharArray());
            }

            // 6. Returning null if the segment does not contain the field pointed out by the field index
            if (lnFieldIndex >= loSegment.Count)
            {
                return null;
            }

            // 7. Getting the field string
            string lsFieldString = getStringByFieldRepeater(loSegment[lnFieldIndex],
                lnFieldRepeaterIndex);

            // 8. Returning the field string if the data path is only referring to a field
            if (lsFieldString == null || lsFieldString == string.Empty || lnSubFieldIndex == Int32.MinValue)
            {
                // At this point null means the field is absent, and an empty string means it was
                // sent as the explicit null token. That empty string is returned even when the
                // path asks for a subfield or sub-subfield below it.
                return lsFieldString;
            }

            // 9. Parsing the field into subfields. 
            //    This allows for get by using a data path which points out a subfield	
            String[] larrSubFields = lsFieldString.Split(mcSubFieldSeparator);

            // 10. Returning null if the field does not contain the subfield pointed out by the subfield index
            if (lnSubFieldIndex > larrSubFields.Length)
            {
                return null;
            }

            // 11. Getting the subfield string
            string lsSubFieldString = getStringByFieldRepeater(larrSubFields[lnSubFieldIndex - 1],
                lnSubFieldRepeaterIndex);

            // 12. Returning null for an empty subfield, or the subfield string if the data path is only referring to a subfield			
            if (lsSubFieldString == null || lsSubFieldString == string.Empty)
            {
                // Unlike the field level, a subfield sent as the explicit null token also gives
                // null here.
                return null;
            }
            if (lnSubSubFieldIndex == Int32.MinValue)
            {
                return lsSubFieldString;
            }

            // 13. Parsing the subfield into subsubfields. 
            //     This allows for get by using a data path which points out a subsubfield	
            String[] larrSubSubFields = lsSubFieldString.Split(mcSubSubFieldSeparator);

            // 14. Returning null if the subfield does not contain the subsubfield pointed out by 
            //     the subsubfield index
            if (lnSubSubFieldIndex > larrSubSubFields.Length)
            {
                return null;
            }

            // 15. Returning the subsubsfield string.
            return getStringByFieldRepeater(larrSubSubFields[lnSubSubFieldIndex - 1],
                lnSubSubFieldRepeaterIndex);
        }

        /// <summary>
        /// Repeat numbers are 1-based. For "a~b", repeat 2 gives "b", and repeat 3 gives an empty
        /// string, which becomes null below.
        /// </summary>
        private string getStringByFieldRepeater(string tsFieldString,
            int tnRepeaterIndex)
        {
            string lsResult = string.Empty;

            // Returning the field string if there is not repeater index
            if (tnRepeaterIndex == Int32.MinValue)
            {
                lsResult = tsFieldString;
            }
            else
            {
                // 4. Parsing the field string using the repeat separator and then return the
                //    string if the repeater index is valid
                String[] larrFieldRepeaters = tsFieldString.Split(mcRepeatSeparator);

                // 5. Returning empty if there are no matching repeaters 
                if (tnRepeaterIndex > larrFieldRepeaters.Length)
                {
                    lsResult = string.Empty;
                }
                else
                {
                    lsResult = larrFieldRepeaters[tnRepeaterIndex - 1];
                }
            }

            // An absent or empty value becomes null. The HL7 explicit-null token "" (two double
            // quotes) becomes an empty string, so callers can tell "not sent" from "sent as null".
            if (lsResult == string.Empty)
            {
                lsResult = null;
            }
            // This mirrors Set, which stores an empty string as "" and stores null as nothing.
            if (lsResult == "\"\"")
            {
                lsResult = string.Empty;
            }

            return lsResult;
        }

        /// <summary>
        /// This method takes a given hl7 data path and returns the segment, field, subfield and
        /// subsubfield indexes.
        /// 
        /// Also, it validates the given data path against the business rules established for this 
        /// class:
        /// 
        /// 1. The path cannot be null or empty		
        /// 2. The maximun depth must be 4 nodes (Segment.Field.Subfield.SubSubField)
        /// 3. The segment name must to be 3 chars long
        /// 4. Any field, subfield, or subsubfield must be an Int32 number
        /// 5. Any of the fields, subfield, or subsubfield cannot be less than 1.
        /// 
        /// This method returns true if the data path starts with a segment name, and false
        /// if it starts with a field index.
        /// 
        /// </summary>
        private bool validateDataPath(string tsDataPath,
            out int tnSegmentIndex,
            out int tnFieldIndex,
            out int tnSubFieldIndex,
            out int tnSubSubFieldIndex,
            out int tnFieldRepeaterIndex,
            out int tnSubFieldRepeaterIndex,
            out int tnSubSubFieldRepeaterIndex)
        {
            // 1. Checking for non null data processor			
            if (maSegments == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyHL7DataProcessor);
            }

            // 2. Initializing results
            tnSegmentIndex = Int32.MinValue;
            // Int32.MinValue means "not given in the path" throughout this class. Callers test
            // every index against it.
            tnFieldIndex = Int32.MinValue;
            tnSubFieldIndex = Int32.MinValue;
            tnSubSubFieldIndex = Int32.MinValue;

            // 3. Validating empty data path
            if (tsDataPath == null || tsDataPath.Trim() == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.ParameterIsNullorEmpty,
                    "tsDataPath");
            }

            // 4. Parsing string based on the delimiter "."
            String[] larrPath = tsDataPath.Split(new Char[] { '.' });

            // 5. Any of the parsed components cannot be empty
            foreach (var lsPath in larrPath)
            {
                if (lsPath.Trim() == string.Empty)
                {
                    throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                        tsDataPath,
                        "any component of the path cannot be empty");
                }
            }

            // 6. Max depth for the path is 4 levels
            if (larrPath.Length > 4)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                    tsDataPath,
                    "path cannot be deeper than 4 levels");
            }

            // 7. Checking for numeric when there are 3 levels  (Field.Subfield.SubSubfield)
            //    Because is a starting path at the field level, we should validate against the 
            //    current segment index 
            int lnFieldStartingPosition = 0;
            int lnSegmentIndex = 0;
            // A leading number with a bracket, such as "3[2].1", does not parse as a number. It
            // then fails the three-character segment-name check below, so a repeat can be given on
            // a field only after a segment name.
            bool lbIsNumeric = Int32.TryParse(larrPath[0], out tnFieldIndex);
            if (lbIsNumeric == false)
            {
                tnFieldIndex = Int32.MinValue;
            }
            // Starting path with a Field instead of a SegmentIndex
            if (lbIsNumeric)
            {
                // A path that starts with a number, such as "3.1", addresses the current segment
                // and has no segment name. With no current segment (-1) no segment is found.
                if (mnCurrentSegment >= 0)
                {
                    tnSegmentIndex = mnCurrentSegment;
                }
            }
            else
            {
                lnFieldStartingPosition = 1;

                // 8. The first fragment if the path, if is not a Field, it must be a three chars 
                // length segment name				
                if (larrPath[0].Length < 3)
                {
                    throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                        tsDataPath,
                        "path must start with a 3 character segment name");
                }

                String lsSegmentName = checkingRepeater(larrPath[0], out lnSegmentIndex);
                if (lnSegmentIndex == Int32.MinValue)
                {
                    // A segment name without a bracket means its first occurrence. "OBX" is the
                    // same as "OBX[1]".
                    lnSegmentIndex = 1;
                }

                // Validating SegmentName length
                if (lsSegmentName.Length != 3)
                {
                    throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                        tsDataPath,
                        "segment name must have 3 characters");
                }

                // 9. Searching for the given segment index
                int lnCurrentSegment = 1;
                // Occurrences are counted only among segments with the same name, so "OBX[2]" is
                // the second OBX wherever it sits. Names are compared ordinally and are
                // case-sensitive, so "obx" finds nothing. An occurrence that is not found leaves
                // the index as Int32.MinValue rather than throwing.
                for (int lnSegGlobalIndex = 0; lnSegGlobalIndex < maSegments.Count; lnSegGlobalIndex++)
                {
                    if (maSegments[lnSegGlobalIndex] == null ||
                        maSegments[lnSegGlobalIndex].Count == 0)
                    {
                        // Every segment must have at least its name element, because position 0 is
                        // compared against the segment name.
                        throw new CIFLException(eALVIVIAMessageCode.EmptySegmentFound,
                            lnSegGlobalIndex.ToString());
                    }

                    if (maSegments[lnSegGlobalIndex][0] == lsSegmentName)
                    {
                        if (lnCurrentSegment == lnSegmentIndex)
                        {
                            tnSegmentIndex = lnSegGlobalIndex;
                            break;
                        }
                        lnCurrentSegment++;
                    }
                }
            }

            // Getting the field index			
            tnFieldIndex = getFieldIndexFromPath(larrPath,
                lnFieldStartingPosition,
                "field",
                out tnFieldRepeaterIndex);

            // Getting the subfield index
            tnSubFieldIndex = getFieldIndexFromPath(larrPath,
                lnFieldStartingPosition + 1,
                "subfield",
                out tnSubFieldRepeaterIndex);

            // Field and subfield can not have repeaters
            if (tnFieldRepeaterIndex != Int32.MinValue && tnSubFieldRepeaterIndex != Int32.MinValue)
            {
                throw new CIFLException(eALVIVIAMessageCode.RepeatersNotAllowed,
                    "field and sub field cannot have repeaters at the same time");
            }

            // Getting the subsubfield index
            tnSubSubFieldIndex = getFieldIndexFromPath(larrPath,
                lnFieldStartingPosition + 2,
                "sub-subfield",
                out tnSubSubFieldRepeaterIndex);

            if (tnSubSubFieldRepeaterIndex != Int32.MinValue)
            {
                throw new CIFLException(eALVIVIAMessageCode.RepeatersNotAllowed,
                    "sub-sub field cannot have repeaters");
            }
            // True means the path started with a segment name, false means it started with a field
            // number. Set and SetCurrentSegment rely on this.
            return !lbIsNumeric;
        }

        private int getFieldIndexFromPath(string[] taDataPath,
            int tnFieldStartingPosition,
            string tsFieldType,
            out int tnRepeaterIndex)
        {

            int lnFieldIndex = Int32.MinValue;
            tnRepeaterIndex = Int32.MinValue;

            // A missing level is not an error. It stays Int32.MinValue, which marks it as not
            // given.
            if (taDataPath.Length > tnFieldStartingPosition)
            {
                string lsErrorPath = CFunctions.CombineString('.', taDataPath);
                try
                {
                    // Brackets are removed before the number is parsed, so "5[2]" gives field 5
                    // and repeat 2.
                    String lsFieldIndex = checkingRepeater(taDataPath[tnFieldStartingPosition], out tnRepeaterIndex);
                    lnFieldIndex = Convert.ToInt32(lsFieldIndex);
                    // A value of 0 or less is rejected. The catch below also wraps that error, so
                    // every failure here, including text that is not a number or is too large, is
                    // rethrown as DataPathIsInvalid with the original exception inside.
                    if (lnFieldIndex < 1)
                    {
                        throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                            lsErrorPath,
                            tsFieldType + " index cannot be less than 1");
                    }
                }
                catch (Exception e)
                {
                    throw new CIFLException(e, eALVIVIAMessageCode.DataPathIsInvalid,
                        lsErrorPath,
                        tsFieldType + " index cannot be less than 1");
                }
            }
            return lnFieldIndex;
        }

        private string checkingRepeater(string tsPathFragment,
            out int tnRepeaterIndex)
        {
            tnRepeaterIndex = Int32.MinValue;

            int lnLeftBracketIndex = tsPathFragment.IndexOf('[');
            int lnRightBracketIndex = tsPathFragment.IndexOf(']');

            // A bracket needs a name or number before it, so "[2]" alone is rejected.
            if (lnLeftBracketIndex == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                    tsPathFragment,
                    "path cannot start with [ braket character");
            }

            if (lnLeftBracketIndex == -1 && lnRightBracketIndex == -1)
            {
                return tsPathFragment;
            }

            // This requires at least one character between the brackets. It also rejects a ']'
            // placed before the '['.
            if (lnRightBracketIndex <= lnLeftBracketIndex + 1)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                    tsPathFragment,
                    "left braket '[' must be closed with right braket ']'");
            }

            // Only one pair of brackets is accepted per path component.
            if (tsPathFragment.IndexOf('[', lnLeftBracketIndex + 1) != -1 ||
                tsPathFragment.IndexOf(']', lnRightBracketIndex + 1) != -1)
            {
                throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                    tsPathFragment,
                    "multiple left or right braket characters were found");
            }

            String lsRepeaterIndex = tsPathFragment.Substring(lnLeftBracketIndex + 1,
                lnRightBracketIndex - (lnLeftBracketIndex + 1));

            try
            {
                tnRepeaterIndex = Convert.ToInt32(lsRepeaterIndex);
                // A zero or negative repeat also fails. The catch below rewraps that error
                // together with the conversion failures.
                if (tnRepeaterIndex < 1)
                {
                    throw new CIFLException(eALVIVIAMessageCode.DataPathIsInvalid,
                        tsPathFragment,
                        "segment index cannot be less than 1");
                }
            }
            catch (Exception e)
            {
                throw new CIFLException(e, eALVIVIAMessageCode.DataPathIsInvalid,
                    tsPathFragment,
                    "repeater index cannot be converted to an integer");
            }

            // The text before the bracket is the name or index. For example "OBX[3]" gives "OBX"
            // with repeat 3.
            return tsPathFragment.Substring(0, lnLeftBracketIndex);
        }

        /// <summary>
        /// Returns the segments from the segment pointed out by tsFromSegmentPath up to the
        /// segment pointed out by tsToSegmentPath
        /// </summary>
        public string Get(string tsFromSegmentPath, string tsToSegmentPath)
        {

            // Checking for empty data processor
            if (maSegments == null || maSegments.Count == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyHL7DataProcessor);
            }
            // With neither path given, the whole message is returned.
            if (tsFromSegmentPath == null && tsToSegmentPath == null)
            {
                return ToString();
            }

            // A missing start means the first segment, and a missing end means the last segment.
            int lnFromSegmentIndex = 0,
                lnToSegmentIndex = maSegments.Count - 1;

            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating FromSegmentPath
            if (tsFromSegmentPath != null)
            {
                validateDataPath(tsFromSegmentPath,
                    out lnSegmentIndex,
                    out lnFieldIndex,
                    out lnSubFieldIndex,
                    out lnSubSubFieldIndex,
                    out lnFieldRepeaterIndex,
                    out lnSubFieldRepeaterIndex,
                    out lnSubSubFieldRepeaterIndex);

                // A path that names a missing segment gives null rather than an error. Any field
                // part of either path is ignored, and only its segment counts.
                if (lnSegmentIndex == Int32.MinValue)
                {
                    return null;
                }
                lnFromSegmentIndex = lnSegmentIndex;
            }

            // 2. Validating ToSegmentPath
            if (tsToSegmentPath != null)
            {
                validateDataPath(tsToSegmentPath,
                    out lnSegmentIndex,
                    out lnFieldIndex,
                    out lnSubFieldIndex,
                    out lnSubSubFieldIndex,
                    out lnFieldRepeaterIndex,
                    out lnSubFieldRepeaterIndex,
                    out lnSubSubFieldRepeaterIndex);

                if (lnSegmentIndex == Int32.MinValue)
                {
                    return null;
                }
                lnToSegmentIndex = lnSegmentIndex;
            }

            // 3. Validations 
            if (lnToSegmentIndex < lnFromSegmentIndex)
            {
                throw new CIFLException(eALVIVIAMessageCode.SegmentIndexesOutOfRange,
                    tsFromSegmentPath,
                    tsToSegmentPath);
            }
            // The end segment of the range becomes current.
            mnCurrentSegment = lnToSegmentIndex;
            string lsResult = buildHL7Message(lnFromSegmentIndex, lnToSegmentIndex);
            // This removes the one separator that buildHL7Message adds after the last segment.
            if (lsResult.EndsWith(msSegmentSeparator))
            {
                lsResult = lsResult.Substring(0, lsResult.Length - msSegmentSeparator.Length);
            }
            return lsResult;
        }

        /// <summary>
        /// This method try to insert the Hl7 Message in tsDataValue (an HL7 Segment) previous
        /// to the segment specified in the tsDataPath.
        /// 
        /// If the segment specified in the tsDataPath does not exists, it throwns an exception
        /// because the tsDataValue can not be previous to a segment that does not exists
        ///
        /// If the tsDataValue doesnt has MSH segment and does not contain an encodingcharacters it
        /// returns an exception.
        /// 
        /// If the tsDataValue contains an invalid hl7 segment it returns an exception.
        /// 
        /// </summary>
        public void Insert(string tsDataPath, string tsDataValue)
        {
            // 1. Checking that the data processor is not empty
            if (maSegments == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyHL7DataProcessor);
            }

            // Checking for Encoding Characters
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            // 2. Checking that the value is not empty	
            if (tsDataValue == null || tsDataValue == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.ParameterIsNullorEmpty,
                    "tsDataValue");
            }

            // 3. Validating data path
            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // Only the segment found by the path is used, and any field part is ignored.
            // Insert("OBX[2]", "NTE|1|x") puts the NTE segment directly before the second OBX.
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // Insert needs an existing segment to place the new segments in front of.
            if (lnSegmentIndex == Int32.MinValue)
            {
                throw new CIFLException(eALVIVIAMessageCode.SegmentDataPathIsRequired,
                    tsDataPath);
            }

            // 4. Parsing the tsDataValue
            List<List<string>> loNewSegments = parseHelper(tsDataValue);

            // 5. Inserting the segments in the maSegments list 			
            if (loNewSegments != null && loNewSegments.Count > 0)
            {
                // The new segments go in front of the target, which moves the target and every
                // later segment down by the number inserted.
                maSegments.InsertRange(lnSegmentIndex, loNewSegments);
                // The last inserted segment becomes current.
                mnCurrentSegment = lnSegmentIndex + loNewSegments.Count - 1;
            }
        }

        /// <summary>
        /// This method return true if a given data path is a valid data path against this 
        /// implementation, else returns false.
        /// 
        /// Please, see the ValidateDataPath method for details on the validation rules.
        /// 
        /// </summary>
        public bool IsValidDataPath(string tsDataPath)
        {
            // 1. Validating against an empty data processor
            if (maSegments == null)
            {
                return false;
            }
            // 2. Validating against Encoding Characters
            if (EncodingCharacters == null)
            {
                return false;
            }

            // 3. Validating against a null or empty data path
            if (tsDataPath == null || tsDataPath == string.Empty)
            {
                return false;
            }

            // 4. Validating against the business rules established in validateDataPAth
            bool lbIsValid = false;
            try
            {

                int lnSegmentIndex,
                                lnFieldIndex,
                                lnSubFieldIndex,
                                lnSubSubFieldIndex,
                                lnFieldRepeaterIndex,
                                lnSubFieldRepeaterIndex,
                                lnSubSubFieldRepeaterIndex;

                // validateDataPath returns true only for paths that begin with a segment name. A
                // path such as "3.1" therefore counts as invalid here, even when a current segment
                // exists and Get would resolve it.
                lbIsValid = validateDataPath(tsDataPath,
                     out lnSegmentIndex,
                     out lnFieldIndex,
                     out lnSubFieldIndex,
                     out lnSubSubFieldIndex,
                     out lnFieldRepeaterIndex,
                     out lnSubFieldRepeaterIndex,
                     out lnSubSubFieldRepeaterIndex);

                // Paths that resolve to no segment count as invalid here. The thrown error is
                // caught below and turned into false.
                if (lnSegmentIndex == Int32.MinValue)
                {
                    throw new CIFLException(eALVIVIAMessageCode.SegmentDataPathIsRequired,
                        tsDataPath);
                }
            }
            catch (Exception)
            {
                lbIsValid = false;
            }
            return lbIsValid;
        }

        /// <summary>
        /// This method performs the same function as the constructor
        /// The objective of this method is only to extend the  readability of the code
        /// for example:
        /// 
        /// CHL7Processor loCHL7 = new CHL7Processor();		
        /// loCHL7.Parse(tsMessage);	
        /// 		
        /// 
        /// </summary>
        public void Parse(string tsMessage)
        {

            List<List<string>> loSegments = parseHelper(tsMessage);

            // Clearing the maSegments list before assigning a new segment list
            if (loSegments != null)
            {
                // The old segments are cleared only after the new message parsed successfully. A
                // failed parse throws before that, so the old content stays.
                Clear();
                maSegments = loSegments;
            }
            else
            {
                throw new CIFLException(eALVIVIAMessageCode.ParseMessageIsRequired);
            }
        }

        private List<List<string>> parseHelper(string tsMessage)
        {

            // tsMessage is a required parameter
            if (tsMessage == null || tsMessage.Trim() == string.Empty)
            {
                // A null or blank message returns null, and each caller decides what that means.
                // Append ignores it, Parse throws, Insert adds nothing, and a whole-segment Set
                // clears the segment to its name.
                return null;
            }

            // Validating message header
            if ((tsMessage.StartsWith("MSH") ||
                tsMessage.StartsWith("FHS") ||
                tsMessage.StartsWith("BHS")))
            {
                // The separators are read from the header before any segment is checked. A message
                // that fails on a bad segment name further down has already replaced them, even
                // though the old segments stay. Only the start of the whole text is tested, so
                // text that begins with another segment keeps the separators already set.
                int lnFirstReturnChar = tsMessage.IndexOf('\r');

                // With no carriage return in the message, the segment separator must already be
                // known, because it cannot be taken from the text.
                if (lnFirstReturnChar == -1 && msSegmentSeparator == null)
                {
                    throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
                }
                if (lnFirstReturnChar == -1 && msSegmentSeparator != null)
                {
                    // Characters 3 to 7 of a header are the field, subfield, repeat, escape and
                    // sub-subfield characters, in the order the EncodingCharacters setter reads
                    // them. For example "MSH|^~\&|..." gives "|^~\&" followed by the separator
                    // chosen here.
                    EncodingCharacters = tsMessage.Substring(3, 5) + msSegmentSeparator;
                }
                else if (lnFirstReturnChar + 1 >= tsMessage.Length)
                {
                    EncodingCharacters = tsMessage.Substring(3, 5) + "\r";
                }
                else if (tsMessage[lnFirstReturnChar + 1] == '\n')
                {
                    EncodingCharacters = tsMessage.Substring(3, 5) + "\r\n";
                }
                else
                {
                    EncodingCharacters = tsMessage.Substring(3, 5) + "\r";
                }
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            // 1. Tokenizing message by segment using the segment separator
            String[] larrSegments = tsMessage.Split(new string[] { msSegmentSeparator },
                StringSplitOptions.RemoveEmptyEntries);

            if (larrSegments == null || larrSegments.Length == 0)
            {
                return null;
            }

            List<List<string>> loListSegments = new List<List<string>>();
            // 2. Parsing and Validating segments
            foreach (String lsSegment in larrSegments)
            {
                // Pieces that hold only whitespace are skipped as well.
                if (lsSegment.Trim() == string.Empty)
                {
                    continue;
                }
                String[] larrFields = lsSegment.Split(mcFieldSeparator);

                if (larrFields == null || larrFields.Length == 0)
                {
                    continue;
                }

                // 3. Segment must be 3 chars long
                if (larrFields[0].Trim().Length != 3)
                {
                    throw new CIFLException(eALVIVIAMessageCode.InvalidHL7SegmentName,
                        larrFields[0]);
                }


                List<string> loSegPath = new List<string>(larrFields);

                // The field separator is stored as its own element at position 1 of a header
                // segment, so positions match HL7 field numbers. For example "MSH|^~\&|APP" is
                // stored as ["MSH", "|", "^~\&", "APP"], which makes MSH.1 "|", MSH.2 "^~\&" and
                // MSH.3 "APP". Other segments need no such step, because "PID|a|b" is stored as
                // ["PID", "a", "b"] and PID.2 is already "b".
                if (larrFields[0] == "MSH" || larrFields[0] == "FHS" || larrFields[0] == "BHS")
                {
                    loSegPath.Insert(1, mcFieldSeparator.ToString());
                }



                loListSegments.Add(loSegPath);


            }
            // After a parse, the current segment is the first one.
            mnCurrentSegment = 0;

            return loListSegments;
        }

        /// <summary>
        /// This method receives an HL7 data path and removes the pointed out segment, field, subfield or
        /// subsubfield from the current message	
        /// </summary>
        public void Remove(string tsDataPath)
        {
            // 1. No actions when the segment is empty
            if (maSegments == null)
            {
                return;
            }

            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 2. Validating data path
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // 3. If segment is not found, finishing method
            if (lnSegmentIndex == Int32.MinValue)
            {
                return;
            }

            // 4. We can remove fields and subfields, then we have to "Set" the given field
            //    with an empty string using the Set method
            if (lnFieldIndex != Int32.MinValue ||
                lnSubFieldIndex != Int32.MinValue ||
                lnSubSubFieldIndex != Int32.MinValue)
            {
                // Removing a field, subfield or sub-subfield blanks it in place, so later fields
                // keep their numbers. On the first header occurrence, fields 1 and 2 cannot be
                // blanked; Set throws for them.
                Set(tsDataPath, null);
                return;
            }

            // 5. If it is a segment, we can remove it.

            // 6. No actions when the segment index is out of range			
            if (lnSegmentIndex >= 0 && lnSegmentIndex < maSegments.Count)
            {
                // Later segments shift up one position, and the current segment index is not
                // adjusted.
                maSegments.RemoveAt(lnSegmentIndex);
            }
        }

        /// <summary>
        /// This method receives an HL7 data path and replace the value pointed out 
        /// by the data path with the tsDataValue.
        /// 
        /// The data path can be a Segment.Field.Subfield.SubSubfield.
        /// 
        /// CHL7Processor.Set("PID.5.1", "Last Name") 
        /// 
        /// If tsDataValue is null, the pointed out value is cleared.
        /// 
        /// When the data path points out to a segment, the dataValue will replace the
        /// whole segment with the given value.
        /// 
        /// If the segment does not exist it is appended to the message, and missing fields,
        /// subfields and subsubfields are added as empty values.
        /// 
        /// The value cannot contain hl7 separator characters that do not belong to the level
        /// pointed out by the data path.
        /// 
        /// </summary>
        public void Set(string tsDataPath, string tsDataValue)
        {

            // Checking for empty data processor
            if (maSegments == null)
            {
                maSegments = new List<List<string>>();
            }

            int lnCurrentSegmentIndex = 0;
            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating data path
            // An empty data path cannot be appended because it doesnt know what node to append

            bool lbHasSegmentName = validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // A path that starts with a number needs a current segment. Without one there is
            // nothing to write into.
            if (lnSegmentIndex == Int32.MinValue && !lbHasSegmentName)
            {
                throw new CIFLException(eALVIVIAMessageCode.SegmentNameIsRequired,
                    tsDataPath);
            }

            // If the segment is not there, the segment needs to be appended
            if (lnSegmentIndex == Int32.MinValue)
            {
                // The segment is created at the end of the message holding only its name. Fields
                // are added further down as needed.
                string lsSegmentName = tsDataPath.Split('.')[0];
                if (lsSegmentName.Length != 3)
                {
                    // This accepts a name with a bracket, such as "OBX[3]". The bracket only
                    // adjusts the occurrence counter below; the new segment still goes at the end.
                    if (lsSegmentName[3] == '[' && lsSegmentName.EndsWith("]"))
                    {
                        string lsCurrentSeg = lsSegmentName.Substring(4);
                        lsCurrentSeg = lsCurrentSeg.TrimEnd(']');
                        lnCurrentSegmentIndex = Convert.ToInt32(lsCurrentSeg);
                        lsSegmentName = lsSegmentName.Substring(0, 3);
                    }
                    else
                    {
                        throw new CIFLException(eALVIVIAMessageCode.InvalidHL7SegmentName,
                            lsSegmentName);
                    }
                }
                maSegments.Add(new List<string>(new string[] { lsSegmentName }));
                lnSegmentIndex = maSegments.Count - 1;
            }

            // Counts segments up to the target whose name equals the current segment's name. A
            // count of 1 triggers the header-field guard below.
            for (int lnIndex = 0; lnIndex <= lnSegmentIndex; lnIndex++)
            {
                if (maSegments[lnIndex][0] == this.CurrentSegmentName)
                {
                    lnCurrentSegmentIndex++;
                }

            }

            // check tsDataValue is null, assign string.empty if null
            if (tsDataValue != null && tsDataValue == string.Empty)
            {
                // An empty string is written as the HL7 explicit-null token, and null clears the
                // value. Get reverses both mappings.
                tsDataValue = "\"\"";
            }
            // assign string.emoty if value is null
            else if (tsDataValue == null)
            {
                tsDataValue = string.Empty;
            }

            // 2. Segment behavior
            if (lnFieldIndex == Int32.MinValue)
            {
                // Setting a whole segment parses the value as message text. The value must
                // therefore hold exactly one segment, and its first element must be a
                // three-character name.
                List<List<string>> loSegments = parseHelper(tsDataValue);

                // A null value clears the segment down to its name.
                if (loSegments == null)
                {
                    loSegments = new List<List<string>>();
                    loSegments.Add(new List<string>(new string[] { maSegments[lnSegmentIndex][0] }));
                }

                // Segment must be unitary
                if (loSegments.Count > 1)
                {
                    throw new CIFLException(eALVIVIAMessageCode.SegmentMultipleFoundAndSegmentNameIsRequired,
                        tsDataValue);
                }

                // Segment name must match with the segment index
                if (maSegments[lnSegmentIndex][0] != loSegments[0][0])
                {
                    loSegments[0].Insert(0, maSegments[lnSegmentIndex][0]);
                }

                // Replacing the old segment with the new segment
                maSegments[lnSegmentIndex] = loSegments[0];
                return;
            }

            //3. Validations for encoding character
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            // The encoding fields of the header segments are not checked for delimiters
            string lsPathStart = tsDataPath.Length < 5 ? tsDataPath : tsDataPath.Substring(0, 5);
            if (!(lsPathStart == "MSH.1" || lsPathStart == "MSH.2" ||
                    lsPathStart == "BHS.1" || lsPathStart == "BHS.2" ||
                    lsPathStart == "FHS.1" || lsPathStart == "FHS.2"))
            {
                // A value may contain only separators below the level it is written to. A field
                // may hold subfields; a subfield may hold sub-subfields and repeats; a
                // sub-subfield may hold no separators at all.
                if (lnSubFieldIndex == Int32.MinValue)
                {
                    if (tsDataValue.Contains(msSegmentSeparator))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "segment",
                            tsDataPath,
                            "field");
                    }
                    else if (CUtil.StringContainsWithEscape(tsDataValue,
                        mcFieldSeparator.ToString(),
                        mcEscapeCharacter.ToString()))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "field",
                            tsDataPath,
                            "field");
                    }
                }
                else if (lnSubSubFieldIndex == Int32.MinValue)
                {
                    if (tsDataValue.Contains(msSegmentSeparator))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "segment",
                            tsDataPath,
                            "subfield");
                    }
                    else if (CUtil.StringContainsWithEscape(tsDataValue,
                        mcFieldSeparator.ToString(),
                        mcEscapeCharacter.ToString()))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "field",
                            tsDataPath,
                            "subfield");
                    }
                    else if (CUtil.StringContainsWithEscape(tsDataValue,
                        mcSubFieldSeparator.ToString(),
                        mcEscapeCharacter.ToString()))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "subfield",
                            tsDataPath,
                            "subfield");
                    }
                }
                else
                {
                    if (tsDataValue.Contains(msSegmentSeparator))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "segment",
                            tsDataPath,
                            "sub-subfield");
                    }
                    else if (CUtil.StringContainsWithEscape(tsDataValue,
                        mcFieldSeparator.ToString(),
                        mcEscapeCharacter.ToString()))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "field",
                            tsDataPath,
                            "sub-subfield");
                    }
                    else if (CUtil.StringContainsWithEscape(tsDataValue,
                        mcSubFieldSeparator.ToString(),
                        mcEscapeCharacter.ToString()))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "subfield",
                            tsDataPath,
                            "sub-subfield");
                    }
                    else if (CUtil.StringContainsWithEscape(tsDataValue,
                        mcSubSubFieldSeparator.ToString(),
                        mcEscapeCharacter.ToString()))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.HL7SegmentDelimitersFound,
                            tsDataValue,
                            "sub-subfield",
                            tsDataPath,
                            "sub-subfield");
                    }
                    if (CUtil.StringContainsWithEscape(tsDataValue,
                        mcRepeatSeparator.ToString(),
                        mcEscapeCharacter.ToString()))
                    {
                        throw new CIFLException(eALVIVIAMessageCode.RepeaterIsNotValidHere,
                            "sub-sub field",
                            tsDataValue,
                            mcRepeatSeparator.ToString());
                    }
                }
            }

            // 4. Checking special cases for an invalid fields
            List<string> loCurrentSegment = maSegments[lnSegmentIndex];
            if (loCurrentSegment[0] == "BHS" || loCurrentSegment[0] == "FHS" || loCurrentSegment[0] == "MSH")
            {
                // Header fields 1 and 2 hold the separators and are built from them on output, so
                // they cannot be written on the first header occurrence.
                if (lnFieldIndex == 1 || lnFieldIndex == 2)
                {
                    if (lnCurrentSegmentIndex == 1)
                    {
                        throw new CIFLException(eALVIVIAMessageCode.SpecialHL7Field);
                    }
                }
            }


            // Getting the field value
            for (int lnIndex = loCurrentSegment.Count; lnIndex < lnFieldIndex + 1; lnIndex++)
            {
                loCurrentSegment.Add(string.Empty);
            }

            // With no repeat or deeper level, the raw value replaces the whole field, including
            // any repeats it had.
            if (lnFieldRepeaterIndex == Int32.MinValue &&
                lnSubFieldIndex == Int32.MinValue &&
                lnSubSubFieldIndex == Int32.MinValue &&
                lnSubFieldRepeaterIndex == Int32.MinValue)
            {
                loCurrentSegment[lnFieldIndex] = tsDataValue;
                return;
            }

            string lsCurrentField = loCurrentSegment[lnFieldIndex];

            ArrayList laRepeaters = null,
                          larrSubFields = null,
                          larrSubSubFields = null,
                          larrSubSubSubFields = null;

            // parseField returns nested lists: field repeats, then subfields, then subfield
            // repeats, then sub-subfields. The steps below pad and index into that shape.
            laRepeaters = parseField(lsCurrentField);
            // A repeat named in the path splits the field on every repeat separator, as Get does,
            // so "PID.3[2].1" of "123^^^MR~456^^^SS" writes into "456^^^SS".
            if (lnFieldRepeaterIndex != Int32.MinValue)
            {
                laRepeaters = new ArrayList();
                foreach (string lsRepeat in lsCurrentField.Split(mcRepeatSeparator))
                {
                    laRepeaters.Add(parseField(lsRepeat)[0]);
                }
            }

            // Repeat numbers in paths are 1-based. No bracket means the first repeat.
            int lnRepeaterIndex = lnFieldRepeaterIndex == Int32.MinValue ? 0 : lnFieldRepeaterIndex - 1;

            // Missing repeats are added as a single empty subfield. Writing to repeat 3 of a
            // one-repeat field adds repeats 2 and 3.
            for (int lnI = laRepeaters.Count; lnI < lnRepeaterIndex + 1; lnI++)
            {
                larrSubFields = new ArrayList();
                larrSubSubFields = new ArrayList();
                larrSubSubSubFields = new ArrayList(new string[] { string.Empty });
                larrSubSubFields.Add(larrSubSubSubFields);
                larrSubFields.Add(larrSubSubFields);
                laRepeaters.Add(larrSubFields);
            }

            // lnRepeaterIndex is 0-based here. The padding loop above guarantees that this repeat
            // exists.
            larrSubFields = laRepeaters[lnRepeaterIndex] as ArrayList;

            // This adds empty subfields up to the target subfield index.
            for (int lnI = larrSubFields.Count; lnI < lnSubFieldIndex; lnI++)
            {
                larrSubSubFields = new ArrayList();
                larrSubSubSubFields = new ArrayList(new string[] { string.Empty });
                larrSubSubFields.Add(larrSubSubSubFields);
                larrSubFields.Add(larrSubSubFields);
            }
            // A missing subfield repeat means the first repeat, which is index 0.
            int lnSubFieldRepeaterIndex1 = lnSubFieldRepeaterIndex == Int32.MinValue ? 0 : lnSubFieldRepeaterIndex - 1;
            if (lnSubFieldIndex != Int32.MinValue)
            {
                larrSubSubFields = larrSubFields[lnSubFieldIndex - 1] as ArrayList;
                // This adds empty subfield repeats up to the target repeat.
                for (int lnI1 = larrSubSubFields.Count; lnI1 < lnSubFieldRepeaterIndex1 + 1; lnI1++)
                {
                    larrSubSubSubFields = new ArrayList(new string[] { string.Empty });
                    larrSubSubFields.Add(larrSubSubSubFields);
                }
            }
            else
            {
                // With no subfield index, the deeper lists are taken from the first subfield so
                // the padding below has a target.
                larrSubSubFields = larrSubFields[0] as ArrayList;
            }

            larrSubSubSubFields = larrSubSubFields[lnSubFieldRepeaterIndex1] as ArrayList;

            // This pads the chosen subfield repeat with empty sub-subfields up to the target. When
            // no sub-subfield is named, Int32.MinValue makes the loop run zero times.
            for (int lnI1 = larrSubSubSubFields.Count; lnI1 < lnSubSubFieldIndex; lnI1++)
            {
                larrSubSubSubFields.Add(string.Empty);
            }

            // 5. Setting the fiedl value
            if (lnSubSubFieldIndex != Int32.MinValue)
            {
                larrSubFields = laRepeaters[lnRepeaterIndex] as ArrayList;
                larrSubSubFields = larrSubFields[lnSubFieldIndex - 1] as ArrayList;
                larrSubSubSubFields = larrSubSubFields[lnSubFieldRepeaterIndex1] as ArrayList;

                larrSubSubSubFields[lnSubSubFieldIndex - 1] = tsDataValue;
            }
            else if (lnSubFieldIndex != Int32.MinValue)
            {
                larrSubFields = laRepeaters[lnRepeaterIndex] as ArrayList;
                larrSubSubFields = larrSubFields[lnSubFieldIndex - 1] as ArrayList;

                // A subfield value may carry repeats, split on the repeat separator, unless a
                // single subfield repeat was named.
                ArrayList larrList = new ArrayList(tsDataValue.Split(mcRepeatSeparator));

                if (larrList.Count > 1 && lnSubFieldRepeaterIndex != Int32.MinValue)
                {
                    throw new CIFLException(eALVIVIAMessageCode.RepeaterIsNotValidHere,
                        "sub field",
                        tsDataValue,
                        mcRepeatSeparator.ToString());
                }
                // Without a subfield repeat index, every repeat in the value replaces all repeats
                // of that subfield.
                if (lnSubFieldRepeaterIndex == Int32.MinValue)
                {
                    // Each repeat in the value becomes one subfield repeat, split on the
                    // sub-subfield separator. Writing "a&b~c" to a subfield stores the repeats
                    // ["a", "b"] and ["c"], which rebuild as "a&b~c".
                    for (int lnI = 0; lnI < larrList.Count; lnI++)
                    {
                        String lsList = larrList[lnI] as string;
                        ArrayList larrSubFldRepList = new ArrayList(lsList.Split(mcSubSubFieldSeparator));
                        larrList[lnI] = larrSubFldRepList;
                    }

                    // This replaces every existing repeat of that subfield, not only the first.
                    larrSubFields[lnSubFieldIndex - 1] = larrList;
                }
                else
                {
                    String lsList = larrList[0] as string;
                    ArrayList larrSubFldRep = new ArrayList(lsList.Split(mcSubSubFieldSeparator));
                    larrSubSubFields[lnSubFieldRepeaterIndex1] = larrSubFldRep;
                }
            }
            else
            {
                // A value written to one field repeat is parsed like a field, and it must not hold
                // more than one repeat.
                ArrayList larrValue = parseField(tsDataValue);
                if (larrValue.Count > 1)
                {
                    throw new CIFLException(eALVIVIAMessageCode.RepeaterIsNotValidHere,
                        "field",
                        tsDataValue,
                        mcRepeatSeparator.ToString());
                }
                // larrValue[0] is the subfield list of the one repeat in the value. It replaces
                // only the named repeat, and the other repeats of the field stay as they were.
                laRepeaters[lnRepeaterIndex] = larrValue[0];
            }

            // 3. Rebuilding the field
            StringBuilder lsbResult = new StringBuilder();

            for (int lnI = 0; lnI < laRepeaters.Count; lnI++)
            {
                if (lnI > 0)
                {
                    lsbResult.Append(mcRepeatSeparator);
                }

                larrSubFields = laRepeaters[lnI] as ArrayList;
                for (int lnI1 = 0; lnI1 < larrSubFields.Count; lnI1++)
                {
                    if (lnI1 > 0)
                    {
                        lsbResult.Append(mcSubFieldSeparator);
                    }

                    larrSubSubFields = larrSubFields[lnI1] as ArrayList;
                    for (int lnI2 = 0; lnI2 < larrSubSubFields.Count; lnI2++)
                    {
                        if (lnI2 > 0)
                        {
                            lsbResult.Append(mcRepeatSeparator);
                        }
                        larrSubSubSubFields = larrSubSubFields[lnI2] as ArrayList;
                        for (int lnI3 = 0; lnI3 < larrSubSubSubFields.Count; lnI3++)
                        {
                            if (lnI3 > 0)
                            {
                                lsbResult.Append(mcSubSubFieldSeparator);
                            }
                            lsbResult.Append(larrSubSubSubFields[lnI3]);
                        }
                    }
                }
            }
            // The rebuilt text replaces the stored field, so any earlier subfield text is
            // rewritten through the same path.
            loCurrentSegment[lnFieldIndex] = lsbResult.ToString();
        }

        /// <summary>
        /// Converts a string to a collection of Fields
        /// </summary>
        private ArrayList parseField(string tsFieldString)
        {
            // This method parses a field into Repeaters, subfields, subfield repeaters and subsubfields
            ArrayList larrFieldRepeat = new ArrayList();
            ArrayList larrSubFields = null;
            ArrayList larrSubSubFields = null;
            ArrayList larrSubSubSubFields = null;

            // The repeat separator occurs before the subfield separator
            if (CUtil.StringContainsWithEscape(tsFieldString,
                mcRepeatSeparator.ToString(),
                mcEscapeCharacter.ToString()) &&
                CUtil.StringContainsWithEscape(tsFieldString,
                mcSubFieldSeparator.ToString(),
                mcEscapeCharacter.ToString())
                &&
                CUtil.StringIndexOfWithEscape(tsFieldString,
                mcRepeatSeparator.ToString(),
                mcEscapeCharacter.ToString()) <
                CUtil.StringIndexOfWithEscape(tsFieldString,
                mcSubFieldSeparator.ToString(),
                mcEscapeCharacter.ToString()))
            {
                // A string containg both separators 
                larrFieldRepeat.AddRange(tsFieldString.Split(mcRepeatSeparator));
            }
            else if (CUtil.StringContainsWithEscape(tsFieldString,
                mcRepeatSeparator.ToString(),
                mcEscapeCharacter.ToString()) &&
                      !CUtil.StringContainsWithEscape(tsFieldString,
                mcSubFieldSeparator.ToString(),
                mcEscapeCharacter.ToString()))
            {
                // A string containing a repeat seperator first, no subfield; parse the repeats
                larrFieldRepeat.AddRange(tsFieldString.Split(mcRepeatSeparator));
            }
            else
            {

                // No repeaters - set the field string as the single element
                larrFieldRepeat.Add(tsFieldString);
            }

            // Parsing each repeater into subfields, subfield repeaters and subsubfields
            for (int repeaterIndex = 0; repeaterIndex < larrFieldRepeat.Count; repeaterIndex++)
            {
                string lsFieldRepeat = larrFieldRepeat[repeaterIndex] as string;
                String[] larrSubFieldStrings = lsFieldRepeat.Split(mcSubFieldSeparator);

                larrSubFields = new ArrayList();

                foreach (string lsSubField in larrSubFieldStrings)
                {
                    larrSubSubFields = new ArrayList();

                    // A repeat separator inside a subfield splits it into subfield repeats. Each
                    // repeat is then split into sub-subfields.
                    string[] larrSubSubFldRepList = lsSubField.Split(mcRepeatSeparator);
                    foreach (String lsSubSubFld in larrSubSubFldRepList)
                    {
                        string[] larrSubSubStrings = lsSubSubFld.Split(mcSubSubFieldSeparator);
                        larrSubSubSubFields = new ArrayList(larrSubSubStrings);
                        larrSubSubFields.Add(larrSubSubSubFields);
                    }

                    larrSubFields.Add(larrSubSubFields);
                }

                larrFieldRepeat[repeaterIndex] = larrSubFields;
            }
            return larrFieldRepeat;
        }

        /// <summary>
        /// This method returns an HL7 encoded message, based on its existing segments
        /// 
        /// 
        /// </summary>
        public override string ToString()
        {
            // Checking for empty data repository
            if (maSegments == null || maSegments.Count == 0)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyHL7DataProcessor);
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }
            // This builds the full message and keeps the trailing segment separator.
            return buildHL7Message(0, maSegments.Count - 1);
        }

        private string buildHL7Message(int tnStartSegmentIndex,
            int tnEndSegmentIndex)
        {
            if (maSegments == null || maSegments.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder loBuilder = new StringBuilder();
            for (int lnIndex = tnStartSegmentIndex; lnIndex <= tnEndSegmentIndex; lnIndex++)
            {
                // An end index past the last segment stops the loop instead of throwing.
                if (lnIndex > maSegments.Count - 1)
                {
                    break;
                }

                // Null segments are skipped entirely and add no segment separator.
                if (maSegments[lnIndex] != null)
                {
                    List<string> lArrCurrentSegment = maSegments[lnIndex];
                    int lnSegmentIndex = 0;
                    // Counts how many segments up to and including this one share its name. A
                    // count of 1 marks the first occurrence.
                    for (int lnI = 0; lnI <= lnIndex; lnI++)
                    {
                        if (maSegments[lnI][0] == lArrCurrentSegment[0])
                        {
                            lnSegmentIndex++;
                        }
                    }

                    // With separators "|^~\&", the stored ["MSH", "|", "^~\&", "A"] is written as
                    // "MSH|^~\&|A" followed by the segment separator. The element at position 1
                    // adds neither text nor a separator.
                    for (int lnII = 0; lnII < lArrCurrentSegment.Count; lnII++)
                    {
                        // Index 1 of a header segment holds the field separator itself. It is
                        // skipped here because the separator is already written between fields;
                        // writing it again would double it.
                        if (!((lArrCurrentSegment[0] == "MSH" || lArrCurrentSegment[0] == "FHS" || lArrCurrentSegment[0] == "BHS") && lnII == 1))
                        {
                            // For the first segment of each header name, field 2 is rebuilt from
                            // the current separators rather than the stored text, so the header
                            // always matches the separators used for the rest of the output. Later
                            // segments with the same header name write field 2 as stored.
                            if ((lArrCurrentSegment[0] == "MSH" || lArrCurrentSegment[0] == "FHS" || lArrCurrentSegment[0] == "BHS")
                                && lnII == 2 && lnSegmentIndex == 1)
                            {
                                loBuilder.Append(string.Format("{0}{1}{2}{3}",
                                            mcSubFieldSeparator,
                                            mcRepeatSeparator,
                                            mcEscapeCharacter,
                                            mcSubSubFieldSeparator));
                            }
                            else if (lArrCurrentSegment[lnII] != null)
                            {
                                loBuilder.Append(lArrCurrentSegment[lnII]);
                            }

                            // A field separator doest not have to be ended with a segment separator.
                            if (lnII != lArrCurrentSegment.Count - 1)
                            {
                                loBuilder.Append(mcFieldSeparator);

                            }
                        }
                    }
                    // Every non-null segment with any elements is followed by the segment
                    // separator, so the full message text always ends with one. The range Get
                    // strips that trailing separator.
                    if (maSegments[lnIndex].Count > 0)
                    {
                        loBuilder.Append(msSegmentSeparator);
                    }
                }
            }
            return loBuilder.ToString();
        }

        // Auxiliar variables

        private int mnCurrentSegment = -1;

        // HL7 Declarations, they can change per HL7 message instance
        private char mcFieldSeparator = (char)0;
        private char mcRepeatSeparator = (char)0;
        private char mcSubFieldSeparator = (char)0;
        private char mcSubSubFieldSeparator = (char)0;
        private char mcEscapeCharacter = (char)0;

        private string msSegmentSeparator = null;

        /// <summary>
        /// Each inner list holds the segment name at position 0 and field n at position n. Header
        /// segments also keep the field separator at position 1. The list stays null until Parse,
        /// Append or Set creates it.
        /// </summary>
        private List<List<string>> maSegments;

        public CHL7Processor() : base()
        {
        }

        public CHL7Processor(string tsHL7Message) : this()
        {
            // This is the same as creating an empty processor and calling Parse. A null or blank
            // message throws.
            Parse(tsHL7Message);
        }

        public string GenerateAck()
        {
            // With no argument, the acknowledgement code is AA.
            return GenerateAck("AA");
        }

        public string GenerateAck(string tsAckCode)
        {
            // Only the three codes AA, AE and AR are accepted, and they are compared
            // case-sensitively.
            if (tsAckCode != "AA" && tsAckCode != "AE" && tsAckCode != "AR")
            {
                throw new CIFLException(eALVIVIAMessageCode.AckCodeMustBeAA_AE_AR,
                    tsAckCode);
            }
            // On an empty processor, Exists throws here rather than returning false.
            if (!Exists("MSH"))
            {
                throw new CIFLException(eALVIVIAMessageCode.SegmentDataPathIsRequired,
                    "MSH");
            }
            CHL7Processor loAck = new CHL7Processor();

            // The acknowledgement starts as a copy of this message's header only. The separator is
            // added so the copy parses as one full segment.
            loAck.Parse(Get("MSH") + msSegmentSeparator);
            // The sending and receiving applications and facilities are swapped, so the reply goes
            // back to the sender.
            loAck.Set("MSH.3", Get("MSH.5"));
            loAck.Set("MSH.5", Get("MSH.3"));
            loAck.Set("MSH.4", Get("MSH.6"));
            loAck.Set("MSH.6", Get("MSH.4"));
            loAck.Set("MSH.9", "ACK");
            // The timestamp uses local time in a 14-digit format, for example 20240131235959.
            loAck.Set("MSH.7", DateTime.Now.ToString("yyyyMMddHHmmss"));

            // The MSA segment carries the acknowledgement code and this message's MSH.10, so the
            // reply can be matched to the message it answers.
            loAck.Append(string.Format("MSA{0}{1}{0}{2}",
                mcFieldSeparator.ToString(),
                tsAckCode,
                Get("MSH.10")));

            return loAck.ToString();
        }

        /// <summary>
        /// This method returns the number of segments
        /// </summary>
        public int GetSegmentCount()
        {
            if (maSegments == null)
            {
                return 0;
            }
            return maSegments.Count;
        }

        /// <summary>
        /// This method returns the number of segments with the given segment name
        /// </summary>
        public int GetSegmentCount(string tsSegmentName)
        {
            if (tsSegmentName == null || tsSegmentName.Trim() == string.Empty)
            {
                return 0;
            }
            if (maSegments == null)
            {
                return 0;
            }
            // Only three-character names are accepted, matching the segment-name rule used when
            // parsing.
            if (tsSegmentName.Length != 3)
            {
                throw new CIFLException(eALVIVIAMessageCode.InvalidHL7SegmentName,
                    tsSegmentName);
            }

            int lnCount = 0;

            for (int lnSegmentIndex = 0; lnSegmentIndex < maSegments.Count; lnSegmentIndex++)
            {
                List<string> lArrSegment = maSegments[lnSegmentIndex];
                // Names are compared ordinally and are case-sensitive.
                if (lArrSegment != null && lArrSegment.Count > 0 && lArrSegment[0] == tsSegmentName)
                {
                    lnCount++;
                }
            }
            return lnCount;
        }

        public string CurrentSegmentName
        {
            get
            {
                // When there is no current segment (-1), the first test fails and maSegments is
                // not read. After a Remove, the pointer can point past the end, and the range
                // check then gives null.
                if (mnCurrentSegment >= 0 &&
                    mnCurrentSegment < maSegments.Count &&
                    maSegments[mnCurrentSegment] != null)
                {
                    return maSegments[mnCurrentSegment][0];
                }
                return null;
            }
        }

        public string CurrentSegmentDataPath
        {
            get
            {
                if (mnCurrentSegment >= 0 &&
                    mnCurrentSegment < maSegments.Count &&
                    maSegments[mnCurrentSegment] != null)
                {
                    string lsSegmentName = maSegments[mnCurrentSegment][0];
                    int lnSegmentIndex = 1;
                    // The occurrence number counts the earlier segments with the same name, plus
                    // one for this segment.
                    for (int i = 0; i < mnCurrentSegment; i++)
                    {
                        if (lsSegmentName == maSegments[i][0])
                        {
                            lnSegmentIndex++;
                        }
                    }
                    // For example, the second OBX in the message gives "OBX[2]", a path that
                    // resolves back to the same segment.
                    return string.Format("{0}[{1}]", lsSegmentName, lnSegmentIndex.ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the count of fields in the path provided	
        /// This method sets the current element
        /// </summary>	
        public int GetFieldCount(string tsDataPath)
        {
            if (maSegments == null || maSegments.Count == 0)
            {
                return 0;
            }

            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating data path
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // If a segment is not found, returning 0
            if (lnSegmentIndex == Int32.MinValue)
            {
                return 0;
            }
            // For "PID|a|b" this is 3, so the highest field number is Count - 1.
            mnCurrentSegment = lnSegmentIndex;
            // The count includes the name element at index 0. For header segments it also includes
            // the stored field separator.
            return maSegments[lnSegmentIndex].Count;
        }

        /// <summary>
        /// Gets the count of subfields in the path provided	
        /// This method sets the current element
        /// </summary>	

        public int GetSubFieldCount(string tsDataPath)
        {
            if (maSegments == null || maSegments.Count == 0)
            {
                return 0;
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating data path
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // 4. If segment or field is not found, returning 0
            if (lnSegmentIndex == Int32.MinValue || lnFieldIndex == Int32.MinValue)
            {
                return 0;
            }

            // 5. Returning 0 if the segment does not contain the field
            if (lnFieldIndex >= maSegments[lnSegmentIndex].Count)
            {
                return 0;
            }

            // 6. Getting the field string
            string lsFieldString = maSegments[lnSegmentIndex][lnFieldIndex];
            ArrayList larrFieldString = parseField(lsFieldString);

            // A field with several repeats needs an explicit repeat in the path, because the count
            // would otherwise be ambiguous.
            if (larrFieldString.Count > 1 && lnFieldRepeaterIndex == Int32.MinValue)
            {
                throw new CIFLException(eALVIVIAMessageCode.RepeaterIsRequired,
                    "GetSubFieldCount",
                    "field");
            }

            mnCurrentSegment = lnSegmentIndex;
            int lnRepeaterIndex = lnFieldRepeaterIndex == Int32.MinValue ? 0 : lnFieldRepeaterIndex - 1;
            // For the field "a^b~c" this is 2: one repeat holding subfields "a" and "b~c". The
            // field needs no bracket, because it has only one repeat.
            return (larrFieldString[lnRepeaterIndex] as ArrayList).Count;
        }

        /// <summary>
        /// Gets the count of sub-subfields in the path provided	
        /// This method sets the current element
        /// </summary>	
        public int GetSubSubFieldCount(string tsDataPath)
        {
            if (maSegments == null || maSegments.Count == 0)
            {
                return 0;
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating data path
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // 4. If the field is not found, returning 0
            if (lnSegmentIndex == Int32.MinValue || lnFieldIndex == Int32.MinValue || lnSubFieldIndex == Int32.MinValue)
            {
                return 0;
            }

            // 5. Returning 0 if the segment does not contain the field
            if (lnFieldIndex >= maSegments[lnSegmentIndex].Count)
            {
                return 0;
            }

            // 7. Getting the field string
            string lsFieldString = maSegments[lnSegmentIndex][lnFieldIndex];
            ArrayList larrFieldString = parseField(lsFieldString);

            if (larrFieldString.Count > 1 && lnFieldRepeaterIndex == Int32.MinValue)
            {
                throw new CIFLException(eALVIVIAMessageCode.RepeaterIsRequired,
                    "GetSubSubFieldCount",
                    "field");
            }

            int lnRepeaterIndex = lnFieldRepeaterIndex == Int32.MinValue ? 0 : lnFieldRepeaterIndex - 1;
            ArrayList larrSubFields = larrFieldString[lnRepeaterIndex] as ArrayList;

            if (lnSubFieldIndex > larrSubFields.Count)
            {
                return 0;
            }

            ArrayList larrSubSubFields = larrSubFields[lnSubFieldIndex - 1] as ArrayList;

            // Likewise, a subfield with several repeats needs an explicit subfield repeat.
            if (larrSubSubFields.Count > 1 && lnSubFieldRepeaterIndex == Int32.MinValue)
            {
                throw new CIFLException(eALVIVIAMessageCode.RepeaterIsRequired,
                    "GetSubSubFieldCount",
                    "sub field");
            }

            mnCurrentSegment = lnSegmentIndex;
            int lnSubFieldRepeaterIndex1 = lnSubFieldRepeaterIndex == Int32.MinValue ? 0 : lnSubFieldRepeaterIndex - 1;
            // For subfield 2 of "x^y&z" this is 2, namely "y" and "z".
            return (larrSubSubFields[lnSubFieldRepeaterIndex1] as ArrayList).Count;
        }

        /// <summary>
        /// Gets the number of fields repeats provided by the given data path
        /// </summary>
        public int GetFieldRepeats(string tsDataPath)
        {
            if (maSegments == null || maSegments.Count == 0)
            {
                return 0;
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }
            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating data path
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // 4. If segment or field is not found, returning 0
            if (lnSegmentIndex == Int32.MinValue || lnFieldIndex == Int32.MinValue)
            {
                return 0;
            }

            // 5. Returning 0 if the segment does not contain the field
            if (lnFieldIndex >= maSegments[lnSegmentIndex].Count)
            {
                return 0;
            }

            // 6. Getting the field string
            string lsFieldString = maSegments[lnSegmentIndex][lnFieldIndex];
            ArrayList larrFieldString = parseField(lsFieldString);

            mnCurrentSegment = lnSegmentIndex;
            // This follows the parseField shape, so a repeat separator that comes after the first
            // subfield separator counts as a subfield repeat, not a field repeat.
            return larrFieldString.Count;
        }

        /// <summary>
        /// Gets the number of subfields repeats provided by the given data path	
        /// This method behavior is similar to GetFieldCount, GetSubFieldCount
        /// and GetSubSubFieldCount
        /// </summary>
        public int GetSubFieldRepeats(string tsDataPath)
        {
            if (maSegments == null || maSegments.Count == 0)
            {
                return 0;
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // 1. Validating data path
            validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex);

            // 4. If the field is not found, returning 0
            if (lnSegmentIndex == Int32.MinValue || lnFieldIndex == Int32.MinValue || lnSubFieldIndex == Int32.MinValue)
            {
                return 0;
            }

            // 5. Returning 0 if the segment does not contain the field
            if (lnFieldIndex >= maSegments[lnSegmentIndex].Count)
            {
                return 0;
            }

            // 6. Getting the field string
            string lsFieldString = maSegments[lnSegmentIndex][lnFieldIndex];
            ArrayList larrFieldString = parseField(lsFieldString);

            if (larrFieldString.Count > 1 && lnFieldRepeaterIndex == Int32.MinValue)
            {
                throw new CIFLException(eALVIVIAMessageCode.RepeaterIsRequired,
                    "GetSubFieldRepeats",
                    "field");
            }

            int lnRepeaterIndex = lnFieldRepeaterIndex == Int32.MinValue ? 0 : lnFieldRepeaterIndex - 1;
            ArrayList larrSubFields = larrFieldString[lnRepeaterIndex] as ArrayList;

            if (lnSubFieldIndex > larrSubFields.Count)
            {
                return 0;
            }

            ArrayList larrSubSubFields = larrSubFields[lnSubFieldIndex - 1] as ArrayList;

            mnCurrentSegment = lnSegmentIndex;

            // return the subfield repeat count
            return larrSubSubFields.Count;
        }

        /// <summary>
        /// This method moves to the next segment.
        /// </summary>
        public bool MoveToNextSegment()
        {
            // No actions performed if there are no segments
            if (maSegments == null)
            {
                return false;
            }
            // From the reset position of -1, the first call moves to segment 0.
            if (mnCurrentSegment + 1 < maSegments.Count)
            {
                mnCurrentSegment += 1;
                return true;
            }
            else
            {
                // At the end of the message the pointer stays on the last segment, and the method
                // returns false.
                mnCurrentSegment = maSegments.Count - 1;
                return false;
            }
        }

        /// <summary>
        /// This method reset the current segment pointer to its initial position.
        /// </summary>
        public void ResetCurrentSegment()
        {
            // -1 means there is no current segment. Paths that start with a number then resolve to
            // no segment until one is chosen.
            mnCurrentSegment = -1;
        }

        /// <summary>
        /// This method returns an array of strings containing the segment names of all the segments
        /// in the hl7 message
        /// </summary>
        public string[] GetSegmentList()
        {
            if (maSegments == null)
            {
                return null;
            }

            string[] larrResult = new string[maSegments.Count];
            for (int lnI = 0; lnI < maSegments.Count; lnI++)
            {
                // The names are listed in message order, so a repeated segment appears once per
                // occurrence.
                larrResult[lnI] = maSegments[lnI][0];
            }
            return larrResult;
        }

        /// <summary>
        /// This method set the current segment index using a given DataPath Set
        /// </summary>	
        public bool SetCurrentSegment(string tsDataPath)
        {

            if (maSegments == null)
            {
                return false;
            }


            int lnSegmentIndex,
                lnFieldIndex,
                lnSubFieldIndex,
                lnSubSubFieldIndex,
                lnFieldRepeaterIndex,
                lnSubFieldRepeaterIndex,
                lnSubSubFieldRepeaterIndex;

            // Validating data path
            if (!validateDataPath(tsDataPath,
                out lnSegmentIndex,
                out lnFieldIndex,
                out lnSubFieldIndex,
                out lnSubSubFieldIndex,
                out lnFieldRepeaterIndex,
                out lnSubFieldRepeaterIndex,
                out lnSubSubFieldRepeaterIndex))
            {
                // Only a path with a segment name can select a segment.
                throw new CIFLException(eALVIVIAMessageCode.SegmentNameIsRequired);
            }

            // if there is no segment is found, returning false
            if (lnSegmentIndex == Int32.MinValue)
            {
                // When no segment is found, the current segment is left unchanged.
                return false;
            }

            mnCurrentSegment = lnSegmentIndex;
            return true;
        }

        /// <summary>
        /// This method escape a given unscaped string using the given hl7 encoding characters
        /// This method escape the remaining characters from a HL7 message (comment) appropietly, 
        /// acording the HL7 Message Escape Protocol
        /// </summary>
        public static string Escape(string tsEncodingCharacters,
            string tsOriginalString)
        {
            // 1. Validating encoding characters against nulls
            if (tsEncodingCharacters == null || tsEncodingCharacters == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EncodingCharactersCanNotBeNull);
            }
            // Only the five separator characters are needed here; no segment separator is
            // required.
            if (tsEncodingCharacters.Length < 5)
            {
                throw new CIFLException(eALVIVIAMessageCode.EncodingCharaterStringIsNotValid,
                    tsEncodingCharacters,
                    "5");
            }

            // 2. If the original string is empty or null, doest not performs replacements
            if (tsOriginalString == null || tsOriginalString == string.Empty)
            {
                return tsOriginalString;
            }

            // 3. Parsing the characters
            char lcFieldSeparator = tsEncodingCharacters[0];
            char lcSubFieldSeparator = tsEncodingCharacters[1];
            char lcRepeatSeparator = tsEncodingCharacters[2];
            char lcEscapeCharacter = tsEncodingCharacters[3];
            char lcSubSubFieldSeparator = tsEncodingCharacters[4];

            string lscChEscF = string.Format("{0}{1}{2}", lcEscapeCharacter, 'F', lcEscapeCharacter);
            string lsc_ChEscS = string.Format("{0}{1}{2}", lcEscapeCharacter, 'S', lcEscapeCharacter);
            string lsc_ChEscT = string.Format("{0}{1}{2}", lcEscapeCharacter, 'T', lcEscapeCharacter);
            string lsc_ChEscR = string.Format("{0}{1}{2}", lcEscapeCharacter, 'R', lcEscapeCharacter);
            // The escape character is replaced first. The later passes add escape characters of
            // their own, and replacing the escape character after them would escape those again.
            // With "|^~\&", "a|b" gives "a\F\b" and "a\b" gives "a\E\b".
            string lsc_ChEscE = string.Format("{0}{1}{2}", lcEscapeCharacter, 'E', lcEscapeCharacter);

            // 4. Escaping the escape character
            string lsResult = tsOriginalString.Replace(lcEscapeCharacter.ToString(),
                lsc_ChEscE);

            // 5. Escaping the field separator

            lsResult = lsResult.Replace(lcFieldSeparator.ToString(),
                lscChEscF);

            // 6. Escaping the sub field separator
            lsResult = lsResult.Replace(lcSubFieldSeparator.ToString(),
                lsc_ChEscS);

            // 7. Escaping the repeat separator
            lsResult = lsResult.Replace(lcRepeatSeparator.ToString(),
                lsc_ChEscR);

            // 8. Escaping the sub sub field separator
            lsResult = lsResult.Replace(lcSubSubFieldSeparator.ToString(),
                lsc_ChEscT);

            return lsResult;
        }

        /// <summary>
        /// This method Unescapes a given escaped string using the given hl7 encoding characters
        /// This method unescape the remaining characters from a HL7 message (unescaped) appropietly, 
        /// acording the HL7 Message Escape Protocol
        /// </summary>
        public static string UnEscape(string tsEncodingCharacters,
            string tsEscapedString)
        {
            // 1. Validating encoding characters against nulls
            if (tsEncodingCharacters == null || tsEncodingCharacters == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EncodingCharactersCanNotBeNull);
            }
            if (tsEncodingCharacters.Length < 5)
            {
                throw new CIFLException(eALVIVIAMessageCode.EncodingCharaterStringIsNotValid,
                    tsEncodingCharacters,
                    "5");
            }

            // 2. If the string is empty or null, doest not performs any replacement
            if (tsEscapedString == null || tsEscapedString == string.Empty)
            {
                return tsEscapedString;
            }

            // 3. Parsing the characters
            char lcFieldSeparator = tsEncodingCharacters[0];
            char lcSubFieldSeparator = tsEncodingCharacters[1];
            char lcRepeatSeparator = tsEncodingCharacters[2];
            char lcEscapeCharacter = tsEncodingCharacters[3];
            char lcSubSubFieldSeparator = tsEncodingCharacters[4];

            string lscChEscF = string.Format("{0}{1}{2}", lcEscapeCharacter, 'F', lcEscapeCharacter);
            string lsc_ChEscS = string.Format("{0}{1}{2}", lcEscapeCharacter, 'S', lcEscapeCharacter);
            string lsc_ChEscT = string.Format("{0}{1}{2}", lcEscapeCharacter, 'T', lcEscapeCharacter);
            string lsc_ChEscR = string.Format("{0}{1}{2}", lcEscapeCharacter, 'R', lcEscapeCharacter);
            string lsc_ChEscE = string.Format("{0}{1}{2}", lcEscapeCharacter, 'E', lcEscapeCharacter);

            // 4. Unescaping the escape character and the field, sub field, repeat and sub sub field
            //    separators in one pass from left to right, so an escape character restored from
            //    an escape sequence never joins the text after it into another sequence.
            string lsEscape = System.Text.RegularExpressions.Regex.Escape(lcEscapeCharacter.ToString());
            // The last branch handles T, because the pattern admits only E, F, S, R and T.
            // Sequences with any other letter are left as they are. With "|^~\&", the text "\E\F\"
            // gives "\F\" and not "|", because scanning resumes after the restored backslash.
            return System.Text.RegularExpressions.Regex.Replace(tsEscapedString,
                lsEscape + "[EFSRT]" + lsEscape,
                loMatch => loMatch.Value == lsc_ChEscE ? lcEscapeCharacter.ToString()
                    : loMatch.Value == lscChEscF ? lcFieldSeparator.ToString()
                    : loMatch.Value == lsc_ChEscS ? lcSubFieldSeparator.ToString()
                    : loMatch.Value == lsc_ChEscR ? lcRepeatSeparator.ToString()
                    : lcSubSubFieldSeparator.ToString());
        }

        #region ExtendedFunctions

        public string GetObservationResult(string tsObservationIdentifier,
            string tsObservationIdentifierDataPath,
            string tsObservationValueDataPath)
        {
            if (tsObservationIdentifier == null || tsObservationIdentifier == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.ParameterIsNullorEmpty,
                    "tsObservationIdentifier");
            }

            if (tsObservationIdentifierDataPath == null || tsObservationIdentifierDataPath == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.ParameterIsNullorEmpty,
                    "tsObservationIdentifierDataPath");
            }

            if (tsObservationValueDataPath == null || tsObservationValueDataPath == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.ParameterIsNullorEmpty,
                    "tsObservationValueDataPath");
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            // Get moves the current segment, so the caller's current segment is saved and restored
            // in finally, even when an exception is thrown.
            int lnCurrentSegment = mnCurrentSegment;
            try
            {
                int lnSegmentIndex,
                    lnFieldIndex,
                    lnSubFieldIndex,
                    lnSubSubFieldIndex,
                    lnFieldRepeaterIndex,
                    lnSubFieldRepeaterIndex,
                    lnSubSubFieldRepeaterIndex;

                validateDataPath(tsObservationIdentifierDataPath,
                    out lnSegmentIndex,
                    out lnFieldIndex,
                    out lnSubFieldIndex,
                    out lnSubSubFieldIndex,
                    out lnFieldRepeaterIndex,
                    out lnSubFieldRepeaterIndex,
                    out lnSubSubFieldRepeaterIndex);

                if (lnFieldIndex == Int32.MinValue)
                {
                    throw new CIFLException(eALVIVIAMessageCode.DataPathDoesNotPointToAField,
                        tsObservationIdentifierDataPath,
                        "Observation Identifier Data Path");
                }

                // With no segment index, the built path has no segment name. For example field 3,
                // repeat 2, subfield 1 gives "3[2].1", which is then prefixed with "OBX[n].".
                string lsObservationIdentifierFieldStandardDataPath = buildHL7DataPath(Int32.MinValue,
                            lnFieldIndex,
                            lnSubFieldIndex,
                            lnSubSubFieldIndex,
                            lnFieldRepeaterIndex,
                            lnSubFieldRepeaterIndex);

                validateDataPath(tsObservationValueDataPath,
                    out lnSegmentIndex,
                    out lnFieldIndex,
                    out lnSubFieldIndex,
                    out lnSubSubFieldIndex,
                    out lnFieldRepeaterIndex,
                    out lnSubFieldRepeaterIndex,
                    out lnSubSubFieldRepeaterIndex);

                if (lnFieldIndex == Int32.MinValue)
                {
                    throw new CIFLException(eALVIVIAMessageCode.DataPathDoesNotPointToAField,
                        tsObservationValueDataPath,
                        "Observation Value Data Path");
                }

                string lsObservationValueFieldStandardDataPath = buildHL7DataPath(Int32.MinValue,
                            lnFieldIndex,
                            lnSubFieldIndex,
                            lnSubSubFieldIndex,
                            lnFieldRepeaterIndex,
                            lnSubFieldRepeaterIndex);

                // OBX segments are searched in order, and the value from the first one whose
                // identifier matches exactly is returned. null means no match.
                for (int lnI = 1; lnI < GetSegmentCount("OBX") + 1; lnI++)
                {
                    // The identifier comparison is exact and case-sensitive. A missing identifier
                    // field reads as null and never matches a non-empty identifier.
                    if (tsObservationIdentifier ==
                        Get(string.Format("OBX[{0}].{1}", lnI, lsObservationIdentifierFieldStandardDataPath)))
                    {
                        return Get(string.Format("OBX[{0}].{1}",
                            lnI,
                            lsObservationValueFieldStandardDataPath));
                    }
                }

                return null;
            }
            finally
            {
                mnCurrentSegment = lnCurrentSegment;
            }
        }

        public string ConcatenateFields(string tsSegmentName,
            string tsDataPath,
            string tsDelimiter,
            string tsDefault)
        {
            if (tsSegmentName == null || tsSegmentName == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.ParameterIsNullorEmpty,
                    "tsSegmentName");
            }

            if (tsDataPath == null || tsDataPath == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.ParameterIsNullorEmpty,
                    "tsDataPath");
            }

            // Checking for Encoding Characters 
            if (EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
            }

            // The path must start with the given segment name, because only its field part is
            // reused for every occurrence of that segment.
            if (!tsDataPath.StartsWith(tsSegmentName))
            {
                throw new CIFLException(eALVIVIAMessageCode.SegmentNamesMustMatchInConcatenateFields);
            }

            // __Making Delimiter Not Null (default "^")
            string lsDelimiter = null;
            // An empty or missing delimiter falls back to "^".
            if (tsDelimiter == null || tsDelimiter == string.Empty)
            {
                lsDelimiter = "^";
            }
            else
            {
                lsDelimiter = tsDelimiter;
            }

            // Get moves the current segment inside the loop, so the caller's current segment is
            // saved here and restored in finally.
            int lnCurrentSegment = mnCurrentSegment;
            try
            {
                int lnSegmentIndex,
                    lnFieldIndex,
                    lnSubFieldIndex,
                    lnSubSubFieldIndex,
                    lnFieldRepeaterIndex,
                    lnSubFieldRepeaterIndex,
                    lnSubSubFieldRepeaterIndex;

                validateDataPath(tsDataPath,
                    out lnSegmentIndex,
                    out lnFieldIndex,
                    out lnSubFieldIndex,
                    out lnSubSubFieldIndex,
                    out lnFieldRepeaterIndex,
                    out lnSubFieldRepeaterIndex,
                    out lnSubSubFieldRepeaterIndex);

                if (lnFieldIndex == Int32.MinValue)
                {
                    throw new CIFLException(eALVIVIAMessageCode.DataPathDoesNotPointToAField,
                        tsDataPath,
                        "tsDataPath");
                }

                string lsFieldStandardDataPath = buildHL7DataPath(Int32.MinValue,
                            lnFieldIndex,
                            lnSubFieldIndex,
                            lnSubSubFieldIndex,
                            lnFieldRepeaterIndex,
                            lnSubFieldRepeaterIndex);

                // __________Variables used to determine whether there is a default value__________
                string lsDefaultFieldStandardDataPath = null;
                string lsDefaultValue = null;
                bool lbIsDefaultPath = false;

                if (tsDefault == null || tsDefault == string.Empty)
                {
                    // IF DEFAULT IS EMPTY (OR NULL), don't add the default value	
                    lsDefaultFieldStandardDataPath = string.Empty;
                }
                else
                {
                    bool lbIsValidDataPath = true;
                    try
                    {
                        validateDataPath(tsDefault,
                            out lnSegmentIndex,
                            out lnFieldIndex,
                            out lnSubFieldIndex,
                            out lnSubSubFieldIndex,
                            out lnFieldRepeaterIndex,
                            out lnSubFieldRepeaterIndex,
                            out lnSubSubFieldRepeaterIndex);

                    }
                    catch (Exception)
                    {
                        lbIsValidDataPath = false;
                    }

                    // A default that parses as a field path is read from the same segment
                    // occurrence. Anything else is used as literal text after trimming.
                    if (lbIsValidDataPath && lnFieldIndex != Int32.MinValue)
                    {
                        // Any default that validateDataPath accepts with a field index counts as a
                        // path, including a bare number such as "5". It must then start with the
                        // segment name. Any other default, such as "UNKNOWN", is used as literal
                        // text after trimming.
                        if (!tsDefault.StartsWith(tsSegmentName))
                        {
                            throw new CIFLException(eALVIVIAMessageCode.SegmentNamesMustMatchInConcatenateFields);
                        }

                        lsDefaultFieldStandardDataPath = buildHL7DataPath(Int32.MinValue,
                            lnFieldIndex,
                            lnSubFieldIndex,
                            lnSubSubFieldIndex,
                            lnFieldRepeaterIndex,
                            lnSubFieldRepeaterIndex);

                        lbIsDefaultPath = true;
                    }
                    else
                    {
                        lsDefaultValue = tsDefault.Trim();
                    }
                } //_______normalize default_____________________________________________

                // ___________LOOP variables________________
                string lsCurrentValue = null;
                StringBuilder lsbResult = new StringBuilder(string.Empty);

                // The segment count is re-evaluated on each pass and covers occurrences 1 through
                // N.
                for (int lnI = 1; lnI < GetSegmentCount(tsSegmentName) + 1; lnI++)
                {
                    lsCurrentValue = Get(
                        string.Format("{0}[{1}].{2}", tsSegmentName, lnI, lsFieldStandardDataPath));

                    // DEFAULT TO THE TSDEFAULT VALUE
                    if (lsCurrentValue == null || lsCurrentValue == string.Empty)
                    {
                        if (lbIsDefaultPath)
                        {
                            lsCurrentValue = Get(string.Format("{0}[{1}].{2}",
                                            tsSegmentName,
                                            lnI,
                                            lsDefaultFieldStandardDataPath));
                        }
                        else
                        {
                            lsCurrentValue = lsDefaultValue;
                        }
                    }

                    // __Appending Value__IF VALUE IS EMPTY OR NULL, DON'T APPEND IT!_______
                    if (lsCurrentValue != null && lsCurrentValue != string.Empty)
                    {
                        if (lsbResult.Length == 0)
                        {
                            lsbResult.Append(lsCurrentValue);
                        }
                        else
                        {
                            lsbResult.Append(lsDelimiter + lsCurrentValue);
                        }
                    } //__________________________________________________________________________
                }
                return lsbResult.ToString();
            }
            finally
            {
                mnCurrentSegment = lnCurrentSegment;
            }
        }

        /// <summary>
        /// Every call in this class passes Int32.MinValue for the segment. If a segment index were
        /// given, only its name would be written, without an occurrence bracket, and that would
        /// resolve to the first occurrence. Sub-subfield repeats are never written, because
        /// validateDataPath rejects them.
        /// </summary>
        private string buildHL7DataPath(int tnSegmentIndex,
            int tnFieldIndex,
            int tnSubFieldIndex,
            int tnSubSubFieldIndex,
            int tnFieldRepeaterIndex,
            int tnSubFieldRepeaterIndex)
        {
            StringBuilder lsbDataPath = new StringBuilder();

            if (tnSegmentIndex != Int32.MinValue)
            {
                lsbDataPath.Append(maSegments[tnSegmentIndex][0]);
            }

            if (tnFieldIndex != Int32.MinValue)
            {
                if (lsbDataPath.Length > 0)
                {
                    lsbDataPath.Append("." + tnFieldIndex.ToString());
                }
                else
                {
                    lsbDataPath.Append(tnFieldIndex.ToString());
                }
            }

            if (tnFieldRepeaterIndex != Int32.MinValue)
            {
                lsbDataPath.AppendFormat("[{0}]", tnFieldRepeaterIndex);
            }

            if (tnSubFieldIndex != Int32.MinValue)
            {
                lsbDataPath.AppendFormat(".{0}", tnSubFieldIndex);
            }

            if (tnSubFieldRepeaterIndex != Int32.MinValue)
            {
                lsbDataPath.AppendFormat("[{0}]", tnSubFieldRepeaterIndex);
            }

            if (tnSubSubFieldIndex != Int32.MinValue)
            {
                lsbDataPath.AppendFormat(".{0}", tnSubSubFieldIndex);
            }

            return lsbDataPath.ToString();
        }
        #endregion
        public eDataProcessorType DataProcessorType
        {
            get
            {
                // The enum must contain a member with exactly this class's name, otherwise
                // Enum.Parse throws.
                return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), this.GetType().Name);
            }
        }
    }
}
