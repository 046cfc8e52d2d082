using System;
using System.Collections.Generic;
using System.Text;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// This is the implementing class of Interface IDataProcessor that provides support 
    /// for processing message in X12-XML format.
    /// </summary>
    public class CX12Processor : IDataProcessor
    {
        // current segment number
        int mnCurrentSegment = -1;

        // list of segment that do not allow duplicate
        string msUniqueSegmentsList = ",ISA,IEA,";

        // the list of maximum length of elements inside ISA segment
        // based on X12 standard
        int[] maISAelementsLength = {3, 2, 10, 2, 10, 2, 15, 2, 15, 6, 4, 1, 5, 9, 1, 1, 1};

        // contains the X12 data
        List<List<string>> maSegments;

        // delimiter for element
        char mcElementSeparator;

        // delimiter for sub-element
        char mcSubElementSeparator;

        // delimiter for segment
        string msSegmentSeparator;

        #region Constructors

        /// <summary>
        /// A constructor.
        /// </summary>
        public CX12Processor()
        {
        }

        /// <summary>
        /// A constrcutor that parse the input X12 message and fill
        /// the input in <see cref="maSegments"/>.
        /// </summary>
        /// <param name="tsX12Message"></param>
        public CX12Processor(string tsX12Message)
        {
            // Parse reads the separators from fixed ISA positions unless they are already set.
            // This constructor therefore needs a message that starts with a complete ISA segment.
            Parse(tsX12Message);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Element separator.
        /// </summary>
        public char ElementSeparator { get { return mcElementSeparator; } }

        /// <summary>
        /// Sub-element separator.
        /// </summary>
        public char SubElementSeparator { get { return mcSubElementSeparator; } }

        /// <summary>
        /// Segment separator.
        /// </summary>
        public string SegmentSeparator { get { return msSegmentSeparator; } }

        #endregion Properties

        #region X12 specific methods

        /// <summary>
        /// Generate the CTT segment. If the input parameter <b>tsSTSegmentPath</b>
        /// is set to null, <see cref="Parse"/> method must be called prior to this.
        /// Otherwise, the method looks into <see cref="maSegments"/> for the entry
        /// starting at the segement given by <b>tsSTSegmentPath</b>.
        /// </summary>
        /// <param name="tsSTSegmentPath">the ST segment</param>
        /// <param name="tsFormat1">the format for CTT element 1 of CTT segment</param>
        /// <param name="tsFormat2">the format for CTT elements 2 of CTT segment</param>
        public string GenerateCTTSegment(string tsSTSegmentPath, string tsFormat1, string tsFormat2)
        {
            // With no data this returns null instead of throwing, as GenerateSESegment does.
            // GenerateGESegment and GenerateIEASegment throw instead.
            if (maSegments == null)
            {
                return null;
            }

            // The separators are needed to build the returned segment text.
            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            int lncount1 = 0;
            // Quantities are summed as decimal, so fractional values add exactly and keep their
            // scale. For example, "1.50" and "2" sum to 3.50.
            decimal lncount2 = 0;

            if (tsSTSegmentPath != null)
            {
                // SetCurrentSegment leaves mnCurrentSegment on the ST found, so the processor's
                // current segment changes as a side effect.
                if (!SetCurrentSegment(tsSTSegmentPath))
                {
                    throw new CIFLException(eALVIVIAMessageCode.EmptyX12SegmentBlock, tsSTSegmentPath);
                }
            }
            else
            {
                // With no path the scan starts at the first segment, and the first ST met counts
                // as the start.
                mnCurrentSegment = 0;
            }

            int lnSTCount = 0;

            // The scan starts at the given ST and stops at the next ST, so with several
            // transactions only the PO1 lines of the first one from the start point are counted.
            for (int i = mnCurrentSegment; i < maSegments.Count; i++)
            {
                // The increment runs only for an ST, because && stops at the first false test.
                if (maSegments[i] != null &&
                    maSegments[i][0] == "ST" && ++lnSTCount > 1)
                {
                    break;
                }

                if (maSegments[i] != null &&
                    maSegments[i][0] == "PO1")
                {
                    lncount1 += 1;
                    // Element 2 of PO1 is read as a decimal with X12's '.' whatever the current
                    // culture, so a blank fails, and a PO1 with fewer than three elements throws.
                    lncount2 += Convert.ToDecimal(maSegments[i][2], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            string lsCount1 = Convert.ToString(lncount1);
            if (tsFormat1 != null && tsFormat1.Length > 0)
            {
                // A format containing "0" pads with zeros to the format's length; any other
                // non-empty format pads with spaces. For example, "0000" turns 7 into "0007", and
                // "   " turns 7 into "  7". A longer value is never cut.
                if (tsFormat1.Contains("0"))
                {
                    lsCount1 = lsCount1.PadLeft(tsFormat1.Length, '0');
                }
                else
                {
                    lsCount1 = lsCount1.PadLeft(tsFormat1.Length, ' ');
                }
            }

            // The invariant culture keeps '.' as the decimal point in the output, whatever the
            // machine culture.
            string lsCount2 = Convert.ToString(lncount2, System.Globalization.CultureInfo.InvariantCulture);
            if (tsFormat2 != null && tsFormat2.Length > 0)
            {
                if (tsFormat2.Contains("0"))
                {
                    lsCount2 = lsCount2.PadLeft(tsFormat2.Length, '0');
                }
                else
                {
                    lsCount2 = lsCount2.PadLeft(tsFormat2.Length, ' ');
                }
            }

            // For example, with "*" and "~" as separators, two PO1 lines with quantities 1.50 and
            // 2 give "CTT*2*3.50~". The stored segment separator ends the segment as is, so a
            // trailing line break in it is kept.
            return string.Format("{0}{1}{2}{3}{4}{5}", "CTT", mcElementSeparator,
                                                       lsCount1, mcElementSeparator,
                                                       lsCount2, msSegmentSeparator);
        }

        /// <summary>
        /// Generate the SE segment. If the input parameter <b>tsSTSegmentPath</b>
        /// is set to null, <see cref="Parse"/> method must be called prior to this.
        /// Otherwise, the method looks into <see cref="maSegments"/> for the entry
        /// starting at the segement given by <b>tsSTSegmentPath</b>.
        /// </summary>
        /// <param name="tsSTSegmentPath">the ST segment</param>
        /// <param name="tsFormat">the format for SE element 1 of SE segment</param>
        public string GenerateSESegment(string tsSTSegmentPath, string tsFormat)
        {
            // Same rules as GenerateCTTSegment: null with no data, and a given path moves the
            // current segment to that ST.
            if (maSegments == null)
            {
                return null;
            }

            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            int lnSegmentCount = 0;
            string lsST6 = string.Empty;
            // The envelope segments around the transaction are not counted, while ST is.
            string lsExcludedSegments = ",ISA,GS,SE,GE,IEA,";
            int lnSTCount = 0;

            if (tsSTSegmentPath != null)
            {
                if (!SetCurrentSegment(tsSTSegmentPath))
                {
                    throw new CIFLException(eALVIVIAMessageCode.EmptyX12SegmentBlock, tsSTSegmentPath);
                }
            }
            else
            {
                mnCurrentSegment = 0;
            }

            for (int i = mnCurrentSegment; i < maSegments.Count; i++)
            {
                if (maSegments[i] != null)
                {
                    // Substring matching against the exclusion list means two-letter names found
                    // inside it, such as "SA" or "EA", are excluded as well.
                    if (!lsExcludedSegments.Contains(maSegments[i][0]))
                    {
                        lnSegmentCount += 1;
                    }

                    if (maSegments[i][0] == "ST")
                    {
                        lnSTCount++;
                        // Counting stops at the next ST, so only the segments of the first
                        // transaction from the start point are counted; that ST, counted above,
                        // is taken off again.
                        if (lnSTCount > 1)
                        {
                            lnSegmentCount -= 1;
                            break;
                        }
                        // Element 2 of ST is copied into SE so the two control numbers match,
                        // which validateX12Record checks.
                        lsST6 = maSegments[i][2].Trim();
                    }
                }
            }
            // One is added to the count for the SE segment being built, since the SE count
            // includes SE itself.
            string lsCount = Convert.ToString(lnSegmentCount + 1);
            // For example, ST, BEG, two PO1 and CTT make 5 counted segments, so SE carries 6.
            if (tsFormat != null && tsFormat.Length > 0)
            {
                if (tsFormat.Contains("0"))
                {
                    lsCount = lsCount.PadLeft(tsFormat.Length, '0');
                }
                else
                {
                    lsCount = lsCount.PadLeft(tsFormat.Length, ' ');
                }
            }

            // The count comes before the control number, so the control number is SE.2, the
            // element validateX12Record compares with ST.2.
            return string.Format("{0}{1}{2}{3}{4}{5}", "SE", mcElementSeparator,
                                                       lsCount, mcElementSeparator,
                                                       lsST6, msSegmentSeparator);
        }

        /// <summary>
        /// Generate the GE segment. 
        /// </summary>
        /// <param name="tsFormat">the format for GE element 1 of GE segment</param>
        public string GenerateGESegment(string tsFormat)
        {
            // The GE count is every ST in the data; this assumes a single functional group.
            string lsCount = Convert.ToString(GetSegmentCount("ST"));

            // Unlike the CTT and SE builders, this throws when there is no data, because
            // GetSegmentCount does.
            if (tsFormat != null && tsFormat.Length > 0)
            {
                if (tsFormat.Contains("0"))
                {
                    lsCount = lsCount.PadLeft(tsFormat.Length, '0');
                }
                else
                {
                    lsCount = lsCount.PadLeft(tsFormat.Length, ' ');
                }
            }

            // Get("GS.6") looks GS up, so mnCurrentSegment is left on the first GS.
            return string.Format("{0}{1}{2}{3}{4}{5}", "GE", mcElementSeparator,
                                                       lsCount, mcElementSeparator,
                                                       this.Get("GS.6").Trim(), msSegmentSeparator);
        }

        /// <summary>
        /// Generate IEA segment.
        /// </summary>
        /// <param name="tsFormat">the format for IEA element 1 of IEA segment</param>
        public string GenerateIEASegment(string tsFormat)
        {
            // The IEA count is every GS in the data.
            string lsCount = Convert.ToString(GetSegmentCount("GS"));

            if (tsFormat != null && tsFormat.Length > 0)
            {
                if (tsFormat.Contains("0"))
                {
                    lsCount = lsCount.PadLeft(tsFormat.Length, '0');
                }
                else
                {
                    lsCount = lsCount.PadLeft(tsFormat.Length, ' ');
                }
            }

            // Trim drops any padding from the fixed-width ISA element before it is copied into
            // IEA. The lookup also leaves mnCurrentSegment on ISA.
            return string.Format("{0}{1}{2}{3}{4}{5}", "IEA", mcElementSeparator,
                                                       lsCount, mcElementSeparator,
                                                       this.Get("ISA.13").Trim(),
                                                       msSegmentSeparator);
        }
        #endregion X12 specific methods

        #region Implementing IDataProcessor Members

        /// <summary>
        /// The type of this data processor, resolved from the class name.
        /// </summary>
        public eDataProcessorType DataProcessorType
        {
            get
            {
                // The enum must have a member spelled exactly like the runtime class name, or
                // Enum.Parse throws ArgumentException. A subclass would be looked up under its own
                // name.
                return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), GetType().Name);
            }
        }

        /// <summary>
        /// The encoding character for X12 file.
        /// </summary>
        public string EncodingCharacters
        {
            get
            {
                // A '\0' separator means it was never set, since char fields start as '\0'.
                if (mcElementSeparator == '\0' ||
                    mcSubElementSeparator == '\0' ||
                    msSegmentSeparator == null)
                {
                    return null;
                }
                // The segment separator is trimmed here, so a separator such as "~\r\n" comes back
                // as "~".
                return string.Format("{0}{1}{2}", mcElementSeparator, mcSubElementSeparator, msSegmentSeparator.Trim());
            }
            set
            {
                // Any length of 3 or more is allowed. The first two characters are the element and
                // sub-element separators, and the rest is the segment separator.
                value = value.Trim();

                // A null value throws on Trim. Trimming also means a segment separator set here
                // cannot end with a line break, unlike one read from the message by Parse.
                if (value.Length < 3)
                {
                    throw new CIFLException(eALVIVIAMessageCode.InvalidEncodingCharacters, value);
                }

                mcElementSeparator = value[0];
                mcSubElementSeparator = value[1];
                msSegmentSeparator = value.Substring(2);
            }
        }

        /// <summary>
        /// Append the input data to <see cref="maSegments"/>.
        /// </summary>
        /// <param name="tsDataValue">the input data</param>
        public void Append(string tsDataValue)
        {
            // parseHelper splits the text with the separators, so they must be set first.
            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            if (tsDataValue == null || tsDataValue == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyVariableName, "tsDataValue");
            }

            // check for non-empty value first
            isValidDataValue(tsDataValue);

            if (maSegments == null)
            {
                maSegments = new List<List<string>>();
            }
            // parseHelper looks each new name up with Exists, so mnCurrentSegment can move to an
            // existing segment of the same name.
            maSegments.AddRange(parseHelper(tsDataValue));
        }

        /// <summary>
        /// Clear the entire <see cref="maSegments"/>.
        /// </summary>
        public void Clear()
        {
            // Separators and mnCurrentSegment are kept, so a later Parse reuses the separators and
            // the old position is not reset.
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
        }

        /// <summary>
        /// Make a deep copy of the current <see cref="CX12Processor"/> instance
        /// and return it to the caller.
        /// </summary>
        /// <returns>a new object of instance <see cref="IDataProcessor"/>.</returns>
        public IDataProcessor DeepCopy()
        {
            // With no separators or no data, the copy is empty and has no separators set.
            CX12Processor loCopiedX12DataProcessor = new CX12Processor();

            if (this.EncodingCharacters != null && maSegments != null)
            {
                // The separators are copied as they are: the trimmed EncodingCharacters would lose a
                // line break after the segment separator and leave it at the front of each name.
                loCopiedX12DataProcessor.mcElementSeparator = mcElementSeparator;
                loCopiedX12DataProcessor.mcSubElementSeparator = mcSubElementSeparator;
                loCopiedX12DataProcessor.msSegmentSeparator = msSegmentSeparator;
                // The copy is made by rendering to text and parsing again, so it shares no lists
                // with this instance. It does not carry over the current segment position.
                loCopiedX12DataProcessor.Parse(this.ToString());
            }

            return loCopiedX12DataProcessor;
        }

        /// <summary>
        /// Determine if the data path exists in the current instance.
        /// </summary>
        /// <param name="tsDataPath">the data path</param>
        /// <returns>'true' if the data path exists, 'false' otherwise.</returns>
        public bool Exists(string tsDataPath)
        {
            // With no data this returns false before the path is checked, so a null or empty path
            // only throws once data exists.
            if (maSegments == null)
            {
                return false;
            }

            if (tsDataPath == null || tsDataPath == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyVariableName, "tsDataPath");
            }

            // A successful lookup leaves mnCurrentSegment on the segment found. Get and the
            // position checks in validateX12Record rely on this.
            return SetCurrentSegment(tsDataPath);
        }

        /// <summary>
        /// Retrieve data at the location specified by <b>tsDataPath</b>.
        /// </summary>
        /// <param name="tsDataPath">the location of the data</param>
        /// <returns>the data in string format</returns>
        public string Get(string tsDataPath)
        {
            if (maSegments == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyX12DataProcessor);
            }

            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            if (tsDataPath == null || tsDataPath == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyVariableName, "tsDataPath");
            }

            // The indexes start at -1 so that a segment-only path, which validateDataPath leaves
            // untouched, is told apart from element 0. Element 0 is the segment name itself.
            int lnElementIndex = -1, lnSubElementIndex = -1;
            string lsSegmentName = string.Empty;
            bool lbSegmentNameNotNeeded = false;

            validateDataPath(tsDataPath, out lsSegmentName, ref lnElementIndex, ref lnSubElementIndex, out lbSegmentNameNotNeeded);

            // The name may carry a bracket suffix, as in "N1[2].3", which Exists resolves to the
            // second N1.
            if (lbSegmentNameNotNeeded || Exists(lsSegmentName))
            {
                List<string> loCurrentSegment = maSegments[mnCurrentSegment];
                if (lnElementIndex > -1)
                {
                    // explicit element index requires that element

                    if (lnElementIndex >= loCurrentSegment.Count)
                    {
                        // Elements are 0-based, with index 0 being the segment name, so the
                        // highest valid index is Count-1.
                        throw new CIFLException(eALVIVIAMessageCode.ElementIndexOutOfRange, lnElementIndex.ToString(), loCurrentSegment.Count.ToString());
                    }

                    // An absent or zero sub-element index returns the whole element, while
                    // "N1.2.1" returns the first sub-element of element 2. A sub-element index
                    // past the last one throws IndexOutOfRangeException rather than a
                    // CIFLException.
                    if (lnSubElementIndex < 1)
                    {
                        // not explicit sub element index requires element value as a whole
                        return loCurrentSegment[lnElementIndex];
                    }
                    else
                    {
                        // sub-element value is returned; an element added empty by Set is null
                        return (loCurrentSegment[lnElementIndex] ?? string.Empty).Split(mcSubElementSeparator)[lnSubElementIndex - 1];
                    }
                }
                else
                {
                    // not explicit element index returns a string
                    // element as rendered by element separators
                    StringBuilder loBuilder = new StringBuilder();
                    // Null elements render as empty, and TrimEnd strips every trailing separator.
                    // For example, ["N1","ST",null] comes back as "N1*ST" with "*" as separator.
                    for (int lnI = 0; lnI < loCurrentSegment.Count; ++lnI)
                    {
                        loBuilder.AppendFormat("{0}{1}", loCurrentSegment[lnI], mcElementSeparator);
                    }
                    return loBuilder.ToString().TrimEnd(mcElementSeparator);
                }
            }

            // for all else return null
            return null;
        }

        /// <summary>
        /// Retrieve part of the current instance given a partition.
        /// </summary>
        /// <param name="tsFromPath">the beginning of the partition</param>
        /// <param name="tsToPath">the end of the partition</param>
        /// <returns>a string representation of the partition</returns>
        public string Get(string tsFromPath, string tsToPath)
        {
            // With neither bound the whole message is returned, and ToString throws when there is
            // no data.
            if (tsFromPath == null && tsToPath == null)
            {
                return this.ToString();
            }
            else if (tsFromPath == null && tsToPath != null)
            {
                // With only an end, the result runs from the first segment up to, but not
                // including, the end segment.
                if (Exists(tsToPath))
                {
                    return getFromTo(0, mnCurrentSegment);
                }
            }
            else if (tsFromPath != null && tsToPath == null)
            {
                if (Exists(tsFromPath))
                {
                    // With only a start, the result runs from the start segment through the last
                    // segment.
                    return getFromTo(mnCurrentSegment, maSegments.Count);
                }
            }
            else if (tsFromPath != null && tsToPath != null)
            {
                if (Exists(tsFromPath))
                {
                    // The start index is saved here because the second Exists moves
                    // mnCurrentSegment to the end segment.
                    int lnFromSegment = mnCurrentSegment;
                    if (Exists(tsToPath))
                    {
                        // A range whose end comes before its start is rejected. The end segment
                        // itself is left out of the result.
                        if (mnCurrentSegment < lnFromSegment)
                        {
                            // if input path from is greater than input path to ...
                            // it is a user error
                            throw new CIFLException(eALVIVIAMessageCode.ArgsReadPathFromExceedsReadPathTo, tsFromPath, tsToPath);
                        }
                        return getFromTo(lnFromSegment, mnCurrentSegment);
                    }
                }
            }

            // for all else return null
            return null;
        }

        // helper function for get(from, to)
        private string getFromTo(int tnFrom, int tnTo)
        {
            // tnTo is exclusive, so getFromTo(2, 5) renders segments 2, 3 and 4.
            StringBuilder loSB = new StringBuilder();

            for (int lnI = tnFrom; lnI < tnTo; ++lnI)
            {
                if (maSegments[lnI] != null)
                {
                    List<string> laSegment = maSegments[lnI];
                    for (int lnJ = 0; lnJ < laSegment.Count; ++lnJ)
                    {
                        // A null element renders as empty text between separators.
                        loSB.AppendFormat("{0}{1}", laSegment[lnJ], mcElementSeparator);
                    }
                    // remove extra element separator at the end
                    // only if laSegment has element or at least element separator
                    loSB.Remove(loSB.Length - 1, 1);
                    if (laSegment.Count > 0)
                    {
                        loSB.Append(msSegmentSeparator);
                    }
                }
            }

            return loSB.ToString();
        }

        /// <summary>
        /// Insert the input data at the location specified by <b>tsDataPath</b>. This method cannot
        /// be called unless the Encoding Characters have been set.
        /// </summary>
        /// <param name="tsDataPath">the location of the data</param>
        /// <param name="tsDataValue">the input data</param>
        public void Insert(string tsDataPath, string tsDataValue)
        {
            // The insert index is read before parseHelper runs, since C# evaluates arguments left
            // to right. The new segments go in front of the named one, which moves down, and
            // parseHelper's own lookups may then move mnCurrentSegment.
            if (maSegments == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyX12DataProcessor);
            }

            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            if (tsDataValue == null || tsDataValue == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyVariableName, "tsDataValue");
            }

            // check for valid segment path first
            isValidSegmentPath(tsDataPath);

            // check for non-empty value first
            isValidDataValue(tsDataValue);

            // if valid, then set the current segment
            if (!SetCurrentSegment(tsDataPath))
            {
                // The target must already exist; an unknown path is an error rather than an
                // append.
                throw new CIFLException(eALVIVIAMessageCode.EmptyX12SegmentBlock, tsDataPath);
            }

            // call helper method to parse input data
            maSegments.InsertRange(mnCurrentSegment, parseHelper(tsDataValue));
        }

        /// <summary>
        /// Parse a message in X12-XML format and store it in local variable <see cref="maSegments"/>.
        /// </summary>
        /// <param name="tsMessage">an input message in X12-XML format</param>
        public void Parse(string tsMessage)
        {
            if (tsMessage == null || tsMessage == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyVariableName, "tsMessage");
            }

            // The old segments are cleared first, but separators already set are kept, so a
            // message that uses different separators from the previous one is split with the old
            // ones unless EncodingCharacters is reset.
            Clear();

            // parse encoding charaters if haven't done so prior to this
            if (EncodingCharacters == null)
            {
                // retrieve element separator from ISA.1
                mcElementSeparator = tsMessage[3];

                // retrieve sub-element separator from ISA.16
                mcSubElementSeparator = tsMessage[104];

                // ISA is fixed width. The name takes 3 characters, the 16 element widths sum to
                // 86, and the 16 separators add 16 more, for 105 in all. So the element separator
                // is at index 3, ISA.16 sits at index 104, and the segment separator starts at
                // 105.
                int lnSegmentSeparatorStart = 105;  // the location right after ISA.16

                // The segment separator is taken as everything between ISA.16 and the first "GS"
                // plus element separator, so a separator followed by a line break, such as
                // "~\r\n", is kept whole. If no GS segment follows, IndexOf returns -1 and
                // Substring throws.
                int lnSegmentSeparatorEnd = tsMessage.IndexOf("GS" + mcElementSeparator);

                // the characters between ISA.16 and the start of the GS segment
                // are the Segment Separator
                msSegmentSeparator = tsMessage.Substring(lnSegmentSeparatorStart,
                                                         lnSegmentSeparatorEnd - lnSegmentSeparatorStart);
            }

            // A new list replaces the one just cleared.
            maSegments = new List<List<string>>();

            // call helper method
            maSegments.AddRange(parseHelper(tsMessage));
        }

        /// <summary>
        /// Remove an element (or sub-element) identified by <b>tsDataPath</b>. If the input
        /// data path is an empty string, no action will be made. A data path naming a segment
        /// removes that segment.
        /// </summary>
        /// <param name="tsDataPath">the location of the data</param>
        public void Remove(string tsDataPath)
        {
            if (tsDataPath != string.Empty)
            {
                // A dotted path or one starting with a digit clears a value through Set instead of
                // removing it, so element positions stay the same. A null path throws here.
                if (tsDataPath.Contains(".") || (tsDataPath[0] > '/' && tsDataPath[0] < ':'))
                {
                    // delete element

                    // set the sub-element or element to an empty string
                    Set(tsDataPath, string.Empty);
                }
                else
                {
                    // delete segment
                    if (SetCurrentSegment(tsDataPath))
                    {
                        // Stepping back one keeps MoveToNextSegment on the segment that followed
                        // the removed one. Removing the first segment leaves the position at -1.
                        maSegments.RemoveAt(mnCurrentSegment);

                        // move position to the previous segment
                        mnCurrentSegment--;
                    }
                }
            }
        }

        /// <summary>
        /// Set the data at target location <b>tsDataPath</b> to a value of <b>tsDataValue</b>.
        /// If the location points to element, any prior existing data will be overwritten with the
        /// new data. If the location points to sub-element, only the corresponding sub-element will
        /// be effected. If the location points to element that does not exist, a new spot will be
        /// created with the bound element and sub-element (all beneath the point specified by 
        /// <b>tsDataPath</b> is empty).
        /// </summary>
        /// <param name="tsDataPath">the target location of the data</param>
        /// <param name="tsDataValue">the data to set to initially</param>
        public void Set(string tsDataPath, string tsDataValue)
        {            
            string lsSegmentName = string.Empty;
            // These start at 0, not -1 as in Get. A segment-only path therefore keeps element
            // index 0, skips the separator checks below and replaces the whole segment.
            int lnElementIndex = 0,
                lnSubElementIndex = 0;
            bool lbSegmentNameNotNeeded = false;

            // if input is null value, replace it with an empty string
            // if not, any other compontent upstream might try to
            // access tsDataValue.Length property. This leads to
            // a NullReferenceException
            if (tsDataValue == null)
            {
                tsDataValue = string.Empty;
            }

            // make sure data segment is valid
            // if not, throw corresponding exceptions
            validateDataPath(tsDataPath, out lsSegmentName, ref lnElementIndex, ref lnSubElementIndex, out lbSegmentNameNotNeeded);

            //check whether we want to set the string in more than one element
            if (lnSubElementIndex == 0 && lnElementIndex != 0)
            {
                // check for illegal Element (X12) Segment Separators
                if (tsDataValue.Contains(msSegmentSeparator))
                {
                    throw new CIFLException(
                        eALVIVIAMessageCode.InvalidUseOfSegmentSeparatorToSet,
                        tsDataValue, "segment", tsDataPath, "element");
                }

                // check for illegal Element Separators
                if (tsDataValue.Contains(mcElementSeparator.ToString()))
                {
                    throw new CIFLException(
                        eALVIVIAMessageCode.InvalidUseOfSegmentSeparatorToSet,
                        tsDataValue, "element", tsDataPath, "element");
                }
            }
            else if (lnSubElementIndex != 0 && lnElementIndex != 0)
            {
                // check for illegal Element (X12) Segment Separators
                if (tsDataValue.Contains(msSegmentSeparator))
                {
                    throw new CIFLException(
                        eALVIVIAMessageCode.InvalidUseOfSegmentSeparatorToSet,
                        tsDataValue, "segment", tsDataPath, "sub-element");
                }

                // check for illegal Element Separators
                if (tsDataValue.Contains(mcElementSeparator.ToString()))
                {
                    throw new CIFLException(
                        eALVIVIAMessageCode.InvalidUseOfSegmentSeparatorToSet,
                        tsDataValue, "element", tsDataPath, "sub-element");
                }

                // don't allow a Element to have sub elements
                if (tsDataValue.Contains(mcSubElementSeparator.ToString()))
                {
                    // Only sub-element writes reject the sub-element separator. An element write
                    // may carry "A:B" to set several sub-elements at once.
                    throw new CIFLException(
                        eALVIVIAMessageCode.InvalidUseOfSegmentSeparatorToSet,
                        tsDataValue, "sub-element", tsDataPath, "sub-element");
                }
            }

            // With no data yet, Append is given only the segment name, which creates a segment
            // holding just its name so that the element writes below have something to write into.
            // Append throws if the separators are not set.
            if (maSegments == null)
            {
                // if empty ... then need to call Append first
                maSegments = new List<List<string>>();
                Append(lsSegmentName);
            }

            // A missing segment is appended at the end, not placed where X12 order would put it.
            // A path starting with a digit names no segment and writes into the current one.
            if (!lbSegmentNameNotNeeded && !Exists(lsSegmentName))
            {
                // the segment does not exist yet
                // thus, need to call Append first
                Append(lsSegmentName);
            }

            // for anything other than the case "seg[n]"
            // locate the segment whose segment name is equal to
            // the parsed segment name from tsDataPath          
            if (lbSegmentNameNotNeeded || Exists(lsSegmentName))
            {
                // for "seg[n]" the whole segment is replaced
                // Section 1 from procedure
                if (lnElementIndex == 0)
                {
                    // The value holds the whole segment with its name as element 0, for example
                    // "N1*BT*NAME" with "*" as separator.
                    string[] laTemp = tsDataValue.Split(mcElementSeparator);
                    List<string> laSegment = new List<string>(laTemp);

                    // validate ISA lengths
                    if (lsSegmentName == "ISA")
                    {
                        // The ISA check runs before the old segment is swapped out, so a failing
                        // value leaves the stored ISA unchanged.
                        validateISA(laSegment);
                    }

                    // For a path without an element index, the whole segment is replaced by the
                    // split value, and the replacement keeps the same position in the list.
                    maSegments.RemoveAt(mnCurrentSegment);
                    maSegments.Insert(mnCurrentSegment, laSegment);

                } // End Section 1 from procedure

                    // for "seg[n].element" and "seg[n].element.subelement"
                    // set the Nth element to a certain value and expand
                    // the number of elements in this segment (if neccessary)
                    // Setection 2 from procedure
                else
                {
                    // A value holding element separators spreads across consecutive elements
                    // starting at the given index. The element-separator checks above reject such
                    // values whenever an element index is given, so in practice this applies only
                    // to paths that do not reach those checks.
                    string[] laTemp = tsDataValue.Split(mcElementSeparator);

                    // get the segment
                    List<string> laSegment = maSegments[mnCurrentSegment];

                    if (laSegment.Count < lnElementIndex + laTemp.Length)
                    {
                        // The segment grows with null elements up to the last index being written.
                        // For example, setting "N1.5" on a 3-element segment adds 3 nulls so that
                        // index 5 exists. ToString writes those nulls as empty elements.
                        laSegment.AddRange(new string[lnElementIndex + laTemp.Length - laSegment.Count]);
                    }

                    for (int lnI = 0; lnI < laTemp.Length; ++lnI)
                    {
                        // Sub-element index 0 or 1 writes the whole element, so "SEG.2.1" replaces
                        // all of element 2 rather than just its first sub-element.
                        if (lnSubElementIndex < 2)
                        {                            
                            // insert data into the right element
                            if (laSegment[0] == "ISA")
                            {
                                // ISA elements are right-padded with spaces to their fixed width
                                // before validation. For example, "ZZ" set into ISA.5 stays "ZZ"
                                // with width 2, while "ABC" set into ISA.6 becomes "ABC" followed
                                // by 12 spaces to reach 15. A value longer than its width is not
                                // cut and fails validateISA below.
                                laSegment[lnI + lnElementIndex] = laTemp[lnI].PadRight(maISAelementsLength[lnI + lnElementIndex], ' ');
                            }
                            else
                            {
                                laSegment[lnI + lnElementIndex] = laTemp[lnI];
                            }
                        }
                        else
                        {
                            // Each value part is itself split, so "X:Y" written to sub-element 2
                            // fills sub-elements 2 and 3.
                            string[] laTempSubElements = laTemp[lnI].Split(mcSubElementSeparator);
                            // An element added above is null and is split as an empty one.
                            List<string> laSubElements = new List<string>((laSegment[lnI + lnElementIndex] ?? string.Empty).Split(mcSubElementSeparator));
                            // Sub-element positions are 1-based, so index n maps to list slot n-1.
                            // For example, writing sub-element 3 into "A:B" pads the list to
                            // ["A","B",null], and the result is "A:B:".
                            if (laSubElements.Count < lnSubElementIndex + laTempSubElements.Length - 1)
                            {
                                laSubElements.AddRange(new string[lnSubElementIndex + laTempSubElements.Length - laSubElements.Count - 1]);
                            }

                            // insert data into the right element and its sub element
                            for (int lnJ = 0; lnJ < laTempSubElements.Length; ++lnJ)
                            {
                                laSubElements[lnJ + lnSubElementIndex - 1] = laTempSubElements[lnJ];
                            }

                            // recombine sub-elements together
                            laSegment[lnI + lnElementIndex] = string.Join(Convert.ToString(mcSubElementSeparator), laSubElements.ToArray());
                        }
                    }
                    if (laSegment[0] == "ISA")
                    {
                        // better to do this one time at the end than halting in the middle of the for loop which
                        // will then leave the segment in an invalid state. don't leave the segment in an invalid
                        // state even in a transient state.                         
                        validateISA(laSegment);
                    }
                } // End Section 2 from procedure
            }
            else
            {
                // if not found, then invalid!
                throw new CIFLException(eALVIVIAMessageCode.InvalidDataPath, tsDataPath);
            }
        }

        /// <summary>
        /// Render the current instance as an X12 message.
        /// </summary>
        /// <returns>the X12 message in string format</returns>
        public override string ToString()
        {
            if (maSegments == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyX12DataProcessor);
            }

            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            StringBuilder loSB = new StringBuilder();

            for (int lnI = 0; lnI < maSegments.Count; ++lnI)
            {
                if (maSegments[lnI] != null)
                {
                    List<string> laSegment = maSegments[lnI];
                    for (int lnJ = 0; lnJ < laSegment.Count; ++lnJ)
                    {
                        // A null element, as added by Set when a segment grows, is written as an
                        // empty element.
                        if (laSegment[lnJ] == null)
                        {
                            loSB.Append(mcElementSeparator);
                        }
                        else
                        {
                            loSB.AppendFormat("{0}{1}", laSegment[lnJ], mcElementSeparator);
                        }
                    }
                    // remove extra element separator at the end
                    loSB.Remove(loSB.Length - 1, 1);
                    // Only the final separator is removed, so trailing empty elements stay. With
                    // "*" and "~", ["N1","ST",null] renders as "N1*ST*~", unlike Get, which trims
                    // them all.
                    if (laSegment.Count > 0)
                    {
                        loSB.Append(msSegmentSeparator);
                    }
                }
            }

            return loSB.ToString();
        }

        /// <summary>
        /// A convenience method to get the segment count. 
        /// </summary>
        /// <returns>the number of segments in the current instance.</returns>
        public int GetSegmentCount()
        {
            // Unlike GetSegmentList, this throws when there is no data.
            if (maSegments != null)
            {
                return maSegments.Count;
            }
            else
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyX12DataProcessor);
            }
        }

        /// <summary>
        /// A convenience method to get the number of segments in current
        /// instance with the segment name <b>tsSegmentName</b>.
        /// </summary>
        /// <param name="tsSegmentName">the given segment name</param>
        /// <returns>the number of segments of the same name</returns>
        public int GetSegmentCount(string tsSegmentName)
        {
            if (maSegments == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyX12DataProcessor);
            }

            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            if (tsSegmentName == null || tsSegmentName == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyVariableName, "tsSegmentName");
            }

            int lnLoopCount = 0;

            // A bracket suffix is not accepted here, so "N1[2]" fails the length check; only bare
            // names are counted.
            if (tsSegmentName.Length < 2 || tsSegmentName.Length > 3)
            {
                throw new CIFLException(eALVIVIAMessageCode.InvalidX12SegmentName, tsSegmentName);
            }

            // Names are compared exactly, so every occurrence counts wherever it sits.
            for (int i = 0; i < maSegments.Count; ++i)
            {
                // if a matching segment is found
                if (maSegments[i][0] == tsSegmentName)
                {
                    ++lnLoopCount;
                }
            }
            return lnLoopCount;
        }

        /// <summary>
        /// The count includes the name at index 0, so "N1*ST*NAME" gives 3. With no data the lookup
        /// fails and this throws EmptyX12SegmentBlock.
        /// </summary>
        public int GetElementCount(string tsSegmentPath)
        {
            if (SetCurrentSegment(tsSegmentPath))
            {
                return maSegments[mnCurrentSegment].Count;
            }
            // in the event thats tsSegmentPath isn't found, we need to throw something
            throw new CIFLException(eALVIVIAMessageCode.EmptyX12SegmentBlock, tsSegmentPath);
        }
        /// <summary>
        /// Moves to the next segment
        /// </summary>
        /// <returns>False if an EOF (End of File) was hit, true otherwise.</returns>
        public bool MoveToNextSegment()
        {
            // Starting from -1, after construction or ResetCurrentSegment, the first call moves to
            // segment 0.
            if (maSegments == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyX12DataProcessor);
            }

            // Moving onto the last segment returns true; only a move past it returns false and
            // leaves the last segment current.
            if (mnCurrentSegment + 1 < maSegments.Count)
            {
                ++mnCurrentSegment;
                return true;
            }
            else
            {
                // With no segments this sets the position back to -1.
                mnCurrentSegment = maSegments.Count - 1;
            }

            // must've hit EOF
            return false;
        }

        /// <summary>
        /// Sets what segment to work with, and sets the private member mnCurrentSegment to
        /// the index of that segment.
        /// </summary>
        /// <param name="tsSegmentPath">Path to the segment you want to set current to, with or without a uniqueseg counter.</param>
        /// <returns>True if a segment was set as the current segment, false if not found or could not set.</returns>
        public bool SetCurrentSegment(string tsSegmentPath)
        {
            if (maSegments == null)
            {
                return false;
            }

            if (tsSegmentPath == null || tsSegmentPath == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.EmptyVariableName, "tsSegmentName");
            }

            // check for valid segment path first
            isValidSegmentPath(tsSegmentPath);

            string lsSegmentName = tsSegmentPath;

            string lsSegmentCriteria = string.Empty;

            // A bare name selects the first occurrence.
            int lnOccurrence = 1;

            // The bracket suffix is either a 1-based occurrence count, as in "N1[2]", or a quoted
            // value matched against element 1, as in "N1['ST']", which finds the first N1 whose
            // element 1 is "ST".
            if (tsSegmentPath.Contains("[") && tsSegmentPath.EndsWith("]"))
            {
                lsSegmentName = tsSegmentPath.Substring(0, tsSegmentPath.IndexOf("["));
                string lsTemp = tsSegmentPath.Substring(tsSegmentPath.IndexOf("[") + 1).TrimEnd(']');

                if (lsTemp.StartsWith("'") && lsTemp.EndsWith("'"))
                {
                    // An empty quoted value, as in "N1['']", leaves the criteria empty, so the
                    // path falls back to the first N1.
                    lsSegmentCriteria = lsTemp.Substring(1, lsTemp.Length - 2);
                }
                else
                {
                    // Convert.ToInt16 throws FormatException for text that is not a number. An
                    // occurrence of 0 or less never matches, and the lookup returns false.
                    lnOccurrence = Convert.ToInt16(lsTemp);
                }
            }
            int lnFound = 0;
            for (int i = 0; i < maSegments.Count; ++i)
            {
                List<string> laSegment = maSegments[i];
                // Every stored segment is assumed to be non-null and non-empty here; a null entry
                // throws.
                if (laSegment[0] == lsSegmentName)
                {
                    if (lsSegmentCriteria != string.Empty)
                    {
                        // The Count check keeps a segment holding only its name from being read
                        // past its end.
                        if (laSegment.Count > 1 && laSegment[1] == lsSegmentCriteria)
                        {
                            mnCurrentSegment = i;
                            return true;
                        }
                    }
                    else
                    {
                        ++lnFound;
                        if (lnFound == lnOccurrence)
                        {
                            mnCurrentSegment = i;
                            return true;
                        }
                    }
                }
            }
            // A failed lookup leaves mnCurrentSegment where it was.
            return false;
        }
        #endregion Implementing IDataProcessor Members

        #region Helper Methods
        /// <summary>
        /// An assistance method to validate a segment path.
        /// </summary>
        /// <param name="tsDataPath"></param>
        private void isValidSegmentPath(string tsDataPath)
        {
            // Segment paths may not address an element, so "N1.2" is rejected here.
            if (tsDataPath.Contains("."))
            {
                throw new CIFLException(eALVIVIAMessageCode.InvalidUseOfSubElementInSegmentBlock, tsDataPath);
            }
            // A bracket suffix must close the path, so "N1[2" and "N12]" are both rejected.
            if ((tsDataPath.Contains("[") && !tsDataPath.EndsWith("]")) ||
                (!tsDataPath.Contains("[") && tsDataPath.EndsWith("]")))
            {
                throw new CIFLException(eALVIVIAMessageCode.InvalidX12SegmentPath, tsDataPath);
            }
            string lsSegmentName = tsDataPath;
            if (tsDataPath.Contains("["))
            {
                lsSegmentName = tsDataPath.Substring(0, tsDataPath.IndexOf("["));
            }
            // Only the part before the bracket is length-checked; the suffix is not validated
            // here.
            if (lsSegmentName.Length < 2 || lsSegmentName.Length > 3)
            {
                throw new CIFLException(eALVIVIAMessageCode.InvalidX12SegmentName, lsSegmentName);
            }
        }
        private void isValidElementPath(string tsDataPath)
        {
            if (!tsDataPath.Contains("."))
            {
                throw new CIFLException(eALVIVIAMessageCode.InvalidX12ElementPath, tsDataPath);
            }
            isValidSegmentPath(tsDataPath.Substring(0, tsDataPath.IndexOf(".")));
        }
        /// <summary>
        /// Check for data value. No check is currently applied.
        /// </summary>
        /// <param name="tsDataValue"></param>
        private void isValidDataValue(string tsDataValue)
        {
        }

        /// <summary>
        /// Validates ISA Segment based on X12 guidelines.
        /// </summary>
        /// <param name="taISASegment">an X12-CIFL segment in ISA</param>
        private void validateISA(List<string> taISASegment)
        {
            // validate data within ISA segment
            for (int lnI = 0; lnI < taISASegment.Count; ++lnI)
            {
                // every element in ISA segment must have its fixed length
                if (taISASegment[lnI].Length != maISAelementsLength[lnI])
                {
                    // The exception carries the element index and the value that failed.
                    throw new CIFLException(eALVIVIAMessageCode.InvalidX12ISALength, Convert.ToString(lnI), taISASegment[lnI]);
                }
            }
        }

        /// <summary>
        /// Validates X12 messages based on X12 guidelines.
        /// </summary>
        /// <param name="tsMessage">an X12-CIFL message</param>
        public bool validateX12Message(string tsMessage)
        {
            // Parse replaces any data already held but keeps separators already set.
            Parse(tsMessage);
            if (validateX12Record() == true)
            {
                return true;
            }
            else
            {
                // The data is cleared before throwing, so no half-valid message remains. A missing
                // or misplaced envelope segment still leaves the data in place.
                Clear();
                throw new CIFLException(eALVIVIAMessageCode.InvalidX12MessageFormat, tsMessage);
            }
        }

        /// <summary>
        /// Validates X12 record based on X12 guidelines.<br>ISA.13 must match IEA.2</br><br>GS.6 must match GE.2</br>
        /// <br>ST.2 must match SE.2</br> 
        /// </summary>
        /// <exception cref="CIFLException">Thrown if ISA, GS, GE or IEA is missing or out of place</exception>
        /// <returns>True if the X12 message record is valid, false if not.</returns>
        public bool validateX12Record()
        {
            // Each Get of a named path first looks that segment up, so every lookup moves
            // mnCurrentSegment. The order checks below rely on the Exists call right before each
            // position test. Only the first ST and SE are compared.
            if (Get("ISA.13") == Get("IEA.2") && Get("GS.6") == Get("GE.2") && Get("ST.2") == Get("SE.2"))
            {
                // also validate if we're set to the first or last Segments. Since we won't have the need for any Segments
                // after these two Segments we're OK with this. Since we go from top to bottom in code, we can rest assured
                // no one else is going to change mnCurrentSegment.
                if (!Exists("ISA") || mnCurrentSegment != 0)
                {
                    // Missing pairs compare equal above, since Get returns null for both. These
                    // Exists checks then throw for them.
                    throw new CIFLException(eALVIVIAMessageCode.InvalidSegmentArrangement, "ISA");
                }
                // GS must be the second segment, right after ISA.
                if (!Exists("GS") || mnCurrentSegment != 1)
                {
                    throw new CIFLException(eALVIVIAMessageCode.InvalidSegmentArrangement, "GS");
                }
                // GE must be second to last and IEA last, so nothing may follow the interchange
                // trailer.
                if (!Exists("GE") || mnCurrentSegment != (maSegments.Count - 2))
                {
                    throw new CIFLException(eALVIVIAMessageCode.InvalidSegmentArrangement, "GE");
                }
                if (!Exists("IEA") || mnCurrentSegment != (maSegments.Count - 1))
                {
                    throw new CIFLException(eALVIVIAMessageCode.InvalidSegmentArrangement, "IEA");
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the current segment of the entire X12 record to its initial state, -1.
        /// </summary>
        public void ResetCurrentSegment()
        {
            // -1 means no current segment, so the next MoveToNextSegment lands on segment 0.
            mnCurrentSegment = -1;
        }

        /// <summary>
        /// Returns the list of all the segment names of the entire X12 record.
        /// </summary>
        /// <returns>A string array of all the segment names in the X12 record, null if no data is present.</returns>
        public string[] GetSegmentList()
        {
            if (maSegments == null)
            {
                return null;
            }

            // There is one name per stored segment, in order, duplicates included, each as stored.
            string[] laT = new string[maSegments.Count];
            for (int i = 0; i < maSegments.Count; ++i)
            {
                laT[i] = maSegments[i][0];
            }
            return laT;
        }

        /// <summary>
        /// The name of the current segment, null if there is no current segment.
        /// </summary>
        public string CurrentSegmentName
        {
            get
            {
                // maSegments must not be null here, or this throws.
                if (mnCurrentSegment >= 0 && mnCurrentSegment < maSegments.Count && maSegments[mnCurrentSegment] != null)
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
                // As with CurrentSegmentName, maSegments must not be null here.
                if (mnCurrentSegment >= 0 && mnCurrentSegment < maSegments.Count && maSegments[mnCurrentSegment] != null)
                {
                    string lsSegmentName = maSegments[mnCurrentSegment][0];

                    int lnFound = 1;

                    // This counts earlier segments with the same name, giving a 1-based occurrence
                    // path such as "N1[2]" that SetCurrentSegment resolves back to this segment.
                    for (int i = 0; i < mnCurrentSegment; ++i)

                        if (lsSegmentName == maSegments[i][0])
                        {
                            ++lnFound;
                        }
                    return string.Format("{0}[{1}]", lsSegmentName, lnFound.ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// This method takes in a string and tokenizes the data into segments.
        /// </summary>
        /// <param name="tsMessage">A string that represents the X12 message to parse.</param>
        /// <returns>An instance of List<List<string>> in the same layout as
        /// <see cref="maSegments"/>.</returns>
        private List<List<string>> parseHelper(string tsMessage)
        {
            // Returns null for blank input; AddRange and InsertRange throw on null, so callers
            // must pass text containing at least one segment.
            if (tsMessage == null || tsMessage.Trim() == string.Empty)
            {
                return null;
            }

            if (this.EncodingCharacters == null)
            {
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, null);
            }

            // split message into an array of segments
            string[] laSegments = CUtil.SplitWithEscape(tsMessage, msSegmentSeparator, '\\');

            if (laSegments == null || laSegments.Length == 0)
            {
                return null;
            }

            List<List<string>> laALVIVIASegments = new List<List<string>>();

            foreach (string lsSegment in laSegments)
            {
                // Empty pieces, such as the one after a trailing segment separator or surrounding
                // whitespace, are skipped instead of becoming empty segments.
                if (lsSegment.Trim() == string.Empty)
                {
                    continue;
                }

                // split each segment into an array of data and/or empty strings
                string[] laData = CUtil.SplitWithEscape(lsSegment, mcElementSeparator, '\\');

                if (laData == null || laData.Length == 0)
                {
                    continue;
                }
                else
                {
                    // A name written as "NAME[n]" in appended text has its "[n]" suffix dropped,
                    // so only the bare segment name is stored. The check requires '[' after at
                    // least two characters and before a ']'.
                    if ((laData[0].IndexOf("[") > 1) && (laData[0].IndexOf("[") < laData[0].IndexOf("]")))
                    {
                        laData[0] = laData[0].Remove(laData[0].IndexOf("["));
                    }
                }

                // Segment names must be two or three characters after trimming, for example "GS",
                // "ST" and "PO1"; any other first element means the split went wrong or the text
                // is not X12.
                if (laData[0].Trim().Length != 2 && laData[0].Trim().Length != 3)
                {
                    throw new CIFLException(eALVIVIAMessageCode.InvalidX12SegmentName, laData[0]);
                }

                // Exists searches the segments already stored in maSegments, not the ones
                // collected so far in this call. During Parse, maSegments is the fresh empty list,
                // so a second ISA inside the same message is not caught here. During Append or
                // Insert, a second ISA or IEA is rejected. Contains on ",ISA,IEA," also matches
                // two-letter names such as "IS" or "EA".
                if ((Exists(laData[0].Trim()) == true) && (msUniqueSegmentsList.Contains(laData[0].Trim())))
                {
                    throw new CIFLException(eALVIVIAMessageCode.AttemptedSegmentDuplication, laData[0].Trim());
                }

                List<string> laSegment = new List<string>(laData);
                // The ISA check compares the untrimmed name, so it only runs when the name has no
                // padding around it.
                if (laData[0] == "ISA")
                {
                    // check for invalid amount of data within a segment IF the segment is ISA
                    validateISA(laSegment);
                }

                laALVIVIASegments.Add(laSegment);
            }

            return laALVIVIASegments;
        }

        /// <summary>
        /// Returns the bound element and sub-element index.
        /// </summary>
        /// <param name="tsDataPath">An input path.</param>
        /// <param name="tsSegmentName">OUT variable. The name of the segment.</param>
        /// <param name="tnElementIndex">IN/OUT variable. 
        /// Being passed in as the current element index, out the bound element index.</param>
        /// <param name="tnSubElementIndex">IN/OUT variable.
        /// Being passed in as the current sub-element index, out the bound sub-element index.</param>
        /// <param name="tbSegmentNameNotNeeded"></param>
        private void validateDataPath(string tsDataPath, out string tsSegmentName, ref int tnElementIndex, ref int tnSubElementIndex, out bool tbSegmentNameNotNeeded)
        {
            // initialize segment name
            tsSegmentName = string.Empty;

            // The comparisons against '/' and ':' bracket the ASCII digits '0' to '9', which sit
            // between them.
            tbSegmentNameNotNeeded = false;
            // A path that starts with a digit, such as "2" or "2.1", refers to the segment at
            // mnCurrentSegment, which must already have been set by an earlier lookup. With no
            // current segment, the index is -1 and the list access throws.
            if (tsDataPath[0] > '/' && tsDataPath[0] < ':')
            {
                // the path starts with a digit and refers to the current segment
                tbSegmentNameNotNeeded = true;
                if (tsDataPath.Contains("."))
                {
                    // element and sub-element
                    string[] tempdata = tsDataPath.Split('.');
                    // For "2.1" this gives element 2 and sub-element 1 of the current segment.
                    tnElementIndex = Convert.ToInt16(tempdata[0]);
                    if (tempdata.Length > 1)
                    {
                        // sub-element
                        tnSubElementIndex = Convert.ToInt16(tempdata[1]);
                    }
                }
                else
                {
                    // element index only
                    tnElementIndex = Convert.ToInt16(tsDataPath);
                }
            }
            else if (tsDataPath.Contains("."))
            {
                // valid path and needs segment name.  Anything other than that
                // will throw an exception.
                isValidSegmentPath(tsDataPath.Substring(0, tsDataPath.IndexOf(".")));
                string[] tempdata = tsDataPath.Split('.');
                // The segment name keeps any bracket suffix, as in "N1[2]", for the later lookup
                // to resolve.
                tsSegmentName = tempdata[0];
                // Indexes are parsed as Int16, so non-numeric or out-of-range parts throw a
                // FormatException or an OverflowException instead of a CIFLException.
                tnElementIndex = Convert.ToInt16(tempdata[1]);
                if (tempdata.Length > 2)
                {
                    // sub-element
                    tnSubElementIndex = Convert.ToInt16(tempdata[2]);
                }
            }
            else
            {
                // segment only
                isValidSegmentPath(tsDataPath);
                tsSegmentName = tsDataPath;
            }
        }
        #endregion Helper Methods
    }
}
