namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Interface for Data Processors/Parser to act.
	/// </summary>
    public interface IDataProcessor
    {
        #region Properties declaration

        /// <summary>
        /// this gets Encoding character of the current record.
        /// </summary>
        /// <returns></returns>
        string EncodingCharacters
        { get; set; }

        /// <summary>
        /// This gets the current message data type
        /// </summary>
        /// <returns></returns>
        eDataProcessorType DataProcessorType
        { get; }

        #endregion

        #region method declaration

        /// <summary>
        /// Appends given data to current message.
        /// </summary>
        /// <param name="tsDataValue">specified data to be appended</param>
        void Append(string tsDataValue);

		/// <summary>
		/// Clears the parsed data.
		/// </summary>	
		void Clear();

        /// <summary>
        /// Does a deepcopy of the current object and returns the copied instance
        /// </summary>
        /// <returns>The copied instance</returns>
        IDataProcessor DeepCopy();

		/// <summary>
		/// Tests if tsDataPath is exist in ToString() representation
		/// </summary>
		/// <param name="tsDataPath">Data path used to access data in the parsed string.</param>
		/// <returns>false - matching data not exists, true - otherwise.</returns>
		bool Exists(string tsDataPath);

		/// <summary>
		/// This method accesses a particular data element within a message.
		/// </summary>
		/// <param name="tsDataPath">Data path used to access data in the parsed string.</param>
		/// <returns>Returns the specified data as string.</returns>
		string Get (string tsDataPath);

		/// <summary>
		/// This method accesses a particular data element within a message starting from tsFromPath
		/// ending with tsToPath 
		/// </summary>
		/// <param name="tsFromPath">Data path used to access data in the parsed string.</param>
		/// <param name="tsToPath">Data path used to access data in the parsed string.</param>
		/// <returns>Returns the specified data as string.</returns>
		string Get (string tsFromPath, string tsToPath);

		/// <summary>
		/// This method Inserts a particular data value within a message.
		/// </summary>
		/// <param name="tsDataPath">Data path to locate where the data is to be inserted. (e.g. OBR|3)</param>
		/// <param name="tsDataValue">Value to be inserted into the data path</param>
		void Insert (string tsDataPath, string tsDataValue);

		/// <summary>
        /// This method parses the specified message and sets it to access raw message data.
		/// </summary>
		/// <param name="tsMessage">string s</param>
		void Parse(string tsMessage);

		/// <summary>
		/// This method unsets the particular data element within a message.
		/// </summary>
		/// <param name="tsDataPath">string</param>
		void Remove (string tsDataPath);

		/// <summary>
		/// This method sets a particular data element within a message.
		/// </summary>
		/// <param name="tsDataPath">string</param>
		/// <param name="tsDataValue">Value to be specified</param>
		void Set (string tsDataPath, string tsDataValue);

		/// <summary>
		/// Return string representation of the message.
		/// </summary>
		/// <returns>A string representing the message data.</returns>
        string ToString();
        #endregion
	}
}
