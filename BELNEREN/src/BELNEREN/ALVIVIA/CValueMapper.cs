using System;
using System.IO;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// CValueMapper implements value translation mechanism. It is using configuration 
	/// file approach. The configuration file has got all the value translation information.
	/// 
	/// For e.g. State translation will look like
	///  #Name=STATE.MAP
	///  #Version=1.0
	///  #Notes= VALUE TRANSLATION FOR STATE
	///  
	///  # from value = to value
	///  CA           = California
	///  CO           = Colorado
	///  CT           = Connecticut
	///  DC           = District of Columbia
	///  DE           = Delaware
	///  FL           = Florida
	///  GA           = Georgia
	///  ID           = Idaho
	///  KS           = Kansas
	///  LA           = Louisiana
	///  
	///  Assuming that a delimitedInput data processor will have the data with a metadata 
	///  listing  StateCode <= 1nnv>, interface developer will write the following line
	///  
	///  tsStateCode = moStateMap.GetValue(moDelInput.GetValue("StateCode"));
	/// </summary>
	public class CValueMapper
	{
        /// <summary>
        /// Holds the resolved map file path, including any ".map" added by GetMapFileName.
        /// </summary>
        private string	msFilePath;
		private string	msMapName;
		private CINIAccessor	moINIAccessor;

		/// <summary>
		/// CValueMapper instantiates the ValueMapper class.
		/// tsNodePath is the path of the interface node.
		/// tsMapName is the map name being used for the job.
		/// 1 DEFAULT CACHE is the default cache size. If the map being used is bigger than the DEFAULT CACHE size,
		/// ValueMapper will call the INI Accessor in the UNCACHE mode i.e DEFAULT option.
		/// </summary>
		public CValueMapper(string tsNodePath, string tsMapName) : this(tsNodePath, tsMapName, 1000000)
		{

		}

		/// <summary>
		/// CValueMapper instantiates the ValueMapper class by allowing the user to set the maximum cache size.
		/// This option controls the caching of the contents of the map file.
		/// tsNodePath is the path of the interface node.
		/// tsMapName is the map name being used for the job.
		/// Cache option is not provided, then 1 Meg is the default CACHE. If the map being used is bigger than 
		/// the 1 Meg, ValueMapper will call the INI Accessor in the UNCACHE mode, else
		/// ValueMapper will call the INI accessor in the CACHE mode.
		/// </summary>
		public CValueMapper(string tsNodePath, string tsMapName, int tnMaxCacheSize)
		{
			// The argument is reused to hold the resolved full path, with ".map" appended when
			// missing.
			tsMapName = GetMapFileName(tsNodePath, tsMapName); 

            // The existence check comes before the size check because FileInfo.Length throws
            // FileNotFoundException for a missing file. This way a missing map is reported as a
            // CIFLException carrying the full path.
            if (!System.IO.File.Exists(tsMapName))
            {
                throw new CIFLException(eALVIVIAMessageCode.ValueMapFileNotFound, tsMapName);
            }

			// Maps larger than tnMaxCacheSize bytes (1,000,000 by default) are opened in Immediate
			// mode instead of being loaded into the cache.
			if (new FileInfo(tsMapName).Length > tnMaxCacheSize)
			{
				// Immediate mode is chosen only above the limit, so a file of exactly
				// tnMaxCacheSize bytes is still cached.
				moINIAccessor = new CINIAccessor(eINIAccessMode.Immediate, tsMapName);
			}
			else
			{
				moINIAccessor = new CINIAccessor(tsMapName);
			}
			msFilePath = tsMapName;
			// The section name inside the map file is the file name without extension, so
			// STATE.map is read from section STATE.
			msMapName = System.IO.Path.GetFileNameWithoutExtension(tsMapName);
		}

		/// <summary>
		/// DefaultValue returns the default value
		/// </summary>
		public string DefaultValue
		{
			// Every read goes back to the accessor, so MapValue may query this value up to three
			// times per call.
			get{ return moINIAccessor.GetKeyValue(msMapName, "ATTRIB_DEFAULT");}

		}

		/// <summary>
		/// MapName is the map that is used by ValueMapper
		/// </summary>
		public string MapName
		{
            get { return msMapName; }
		}

		/// <summary>
		/// IsRangeMapAlpha is the value map flag which indentifies whether the given value in the
		/// map is actually a alpha type. If it is true, the <FROM> <TO> values will be treated as
		/// alpha
		/// </summary>
		public bool IsRangeMapAlpha
		{
			// All three flags default to "1" when the attribute is missing, so a map without
			// attributes is treated as an alpha range map that auto-populates.
			get{ return moINIAccessor.GetKeyValue(msMapName, "ATTRIB_RANGEMAPALPHA", "1") == "1";}
            
		}

		/// <summary>
		/// IsAutoPopulate returns the value for auto pupulate flag
		/// </summary>
		public bool IsAutoPopulate
		{
			// Only the exact string "1" counts as true, so values such as "true", "Y" or " 1" turn
			// the flag off.
			get{ return moINIAccessor.GetKeyValue(msMapName, "ATTRIB_AUTO_ADD", "1") == "1";}
		}
		
		/// <summary>
		/// IsRangeMap returns the value for range map flag
		/// </summary>
		public bool IsRangeMap
		{
			get{ return moINIAccessor.GetKeyValue(msMapName, "ATTRIB_RANGEMAP", "1") == "1";}
		}

		/// <summary>
		/// RangeSeparator returns the value for range delimiter for a range map
		/// </summary>
		public char RangeSeparator
		{
			// Only the first character of the configured delimiter is used. An empty value would
			// throw here.
			get{ return moINIAccessor.GetKeyValue(msMapName, "ATTRIB_RANGE_DELIMITER", ",")[0];}
		}

		/// <summary>
		/// This is the core method to do the mapping between a value and its equivalent 
		/// in the map file. The method accepts the value that is required to be translated as the first
		/// paramter. If the from value is not sent, the method checks for the DEFAULT value for the map,
		/// and if the default value is also not defined, it returns the from value back.
		/// 
		/// Two more things to remember (MAP VALUE RULES)
		/// 1. DEFAULT Value -- The DEFAULT value gets special treatment wherein 
		///		if the DEFAULT value of map is defined with special key word null, then a return value of NULL 
		///		is made from the mapvalue method. If the default value is not defined or is an empty string,
		///		the from value is returned.
		/// 2. MatchFound flag -- There are some records where a null or an empty string is required be sent
		///		alongside, even if the match is found. In such cases, this MatchFound flag is used to trace if
		///		a match is already found. Incase of no match in the map, the mapvalues method tries to send
		///		an empty or a null value based on the availability of DEFAULT value
		/// 
		/// First, the method checks for the exact match by looking up the key in the map. With the Contains,
		/// StartsWith or EndsWith options it then loops through the keys of the map to find a match. If the match 
		/// is found, it is sent as the value to variable out parameter, "toValue"
		/// 
		/// If the match is not found it, the next step is to check for maps with range data. For this, the current
		/// fromvalue is compared with each value in the dictionary and if the FROM and TO values are found to be of
		/// alpha, they are compared and if is found to be in the range, accordingly the out value is set.
		/// 
		/// The last possible scenario is to check for whether or not the values need to be auto populated into
		/// the map file. If yes, the value is added to the list of values in the current map.
		/// </summary>
		public bool MapValue(string tsFrom, out string tsTo, eMapOptions teMapOption)
		{
			// Null or blank input never consults the map or auto-populates. It returns false, with
			// tsTo set to the default, to null when the default is the literal "null", or to the
			// input itself.
			if(tsFrom == null || tsFrom.Trim() == string.Empty)
			{
                if ((DefaultValue != null) && (DefaultValue != string.Empty) && (DefaultValue != "null"))
				{
					tsTo = DefaultValue;
					return false;
				}
                else if (DefaultValue == "null")
				{ 
					tsTo = null;
					return false;
				}
				else 
				{
					// Here tsFrom is null or whitespace, and it is handed back exactly as passed,
					// untrimmed.
					tsTo = tsFrom;
					return false;
				}
			}

			// Lookups use the trimmed value, and that trimmed value is also what gets
			// auto-populated below.
			tsFrom = tsFrom.Trim();
			tsTo = null;
			bool	lbMatchFound = false;

			// The exact lookup runs first for every option, so a key equal to the whole trimmed
			// input wins over any partial match.
			tsTo = moINIAccessor.GetKeyValue(msMapName, tsFrom);

			if(teMapOption != eMapOptions.ExactMatch)
			{
				if(tsTo == null)
				{
					string[] lsKeys = moINIAccessor.GetKeys(msMapName);
					// Every key is tested, including the ATTRIB_ entries. No break follows a
					// match, so the last matching key in enumeration order wins.
					foreach(string lsKey in lsKeys)
					{
						switch(teMapOption)
						{
							case eMapOptions.Contains:
								// The input is tested for containing the key, not the key for
								// containing the input. Input "CALIFORNIA" matches key "CA", but
								// input "C" does not.
								if(tsFrom.Contains(lsKey))
								{
									tsTo = moINIAccessor.GetKeyValue(msMapName, lsKey);
								}
								break;
							case eMapOptions.StartsWith:
								// StartsWith and EndsWith with a string argument compare in the
								// current culture, while Contains compares ordinally. All three
								// are case-sensitive.
								if(tsFrom.StartsWith(lsKey))
								{
									tsTo = moINIAccessor.GetKeyValue(msMapName, lsKey);
								}
								break;
							case eMapOptions.EndsWith:
								if(tsFrom.EndsWith(lsKey))
								{
									tsTo = moINIAccessor.GetKeyValue(msMapName, lsKey);
								}      
								break;
							default:
								break;
						}
					}
				}
			}
			// Any match from the exact or partial lookup skips the range scan entirely.
			if (tsTo != null)
			{
				lbMatchFound = true;
			}
			// check for whether given value is in the Range of IN<FROM> and OUT<TO> values which can
			// be either numeric or alpha. This value is got from the map file
			else if(IsRangeMap)
			{
				string[] lsKeys = moINIAccessor.GetKeys(MapName);

				foreach(string lsKey in lsKeys)
				{
					// A key counts as a range only when it splits into exactly two parts. With ","
					// as the delimiter, "A,M" is a range but "A,B,C" is not.
					string[] lsTokens = lsKey.Split(this.RangeSeparator);
					if(lsTokens.Length == 2)
					{
						// Alpha ranges compare whole strings in the current culture and include
						// both ends. With key "A,M", "CA" falls inside, but "MA" sorts after "M"
						// and falls outside. Digits compare as text too, so "10" sorts before "9".
						if(IsRangeMapAlpha)
						{
							// here we have a case, where the input received the range start and 
							// range end values and a number is fed to the TO and FROM fields.
							// we don't need to worry, since they are anyway alpha fields.
							if((tsFrom.CompareTo(lsTokens[0]) >= 0) && (tsFrom.CompareTo(lsTokens[1]) <= 0))
							{
								tsTo = moINIAccessor.GetKeyValue(MapName, lsKey);
								lbMatchFound = true;
								// The first key in enumeration order whose range holds the input
								// wins.
								break;
							}
						}
						else
						{
							// A key is skipped, not treated as an error, when its bounds or the
							// input do not parse as integers, so "A,M" is ignored by a numeric
							// map.
							int	lnRangeStart;
							int	lnRangeEnd;
							int	lnValue;							
							// Check whether the tsTo and tsFrom fields are correctly recevied or not and then
							// convert them to integers. 
							// Check if the value lies inside the range "<= lnEnd >= lnStart". If yes, set the 
							// to field and break.
							if(int.TryParse(lsTokens[0], out lnRangeStart) && 
								int.TryParse(lsTokens[1], out lnRangeEnd) && 
								int.TryParse(tsFrom, out lnValue))
							{
								// Both ends are inclusive, so key "10,20" matches 10 and 20.
								if((lnValue >= lnRangeStart) && (lnValue <= lnRangeEnd))
								{
									tsTo = moINIAccessor.GetKeyValue(MapName, lsKey);
									lbMatchFound = true;
									break;
								}
							}					            
						
						}
					}
				}
			}
			
			if(!lbMatchFound)
			{
				// sets the value for out parameter based on whether the default value is defined
                if ((DefaultValue != null) && (DefaultValue != string.Empty) && (DefaultValue != "null"))
				{
					tsTo = DefaultValue;
				}
				else if (DefaultValue == "null")
				{ 
					tsTo = null;
				}
				else
				{
					// Unlike the blank-input branch, the passthrough here is the trimmed input.
					tsTo = tsFrom;
				}

				// enters the value back into the map file, so that it can be treated as exact match for new
				// invocations.
				if(IsAutoPopulate)
				{
					// The fallback result is written under the input as a key, so a later exact
					// lookup finds it and reports a match. With the "null" default the value
					// written is null.
					moINIAccessor.SetKey(MapName, tsFrom, tsTo);
				}
			}

			// True only for an exact, partial or range match. A default or passthrough result
			// still gives false, even though tsTo holds a value.
			return lbMatchFound;
		}

		/// <summary>
		/// Exact matching only; the partial options need the three-argument overload.
		/// </summary>
		public bool MapValue(string tsFrom, out string tsTo)
		{
			return MapValue(tsFrom, out tsTo, eMapOptions.ExactMatch);
		}
		/// <summary>
		/// GetValue returns the mapped value without any metadata. It is a simpler method to use
		/// </summary>
		public string GetValue(string tsFrom)
		{
			string	lsTo;

			// Only a real match returns the value. Default and passthrough results come back as
			// null here.
			if(MapValue(tsFrom, out lsTo, eMapOptions.ExactMatch))
			{
				return lsTo;
			}
			
			return null;
		}
		/// <summary>
		/// GetMapFileName gets the relative path name
		/// Confirm it is for Mapper classes, not the input file.
		/// </summary>
		public static string GetMapFileName(string tsNodePath, string tsMapName)
		{
			// The extension check ignores case, so "state.MAP" is not given a second ".map".
			if(!tsMapName.EndsWith(".map", StringComparison.CurrentCultureIgnoreCase))
			{
				// The extension added is lowercase, so "STATE" becomes "STATE.map".
				tsMapName += ".map";
			}

			// A rooted map name is used as given, and tsNodePath is ignored.
			if(!Path.IsPathRooted(tsMapName))
			{
				// The node path is required only when the map name is relative; rooted names skip
				// this check.
				if(tsNodePath == null || tsNodePath.Trim() == "")
				{
                    throw new CIFLException(eALVIVIAMessageCode.NodePathEmpty);
				}
				
				tsMapName = Path.Combine(tsNodePath, tsMapName); 
			}

			return (tsMapName);	
		}


		/// <summary>
		/// AddMapEntry dynamically adds the key and its corresponding values into the mapper object.
		/// Note, it doesn't write back to the file.
		/// </summary>
		/// <param name="tsFrom">Key value</param>
		/// <param name="tsTo">Corresponding value for the Key</param>
		public void AddMapEntry(string tsFrom, string tsTo)
		{
			// Entries whose key or value is blank are silently ignored.
			if(tsFrom == null || tsFrom.Trim() == string.Empty || tsTo == null || tsTo.Trim() == string.Empty)
			{
				return;
			}

			// Key and value are stored trimmed, matching the trimmed key that MapValue looks up.
			moINIAccessor.SetKey(msMapName, tsFrom.Trim(), tsTo.Trim());
		}

		/// <summary>
		/// GetFromValues returns a array of keys encountered for the current maps (keys includes only the values which were enetered for the translation.
		/// Once again, these key values, doesn't include default values. The key value specified with "ATTRIB" is not considered as one of the keys (i.e. anything that starts with ATTRIB_).
		/// 
		/// 
		/// First iteration of implentation only expects "from" value, and returns that in an array for the current mapfile.
		/// </summary>
		/// <returns></returns>
		public string[] GetFromValues()
		{
			System.Collections.ArrayList loFromKeys = new System.Collections.ArrayList();
			string[] lsKeys = moINIAccessor.GetKeys(msMapName);

			foreach(string lsKey in lsKeys)
			{
				// The prefix test is case-sensitive, so a key such as "attrib_x" is returned as a
				// from value.
				if (!lsKey.StartsWith("ATTRIB_", StringComparison.CurrentCulture))
				{
					loFromKeys.Add(lsKey);
				}
			}
            
			if(loFromKeys.Count == 0)
			{
				// Returns null, not an empty array, when the map holds only ATTRIB_ keys.
				return null;
			}
			return (string[])loFromKeys.ToArray(typeof(string));
		}
	}
}
