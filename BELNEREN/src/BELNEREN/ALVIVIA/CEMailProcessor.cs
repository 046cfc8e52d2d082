/*
 * Holds one e-mail message as flat fields plus four parallel attachment arrays, reached through
 * string data paths such as "Subject" or "Attachments[2].FileName". Parse and ParseFromFile clear
 * the fields, then mimeParse fills them from a MIME message given as a string or as a file path.
 * Set and Get write and read single fields by path. ToString goes the other way: mimeToString
 * builds a multipart/mixed CMime from the fields, with the body as the first child and one child
 * per attachment index, and serialises it. Append, Insert, Remove, EncodingCharacters and the
 * two-path Get always throw OperationNotApplicable.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using MIME;

namespace BELNEREN.ALVIVIA
{ 
    /// <summary>
    /// All state lives in the private fields below, so one instance holds one message at a time and
    /// each parse replaces the previous one.
    /// </summary>
    public class CEMailProcessor : IDataProcessor
    {
        /// <summary>
        /// Recipient and sender lists hold semicolon-separated entries, each a bare address or a
        /// display name followed by an address in angle brackets.
        /// </summary>
        private string msSubject;
        private string msToRecipientList;
        private string msCcRecipientList;
        private string msBccRecipientList;
        private string msSender;
        /// <summary>
        /// Plain body text, used on output unless the body encoding is Base64, in which case
        /// msMessageTextEncoded supplies the body bytes instead.
        /// </summary>
        private string msMessageText;
        private string msMessageTextEncoded;
        /// <summary>
        /// Transfer encoding name for the body, such as "base64" or "7bit"; setEncoding matches it
        /// without regard to case, and null means NotSpecified.
        /// </summary>
        private string msMessageTextEncoding;
        /// <summary>
        /// Four parallel attachment arrays share one index: entry n of the file name, content type,
        /// transfer encoding and data arrays together describe attachment n.
        /// </summary>
        private string[] maContentType;
        /// <summary>
        /// Attachment payloads as text already in transfer-encoded form, since mimeToString writes
        /// them to DataEncoded rather than DataText.
        /// </summary>
        private string[] maInline;
        private string[] maFileName;
        private string[] maContentTransferEncoding;
        /// <summary>
        /// MinValue marks a date that was never set; Clear restores it.
        /// </summary>
        private DateTime mdDate = DateTime.MinValue;
        /// <summary>
        /// Only the first character of a parsed Priority header is kept, so values that must
        /// survive a round trip are single digits.
        /// </summary>
        private int mnPriority = 3;            // Default normal priority

        // Valid Data Paths associated with Get & Insert
        private static string msValidDataPaths =
            "Sender,ToRecipientList,CcRecipientList,BccRecipientList,Date,"
          + "Subject,Priority,MessageText,MessageTextEncoding,MessageTextEncoded";

        // RecipientType Enumeration
        private enum RecipientType
        {
            /// <summary>
            /// Selects which address list of the main entity setRecipientList fills.
            /// </summary>
            To = 1, 
            Cc = 2, 
            Bcc = 3 
        }

        public CEMailProcessor()
        {
        }

        /// <summary>
        /// Parses at once; the argument is MIME text, not a file path, and null or blank input
        /// throws ParseMessageIsRequired.
        /// </summary>
        public CEMailProcessor(string tsEmailMessage)
            : this()
        {
            Parse(tsEmailMessage);
        }

        public void Append(string tsDataValue)
        {
            // Always throws; content is built field by field through Set instead.
            throw new CIFLException(eALVIVIAMessageCode.OperationNotApplicable, new string[] { "CEMailProcessor:Append" });
        }

        public void Clear()
        {
            // Resets every field to the values a new instance starts with, so a parse never mixes
            // fields from two messages.
            mdDate = DateTime.MinValue;
            mnPriority = 3;
            this.msSubject
                = this.msToRecipientList
                = this.msCcRecipientList
                = this.msBccRecipientList
                = this.msSender
                = null;
            this.msMessageText
                = this.msMessageTextEncoded
                = this.msMessageTextEncoding
                = null;
            // Nulls the attachment arrays instead of emptying them; ToString counts null arrays as
            // absent and Get reads them as holding nothing.
            this.maContentType
                = this.maInline
                = this.maFileName
                = this.maContentTransferEncoding
                = null;
        }

        /// <summary>
        /// Builds a new processor with the same field values. Each non-null attachment array is
        /// copied into a new array of equal length, so a later Set on the copy does not touch this
        /// instance's arrays; the string fields are shared references, which .NET strings allow
        /// because they are immutable.
        /// </summary>
        public IDataProcessor DeepCopy()
        {
            CEMailProcessor loEMailProcessor = new CEMailProcessor();

            loEMailProcessor.mdDate = mdDate;
            loEMailProcessor.mnPriority = mnPriority;
            loEMailProcessor.msMessageText = msMessageText;
            loEMailProcessor.msMessageTextEncoded = msMessageTextEncoded;
            loEMailProcessor.msMessageTextEncoding = msMessageTextEncoding;
            loEMailProcessor.msToRecipientList = msToRecipientList;
            loEMailProcessor.msCcRecipientList = msCcRecipientList;
            loEMailProcessor.msBccRecipientList = msBccRecipientList;
            loEMailProcessor.msSender = msSender;
            loEMailProcessor.msSubject = msSubject;

            if (maContentType != null)
            {
                loEMailProcessor.maContentType = new string[maContentType.Length];
                Array.Copy(maContentType, loEMailProcessor.maContentType, maContentType.Length);
            }

            if (maContentTransferEncoding != null)
            {
                loEMailProcessor.maContentTransferEncoding = new string[maContentTransferEncoding.Length];
                Array.Copy(maContentTransferEncoding, loEMailProcessor.maContentTransferEncoding, maContentTransferEncoding.Length);
            }

            if (maFileName != null)
            {
                loEMailProcessor.maFileName = new string[maFileName.Length];
                Array.Copy(maFileName, loEMailProcessor.maFileName, maFileName.Length);
            }

            if (maInline != null)
            {
                loEMailProcessor.maInline = new string[maInline.Length];
                Array.Copy(maInline, loEMailProcessor.maInline, maInline.Length);
            }

            return loEMailProcessor;
        }

        public eDataProcessorType DataProcessorType
        {
            // Maps the runtime class name onto the enum, so eDataProcessorType needs a member
            // named CEMailProcessor; Enum.Parse throws ArgumentException when no member matches.
            get { return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), this.GetType().Name); }
        }

        /// <summary>
        /// Encoding characters have no role for this processor; both accessors throw
        /// OperationNotApplicable.
        /// </summary>
        public String EncodingCharacters
        {
            get
            { throw new CIFLException(eALVIVIAMessageCode.OperationNotApplicable, new string[] { "CEMailProcessor:EncodingCharacters" }); }
            set
            { throw new CIFLException(eALVIVIAMessageCode.OperationNotApplicable, new string[] { "CEMailProcessor:EncodingCharacters" }); }
        }

        /// <summary>
        /// True when Get returns non-null. Date and Priority are formatted from value fields and so
        /// always exist, while an unset string field, an unknown name or an index past an array's
        /// end reads as absent; exceptions from Get pass through.
        /// </summary>
        public bool Exists(string tsDataPath)
        {
            if (Get(tsDataPath) == null)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Reads one field by path. A plain name such as "Subject" is matched as is;
        /// "Attachments[n].Name" is split into the text after the first dot and the number between
        /// the first brackets, so "Attachments[1].FileName" yields tag "FileName" and index 1. An
        /// unknown tag returns null.
        /// </summary>
        public string Get(string tsDataPath)
        {
            string lsRet = null;
            string lsTagName = tsDataPath;
            // Stays MinValue for paths with no attachment index.
            int lnIndex = int.MinValue;
            
            // Check that the TopLevel is Attachments

            if (tsDataPath.StartsWith("Attachments[") && tsDataPath.Contains("]."))
            {
                // Takes the text after the first dot, so the tag is everything following "].".
                lsTagName = tsDataPath.Substring(tsDataPath.IndexOf(".") + 1);

                // Get the element number
                int lnOpenBracketPosition = tsDataPath.IndexOf("[");
                int lnCloseBracketPosition = tsDataPath.IndexOf("]");
                // Convert.ToInt16 throws FormatException for non-numeric text and
                // OverflowException beyond the Int16 range. For "Attachments[12].Data" the open
                // bracket sits at 11 and the close at 14, so the substring starts at 12, spans 14
                // - 11 - 1 = 2 characters and gives 12.
                lnIndex = Convert.ToInt16(tsDataPath.Substring(lnOpenBracketPosition + 1, lnCloseBracketPosition - lnOpenBracketPosition - 1));
            }

            switch (lsTagName)
            {
                case "Subject":
                    lsRet = this.msSubject;
                    break;
                case "Sender":
                    lsRet = this.msSender;
                    break;
                case "ToRecipientList":
                    lsRet = this.msToRecipientList;
                    break;
                case "CcRecipientList":
                    lsRet = this.msCcRecipientList;
                    break;
                case "BccRecipientList":
                    lsRet = this.msBccRecipientList;
                    break;
                case "Date":
                    // Formatted with the current culture's default DateTime format; an unset date
                    // returns the text of DateTime.MinValue, not null.
                    lsRet = mdDate.ToString();
                    break;
                case "Priority":
                    lsRet = mnPriority.ToString();
                    break;
                case "MessageText":
                    lsRet = this.msMessageText;
                    break;
                case "MessageTextEncoding":
                    lsRet = this.msMessageTextEncoding;
                    break;
                case "MessageTextEncoded":          // Base64 if Encoded
                    lsRet = this.msMessageTextEncoded;
                    break;
                case "FileName":
                    // An index at or past the array length, or an array that was never filled,
                    // returns null instead of throwing.
                    if (maFileName != null && maFileName.Length > lnIndex)
                        lsRet = maFileName[lnIndex];
                    break;
                case "ContentType":
                    if (maContentType != null && maContentType.Length > lnIndex)
                        lsRet = maContentType[lnIndex];
                    break;
                case "ContentTransferEncoding":
                    if (maContentTransferEncoding != null && maContentTransferEncoding.Length > lnIndex)
                        lsRet = maContentTransferEncoding[lnIndex];
                    break;
                case "Data":                       // Base64 if Encoded
                    if (maInline != null && maInline.Length > lnIndex)
                        lsRet = maInline[lnIndex];
                    break;
            }
            return lsRet;
        }

        /// <summary>
        /// Reads across a range of paths are not supported; always throws.
        /// </summary>
        public string Get(string tsFromPath, string tsToPath)
        {
            throw new CIFLException(eALVIVIAMessageCode.OperationNotApplicable, new string[] { "CEMailProcessor:Get" });
        }

        /// <summary>
        /// New attachment slots come from Set, which grows the arrays, so Insert always throws.
        /// </summary>
        public void Insert(string tsDataPath, string tsDataValue)
        {
            throw new CIFLException(eALVIVIAMessageCode.OperationNotApplicable, new string[] { "CEMailProcessor:Insert" });
        }

        #region Array resize

        /// <summary>
        /// Grows an array to at least tnArraySize, keeping existing entries at their positions and
        /// leaving new slots null; it never shrinks. A 2-element array resized to 5 gets 5 slots
        /// with the first 2 copied. The ref parameter lets it replace the caller's field when it
        /// allocates.
        /// </summary>
        private void arrayResize(ref string[] taArray, int tnArraySize)
        {
            if (taArray == null)
                taArray = new string[tnArraySize];
            else
                if (taArray.Length < tnArraySize)
                {
                    string[] laTemp = new string[tnArraySize];
                    taArray.CopyTo(laTemp, 0);
                    taArray = laTemp;
                }
        }

        #endregion Array resize

        /// <summary>
        /// Replaces the whole message with the content of a MIME string. The blank check runs
        /// before Clear, so a rejected call leaves the old fields intact; once Clear has run, a
        /// failing mimeParse leaves the instance partly or fully empty.
        /// </summary>
        public void Parse(string tsMessage)
        {
            // Must not be null or empty.
            if (tsMessage == null || tsMessage.Trim() == "")
                throw new CIFLException(eALVIVIAMessageCode.ParseMessageIsRequired);

            // Clear internal data structures before parse.
            Clear();

            // Perform Parse - can throw exception
            mimeParse(tsMessage, false);
        }

        /// <summary>
        /// Like Parse, but the argument is a path handed to CMime.Parse; only the name is checked
        /// for blankness here.
        /// </summary>
        public void ParseFromFile(string tsFileName)
        {
            // Must not be null or empty
            if (tsFileName == null || tsFileName.Trim() == "")
                throw new CIFLException(eALVIVIAMessageCode.ParseMessageIsRequired);

            // Clear internal data structures before parse.
            Clear();

            // Perform File parse - can throw exception
            mimeParse(tsFileName, true);
        }

        /// <summary>
        /// Fields cannot be removed by path; always throws OperationNotApplicable.
        /// </summary>
        public void Remove(string tsDataPath)
        {
            throw new CIFLException(eALVIVIAMessageCode.OperationNotApplicable, new string[] { "CEMailProcessor:Remove" });
        }

        /// <summary>
        /// Writes one field by path. The guard accepts a path that starts with "Attachments[" and
        /// ends with FileName, ContentType or Data, any path ending with ContentTransferEncoding,
        /// or any path that occurs as a substring of msValidDataPaths; anything else throws
        /// UnknownOrMissingElement with the path as its argument. A path that passes the guard but
        /// matches no case changes nothing.
        /// </summary>
        public void Set(string tsDataPath, string tsDataValue)
        {
            // Check that the TopLevel is Attachments
            // and Last Name is Data, Filename or Content ...
            if ((tsDataPath.StartsWith("Attachments[") && (
                tsDataPath.EndsWith("FileName") || tsDataPath.EndsWith("ContentType") ||
                tsDataPath.EndsWith("Data"))) || (tsDataPath.EndsWith("ContentTransferEncoding")) ||
                msValidDataPaths.Contains(tsDataPath))
            {
                string lsTagName = tsDataPath;

                int lnIndex = int.MinValue;

                // Same split as in Get, so both methods accept the same "Attachments[n].Name"
                // form.
                if (tsDataPath.StartsWith("Attachments[") && tsDataPath.Contains("]."))
                {
                    lsTagName = tsDataPath.Substring(tsDataPath.IndexOf(".") + 1);

                    // Get the element number
                    int lnOpenBracketPosition = tsDataPath.IndexOf("[");
                    int lnCloseBracketPosition = tsDataPath.IndexOf("]");
                    // Index parsing matches Get: Int16 range, and non-numeric text throws.
                    lnIndex = Convert.ToInt16(tsDataPath.Substring(lnOpenBracketPosition + 1, lnCloseBracketPosition - lnOpenBracketPosition - 1));
                }
               
                switch (lsTagName)
                {
                    case "Subject":
                        msSubject = tsDataValue;
                        break;
                    case "Sender":
                        msSender = tsDataValue;
                        break;
                    case "ToRecipientList":
                        msToRecipientList = tsDataValue;
                        break;
                    case "CcRecipientList":
                        msCcRecipientList = tsDataValue;
                        break;
                    case "BccRecipientList":
                        msBccRecipientList = tsDataValue;
                        break;
                    case "Date":
                        // Convert.ToDateTime parses with the current culture, so text produced by
                        // Get on the same machine reads back; a null value gives
                        // DateTime.MinValue.
                        mdDate = Convert.ToDateTime(tsDataValue);
                        break;
                    case "Priority":
                        // Any Int16 is stored, but only the first character comes back after a
                        // trip through mimeToString and mimeParse, so 12 returns as 1.
                        mnPriority = Convert.ToInt16(tsDataValue);
                        break;
                    case "MessageText":
                        msMessageText = tsDataValue;
                        break;
                    case "MessageTextEncoding":
                        msMessageTextEncoding = tsDataValue;
                        break;
                    case "MessageTextEncoded":          // Base64 if Encoded
                        msMessageTextEncoded = tsDataValue;
                        break;
                    case "FileName":
                        // Grows this one array to hold lnIndex, so setting Attachments[3].FileName
                        // on an empty processor creates four file-name slots with the first three
                        // null. The other three arrays are not grown, so each attachment needs all
                        // four fields set before mimeToString's alignment check passes.
                        arrayResize(ref maFileName, lnIndex + 1);
                        maFileName[lnIndex] = tsDataValue;
                        break;
                    case "ContentType":
                        arrayResize(ref maContentType, lnIndex + 1);
                        maContentType[lnIndex] = tsDataValue;
                        break;
                    case "ContentTransferEncoding":
                        arrayResize(ref maContentTransferEncoding, lnIndex + 1);
                        maContentTransferEncoding[lnIndex] = tsDataValue;
                        break;
                    case "Data":                       // Base64 if Encoded
                        arrayResize(ref maInline, lnIndex + 1);
                        maInline[lnIndex] = tsDataValue;
                        break;
                }
            }
            else 
                throw new CIFLException(eALVIVIAMessageCode.UnknownOrMissingElement, new string[] { tsDataPath });
        }

        #region Convert Email to String

        /// <summary>
        /// Adds one From mailbox per semicolon-separated entry. Unlike setRecipientList it does not
        /// turn commas into separators and does not skip entries with an empty address. Null adds
        /// no sender.
        /// </summary>
        private void setSender(ref CMime toMime, string tsValue)
        {
            // A message without a sender gets no From address.
            if (tsValue == null)
                return;

            // Split up on semicolons
            string[] laAddressList = tsValue.Split(';');
            string LsDispName = string.Empty;
            string LsAddress = string.Empty;

            for (int lnI = 0; lnI < laAddressList.Length; lnI++)
            {
                if (laAddressList[lnI].Contains("<") && laAddressList[lnI].Contains(">"))
                {
                    // Display name is everything before the first "<", trimmed; the address is the
                    // trimmed text between the first "<" and the first ">". An entry without both
                    // brackets is used whole and untrimmed as the address with an empty display
                    // name.
                    LsDispName = laAddressList[lnI].Substring(0, laAddressList[lnI].IndexOf("<")).Trim();
                    LsAddress = laAddressList[lnI].Substring(
                                laAddressList[lnI].IndexOf("<") + 1,
                                (laAddressList[lnI].IndexOf(">") - laAddressList[lnI].IndexOf("<") - 1)).Trim();
                }
                else
                {
                    LsDispName = string.Empty;
                    LsAddress = laAddressList[lnI];
                }
				
                toMime.MainEntity.From.Add(new MailboxAddress(LsDispName, LsAddress));
            }
        }

        /// <summary>
        /// Fills the To, Cc or Bcc list chosen by teRType. Commas become semicolons first, so "a
        /// &lt;x&gt;, b &lt;y&gt;" splits into two entries, each parsed into display name and
        /// address as in setSender. Null leaves the list empty.
        /// </summary>
        private void setRecipientList(ref CMime toMime, RecipientType teRType, string tsValue)
        {
            if (tsValue != null)
            {
                // Replace all commas with semi colons
                tsValue = tsValue.Replace(",", ";");
				
                //Split up on semicolons
                string[] laAddressList = tsValue.Split(';');
                string LsDispName = string.Empty;
                string LsAddress = string.Empty;

                for (int lnI = 0; lnI < laAddressList.Length; lnI++)
                {
                    if (laAddressList[lnI].Contains("<") && laAddressList[lnI].Contains(">"))
                    {
                        LsDispName = laAddressList[lnI].Substring(0, laAddressList[lnI].IndexOf("<")).Trim();
                        LsAddress = laAddressList[lnI].Substring(
                                    laAddressList[lnI].IndexOf("<") + 1,
                                    (laAddressList[lnI].IndexOf(">") - laAddressList[lnI].IndexOf("<") - 1)).Trim();
                    }
                    else
                    {
                        LsDispName = string.Empty;
                        LsAddress = laAddressList[lnI];
                    }

                    // Drops entries whose address comes out empty, such as those produced by
                    // doubled or trailing separators.
                    if (LsAddress != string.Empty)
                        switch (teRType)
                        {
                            case RecipientType.To:
                                toMime.MainEntity.To.Add(new MailboxAddress(LsDispName, LsAddress));
                                break;
                            case RecipientType.Cc:
                                toMime.MainEntity.Cc.Add(new MailboxAddress(LsDispName, LsAddress));
                                break;
                            case RecipientType.Bcc:
                                toMime.MainEntity.Bcc.Add(new MailboxAddress(LsDispName, LsAddress));
                                break;
                        }
                }
            }
        }

        /// <summary>
        /// Turns a stored encoding name into the library enum for the body and attachments in
        /// mimeToString.
        /// </summary>
        private static ContentTransferEncoding setEncoding(string tsValue)
        {
            ContentTransferEncoding leRet = ContentTransferEncoding.Unknown;

            // Matching ignores case, and any other text maps to Unknown. A null value, an encoding
            // never set, is NotSpecified.
            tsValue = (tsValue ?? "notspecified").ToLower();

            switch (tsValue)
            {
                case "7bit":
                    leRet = ContentTransferEncoding._7bit;
                    break;
                case "8bit":
                    leRet = ContentTransferEncoding._8bit;
                    break;
                case "binary":
                    leRet = ContentTransferEncoding.Binary;
                    break;
                case "base64":
                    leRet = ContentTransferEncoding.Base64;
                    break;
                // Matches the lowercase form getEncoding produces, so an encoding name read by
                // mimeParse maps back to the same enum value.
                case "quotedprintable":
                    leRet = ContentTransferEncoding.QuotedPrintable;
                    break;
                case "notspecified":
                    leRet = ContentTransferEncoding.NotSpecified;
                    break;
                default:
                    leRet = ContentTransferEncoding.Unknown;
                    break;
            }
            return leRet;
        }

        /// <summary>
        /// Inverse of setEncoding, used by mimeParse; every result is lowercased, so Base64 is
        /// stored as "base64" and any unlisted value as "unknown".
        /// </summary>
        private string getEncoding(ContentTransferEncoding teValue)
        {
            string lsRet = "Unknown";

            switch (teValue)
            {
                case ContentTransferEncoding._7bit:
                    lsRet = "7bit";
                    break;
                case ContentTransferEncoding._8bit:
                    lsRet = "8bit";
                    break;
                case ContentTransferEncoding.Binary:
                    lsRet = "Binary";
                    break;
                case ContentTransferEncoding.Base64:
                    lsRet = "Base64";
                    break;
                case ContentTransferEncoding.QuotedPrintable:
                    lsRet = "QuotedPrintable";
                    break;
                case ContentTransferEncoding.NotSpecified:
                    lsRet = "NotSpecified";
                    break;
                default:
                    lsRet = "Unknown";
                    break;
            }
            return lsRet.ToLower();
        }

        /// <summary>
        /// Maps a library media type to the string stored in maContentType; results are lowercased
        /// so setMediaType can read them back, and any unlisted value becomes "unknown".
        /// </summary>
        private string getMediaType(MediaType teMediaType)
        {
            string lsRet = "Unknown";

            switch (teMediaType)
            {
                case MediaType.Text:
                    lsRet = "Text";
                    break;
                case MediaType.Text_plain:
                    lsRet = "text/plain";
                    break;
                case MediaType.Text_html:
                    lsRet = "text/html";
                    break;
                case MediaType.Audio:
                    lsRet = "Audio";
                    break;
                case MediaType.Application:
                    lsRet = "Application";
                    break;
                case MediaType.Image:
                    lsRet = "Image";
                    break;
                case MediaType.Image_gif:
                    lsRet = "Image/gif";
                    break;
                case MediaType.Image_jpeg:
                    lsRet = "Image/jpeg";
                    break;
                case MediaType.Image_tiff:
                    lsRet = "Image/tiff";
                    break;
                case MediaType.NotSpecified:
                    lsRet = "NotSpecified";
                    break;
                default:
                    lsRet = "Unknown";
                    break;
            }

            return lsRet.ToLower();
        }

        /// <summary>
        /// Inverse of getMediaType, used for attachments in mimeToString. Matching ignores case and
        /// any unlisted type becomes Unknown; a null argument throws NullReferenceException at
        /// ToLower.
        /// </summary>
        private MediaType setMediaType(string tsMediaType)
        {
            MediaType leRet = MediaType.Unknown;

            tsMediaType = tsMediaType.ToLower();

            switch (tsMediaType)
            {
                case "text":
                    leRet = MediaType.Text;
                    break;
                case "text/plain":
                    leRet = MediaType.Text_plain;
                    break;
                case "text/html":
                    leRet = MediaType.Text_html;
                    break;
                case "audio":
                    leRet = MediaType.Audio;
                    break;
                case "application":
                    leRet = MediaType.Application;
                    break;
                case "image":
                    leRet = MediaType.Image;
                    break;
                case "image/gif":
                    leRet = MediaType.Image_gif;
                    break;
                case "image/jpeg":
                    leRet = MediaType.Image_jpeg;
                    break;
                case "image/tiff":
                    leRet = MediaType.Image_tiff;
                    break;
                case "notspecified":
                    leRet = MediaType.NotSpecified;
                    break;
                default:
                    leRet = MediaType.Unknown;
                    break;
            }
            return leRet;
        }

        /// <summary>
        /// Builds the outgoing MIME message: addresses and headers on the main entity, the body as
        /// its first child, then one child per attachment, and returns the serialised text.
        /// </summary>
        private string mimeToString()
        {
            // Assume that there is atleast one string.
            int lnAttachments = 0;
            if (maContentType != null)
                lnAttachments += maContentType.Length;
            if (maFileName != null)
                lnAttachments += maFileName.Length;
            if (maInline != null)
                lnAttachments += maInline.Length;
            if (maContentTransferEncoding != null)
                lnAttachments += maContentTransferEncoding.Length;
            // The lengths of the four arrays are summed and the total must divide by four: two
            // entries in each array give 8 and pass, while 2+2+2+1 gives 7 and throws
            // AttachmentArraysDontAlignUp.
            if (lnAttachments > 0 && (lnAttachments % 4 != 0))
                throw new CIFLException(eALVIVIAMessageCode.AttachmentArraysDontAlignUp);

            // A fresh CMime on each call, so repeated ToString calls carry no state between them.
            CMime loMime = new CMime();

            // set main entity properties
            loMime.MainEntity.From = new AddressList();
            // The address lists exist before the setters run, since the setters only call Add on
            // them.
            loMime.MainEntity.To = new AddressList();
            loMime.MainEntity.Cc = new AddressList();
            loMime.MainEntity.Bcc = new AddressList();

            setSender(ref loMime, msSender);
            setRecipientList(ref loMime, RecipientType.To, msToRecipientList);
            setRecipientList(ref loMime, RecipientType.Cc, msCcRecipientList);
            setRecipientList(ref loMime, RecipientType.Bcc, msBccRecipientList);

            // The top level is always multipart/mixed, even with no attachments, so the body is
            // always a child entity.
            loMime.MainEntity.ContentType = MediaType.Multipart_mixed;
            loMime.MainEntity.Date = mdDate;
            loMime.MainEntity.MimeVersion = "1.0";
            // Priority is written as its decimal text, so 3 becomes "3".
            loMime.MainEntity.Priority = mnPriority.ToString();
            loMime.MainEntity.Subject = msSubject;

            // set Message Body

            // this is how to set body part from binary data
            MimeEntity loBodyPart = loMime.MainEntity.ChildEntities.Add();
            loBodyPart.ContentType = MediaType.Text_plain;
            // The stored encoding name sets the body header and also decides which body field is
            // written below.
            loBodyPart.ContentTransferEncoding = setEncoding(msMessageTextEncoding);

            // For Base64 the pre-encoded text in msMessageTextEncoded goes out as its UTF-8 bytes
            // through DataEncoded; for every other encoding the plain msMessageText goes to
            // DataText.
            if (loBodyPart.ContentTransferEncoding == ContentTransferEncoding.Base64)
                loBodyPart.DataEncoded = Encoding.UTF8.GetBytes(msMessageTextEncoded);
            else
                loBodyPart.DataText = msMessageText;

            // add MIME entities for file attachments
            if (lnAttachments > 0)
            {
                if (loMime.MainEntity.ContentType != MediaType.Multipart_mixed)
                    loMime.MainEntity.ContentType = MediaType.Multipart_mixed;

                // Child 0 is the body, so attachment lnI sits at child lnI + 1; the loop runs over
                // the file-name array's length and reads the other three arrays at the same index.
                for (int lnI = 0; lnI < maFileName.Length; lnI++)
                {
                    loMime.MainEntity.ChildEntities.Add(new MimeEntity());

                    loMime.MainEntity.ChildEntities[lnI + 1].Data = null;
                    loMime.MainEntity.ChildEntities[lnI + 1].ContentType = setMediaType(maContentType[lnI]);
                    loMime.MainEntity.ChildEntities[lnI + 1].ContentTransferEncoding = setEncoding(maContentTransferEncoding[lnI]);
                    loMime.MainEntity.ChildEntities[lnI + 1].ContentDisposition = ContentDisposition.Attachment;
                    loMime.MainEntity.ChildEntities[lnI + 1].ContentDisposition_FileName = maFileName[lnI];

                    // Payload text is written as UTF-8 bytes with CRLF appended; mimeParse strips
                    // one trailing CRLF from each attachment on the way back in.
                    loMime.MainEntity.ChildEntities[lnI + 1].DataEncoded = Encoding.UTF8.GetBytes(maInline[lnI] + "\r\n");
                }
            }

            string lsRet = loMime.ToStringData();

            // Drop null string terminator - WR24017
            if (lsRet.IndexOf("\0") >= 0)
                lsRet = lsRet.Remove(lsRet.IndexOf("\0"));

            return lsRet;
        }

        #endregion Convert Email to String

        #region Convert String to Email

        /// <summary>
        /// Fills the fields from a CMime built from a file path or from the string's UTF-8 bytes.
        /// Any exception inside, including those from the library, is wrapped in MimeParseError
        /// carrying the original message and the input, so callers see one exception type. Fields
        /// assigned before the failure keep their new values.
        /// </summary>
        private void mimeParse(string tsMessage, bool tbIsFileName)
        {
            try
            {
                // Set the Parent Email variables.
                CMime loMime = new CMime();

                if (tbIsFileName)
                    loMime = CMime.Parse(tsMessage);
                else
                    loMime = CMime.Parse(Encoding.UTF8.GetBytes(tsMessage));

                // Body text from the library, with one trailing CRLF removed, so "Hi\r\n" is
                // stored as "Hi".
                msMessageText = loMime.BodyText;

                if (msMessageText != null 
                 && msMessageText.EndsWith("\r\n"))
                    msMessageText = msMessageText.Remove(msMessageText.Length - 2);

                // For some reason the body is sometimes child number 1 ???
                if (loMime.MimeEntities.Length > 1)
                    for (int lnI = 1; lnI < loMime.MimeEntities.Length; lnI++)
                        if ((loMime.MimeEntities[lnI].ContentType & MediaType.Text) != 0)
                        {
                            // Entities after index 0 are scanned for the first whose ContentType
                            // shares a bit with MediaType.Text; its encoding name and its raw
                            // encoded bytes, decoded as UTF-8 text, become MessageTextEncoding and
                            // MessageTextEncoded.
                            msMessageTextEncoding = this.getEncoding(loMime.MimeEntities[lnI].ContentTransferEncoding);
                            if (loMime.MimeEntities[lnI].DataEncoded != null)
                               msMessageTextEncoded = Encoding.UTF8.GetString(loMime.MimeEntities[lnI].DataEncoded);
                            break;
                        }

                mdDate = loMime.MainEntity.Date;
                // Only the first character of the Priority header is converted, so "3 (Normal)"
                // gives 3; a null or empty header throws and surfaces as MimeParseError.
                mnPriority = Convert.ToInt16(loMime.MainEntity.Priority.Substring(0, 1));

                if (loMime.MainEntity.To != null)
                    msToRecipientList = loMime.MainEntity.To.ToAddressListString().Replace('\t', ' ').Replace(',', ';');
                if (loMime.MainEntity.Cc != null)
                    msCcRecipientList = loMime.MainEntity.Cc.ToAddressListString().Replace('\t', ' ').Replace(',', ';');
                if (loMime.MainEntity.Bcc != null)
                    msBccRecipientList = loMime.MainEntity.Bcc.ToAddressListString().Replace('\t', ' ').Replace(',', ';');
                if (loMime.MainEntity.From != null)
                    msSender = loMime.MainEntity.From.ToAddressListString();
                msSubject = loMime.MainEntity.Subject;

                // Retrieve Attachment Detail Information
                int lnCount = loMime.Attachments.Length;
                // All four arrays are allocated at the attachment count, even when it is zero, so
                // after a successful parse they are non-null and equal in length.
                maFileName = new string[lnCount];
                maContentType = new string[lnCount];
                maContentTransferEncoding = new string[lnCount];
                maInline = new string[lnCount];
                for (int lnI = 0; lnI < lnCount; lnI++)
                {
                    maFileName[lnI] = loMime.Attachments[lnI].ContentDisposition_FileName;
                    maContentType[lnI] = this.getMediaType( loMime.Attachments[lnI].ContentType);
                    maContentTransferEncoding[lnI] = this.getEncoding(loMime.Attachments[lnI].ContentTransferEncoding);
                    // Attachment data is kept in transfer-encoded form as UTF-8 text, minus one
                    // trailing CRLF, matching the CRLF that mimeToString appends.
                    maInline[lnI] = Encoding.UTF8.GetString(loMime.Attachments[lnI].DataEncoded);
                    if (maInline[lnI].EndsWith("\r\n"))
                      maInline[lnI] = maInline[lnI].Remove(maInline[lnI].Length - 2);
                }
            }
            catch (Exception loError)
            {
                throw new CIFLException(eALVIVIAMessageCode.MimeParseError, new string[] { loError.Message, tsMessage });
            }
        }

        #endregion Convert String to Email

        /// <summary>
        /// Serialises through mimeToString. EmptyEMailProcessor is thrown only when the sender, the
        /// To list, all three body fields and all four attachment arrays are null; Subject, Cc,
        /// Bcc, Date and Priority alone do not count as content.
        /// </summary>
        public override String ToString()
        {
            // Must have some elements i.e. the Not all elements are all nulls.
            if (msSender == null && msToRecipientList == null &&
                msMessageText == null && msMessageTextEncoded == null && msMessageTextEncoding == null &&
                maContentType == null && maInline == null && maFileName == null && maContentTransferEncoding == null)
                throw new CIFLException(eALVIVIAMessageCode.EmptyEMailProcessor);

            return mimeToString();
        }
    }
}
