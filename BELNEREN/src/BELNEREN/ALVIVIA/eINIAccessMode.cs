using System.Xml.Serialization;
using System.Resources;
namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Remarks:
	/// Use ENUMNAME.TOSTRING() to get the English Value.
	/// Use ENUMNAME.VALUE__ to get the underlying integer data type.
	/// Use CTYPE(INTVALUE, COLLATELABELENUM) to explicitely convert from an integer to ENUMNAMESpace.ENUMName value.
	/// Use ENUNMNAME.PARSE(COLLATELABELENUM, STRINGVALUE, IGNORECASE) to initialize an enumeration from a string.
	/// </remarks>
	public enum eINIAccessMode
	{
		/// <summary>
		/// GET & SET calls are cached.
		/// </summary>
		Cached = 0,

		/// <summary>
		/// GETS call only are cached while any SETS calls are executed immediately.
		/// </summary>
		CachedGetOnly = 1,

		/// <summary>
		/// GET & SET calls are executed immediately (not cached).
		/// </summary>
		Immediate = 2,

		/// <summary>
		/// Only replaces values marked as GLOBAL.  Should not be used on operational
		/// INI files or these may become corrupt under concurrent access conditions.
		/// </summary>
		ReadOnly = 3
	}
}
