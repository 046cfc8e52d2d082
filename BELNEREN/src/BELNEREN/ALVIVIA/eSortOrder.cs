namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Represents the Sort Order options for a model record
	/// </summary>
	/// <remarks>
	/// Use ENUMNAME.TOSTRING() to get the English Value.
	/// Use ENUMNAME.VALUE__ to get the underlying integer data type.
	/// Use CTYPE(INTVALUE, COLLATELABELENUM) to explicitely convert from an integer to ENUMNAMESpace.ENUMName value.
	/// Use ENUNMNAME.PARSE(COLLATELABELENUM, STRINGVALUE, IGNORECASE) to initialize an enumeration from a string.
	/// </remarks>
	public enum eSortOrder
	{
		/// <summary>
		/// Sorts all records in the Collection in ascending order.
		/// </summary>
		Ascending,
        
		/// <summary>
		/// Sorts all records in the Collection in descending order.
		/// </summary>
		Descending
	}
}
