using System;
using System.Xml.Serialization;
using System.Resources;
namespace BELNEREN.ALVIVIA
{
		/// <summary>
		/// Represents the types of records routed to reports.
		/// </summary>
		/// <remarks>
		/// Use ENUMNAME.TOSTRING() to get the English Value.
		/// Use ENUMNAME.VALUE__ to get the underlying integer data type.
		/// Use CTYPE(INTVALUE, COLLATELABELENUM) to explicitely convert from an integer to ENUMNAMESpace.ENUMName value.
		/// Use ENUNMNAME.PARSE(COLLATELABELENUM, STRINGVALUE, IGNORECASE) to initialize an enumeration from a string.
		/// </remarks>
        [Flags()]
	public enum eReportRecordType

	{
			/// <summary>
			/// Represents a record that was successfully translated.
			/// </summary>
            Valid = 0x01,

			/// <summary>
			/// Represents a record that failed translation or was ignored.
			/// </summary>
            Reject = 0x02,

			/// <summary>
			/// Represents a record that was ignored.
			/// </summary>
			Ignored = 0x04,

			/// <summary>
			/// Represent all record dispositions
			/// </summary>
			All = (0x01|0x02|0x04),
	}
}
