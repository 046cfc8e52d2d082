// Replaces the missing part of the outside MIME library (Address, MailboxAddress, AddressList,
// MailboxAddressCollection, TextUtils): only the members that CEMailProcessor and GroupAddress call.
// MimeKit parses and formats the addresses.
using System;
using System.Collections.Generic;
using System.Text;

namespace MIME
{
	/// <summary>
	/// An RFC 822 address: a mailbox (MailboxAddress) or a group (GroupAddress).
	/// </summary>
	public abstract class Address
	{
		private bool m_GroupAddress = false;
		private object m_pOwner = null;

		/// <summary>
		/// Constructor; isGroup tells a group address from a mailbox.
		/// </summary>
		public Address(bool isGroup)
		{
			m_GroupAddress = isGroup;
		}

		/// <summary>
		/// Gets the address as header text: the group string of a group, else the mailbox.
		/// </summary>
		internal string AddressString
		{
			get{ return m_GroupAddress ? ((GroupAddress)this).GroupString : ((MailboxAddress)this).MailboxString; }
		}

		/// <summary>
		/// Gets or sets the list or group that holds this address.
		/// </summary>
		public object Owner
		{
			get{ return m_pOwner; }
			set{ m_pOwner = value; }
		}
	}

	/// <summary>
	/// A mailbox address: display name and e-mail address.
	/// </summary>
	public class MailboxAddress : Address
	{
		private string m_DisplayName = "";
		private string m_EmailAddress = "";

		/// <summary>
		/// Constructor; the e-mail address is trimmed.
		/// </summary>
		public MailboxAddress(string displayName, string email) : base(false)
		{
			m_DisplayName = displayName;
			m_EmailAddress = email == null ? "" : email.Trim();
		}

		internal MimeKit.MailboxAddress ToMimeKit()
		{
			return new MimeKit.MailboxAddress(m_DisplayName, m_EmailAddress);
		}

		/// <summary>
		/// Gets the mailbox as header text, e.g. 'John Doe &lt;john@example.com&gt;', the name quoted as needed.
		/// </summary>
		internal string MailboxString
		{
			get{ return string.IsNullOrEmpty(m_DisplayName) ? m_EmailAddress : TextUtils.QuoteString(m_DisplayName) + " <" + m_EmailAddress + ">"; }
		}
	}

	/// <summary>
	/// The addresses of an address header (From, To, Cc, Bcc).
	/// </summary>
	public class AddressList
	{
		private List<Address> m_pAddresses = new List<Address>();

		/// <summary>
		/// Adds the address; the list becomes its owner.
		/// </summary>
		public void Add(Address address)
		{
			address.Owner = this;
			m_pAddresses.Add(address);
			OnCollectionChanged();
		}

		/// <summary>
		/// Gets the addresses as header text, separated by ", ".
		/// </summary>
		public string ToAddressListString()
		{
			return string.Join(", ", m_pAddresses.ConvertAll(a => a.AddressString).ToArray());
		}

		/// <summary>
		/// Called when an address of the list changes. The list is read only when the message is
		/// written, so nothing is kept that would need refreshing.
		/// </summary>
		public void OnCollectionChanged()
		{
		}

		internal static AddressList FromMimeKit(MimeKit.InternetAddressList toList)
		{
			AddressList loList = new AddressList();
			foreach(MimeKit.InternetAddress loAddress in toList){
				if(loAddress is MimeKit.GroupAddress){
					loList.Add(GroupAddress.Parse(loAddress.ToString()));
				}
				else{
					MimeKit.MailboxAddress loMailbox = (MimeKit.MailboxAddress)loAddress;
					loList.Add(new MailboxAddress(loMailbox.Name, loMailbox.Address));
				}
			}
			return loList;
		}

		internal MimeKit.InternetAddressList ToMimeKit()
		{
			MimeKit.InternetAddressList loList = new MimeKit.InternetAddressList();
			foreach(Address loAddress in m_pAddresses){
				if(loAddress is MailboxAddress){
					loList.Add(((MailboxAddress)loAddress).ToMimeKit());
				}
				else{
					loList.Add(MimeKit.GroupAddress.Parse(loAddress.AddressString));
				}
			}
			return loList;
		}
	}

	/// <summary>
	/// The mailboxes of a group address.
	/// </summary>
	public class MailboxAddressCollection
	{
		private List<MailboxAddress> m_pMailboxes = new List<MailboxAddress>();
		private object m_pOwner = null;

		/// <summary>
		/// Adds the mailboxes of a mailbox list ("a@x, B &lt;b@y&gt;", a closing ';' allowed) and
		/// tells the owning group.
		/// </summary>
		public void Parse(string mailboxList)
		{
			string lsList = mailboxList.Trim().TrimEnd(';').Trim();
			if(lsList.Length > 0){
				foreach(MimeKit.InternetAddress loAddress in MimeKit.InternetAddressList.Parse(lsList)){
					MimeKit.MailboxAddress loMailbox = (MimeKit.MailboxAddress)loAddress;
					MailboxAddress loMember = new MailboxAddress(loMailbox.Name, loMailbox.Address);
					loMember.Owner = this;
					m_pMailboxes.Add(loMember);
				}
			}
			if(m_pOwner is GroupAddress){
				((GroupAddress)m_pOwner).OnChanged();
			}
		}

		/// <summary>
		/// Gets the mailboxes as header text, separated by ", ".
		/// </summary>
		public string ToMailboxListString()
		{
			return string.Join(", ", m_pMailboxes.ConvertAll(m => m.MailboxString).ToArray());
		}

		/// <summary>
		/// Gets or sets the group that holds these mailboxes.
		/// </summary>
		public object Owner
		{
			get{ return m_pOwner; }
			set{ m_pOwner = value; }
		}
	}

	/// <summary>
	/// Text helpers for header values.
	/// </summary>
	public class TextUtils
	{
		/// <summary>
		/// Splits the text at each splitChar that is not inside double quotes; the parts keep their quotes.
		/// </summary>
		public static string[] SplitQuotedString(string text, char splitChar)
		{
			List<string> laParts = new List<string>();
			StringBuilder loPart = new StringBuilder();
			bool lbInQuotes = false;
			for(int i = 0; i < text.Length; i++){
				char c = text[i];
				if(c == splitChar && !lbInQuotes){
					laParts.Add(loPart.ToString());
					loPart.Length = 0;
					continue;
				}
				if(c == '\\' && lbInQuotes && i + 1 < text.Length){
					loPart.Append(c);
					c = text[++i];
				}
				else if(c == '"'){
					lbInQuotes = !lbInQuotes;
				}
				loPart.Append(c);
			}
			laParts.Add(loPart.ToString());
			return laParts.ToArray();
		}

		/// <summary>
		/// Trims the text and takes off the double quotes around it, undoing backslash escapes inside.
		/// </summary>
		public static string RemoveQuotes(string text)
		{
			string lsText = text.Trim();
			if(lsText.Length < 2 || lsText[0] != '"' || lsText[lsText.Length - 1] != '"'){
				return lsText;
			}
			StringBuilder loText = new StringBuilder();
			for(int i = 1; i < lsText.Length - 1; i++){
				if(lsText[i] == '\\' && i + 1 < lsText.Length - 1){ i++; }
				loText.Append(lsText[i]);
			}
			return loText.ToString();
		}

		/// <summary>
		/// Puts the text in double quotes, escaping '\' and '"', if it holds an RFC 822 special character.
		/// </summary>
		public static string QuoteString(string text)
		{
			if(text.IndexOfAny("()<>@,;:\\\".[]".ToCharArray()) < 0){
				return text;
			}
			return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}
	}
}
