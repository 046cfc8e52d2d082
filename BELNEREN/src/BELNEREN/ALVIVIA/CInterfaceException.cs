using System;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// This class is used to define Interface Layer Exceptions thrown by
	/// DLLs etc
	/// </summary>
    public class CInterfaceException : System.ApplicationException
	{
		/// <summary>
		/// Inherit standard constructors from base
		/// </summary>
		/// <param name="tsMessage"></param>
        public CInterfaceException(string tsMessage) : base(tsMessage)
		{
		}
	}
}
