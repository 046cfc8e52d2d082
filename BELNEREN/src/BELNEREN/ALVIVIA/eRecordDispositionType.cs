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
	public enum eRecordDispositionType
	{

		/// <remarks/>
		Ignore,

		/// <remarks/>
		Reject,

		/// <remarks/>
		Valid,
	}
}
