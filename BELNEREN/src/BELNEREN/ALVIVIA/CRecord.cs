/*
 * Holds one record's identifier and batch identifier together with the data processor that carries
 * its content, built through CDataProcessorFactory. ToString and DeepCopy both hand off to that
 * processor.
 */
namespace BELNEREN.ALVIVIA
{
    public class CRecord
    {
        #region attributes
        private string msRecordId        ;
        private string msBatchId        ;
        private IDataProcessor mIDataProcessor        ;
        #endregion attributes

        #region constructors
        /// <summary>
        /// Passing string.Empty as the message makes the factory treat it as absent, so the
        /// processor is created with no message.
        /// </summary>
        public CRecord(string tsRecordId, string tsBatchId, eDataProcessorType teDataProcessorType, string tsEncodingCharacters) : this(tsRecordId,tsBatchId,teDataProcessorType,tsEncodingCharacters,string.Empty){}
        public CRecord(string tsRecordId, string tsBatchId, eDataProcessorType teDataProcessorType, string tsEncodingCharacters, string tsMessage) { 
            mIDataProcessor = CDataProcessorFactory.Make(teDataProcessorType, tsMessage, tsEncodingCharacters);
            RecordId = tsRecordId; 
            BatchId = tsBatchId;
        }
        #endregion constructors

        #region accessors
        public string RecordId { get { return msRecordId; } set {msRecordId = value;} }
        public string BatchId { get { return msBatchId; } set { msBatchId = value; } }
        /// <summary>
        /// Read-only: the processor is set by the constructor, and DeepCopy replaces it only on the
        /// new copy.
        /// </summary>
        public IDataProcessor DataProcessor { get {return mIDataProcessor; } }
        #endregion accessors

        #region methods
        public override string ToString()
        {
            if (mIDataProcessor == null) { return base.ToString(); }
            return mIDataProcessor.ToString();
        }

        public CRecord DeepCopy() {
            // The constructor builds a processor of the same type and encoding characters. The
            // next line replaces it with the result of this processor's DeepCopy, so the copy's
            // content comes from that call rather than starting empty.
            CRecord loCopy = new CRecord(msRecordId,msBatchId,mIDataProcessor.DataProcessorType,mIDataProcessor.EncodingCharacters);
            loCopy.mIDataProcessor = mIDataProcessor.DeepCopy();
            return loCopy;
        }
     #endregion methods
        
    }//public class CRecord - not ICloneable because IDataProcessor can't be ICloneable 

}//namespace BELNEREN.ALVIVIA
