namespace BELNEREN.ALVIVIA
{
    using System;
    using System.Text;
    using System.Resources;
   

    /// <summary>
    /// Represents an ALVIVIA error.
    /// </summary>
    public class CIFLException : ApplicationException
    {
        /// <summary>
        /// Holds the error code.
        /// </summary>
        private eALVIVIAMessageCode meErrorCode;

        /// <summary>
        /// Holds the error message.
        /// </summary>
        private string msErrorMessage;

        /// <summary>
        /// The recordId that is being processed during the exception
        /// </summary>
        private string msRecordId;

        /// <summary>
        /// The batchId that is being processed during the exception
        /// </summary>
        private string msBatchId;

        /// <summary>
        /// Flag that indicates if the exception is and error or is just a warning
        /// </summary>
        private bool mbIsWarning;
        #region CONTRUCTORS

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value
        /// </summary>
        /// <param name="teErrorCode">
        /// Message code associated to the exception
        /// </param>
        public CIFLException(
            eALVIVIAMessageCode teErrorCode)
            : this(null, null, null, teErrorCode, false, null)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value and an aditional exception
        /// </summary>
        /// <param name="toInnerException">
        /// Additional exception
        /// </param>
        /// <param name="teErrorCode">
        /// Code associated to the message
        /// </param>
        public CIFLException(
            Exception toInnerException,
            eALVIVIAMessageCode teErrorCode)
            : this(toInnerException, null, null, teErrorCode, false, null)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value and an array of aditional arguments
        /// </summary>
        /// <param name="teErrorCode">
        /// Code assiciated to the exception
        /// </param>
        /// <param name="taArguments">
        /// Additional arguments for the message
        /// </param>
        public CIFLException(
            eALVIVIAMessageCode teErrorCode,
            params string[] taArguments)
            : this(null, null, null, teErrorCode, false, taArguments)
        {
        }

        /// <summary>
        /// This method constructs an additional exception with the enumeration value and an array of aditional arguments
        /// </summary>
        /// <param name="toInnerException">
        /// Additional exception
        /// </param>
        /// <param name="teErrorCode">
        /// Code associated to the exception
        /// </param>
        /// <param name="taArguments">
        /// array of aditional arguments for the message
        /// </param>
        public CIFLException(
            Exception toInnerException,
            eALVIVIAMessageCode teErrorCode,
            params string[] taArguments)
            : this(toInnerException, null, null, teErrorCode, false, taArguments)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value, array of arguments and an indicator to know if the exception is a warning or an error
        /// </summary>
        /// <param name="teErrorCode">
        /// Code associated to the exception
        /// </param>
        /// <param name="tbIsWarning">
        /// Indicator to know if the exception is a warning
        /// </param>
        /// <param name="taArguments">
        /// Additional arguments for the message
        /// </param>
        public CIFLException(
            eALVIVIAMessageCode teErrorCode,
            bool tbIsWarning,
            params string[] taArguments)
            : this(null, null, null, teErrorCode, tbIsWarning, taArguments)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value, additional exception, array of additional arguments and an indicator to know if the exception is a warning or an error
        /// </summary>
        /// <param name="toInnerException">
        /// Additional exception
        /// </param>
        /// <param name="teErrorCode">
        /// Code associated to the exception
        /// </param>
        /// <param name="tbIsWarning">
        /// Indicator to know if the exception is a warning
        /// </param>
        /// <param name="taArguments">
        /// Array of additional arguments for the message
        /// </param>
        public CIFLException(
            Exception toInnerException,
            eALVIVIAMessageCode teErrorCode,
            bool tbIsWarning,
            params string[] taArguments)
            : this(toInnerException, null, null, teErrorCode, tbIsWarning, taArguments)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value, array of aditional arguments and the recordId and batchId of the record being processed
        /// </summary>
        /// <param name="tsRecordId">
        /// id of the record being processed
        /// </param>
        /// <param name="tsBatchId">
        /// id of the batch that the record belongs ito
        /// </param>
        /// <param name="teErrorCode">
        /// Code associated to the message
        /// </param>
        /// <param name="taArguments">
        /// array of aditional arguments for the message
        /// </param>
        public CIFLException(
            string tsRecordId,
            string tsBatchId,
            eALVIVIAMessageCode teErrorCode,
            params string[] taArguments)
            : this(null, tsRecordId, tsBatchId, teErrorCode, false, taArguments)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value, aditional exception,
        /// array of aditional arguments and the recordId and batchId of the record being processed
        /// </summary>
        /// <param name="toInnerException">
        /// Additional exception
        /// </param>
        /// <param name="tsRecordId">
        /// id of the record being processed
        /// </param>
        /// <param name="tsBatchId">
        /// id of the batch that the record belongs ito
        /// </param>
        /// <param name="teErrorCode">
        /// Code associated to the message
        /// </param>
        /// <param name="taArguments">
        /// array of aditional arguments for the message
        /// </param>
        public CIFLException(
            Exception toInnerException,
            string tsRecordId,
            string tsBatchId,
            eALVIVIAMessageCode teErrorCode,
            params string[] taArguments)
            : this(toInnerException, tsRecordId, tsBatchId, teErrorCode, false, taArguments)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value, array of aditional arguments and the recordId, batchId of the record being processed
        /// and the boolean indicator to know if the exception is a warning or an error
        /// </summary>
        /// <param name="tsRecordId">
        /// id of the record being processed
        /// </param>
        /// <param name="tsBatchId">
        /// id of the batch that the record belongs
        /// </param>
        /// <param name="teErrorCode">
        /// Code associated to the message
        /// </param>
        /// <param name="tbIsWarning">
        /// Indicator to know if the exception is a warning
        /// </param>
        /// <param name="taArguments">
        /// Array containing aditional arguments for the message
        /// </param>
        public CIFLException(
            string tsRecordId,
            string tsBatchId,
            eALVIVIAMessageCode teErrorCode,
            bool tbIsWarning,
            params string[] taArguments)
            : this(null, tsRecordId, tsBatchId, teErrorCode, tbIsWarning, taArguments)
        {
        }

        /// <summary>
        /// This method constructs a CIFLException using the enumeration value, additional exception, array of aditional arguments
        /// and the recordId, batchId of the record being processed and the boolean indicator to know if the exception is a warning
        /// or an error
        /// </summary>
        /// <param name="toInnerException">
        /// Additional exception
        /// </param>
        /// <param name="tsRecordId">
        /// id of the record being processed
        /// </param>
        /// <param name="tsBatchId">
        /// id of the batch that the record belongs ito
        /// </param>
        /// <param name="teErrorCode">
        /// Code associated to the message
        /// </param>
        /// <param name="tbIsWarning">
        /// Indicator to know if the exception is a warning
        /// </param>
        /// <param name="taArguments">
        /// Array containing aditional arguments for the message
        /// </param>
        public CIFLException(
            Exception toInnerException,
            string tsRecordId,
            string tsBatchId,
            eALVIVIAMessageCode teErrorCode,
            bool tbIsWarning,
            params string[] taArguments)
            : base(string.Empty, toInnerException)
        {
            // Record and batch ids are kept as given; only the message uses the trimmed values.
            this.msRecordId = tsRecordId;
            this.msBatchId = tsBatchId;
            this.mbIsWarning = tbIsWarning;

            this.meErrorCode = teErrorCode;
            // The message text comes from the ALVIVIAMessages resources of this assembly, keyed by the
            // name of the error code.
            System.Resources.ResourceManager loResources = new ResourceManager("BELNEREN.ALVIVIA.ALVIVIAMessages", this.GetType().Assembly);

            // Arguments are applied as format values to the resource text, so the number of
            // arguments must fit its placeholders or string.Format throws.
            if (taArguments == null)
                this.msErrorMessage = loResources.GetString(this.meErrorCode.ToString());
            else
                this.msErrorMessage = string.Format(loResources.GetString(this.meErrorCode.ToString()), taArguments);

            // Blank or whitespace ids add nothing. The record id is put in front first and the
            // batch id in front of that, giving "BatchId: 'b'.\tRecordId: 'r'.\ttext".
            if (msRecordId != null && msRecordId.Trim() != string.Empty)
                msErrorMessage = string.Format("RecordId: '{0}'.\t{1}", msRecordId.Trim(), msErrorMessage);

            if (msBatchId != null && msBatchId.Trim() != string.Empty)
                msErrorMessage = string.Format("BatchId: '{0}'.\t{1}", msBatchId.Trim(), msErrorMessage);
        }
        #endregion

        #region PROPERTIES

        /// <summary>
        /// This property returns the ErrorCode property as a string
        /// </summary>
        public string ErrorCode
        {
            // The enum member name, which is also the resource key used for the message.
            get { return this.meErrorCode.ToString(); }
        }
        #endregion

        #region OVERRIDED METHODS

        /// <summary>
        /// This method returns the error as a string
        /// </summary>
        public override string Message
        {
            // Replaces the base message, which is always built empty by this class.
            get { return this.msErrorMessage; }
        }
        #endregion

        /// <summary>
        /// This property returns the RecordId associated to the exception
        /// </summary>
        public string RecordId
        {
            get { return msRecordId; }
        }

        /// <summary>
        /// This property returns the BatchId associated to the exception
        /// </summary>
        public string BatchId
        {
            get { return msBatchId; }
        }

        /// <summary>
        /// This property returns true if the exception is only a warning and false
        /// if the exception is an error
        /// </summary>
        public bool IsWarning
        {
            get { return mbIsWarning; }
        }
    }
}
