using System.Xml.Serialization;
using System.Resources;
namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Represents the methods in which a CMapTable can compare the From Values to determine
	/// if there is a match and a To Value should be mapped to the From Value.
	/// </summary>
	/// <remarks>
	/// Use ENUMNAME.TOSTRING() to get the English Value.
	/// Use ENUMNAME.VALUE__ to get the underlying integer data type.
	/// Use CTYPE(INTVALUE, COLLATELABELENUM) to explicitely convert from an integer to ENUMNAMESpace.ENUMName value.
	/// Use ENUNMNAME.PARSE(COLLATELABELENUM, STRINGVALUE, IGNORECASE) to initialize an enumeration from a string.
	/// </remarks>
	public enum eMapOptions
	{
		/// <summary>
		/// Performs an exact match to find the To Value in the CMapTable.
		/// </summary>
		ExactMatch,

		/// <summary>
		/// Determines if the provided value starts with the to value.
		/// </summary>
		StartsWith,

		/// <summary>
		/// Determines if the provided value ends with the to value.
		/// </summary>
		EndsWith,

		/// <summary>
		/// Determines if the To Value contains the provided value. 
		/// </summary>
		Contains
	}
}
