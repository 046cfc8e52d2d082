using System;
using System.Text;
using System.Collections;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// Summary description for CFixedLengthProcessor.
	/// </summary>
	public class CFixedLengthProcessor :IDataProcessor
	{		
		// ArrayList, which holds the fields
		private ArrayList maFields;

		// The encoding characters, Eg; 3,5,100,2 
		private string msEncodingCharacters;

		// holds the encoding as an arraylist
		private ArrayList maEncodingCharacters;

		// total length of all the fields added
		private int miTotalValidMessageLength;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public CFixedLengthProcessor() 
		{
			maFields = new ArrayList();
			maEncodingCharacters = new ArrayList();

		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tsEncodingCharacters">a string representing the encoding elements</param>
		public CFixedLengthProcessor(string tsEncodingCharacters): this()  
		{   
			// The constructor trims the list, but the property setter parses its value as given.
			this.EncodingCharacters = tsEncodingCharacters.Trim();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tsEncodingCharacters">a string representing the encoding elements</param>
		/// <param name="tsFixedLengthMessage">A Fixed length Message</param>
		public CFixedLengthProcessor(string tsEncodingCharacters,string tsFixedLengthMessage):this(tsEncodingCharacters) 
		{
			Parse(tsFixedLengthMessage); 
		}

		/// <summary>
		/// Returns the field count of the CFixedLengthProcessor
		/// </summary>
		/// <returns></returns>
		public int GetFieldCount()
		{
			return maFields.Count;
		}

		/// <summary>
		/// README 
		/// Encoding Characters is comma seperated list of integers which determine the number of characters
		/// in the field.
		/// Eg; 		
		/// SegMask;COD;XXXX;MVAL;RVAL;EXCH_RATE
		///	3,5,100,2 
		/// Here the segment mask field will have a maximum of 3 chars, the field cod 5 chars etc
		/// example similarly 3,* will have segment masks as the first field and a second field with a length 
		/// equal to the rest of the characters in the message
		/// </summary>
		/// <param name="tsEncodingCharacters">comma seperated list of integers eg; 3,4,5,100</param>
		private bool ParseEncodingCharacters(string encodingCharacters)
		{
			miTotalValidMessageLength = 0;
			maEncodingCharacters.Clear();			
			string[] eleContent = encodingCharacters.Split(new Char[]{','});
			foreach(string itemStr in eleContent)
			{
				int nItem=0;
				// An empty item, as in "3,,5" or a trailing comma, is rejected like a non-numeric
				// or non-positive width. int.Parse allows surrounding spaces, so "3, 5" is
				// accepted.
				if (itemStr!="")
				{
					try
					{
						nItem = int.Parse(itemStr);
					}
					catch (Exception)
					{
						maEncodingCharacters.Clear();
						throw new CIFLException(eALVIVIAMessageCode.InvalidEncodingCharacterList, encodingCharacters);
					}
					if (nItem>0)
					{
						maEncodingCharacters.Add(nItem);
						// The sum of the widths is the only message length Parse accepts;
						// "3,5,100,2" gives 110.
						miTotalValidMessageLength+=nItem;
					}
					else
					{
						maEncodingCharacters.Clear();
						throw new CIFLException(eALVIVIAMessageCode.InvalidEncodingCharacterList, encodingCharacters);
					}
				}
				else
				{
					maEncodingCharacters.Clear();
					throw new CIFLException(eALVIVIAMessageCode.InvalidEncodingCharacterList, encodingCharacters);
				}			
			}
			
			// save the clean encoding character string
			msEncodingCharacters = encodingCharacters;
			
			// load the empty elements in the maFields

			for (int nCount=0;nCount<maEncodingCharacters.Count;nCount++)
			{
				// One null slot per width, so once the encoding is set the field count equals the
				// width count. ToString fills a null slot with spaces.
				maFields.Add(null);
			}
			return true;	
		}
		
		public void Append(string tsDataValue)
		{				
			throw new CIFLException(eALVIVIAMessageCode.MethodNotImplemented,"CFixedLengthProcessor:Append"); 
		}

		public void Clear() 
		{
			// Removes the slots rather than nulling them. Afterwards Get and ToString throw and
			// Set fails until Parse runs; the encoding stays set.
			maFields.Clear();
		}

		public IDataProcessor DeepCopy() 
		{
			if (msEncodingCharacters == null || msEncodingCharacters == "")
			{
				return new CFixedLengthProcessor();
			}
			// A processor whose fields are all unset or blank gives a blank ToString, which Parse
			// refuses, so it copies as a fresh one with unset fields.
			if (maFields.Count > 0 && this.ToString().Trim() != "")
			{
				// The copy is rebuilt from the padded string, so its fields come back padded or
				// cut to their widths.
				return new CFixedLengthProcessor(msEncodingCharacters, this.ToString());
			}
			else
			{
				// After Clear this restores one unset slot per width.
				return new CFixedLengthProcessor(msEncodingCharacters);
			}
		}

		/// <summary>
		/// README
		/// Use this property to 
		/// 1/ initialize(set for the First Time)
		/// After setting it the first time the Encoding characters cannot be modified
		/// 2/ extract the numeric value of the Encoding Characters
		/// </summary>
		public string EncodingCharacters
		{
			get
			{
				return msEncodingCharacters;
			}
			set
			{
				if (value != null && value.Trim() != "")
				{
					if (msEncodingCharacters != null && msEncodingCharacters != "")
					{
						throw new CIFLException(eALVIVIAMessageCode.SetEncodingCharOnceOnly);
					}
					// A failed parse leaves msEncodingCharacters unset, so the property can be set
					// again. After a successful parse any further set throws.
					ParseEncodingCharacters(value);
				}
				else
				{
					throw new CIFLException(eALVIVIAMessageCode.EncodingCharactersCanNotBeNull);
				}				
			}
		}

		public bool Exists(string tsDataPath) 
		{
			int nPath;
			try
			{
				if (tsDataPath !=null && tsDataPath.Length >2 && tsDataPath.StartsWith("f.",StringComparison.CurrentCultureIgnoreCase))
				{
					tsDataPath = tsDataPath.Substring(2);
				}
				// A bare "f." is not stripped and fails here, so a non-numeric path throws instead
				// of returning false.
				nPath = int.Parse(tsDataPath);
			}
			catch (Exception)
			{
				throw new CIFLException(eALVIVIAMessageCode.NonNumericOrEmptyFixedLengthDataPath,tsDataPath);
			}
			if (nPath < 0) 
			{
				throw new CIFLException(eALVIVIAMessageCode.NonNumericOrEmptyFixedLengthDataPath,tsDataPath);
			}
			// Only an index past the last field gives false; a negative one throws above.
			return (nPath < maFields.Count);
		}

		public string Get(string tsDataPath) 
		{
			//assume data starts with f.
			if (maFields.Count == 0)
			{
				throw new CIFLException(eALVIVIAMessageCode.EmptyFixedLengthProcessor);
			}
			if (tsDataPath !=null && tsDataPath.Length >2 && tsDataPath.StartsWith("f.",StringComparison.CurrentCultureIgnoreCase))
			{
				tsDataPath = tsDataPath.Substring(2);
			}			
			// a valid numeric index, probably
			if (Exists(tsDataPath))
			{
				// Returns the stored value as given to Set or Parse, without the padding or
				// cutting that ToString and the range Get apply. An unset field returns null.
				return (string)maFields[int.Parse(tsDataPath)];
			}
			else
			{
				return null;
			}
		}
		
		public string Get(string tsFromPath,string tsToPath)
		{
			// returns an encapsulated string from FromPath to ToPath 
			// if FromPath is null returns a string encapsulated from the 1st element
			// of the CFixedLengthProcessor
			// if ToPath is null reruns a string encapsulated to the last element
			// of the CFixedLengthProcessor
			// if FromPath and ToPath is null returns the ToString method
			if (tsFromPath == null && tsToPath == null)
			{
				return ToString();
			}			
			if (tsFromPath !=null && tsFromPath.Length >2 && tsFromPath.StartsWith("f.",StringComparison.CurrentCultureIgnoreCase))
			{
				tsFromPath = tsFromPath.Substring(2);
			}
			int nFromPath;
			try
			{
				
				if( tsFromPath == null)
				{
					nFromPath= 0;
				}
				else
				{				
					nFromPath = int.Parse(tsFromPath);					
				}
			}
			catch (Exception)
			{
				throw new CIFLException(eALVIVIAMessageCode.NonNumericOrEmptyFixedLengthDataPath,tsFromPath);
			}
			if (tsToPath !=null && tsToPath.Length >2 && tsToPath.StartsWith("f.",StringComparison.CurrentCultureIgnoreCase))
			{
				tsToPath = tsToPath.Substring(2);
			}
			int nToPath;
			try
			{				
				if (tsToPath == null)
				{
					// With no fields this is -1, so a null FromPath gives 0 > -1 and returns null
					// below.
					nToPath= maFields.Count - 1;
				}
				else
				{
					nToPath = int.Parse(tsToPath);
				}
			}
			catch (Exception)
			{
				throw new CIFLException(eALVIVIAMessageCode.NonNumericOrEmptyFixedLengthDataPath,tsToPath);
			}


			// case when FromPath is larger than ToPath
			if (nFromPath > nToPath)
			{
				return null;
			}

			//return null if the FromPath does not exist
			if (!Exists(nFromPath.ToString()))
			{
				return null;
			}

			//if the given ToPath does not exist then encapsulate to the end of the fields in the CFixedLengthProcessor
			if (!Exists(nToPath.ToString()))
			{
				// A ToPath past the end is clamped to the last field, but a FromPath past the end
				// gives null. With widths 3,5 and field 0 set to "AB", "f.0" to "f.9" gives "AB"
				// plus six spaces.
				nToPath= maFields.Count-1;
			}
			
			// actual encapsulation
			StringBuilder builder = new StringBuilder();			
			for (int nPos = nFromPath;nPos<=nToPath;nPos++)
			{
				//outer case to deal with padding
				if (maFields[nPos] == null)
				{
					builder.Append(' ',(int)maEncodingCharacters[nPos]);
				}
				else if ((int)maEncodingCharacters[nPos] > maFields[nPos].ToString().Length)
				{
					builder.Append(maFields[nPos].ToString().PadRight((int)maEncodingCharacters[nPos]));
				}
				else
				{
					builder.Append(maFields[nPos].ToString().Substring(0,(int)maEncodingCharacters[nPos]));
				}
			}			
			return builder.ToString();
		}
		
		public void Insert(string tsDataPath, string tsDataValue) 
		{			
			throw new CIFLException(eALVIVIAMessageCode.MethodNotImplemented,"CFixedLengthProcessor:Insert"); 
		}

		public void Parse(string tsMessage) 
		{
			// A message of only spaces is refused even when its length matches the encoding.
			if (tsMessage == null || tsMessage.Trim() == "")
			{
				throw new CIFLException(eALVIVIAMessageCode.ParseMessageIsRequired);
			}
			if (msEncodingCharacters == null || msEncodingCharacters == "")
			{
				throw new CIFLException(eALVIVIAMessageCode.RequiresEncodingCharacters, (string[])null);
			}

			int messageLength=tsMessage.Length;
			maFields.Clear();
			for (int encodingCount=0;encodingCount<maEncodingCharacters.Count;encodingCount++)
			{
				// aids to remove unwanted encapsulated strings when parsing the tsMessage variable
				if (tsMessage.Length >= (int)maEncodingCharacters[encodingCount])
				{
					maFields.Add(tsMessage.Substring(0,(int)maEncodingCharacters[encodingCount]));
					tsMessage = tsMessage.Substring((int)maEncodingCharacters[encodingCount]);
				}
				else
				{
					// case when length of tsMessage is shorter than corresponding length of maEncodingCharacters
					maFields.Add(tsMessage.PadRight((int)maEncodingCharacters[encodingCount]));
					tsMessage = "";
				}
			}	
			// If the incoming message length does not match the expected message length that we
			// will exit and send message out to error queue
			if (messageLength != miTotalValidMessageLength)
			{
				// Fields are already split before this check, so after the throw they still hold
				// the message cut to the encoding. With "3,5", "ABCDEFGHIJ" leaves "ABC","DEFGH"
				// and reports 10 against 8; "ABCD" leaves "ABC","D    ".
				throw new CIFLException(eALVIVIAMessageCode.InvalidIncomingFixedLengthMessage,
					                    true,messageLength.ToString(),miTotalValidMessageLength.ToString());
			}
		}
		
		public void Remove(string tsDataPath) 
		{
			throw new CIFLException(eALVIVIAMessageCode.MethodNotImplemented,"CFixedLengthProcessor:Remove");
		}

		public void Set(string tsDataPath, string tsDataValue) 
		{
			if (tsDataPath !=null && tsDataPath.Length >2 && tsDataPath.StartsWith("f.",StringComparison.CurrentCultureIgnoreCase))
			{
				tsDataPath = tsDataPath.Substring(2);
			}
			if (!Exists(tsDataPath))
			{
				throw new CIFLException(eALVIVIAMessageCode.FixedLengthFieldDoesNotExist,tsDataPath);
			}		
			if (tsDataValue==null)
			{
				// Null becomes empty, so a set field is never null and pads to spaces. The value
				// is not cut to its width here.
				tsDataValue = "";
			}
			maFields[int.Parse(tsDataPath)] = tsDataValue;
		}
		
		public override string ToString() 
		{
			if (maFields.Count > 0)
			{
				StringBuilder builder;

				builder = new StringBuilder();
				for (int nField=0;nField<maFields.Count;nField++)
				{
					if (maFields[nField]==null)
					{
						builder.Append(' ',(int)maEncodingCharacters[nField]);
					}
					else if ((int)maEncodingCharacters[nField] > maFields[nField].ToString().Length)
					{
						builder.Append(maFields[nField].ToString().PadRight((int)maEncodingCharacters[nField]));
					}
					else
					{
						builder.Append(maFields[nField].ToString().Substring(0,(int)maEncodingCharacters[nField]));
					}					
				}
				return builder.ToString();
			}
			// Throws rather than returning empty, so Get with both paths null also throws on an
			// empty processor.
			throw new CIFLException(eALVIVIAMessageCode.EmptyFixedLengthProcessor);
		}

		public eDataProcessorType DataProcessorType 
		{
			get
			{
				// Requires an eDataProcessorType member spelled like the runtime class name;
				// Enum.Parse throws otherwise.
				return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType),this.GetType().Name);
			}
		}
	}
}
