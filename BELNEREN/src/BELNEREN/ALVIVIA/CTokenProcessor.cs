using System;
using System.Collections.Specialized;
using System.Xml;
using System.Text;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// CTokenProcessor handles token formatted request messages, made of a fixed 36 character
	/// header followed by tokens encoded as \name:value.
	/// </summary>
	public class CTokenProcessor : IDataProcessor
	{
		#region Private variables

		/// <summary>
		/// CurrentToken is an index used to loop through the tokens. It is used in the 
		/// MoveToNextToken function. Use Reset to reset before using Move or Get functions
		/// </summary>
		private	int		mnCurrentToken = -1;

		/// <summary>
		/// TokenList stores the token list with the token data. This is an ordered dictionary.
		/// </summary>
		private OrderedDictionary	maTokens;

		/// <summary>
		/// Standard object to start token parsing, default is "\"
		/// </summary>
		private string	EncodeStart="\\";

		/// <summary>
		/// Standard object to end token parsing, default is ":"
		/// </summary>
		private string	EncodeEnd=":";

        #endregion

        #region Public property

		/// <summary>
		/// DataProcessorType is an enum specifying the data processor type.
		/// </summary>
		public eDataProcessorType DataProcessorType
		{
			get
			{
				// Parses the runtime class name into the enum, so a subclass whose name is not an
				// eDataProcessorType member throws here.
				return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), this.GetType().Name);
			}
		}
		#endregion
		#region Constructors
		public CTokenProcessor()
		{
			// Starts with only the four blank header fields, so ToString gives 36 spaces.
			Clear();
		}

		/// <summary>
		/// This constructor initializes the data object properties.
		/// </summary>
		/// <param name="tsTokenMessage"></param>
		public CTokenProcessor(string tsTokenMessage)
		{
			// Malformed input throws from Parse, so no half-built object is returned.
			Parse(tsTokenMessage);
		}
		

		#endregion

		#region Public methods


		/// <summary>
		/// This function is used to iterate through tokens one at a time. 
		/// If there is no next value, it returns false as the next token value.
		/// </summary>
		/// <param name="tsTokenName"></param>
		/// <returns></returns>
		public bool MoveToNextToken(out string tsTokenName)
		{
			// The full key array is rebuilt on every call, so a loop over n tokens copies the keys
			// n times.
			string[] laTokenList = GetTokenList();
			// The index is incremented even past the end, so once this returns false, further
			// calls keep returning false until ResetCurrentToken.
			if ((++mnCurrentToken) >= maTokens.Count)
			{
				tsTokenName = null;
				return false;
			}
			else
			{
				// OrderedDictionary keeps entries in their stored order, so the walk always starts
				// with the four header fields.
				tsTokenName = laTokenList[mnCurrentToken];
				return true;
			}
		}

		/// <summary>
		/// Use this function to reset the index that is used in the Move function
		/// </summary>
		public void ResetCurrentToken()
		{
			mnCurrentToken = -1;
		}

		/// <summary>
		/// This method returns the array list containing the token information(names)
		/// </summary>
		/// <returns></returns>
		public string[] GetTokenList()
		{
			string[]	laTokens = new string[maTokens.Count];
			System.Collections.ICollection	loKeys = maTokens.Keys;
			loKeys.CopyTo(laTokens, 0);

			return laTokens;
		}

		/// <summary>
		/// This method outputs the object in XML format
		/// </summary>
		/// <param name="tsRootTag">of the format &lt;tsTag&gt;&lt;/tsTag&gt;</param>
		/// <returns></returns>
		public string ToXML(string tsRootTag)
		{
			XmlDocument loDoc = new XmlDocument();
			XmlElement loRootElement = loDoc.CreateElement(tsRootTag);

			foreach (string lsKey in maTokens.Keys)
			{
				// The four fixed header fields are left out of the XML; only named tokens become
				// elements.
				if (lsKey != "QueueFrom" && lsKey != "QueueTo" && lsKey != "Command" && lsKey != "RequestId")
				{
					// CreateElement throws XmlException for a token name that is not a valid XML
					// name, such as one starting with a digit.
					XmlElement loElement = loDoc.CreateElement(lsKey);
					// Every stored value is a string, so the cast holds.
					loElement.InnerText = (string)maTokens[lsKey];
					loRootElement.AppendChild(loElement);
				}
			}
			return loRootElement.OuterXml;
		}


		/// <summary>
		/// This function returns the current token name or null if it is not set
		/// </summary>
		public string CurrentTokenName
		{
			get
			{
				if(mnCurrentToken == -1)
					return null;

				// After MoveToNextToken has returned false the index equals the count, so this
				// indexing throws.
				string[] laTokenList = this.GetTokenList();
				return laTokenList[mnCurrentToken];
			}
		}

		/// <summary>
		/// This function returns the current token value
		/// </summary>
		public string CurrentTokenValue
		{
			get
			{
				// Reads by position, so this throws unless MoveToNextToken or Get has placed the
				// index on a valid token.
				return maTokens[mnCurrentToken].ToString();
			}
		}
		#endregion

		#region IDataProcessor Members


		private bool IsValidTokenFormat(string tsDataValue)
		{
			string [] laTokenArray = CUtil.SplitWithEscape(tsDataValue, EncodeStart[0], EncodeStart[0], true);

			for(int iMsgLoop=1; iMsgLoop < laTokenArray.Length; iMsgLoop++)
			{
				string [] laLinePadKey = CUtil.SplitWithEscape(laTokenArray[iMsgLoop], EncodeEnd[0], EncodeEnd[0], true);

				// Every segment after the first backslash needs a non-empty name with no spaces,
				// followed by a colon.
				if((laLinePadKey.Length < 2) || (laLinePadKey[0].Length == 0) || (laLinePadKey[0].IndexOf(" ") >= 0))
				{
                    throw new CIFLException(eALVIVIAMessageCode.CorruptedDataObject, tsDataValue);
				}
			}
			// Returns true or throws; it never returns false.
			return true;
		}

		#region Token Processor Members

		/// <summary>
		/// This function appends the tokens of the given token formatted string to the collection
		/// </summary>
		/// <param name="tsDataValue"></param>
		public void Append(string tsDataValue)
		{
			AppendHelper(tsDataValue);
		}

		public void Clear()
		{
			if(maTokens == null)     
			{
				maTokens = new System.Collections.Specialized.OrderedDictionary();
			}

			// Clearing and then re-adding puts the header fields back at positions 0 to 3.
			maTokens.Clear();
			// Header fields start as blank padding of the exact fixed widths (10, 10, 8 and 8), so
			// ToString always emits a 36 character header.
			maTokens.Add("QueueFrom",  string.Format("{0,-10}", " "));
			maTokens.Add("QueueTo",    string.Format("{0,-10}", " "));
			maTokens.Add("Command",    string.Format("{0,-8}", " "));
			maTokens.Add("RequestId",  string.Format("{0,-8}", " "));
		}

		/// <summary>
		/// This function clones an entire token object and returns a new object.
		/// </summary>
		/// <returns></returns>
		public IDataProcessor DeepCopy()
		{
			if(maTokens != null)
			{
				// The copy round-trips through the string form, so it carries the same escaping
				// and length limits as the serialized message.
				return new CTokenProcessor(this.ToString());
			}
			else
			{
				return new CTokenProcessor();
			}
		}

		/// <summary>
		/// This function is used to set the encoding characters that need 
		/// to be used to encode and decode the contents of the collection object
		/// </summary>
		public string EncodingCharacters
		{
			get
			{						
				return EncodeStart + EncodeEnd;
			}
			set
			{
                // The delimiters stay fixed as backslash and colon; any attempt to change them
                // throws.
                throw new CIFLException(eALVIVIAMessageCode.SetEncodingCharsTokenNotSupported);
			}
		}


		/// <summary>
		/// This function returns a boolean to indicate the existence of the tag in the 
		/// current context
		/// </summary>
		/// <param name="tsDataPath"></param>
		/// <returns></returns>
		public bool Exists(string tsDataPath)
		{
			// Through Get this also moves mnCurrentToken: onto the matching token when found, or
			// to -1 when the main token is missing. A dotted path whose token value is not XML
			// throws instead of returning false.
			if (Get(tsDataPath) == null)
			{
				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// This method returns the value of the tag from the current context or null if the tag 
		/// is not found
		/// </summary>
		/// <param name="tsDataPath"></param>
		/// <returns></returns>
		public string Get(string tsDataPath)
		{
			string lsMainToken = tsDataPath;
			int 	lnDotIndex;
			string	lsDataValue="";

			// Only a dot after the first character splits the path, so "Addr.City" looks up token
			// Addr and then the City child of its XML value.
			if ((lnDotIndex = tsDataPath.IndexOf(".")) > 0)
				lsMainToken = tsDataPath.Substring(0, lnDotIndex);

			// A miss also resets iteration, so Exists or Get on an unknown name restarts
			// MoveToNextToken from the first token.
			if(!maTokens.Contains(lsMainToken))
			{
				ResetCurrentToken();
				return null;
			}
			else
			{
				string[] laTokenList = GetTokenList();
				for (int i=0; i< maTokens.Count; i++)
				{
					// The index moves only when a key equals the whole path, so a dotted path
					// leaves mnCurrentToken where it was.
					if (laTokenList[i] == tsDataPath)
					{
						mnCurrentToken = i;
						break;
					}
				}

				lsDataValue = maTokens[lsMainToken].ToString();
				if (lsMainToken == tsDataPath)
				{
					return lsDataValue;
				}
				else
				{
					string lsSubToken = tsDataPath.Substring(lnDotIndex+1);
					XmlDocument loXmlDoc = new XmlDocument();
					loXmlDoc.XmlResolver = null;
					// The token value is wrapped in a moc root so that values made of several
					// sibling elements still parse. Values that are not valid XML throw.
					loXmlDoc.LoadXml(string.Format("<moc>{0}</moc>", lsDataValue.Trim()));
					XmlNode loNode = loXmlDoc.SelectSingleNode("moc");
					// The sub path is used as an XPath relative to the moc root, and InnerXml
					// returns the child's markup, not only its text.
					XmlNode loSubNode = loNode.SelectSingleNode(lsSubToken);
					if (loSubNode == null)
					{
						return null;
					}
					else
						return loSubNode.InnerXml;
				}
			}
		}

		/// <summary>
		/// This method returns the values of the tags starting from the tsFromPath to  
		/// tsToPath or empty if the tags are not found. If from key is null, we start from the first token,
		/// if the end key is null, we end with the last token. By using this we can get the substring.
		/// </summary>
		/// <param name="tsFromPath"></param>
		/// <param name="tsToPath"></param>
		/// <returns></returns>
		public string Get(string tsFromPath, string tsToPath)
		{
			GetTokenList();
			int 	lnFromIndex;
			int 	lnToIndex;
			string	lsReturn;

			if(tsFromPath == null || tsFromPath == string.Empty)
			{
				lnFromIndex = 0;
			}
			else
			{
				if(tsFromPath.Contains("."))
				{
                    throw new CIFLException(eALVIVIAMessageCode.InvalidTokenName, tsFromPath);
				}
				if(Exists(tsFromPath))
				{
					// Exists calls Get, which leaves mnCurrentToken on the matching token. The
					// range bounds depend on that side effect.
					lnFromIndex = mnCurrentToken;
				}
				else
				{
					return string.Empty;
				}
			}
			if(tsToPath == null || tsToPath == string.Empty)
			{
				// With no end given, the range runs to the last token. An unknown start or end
				// yields an empty string instead of an error.
				lnToIndex = (maTokens.Count - 1);
			}
			else
			{
				if(tsToPath.Contains("."))
				{
                    throw new CIFLException(eALVIVIAMessageCode.InvalidTokenName, tsToPath); 
				}
				if(Exists(tsToPath))
				{
					lnToIndex = mnCurrentToken;
				}
				else
				{
					return string.Empty;
				}
			}

			// Equal indexes give a single token, and a start after the end gives an empty string.
			if(lnToIndex < lnFromIndex)
			{
				return string.Empty;
			}
			else
			{
				// The names are passed on, not the indexes. A null end name runs to the last token
				// because null differs from string.Empty.
				lsReturn = ToStringHelper(tsFromPath, tsToPath);
			}
			return lsReturn;
		}

		/// <summary>
		/// This function is used to insert new tags into the object
		/// The tag names follow the specified tag format. The inserted tag
		/// will always be available in the current context. All the tags with
		/// full path is as given by the user. All the tags with the sub
		/// tag names are displayed with respect to the current context
		/// </summary>
		/// <param name="tsDataPath"></param>
		/// <param name="tsDataValue"></param>
		public void Insert(string tsDataPath, string tsDataValue)
		{
			// A backslash in a name would start a new token when the message is parsed back, so
			// such names are rejected.
			if (tsDataPath == null || tsDataPath == string.Empty || tsDataPath.IndexOf(EncodeStart) != -1)
			{
				throw new CIFLException(eALVIVIAMessageCode.InvalidTokenName);
			}

			if (tsDataPath.Contains("."))
			{
				throw new CIFLException(eALVIVIAMessageCode.InvalidTokenName, tsDataPath);
			}

			//Parse the tag value and insert the sub token also.
			IsValidTokenFormat(tsDataValue);

			int 	liTokenStart=0;
			int		liLineStart=0;
			int		liTokenIndex=0;
			int		liLineLength, liTokenLength;

			StringBuilder loTokenName = new StringBuilder(tsDataPath);
			StringBuilder  loTokenData = new StringBuilder(string.Empty);

			// Each pass takes one \name:value pair. The first token is set under its own name when
			// tsDataPath is absent; otherwise, or afterwards, new pairs are inserted just after
			// the current position.
			while((liTokenStart = tsDataValue.IndexOf(EncodeStart, liTokenIndex)) > -1)
			{
				if((liTokenIndex = tsDataValue.IndexOf(EncodeEnd, liTokenStart)) == -1) // this should not happen because we should already have valid data
				{
                    throw new CIFLException(eALVIVIAMessageCode.CorruptedDataObject, tsDataValue);
				}
				// For "\a:1\b:2", the backslash is at 0 and the colon at 2, so the name starts at
				// 1 with length 2-0-1 = 1, giving "a". The next backslash is at 4, so the value
				// length is 4-2-1 = 1, giving "1", and the search resumes at 4.
				liLineStart = liTokenStart + 1;
				liLineLength = liTokenIndex - liTokenStart - 1;

				// calculate data length; a doubled backslash is an escaped one in the value, not a
				// token start
				liTokenStart = tsDataValue.IndexOf(EncodeStart, liTokenIndex);
				while(liTokenStart > -1 && string.CompareOrdinal(tsDataValue, liTokenStart, EncodeStart + EncodeStart, 0, 2) == 0)
					liTokenStart = tsDataValue.IndexOf(EncodeStart, liTokenStart + 2);
				if(liTokenStart == -1)
					liTokenLength = tsDataValue.Length - liTokenIndex - 1;
				else
					liTokenLength = liTokenStart - liTokenIndex - 1;		

				loTokenData.Length = 0;
				loTokenData.Append(tsDataValue.Substring(liTokenIndex + 1, liTokenLength)); 
				// The next pass searches from the end of this value.
				liTokenIndex += liTokenLength + 1;
				// Doubled colons and backslashes are unescaped, as in AppendHelper.
				loTokenData.Replace(EncodeEnd + EncodeEnd, EncodeEnd).Replace(EncodeStart + EncodeStart, EncodeStart);

				if (!Exists(loTokenName.ToString()))
				{
					loTokenName.Length = 0;
					loTokenName.Append(tsDataValue.Substring(liLineStart, liLineLength));
					Set(loTokenName.ToString(), loTokenData.ToString());
				}
				else
				{
					loTokenName.Length = 0;
					loTokenName.Append(tsDataValue.Substring(liLineStart, liLineLength));
					// Exists above moved mnCurrentToken onto the previous name, so each pair lands
					// right after the one before it. OrderedDictionary.Insert throws if the name
					// is already present.
					maTokens.Insert(++mnCurrentToken, loTokenName.ToString(), loTokenData.ToString());
				}
			}
		}


		/// <summary>
		/// This method factors the request message into the header parts and tokens
		/// </summary>
		/// <param name="tsMessage"></param>
		public void Parse(string tsMessage)
		{
			// Input must hold at least the 36 character header, and any longer message must have a
			// backslash exactly at offset 36.
			if((tsMessage.Length < 36) || ((tsMessage.Length > 36) && (tsMessage.IndexOf(EncodeStart) != 36)))
			{
                throw new CIFLException(eALVIVIAMessageCode.CorruptedDataObject, tsMessage);
			}
			// The string constructor calls Parse before any collection exists, so it is created
			// here.
			if(maTokens == null)
			{
				maTokens = new System.Collections.Specialized.OrderedDictionary();
			}

			maTokens.Clear();
			// Header layout: QueueFrom is characters 0 to 9, QueueTo 10 to 19, Command 20 to 27,
			// and RequestId 28 to 35.
			maTokens.Add("QueueFrom",  tsMessage.Substring(0,10));
			maTokens.Add("QueueTo",    tsMessage.Substring(10,10));
			maTokens.Add("Command",    tsMessage.Substring(20,8));
			maTokens.Add("RequestId",  tsMessage.Substring(28,8));

            // A message of exactly 36 characters has only the header fields.
            if (tsMessage.Length > 36)
			{
				
				AppendHelper(tsMessage.Substring(36));
			}
		}

		private void AppendHelper(string tsMessage)
		{
			// Split on the "\" character to get the array
			// ALVIVIA note: split here using fast routine to aid performance
			string [] laTokenArray = CUtil.SplitWithEscape(tsMessage, EncodeStart[0], EncodeStart[0], true);

			// Element 0 is text before the first backslash and is skipped, so leading non-token
			// text is dropped.
			for(int iMsgLoop=1; iMsgLoop < laTokenArray.Length; iMsgLoop++)
			{
				// Now split at the first colon: a name holds none, and a value that starts with a
				// doubled colon keeps it for the unescape below.
				string [] laLinePadKey = laTokenArray[iMsgLoop].Split(EncodeEnd.ToCharArray(), 2);

				if((laLinePadKey.Length < 2) || (laLinePadKey[0].Length == 0) || (laLinePadKey[0].IndexOf(" ") >= 0))
				{
                    throw new CIFLException(eALVIVIAMessageCode.CorruptedDataObject, tsMessage);
			    }
				// Doubled delimiters are unescaped, reversing the doubling done in ToStringHelper.
				string lsValue = laLinePadKey[1].Replace(EncodeEnd + EncodeEnd, EncodeEnd).Replace(EncodeStart + EncodeStart, EncodeStart);

				// A repeated token name overwrites the earlier value instead of adding a second
				// entry.
				Set(laLinePadKey[0], lsValue);
			}
		}

		/// <summary>
		/// This function is used to remove the specified tag or the contents of the tag
		/// from the collection
		/// </summary>
		/// <param name="tsDataPath"></param>
		public void Remove(string tsDataPath)
		{
			// The commas around each name make only exact header names match, so a token such as
			// "Queue" can still be removed.
			if(",QueueFrom,QueueTo,Command,RequestId,".IndexOf("," + tsDataPath + ",") >=0)
			// Do not allow standard header values to be removed.
			{
				return;
			}
			// Exists moves mnCurrentToken onto the removed token, so afterwards that index points
			// at the entry that followed it.
			if (Exists(tsDataPath))
			{
				maTokens.Remove(tsDataPath);
			}
		}

		/// <summary>
		/// This function sets the value of any tag in the collection in the current context.
		/// This function can also be used to add a new tag to the context but it is limited to skip
		/// a lot of tags as it errors out.
		/// </summary>
		/// <param name="tsDataPath"></param>
		/// <param name="tsDataValue"></param>
		public void Set(string tsDataPath, string tsDataValue)
		{
			if(tsDataValue == null)
			{
				// A null value means the tag is left out entirely; an existing value is left
				// unchanged.
				return;  // For the case where the column in the line delimited source data doesn't have a value.
                        // We want to leave the entire tag out in this case otherwise we will write out a EndToken immediately after StartToken
			}

			if(tsDataPath == null || tsDataPath == string.Empty || tsDataPath.IndexOf(EncodeStart) != -1)
			{
				throw new CIFLException(eALVIVIAMessageCode.InvalidTokenName);
			}

			// ALVIVIA Note: Enforce the token length limits assumed in the Node 2 routines
			if(",QueueFrom,QueueTo,".IndexOf("," + tsDataPath + ",") >=0 && tsDataValue.Length > 10)
			{
				tsDataValue = tsDataValue.Remove(10);
			}
			else if(",Command,RequestId,".IndexOf("," + tsDataPath + ",") >=0 && tsDataValue.Length > 8)
			{
				tsDataValue = tsDataValue.Remove(8);
			}

			string lsMainToken = tsDataPath;
			int lnDotIndex;

			if ((lnDotIndex = tsDataPath.IndexOf(".")) > 0)
				lsMainToken = tsDataPath.Substring(0, lnDotIndex);

			// This Exists call also moves mnCurrentToken onto lsMainToken or resets it to -1.
			if (Exists(lsMainToken))
			{
				if (lsMainToken == tsDataPath)
				{
					maTokens[lsMainToken] = tsDataValue;
				}
				else
				{
					string lsSubToken = tsDataPath.Substring(lnDotIndex+1);

					XmlDocument loXmlDoc = new XmlDocument();
					loXmlDoc.XmlResolver = null;
					loXmlDoc.LoadXml(string.Format("<moc>{0}</moc>", maTokens[lsMainToken].ToString().Trim()));
					XmlNode loNode = loXmlDoc.SelectSingleNode("moc");
					XmlNode loSubNode = loNode.SelectSingleNode(lsSubToken);
					if (loSubNode == null)
					{
                        throw new CIFLException(eALVIVIAMessageCode.TokenNotInContext, tsDataPath);
					}
					// Only children of existing tokens can be set. A missing sub-path throws
					// instead of creating the child.
					loSubNode.InnerXml = tsDataValue;
					// The whole token value is replaced by the re-serialized children of moc, so
					// whitespace trimmed on load is not restored.
					maTokens[lsMainToken] = loNode.InnerXml;
				}
			}
			else
			{
				if (lsMainToken== tsDataPath)
				{
					// A new name is appended after all existing tokens.
					maTokens.Add(lsMainToken, tsDataValue);
				}
				else
				{
                    throw new CIFLException(eALVIVIAMessageCode.TokenNotInContext, tsDataPath);
				}
			}
		}


		/// <summary>
		/// This method outputs the data in the output formatted string. The output 
		/// string has the encode strings used during set/get/insert/remove operations to stringize
		/// the nested encode strings.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if(maTokens == null)
			{
                throw new CIFLException(eALVIVIAMessageCode.EmptyTokenDataProcessor);
			}
			if(this.EncodingCharacters == null)
			{
                throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters);
			}
			return ToStringHelper(string.Empty, string.Empty);
		}

		private string ToStringHelper(string tsStart, string tsEnd)
		{
			StringBuilder loReturn = new StringBuilder();
			// The header entries are never removed, and every clear re-adds them, so there are
			// always at least four entries and the first MoveNext succeeds.
			System.Collections.IDictionaryEnumerator loDictEnum = maTokens.GetEnumerator();
			while (loDictEnum.MoveNext())
			{
				// This skips forward to the start key. With a null or empty start it stops on the
				// first entry; an unknown start runs off the end.
				if (string.IsNullOrEmpty(tsStart) || loDictEnum.Key.ToString() == tsStart)
				{
					break;
				}


			}
			// Reading Key after the enumerator has passed the end throws
			// InvalidOperationException, which is what an unknown start name leads to.
			do
			{
				// Header fields are padded without escaping, and values longer than their width
				// pass through unchanged.
				if(",QueueFrom,QueueTo,".IndexOf("," + loDictEnum.Key.ToString() + ",") >=0)
				{
					// Padding places the header at offsets 0 to 35 as Parse expects. For example,
					// QueueFrom "AB" is written as "AB" followed by 8 spaces.
					loReturn.Append(string.Format("{0,-10}", loDictEnum.Value));
				}
				else if(",Command,RequestId,".IndexOf("," + loDictEnum.Key.ToString() + ",") >=0)
				{
					loReturn.Append(string.Format("{0,-8}", loDictEnum.Value));
				}
				else
				{
					loReturn.Append(EncodeStart + loDictEnum.Key + EncodeEnd);
					// Colons and backslashes in values are doubled so that Parse can split
					// unambiguously: a:b is written as a::b.
					loReturn.Append(loDictEnum.Value.ToString().Replace(EncodeEnd, EncodeEnd + EncodeEnd).Replace(EncodeStart, EncodeStart + EncodeStart));
				}
				// Checked after appending, so the end token is included in the output.
				if (tsEnd != string.Empty && loDictEnum.Key.ToString() == tsEnd)
				{
					break;
				}
			}
			while (loDictEnum.MoveNext());
			return loReturn.ToString();
		}

		#endregion



		#endregion
	}
}
