using System;

namespace BELNEREN.ALVIVIA
{
		/// <summary>
		/// Represents the sections of a report: the records of each disposition that a report shows.
		/// </summary>
		/// <remarks>
		/// The values may be combined: GenerateReport(RejectedRecords | IgnoredRecords) reports both.
		/// </remarks>
        [Flags()]
	public enum eReportSection
	{
			/// <summary>
			/// The records that were successfully translated.
			/// </summary>
            ValidRecords = 0x01,

			/// <summary>
			/// The records that were rejected.
			/// </summary>
            RejectedRecords = 0x02,

			/// <summary>
			/// The records that were ignored.
			/// </summary>
			IgnoredRecords = 0x04,
	}
}
