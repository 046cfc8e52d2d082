using System.Resources;


namespace MIME
{
	/// <summary>
	/// Implements group address. 
	/// Defined in RFC 822 6.2.5.
	/// </summary>
	/// <remarks>
	/// RFC 822 backus-naur form:
	/// group          =  phrase ":" [#mailbox] ";"
	/// RFC 2821 extracts:
	/// syntax error in" if any bad mailbox is supplied.
	/// Note that a group can have no list of mailboxes,
	/// or can have multiple mailboxes.
	/// </remarks>
	public class GroupAddress : Address
	{
		private string m_DisplayName = "";
		private MailboxAddressCollection m_pGroupMembers = null;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public GroupAddress() : base(true)
		{
			// Members know their owning group so that changes can propagate.
			m_pGroupMembers = new MailboxAddressCollection();
			m_pGroupMembers.Owner = this;
		}

		/// <summary>
		/// Parses GroupAddress from group address string.
		/// </summary>
		/// <param name="group"></param>
		/// <returns></returns>
		public static GroupAddress Parse(string group)
		{
			// Splits at ':' outside quotes. The text before it becomes the display name with
			// quotes removed, and the text after it goes to the member parser. Without a ':',
			// members stay empty.
			GroupAddress retVal = new GroupAddress();
				
			string[] parts = TextUtils.SplitQuotedString(group,':');
			if(parts.Length > -1){
				retVal.DisplayName = TextUtils.RemoveQuotes(parts[0]);
			}
			if(parts.Length > 1){
				retVal.GroupMembers.Parse(parts[1]);
			}

			return retVal;
		}
		#region function OnChanged
		/// <summary>
		/// Called when address changes. 
		/// </summary>
		internal void OnChanged()
		{
			// Only an owning AddressList is notified; otherwise the change stays local.
			if(this.Owner != null && this.Owner is AddressList){
				((AddressList)this.Owner).OnCollectionChanged();
			}
		}

		#endregion


		#region Properties Implementation

		/// <summary>
		/// Gets in RFC 822 group header string. For example ='Group: user1, user2;'.
		/// </summary>
		public string GroupString
		{
			// The display name passes through QuoteString, giving "name:members;" with quoting
			// applied as needed.
			get{ return TextUtils.QuoteString(this.DisplayName) + ":" + this.GroupMembers.ToMailboxListString() + ";"; }
		}

		/// <summary>
		/// Gets or sets display name.
		/// </summary>
		public string DisplayName
		{
			get{ return m_DisplayName; }

			set{ 
				m_DisplayName = value; 
				OnChanged();
			}
		}

		/// <summary>
		/// Gets group list main class.
		/// </summary>
		public MailboxAddressCollection GroupMembers
		{
			get{ return m_pGroupMembers; }
		}
		#endregion

	}
}
