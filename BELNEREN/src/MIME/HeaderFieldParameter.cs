/*
 * Holds one header field parameter as a name and value pair set at construction; both properties
 * are read-only.
 */
namespace MIME
{
	/// <summary>
	/// Summary description for HeaderFieldParameter.
	/// </summary>
	public class HeaderFieldParameter
	{
		private string m_Name = "";
		private string m_Value = "";

		public string Name
		{
			get{ return m_Name; }
		}

		public string Value
		{
			get{ return m_Value; }
		}

		public HeaderFieldParameter(string parameterName,string parameterValue)
		{
			m_Name = parameterName;
			m_Value = parameterValue;
		}
	}
}
