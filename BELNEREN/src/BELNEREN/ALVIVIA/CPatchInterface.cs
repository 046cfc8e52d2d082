using System;
using System.Xml;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using System.Text.RegularExpressions;

namespace BELNEREN.ALVIVIA
{

	/// <summary>
	/// CPatchInterface implements patching framework for interface node models.
	/// It has property and methods to apply the patch specific to node type.
	/// All patches are numbered and keep the information about which patches are already 
	/// applied using a serialized array list.
	/// Public function ApplyPatches, can be called externally to apply available patches. 
	/// This function scans applied patches record, and decides which patches needs to be applied and then call 
	/// appropriate protected function to apply the patch. It records the applied patch detail in a serialized 
	/// array list.
	/// </summary>
	public class CPatchInterface
	{

		#region Private variables.
		protected enum NodeType{Input, Translation, Output}

		/// <summary>
		/// msNodePath is the fully qualified path to the node model
		/// </summary>
		protected string	msNodePath;

		/// <summary>
		/// NodeINIAccessor is the instance of CINIAccessor class to handle node.ini.
		/// </summary>
		protected CINIAccessor moNodeINIAccessor;

		/// <summary>
		/// XMlDoc holds the node.ini.config information
		/// </summary>
		protected XmlDocument mXmlDoc;

		/// <summary>
		/// maPatchList is used as log for applied patches.
		/// </summary>
		protected ArrayList  maPatchList ;
		
		/// <summary>
		/// meNodeType is the node type.
		/// </summary>
		protected NodeType meNodeType;
		#endregion 

		#region Public property.
		/// <summary>
		/// PatchListFile is the file in the node model path that records the applied patches
		/// </summary>
		public string PatchListFile
		{
			get
			{
				// The log lives inside the node model folder, so each node model keeps its own
				// record of applied patches.
				return Path.Combine(msNodePath, "InterfacePatches.xml");;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// CPatchInterface is the constructor which intializes the global settings.
		/// </summary>
		/// <param name="tsNodePath">Complete path to the node model</param>
		public CPatchInterface(string tsNodePath)
		{
			// node.ini, node.ini.config and InterfacePatches.xml are all looked up directly inside
			// this folder.
			msNodePath = tsNodePath;

			// The node type comes only from the length of the last path segment without extension:
			// 3 characters gives Input, 4 Translation, 5 Output. Any other length leaves
			// meNodeType at its default, which is Input.
			int i = Path.GetFileNameWithoutExtension(msNodePath).Length;
			// Path.GetFileNameWithoutExtension drops everything from the last dot on. A folder
			// "C:\Models\ABCD" gives length 4 and Translation, while "C:\Models\AB.CDE" gives
			// "AB", length 2, and stays Input. A path ending in a separator gives an empty name,
			// length 0.
			switch(i)
			{
				case 3:
			
					meNodeType = NodeType.Input;
					break;
				case 4:
					meNodeType = NodeType.Translation;
					break;
				case 5:
					meNodeType = NodeType.Output;
                    break;
 				default:
					break;
			}
		
			// The list starts empty so that a missing patch file means every patch gets applied.
			maPatchList = new ArrayList();

			// Loading Node INI File
			string lsINIFileName = Path.Combine(msNodePath, "node.ini");
			// node.ini is optional. When it is absent moNodeINIAccessor stays null, and
			// ApplyPatch1 checks for the file again before using it.
			if ( File.Exists(lsINIFileName) )
			{
				moNodeINIAccessor = new CINIAccessor(lsINIFileName);
			}
						
			// Load node config file (node.ini.config)
			string lsXMLConfigFile = Path.Combine(msNodePath, "node.ini.config");
			// When node.ini.config is absent mXmlDoc stays null. Every public config method then
			// returns false instead of throwing.
			if ( File.Exists(lsXMLConfigFile) )
			{
				mXmlDoc = new XmlDocument();
				// External entity and DTD resolution is turned off on both the document and the
				// reader, so loading the config never fetches other resources.
				mXmlDoc.XmlResolver = null;
			
				// The reader is disposed as soon as the load finishes, so the file is closed
				// before ApplyPatch1 and the config methods save back to the same path.
				using (XmlTextReader oXmlTextReader = new XmlTextReader(lsXMLConfigFile))
				{
					oXmlTextReader.XmlResolver = null;
					mXmlDoc.Load(oXmlTextReader);
				}
			}


			// Patches run as part of construction, so just creating an instance can rewrite
			// node.ini, node.ini.config and InterfacePatches.xml on disk.
			ApplyPatches();
		}

		#endregion


		#region Public methods

		/// <summary>
		/// ApplyPatches is used to apply the patches applicable to a node model
		/// </summary>

		public void ApplyPatches()
		{
			// The order matters: the applied-patch log is read first so that patches already
			// recorded are skipped, and it is written last so that new entries persist.
			DeSerialize();
			// Further patches belong between DeSerialize and Serialize, each checking and adding
			// its own entry in maPatchList, so one read and one write cover them all.
			ApplyPatch1();
			Serialize();
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Serialize is used to save the patch information to a file "InterfacePatches.xml".
		/// The information is stored as a serialized arraylist.
		/// </summary>
		protected void Serialize()
		{
			// This overwrites InterfacePatches.xml on every run, even when no patch was applied.
			using(StreamWriter sw = new StreamWriter(PatchListFile))
			{
				// The serializer is built for ArrayList, whose items are written as untyped
				// elements. ApplyPatch1 adds only strings. An item of a type the serializer was
				// not told about would make Serialize throw.
				XmlSerializer xs = new XmlSerializer(maPatchList.GetType());
				xs.Serialize(sw,maPatchList);
			}
		}

		/// <summary>
		/// DeSerialize is used to update maPatchList arraylist used to track applied patches. 
		/// If the InterfacePatches is corrupted, ie, can't be deserialized, the file is removed, 
		/// because next time it has to be loaded with all the patches.
		/// </summary>
		protected void DeSerialize()
		{
			if (File.Exists(PatchListFile))
			{
				bool	lbClearFile = false;

				using( StreamReader sr = new StreamReader(PatchListFile))
				{
					// If deserialization throws, the list stays cleared, so every patch is treated
					// as not yet applied and runs again.
					maPatchList.Clear();
					XmlSerializer xs = new XmlSerializer(maPatchList.GetType());
					try
					{
						maPatchList = (ArrayList)xs.Deserialize(sr);
					}
					catch(Exception)
					{
						lbClearFile = true;
					}
				}

				// The file is deleted only after the reader's using block has closed it, because
				// deleting it inside the block would fail on the open handle.
				if (lbClearFile)
				{
					File.Delete(PatchListFile);
				}
			}
		}

		#endregion
		
		#region Private methods

        /// <summary>
        /// Renames the Format keys in node.ini and node.ini.config to one fixed spelling, matching
        /// old names case-insensitively. Once recorded in maPatchList it does not run again for
        /// this node model.
        /// </summary>
        private void ApplyPatch1()
		{
  			// The string "ALVIVIA Patch #1" is both the check and the recorded entry, so the two must
  			// stay identical or the patch will rerun on every load.
  			if (!maPatchList.Contains("ALVIVIA Patch #1"))
			{
				bool	lbPatchApplied = false;

				string lsINIFileName = Path.Combine(msNodePath, "node.ini");
				if ( File.Exists(lsINIFileName) )
				{
					// We need to rename the ini property names [Format] <change keys>
					// InputDataProcessorName or prefix INPUTDataProcessorName or InputDataEncodingCharactr or INPUTDataEncodingCharacters
					// OutputDataProcessorName or OUTPUTDataProcessorName or OutputDataENcodingCharacters or OUTPUTDataENcodingCharacters
					// FROM                                   TO
					// 1 InputDataProcessorName               InputDataProcessorName
					// 2 InputDataENcodingCharactres          InputDataEncodingCharacters
					// 3 OutputDataProcessorName              OutputDataProcessorName
					// 4 OutputDataEncodingCharacters         OutputDataEncodingCharacters

					UpdateIniEntry("InputDataProcessorName", "^(?:INPUT).*(?:PROCESS).*$");
					// Each pattern is tested against the upper-cased key, so matching ignores
					// case. "^(?:INPUT).*(?:ENCOD).*$" matches inputdataENcodingCharactres, for
					// example.
					UpdateIniEntry("InputDataEncodingCharacters", "^(?:INPUT).*(?:ENCOD).*$");
					UpdateIniEntry("OutputDataProcessorName", "^(?:OUTPUT).*(?:PROCESS).*$");
					UpdateIniEntry("OutputDataEncodingCharacters", "^(?:OUTPUT).*(?:ENCOD).*$");
					// The patch counts as applied once node.ini exists, whether or not any key
					// actually matched.
					lbPatchApplied = true;
				}

				// The config file is patched independently of node.ini, with the same four
				// patterns and target names, so both files end up with matching key names.
				string lsXMLConfigFile = Path.Combine(msNodePath, "node.ini.config");
				if ( File.Exists(lsXMLConfigFile) )
				{
					// We need to rename the config property names <Section Name="Format"><Keys><Key Name="change attribute"
					// InputDataProcessorName or prefix INPUTDataProcessorName or InputDataEncodingCharactr or INPUTDataEncodingCharacters
					// OutputDataProcessorName or OUTPUTDataProcessorName or OutputDataENcodingCharacters or OUTPUTDataENcodingCharacters
					// FROM                                   TO
					// 1 InputDataProcessorName               InputDataProcessorName
					// 2 InputDataENcodingCharactres          InputDataEncodingCharacters
					// 3 OutputDataProcessorName              OutputDataProcessorName
					// 4 OutputDataEncodingCharacters         OutputDataEncodingCharacters

					ReplaceAttribute("InputDataProcessorName", "^(?:INPUT).*(?:PROCESS).*$");
					ReplaceAttribute("InputDataEncodingCharacters", "^(?:INPUT).*(?:ENCOD).*$");
					ReplaceAttribute("OutputDataProcessorName", "^(?:OUTPUT).*(?:PROCESS).*$");
					ReplaceAttribute("OutputDataEncodingCharacters", "^(?:OUTPUT).*(?:ENCOD).*$");
					// Only this save persists the renames, since ReplaceAttribute changes mXmlDoc
					// in memory only.
					mXmlDoc.Save(lsXMLConfigFile);
					lbPatchApplied = true;
				}

				// When neither file exists nothing is recorded, so the patch is tried again on the
				// next load.
				if (lbPatchApplied)
				{
					// This changes only the in-memory list. The entry reaches InterfacePatches.xml
					// when ApplyPatches calls Serialize next.
					maPatchList.Add("ALVIVIA Patch #1");
				}
			}
		}

		/// <summary>
		/// UpdateIniEntry is used to update the keys in node.ini
		/// </summary>
		private void UpdateIniEntry(string tsNewKey, string tsSearchCriteria)
		{
			Regex oRegex = new Regex(tsSearchCriteria); 

			// Only keys in the Format section are considered. Keys in other sections keep their
			// names even when they match a pattern.
			string[] laKeys = moNodeINIAccessor.GetKeys("Format");
			if(laKeys != null)
			{
				for(int i = 0; i < laKeys.Length; i++)
				{
					// A key already spelled exactly as tsNewKey is left alone. Without the second
					// test, the correct key would be removed and then set again.
					if(oRegex.IsMatch(laKeys[i].ToUpper()) && laKeys[i] != tsNewKey)
					{
						string lsKeyValue = moNodeINIAccessor.GetKeyValue("Format",laKeys[i]);
						// When several keys match the same pattern, each one is renamed to
						// tsNewKey in turn, and the value of the last one processed wins.
						moNodeINIAccessor.RemoveKey("Format",laKeys[i]);
						moNodeINIAccessor.SetKey("Format",tsNewKey,lsKeyValue);
					}
				}
			}
		}

		/// <summary>
		/// ReplaceAttribute is used to replace the Names of the keys in the XmlDocument
		/// </summary>
		private void ReplaceAttribute(string tsNewKey, string tsSearchCriteria)
		{
			Regex oRegex = new Regex(tsSearchCriteria); 

			XmlElement	loXmlRoot = mXmlDoc.DocumentElement;

			// The section name is compared exactly, so a section named "format" is not patched.
			// The key names inside are matched without regard to case.
			XmlNodeList loNodeList = loXmlRoot.SelectNodes("//Section[@Name='Format']/Keys/Key" );
			if(loNodeList != null)
			{
				foreach (XmlNode loNode in loNodeList)
				{
					// Assumes every Key element under the Format section has a Name attribute. A
					// Key without one throws here.
					string lsKeyName = loNode.Attributes["Name"].Value;
					if(oRegex.IsMatch(lsKeyName.ToUpper()) && lsKeyName != tsNewKey)
					{
						// Only the Name attribute changes, so each key keeps its place, inner XML
						// and other attributes. Several matching keys all end up with the same
						// name, and none is removed.
						loNode.Attributes["Name"].Value = tsNewKey;
					}
				}
			}
		}


		/// <summary>
		/// AddNewSectionInConfig is used to add a new section in node.ini.config
		/// The new section can have any attributes and Xml text inside the section.
		/// NOTE: The application calling this method should close the open node so that 
		/// it gets a chance to reload the node.ini.config which can have a new section, 
		/// key or an attribute.
		/// </summary>
		/// <param name="tsSectionName"></param>
		/// <param name="thSectionAttributes"></param>
		/// <param name="tsInnerXML"></param>
		/// <returns></returns>
		public bool AddNewSectionInConfig(string tsSectionName, Hashtable thSectionAttributes, string tsInnerXML)
		{
			if (mXmlDoc != null)
			{
				// If the document has no Sections element, loSectionsNode is null and the append
				// below throws.
				XmlNode loSectionsNode = mXmlDoc.DocumentElement.SelectSingleNode("//Sections");
								
				if(!SectionExistInConfig(tsSectionName))
				{
					// Create a new section element
					XmlElement	loSection = mXmlDoc.CreateElement("Section");

					// The Name entry is always forced to tsSectionName, overriding any Name the
					// caller put in thSectionAttributes. Note that the caller's Hashtable is
					// modified.
					if(!thSectionAttributes.ContainsKey("Name"))
					{
						thSectionAttributes.Add("Name",tsSectionName);
					}
					thSectionAttributes["Name"] = tsSectionName;

					// Every key in the Hashtable must be a string and every value non-null.
					// Otherwise the cast or ToString throws before anything is saved. Hashtable
					// order is not defined, so the attributes may be written in any order.
					foreach(string lsAttributeName in thSectionAttributes.Keys)
					{
						XmlAttribute loAttribute = mXmlDoc.CreateAttribute(lsAttributeName);
						loAttribute.Value = thSectionAttributes[lsAttributeName].ToString();
						loSection.Attributes.Append(loAttribute);
					}

					// Inner XML that is null or only whitespace is skipped, so the new section is
					// created empty.
					if(tsInnerXML != null && tsInnerXML.Trim() != "")
					{
						// Setting InnerXml parses the fragment. Malformed XML throws here, before
						// the section is attached, so neither mXmlDoc nor the file changes.
						loSection.InnerXml = tsInnerXML;
					}
					loSectionsNode.AppendChild(loSection);
					// Each successful add is saved to disk immediately; a false return means
					// nothing was written.
					mXmlDoc.Save(Path.Combine(msNodePath, "node.ini.config"));
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// AddKeyInConfig adds a new key in a given section of node.ini.config.
		/// The section has to be existing in the configuration, new key can be added 
		/// along with attributes and Xml text associated with the key.
		///	NOTE: The application calling this method should close the open node so that 
		/// it gets a chance to reload the node.ini.config which can have a new section, 
		/// key or an attribute.
		/// </summary>
		/// <param name="tsSectionName"></param>
		/// <param name="tsKeyName"></param>
		/// <param name="thKeyAttributes"></param>
		/// <param name="tsInnerXML"></param>
		/// <returns></returns>
		public bool AddKeyInConfig(string tsSectionName, string tsKeyName, Hashtable thKeyAttributes, string tsInnerXML)
		{
			if (mXmlDoc != null)
			{
				// Both conditions must hold. A missing section makes the call return false rather
				// than creating the section along with the key.
				if(!KeyExistInConfig(tsSectionName,tsKeyName) && SectionExistInConfig(tsSectionName))
				{
					// The section name is placed directly into the XPath expression, so a name
					// containing a single quote breaks the query.
					XmlNode loKeysNode = mXmlDoc.DocumentElement.SelectSingleNode(string.Format("//Section[@Name='{0}']/Keys", tsSectionName));
							
					// A section that exists without a Keys child gets one created, so the new key
					// always sits under Section/Keys.
					if (loKeysNode == null)
					{
						XmlNode loSectionNode = mXmlDoc.DocumentElement.SelectSingleNode(string.Format("//Section[@Name='{0}']", tsSectionName));
						loSectionNode.AppendChild(mXmlDoc.CreateElement("Keys"));
						loKeysNode = mXmlDoc.DocumentElement.SelectSingleNode(string.Format("//Section[@Name='{0}']/Keys", tsSectionName));
					}

					// Create a new key element
					XmlElement	loKeyElement = mXmlDoc.CreateElement("Key");

					// As with sections, the key's Name attribute always ends up equal to
					// tsKeyName, and the caller's Hashtable is changed.
					if(!thKeyAttributes.ContainsKey("Name"))
					{
						thKeyAttributes.Add("Name",tsKeyName);
					}
					else
					{
						thKeyAttributes["Name"] = tsKeyName;
					}

					// As in AddNewSectionInConfig, keys must be strings and values non-null, and
					// attribute order follows the Hashtable.
					foreach(string lsAttributeName in thKeyAttributes.Keys)
					{
						XmlAttribute loAttribute = mXmlDoc.CreateAttribute(lsAttributeName);
						loAttribute.Value = thKeyAttributes[lsAttributeName].ToString();
						loKeyElement.Attributes.Append(loAttribute);
					}

					if(tsInnerXML != null && tsInnerXML.Trim() != "")
					{
						// A malformed fragment throws here, before the key is attached and before
						// any save.
						loKeyElement.InnerXml = tsInnerXML;
					}
					loKeysNode.AppendChild(loKeyElement);
					mXmlDoc.Save(Path.Combine(msNodePath, "node.ini.config"));
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// RemoveKeyInConfig is used to remove a key from a given section
		/// NOTE: The application calling this method should close the open node so that 
		/// it gets a chance to reload the node.ini.config which can have a new section, 
		/// key or an attribute.
		/// </summary>
		/// <param name="tsSectionName"></param>
		/// <param name="tsKeyName"></param>
		/// <returns></returns>
		public bool RemoveKeyInConfig(string tsSectionName, string tsKeyName)
		{
			if (mXmlDoc != null)
			{
				// SelectSingleNode removes only the first matching key, even if the section holds
				// duplicate names.
				string lsPath = string.Format("//Section[@Name='{0}']/Keys/Key[@Name='{1}']", tsSectionName, tsKeyName);
				XmlNode loNode = mXmlDoc.DocumentElement.SelectSingleNode(lsPath);
				if(loNode != null)
				{
					// Removing the last key leaves an empty Keys element, which AddKeyInConfig
					// later appends to.
					loNode.ParentNode.RemoveChild(loNode);
					mXmlDoc.Save(Path.Combine(msNodePath, "node.ini.config"));
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// RemoveSectionInConfig is used to remove a section from a node map configuration
		/// NOTE: The application calling this method should close the open node so that 
		/// it gets a chance to reload the node.ini.config which can have a new section, 
		/// key or an attribute.
		/// </summary>
		/// <param name="tsSectionName"></param>
		/// <returns></returns>
		public bool RemoveSectionInConfig(string tsSectionName)
		{
			if (mXmlDoc != null)
			{
				// Only the first section with this name is removed. The // search matches a
				// Section at any depth.
				string lsPath = string.Format("//Section[@Name='{0}']",  tsSectionName);
				XmlNode loNode = mXmlDoc.DocumentElement.SelectSingleNode(lsPath);
				if(loNode != null)
				{
					// Removing the section element also drops every key under it.
					loNode.ParentNode.RemoveChild(loNode);
					mXmlDoc.Save(Path.Combine(msNodePath, "node.ini.config"));
					return true;
				}
			}
			return false;
		}
				

		/// <summary>
		/// SectionExistInConfig checks for the existence of section in a node configuration
		/// </summary>
		/// <param name="tsSectionName"></param>
		/// <returns></returns>
		public bool SectionExistInConfig(string tsSectionName)
		{
			if (mXmlDoc != null)
			{
				string lsPath = string.Format("//Section[@Name='{0}']",  tsSectionName);
				XmlNode loNode = mXmlDoc.DocumentElement.SelectSingleNode(lsPath);
				if(loNode == null){return false;}
				else{return true;}
			}
			return false;
		}

		/// <summary>
		/// KeyExistInConfig checks for the existence of key in a node configuration
		/// </summary>
		/// <param name="tsSectionName"></param>
		/// <param name="tsKeyName"></param>
		/// <returns></returns>
		public bool KeyExistInConfig(string tsSectionName, string tsKeyName)
		{
			if (mXmlDoc != null)
			{
				// Only keys under Section/Keys are found, which is where AddKeyInConfig places new
				// keys.
				string lsPath = string.Format("//Section[@Name='{0}']/Keys/Key[@Name='{1}']", tsSectionName, tsKeyName);
				XmlNode loNode = mXmlDoc.DocumentElement.SelectSingleNode(lsPath);
				if(loNode == null){return false;}
				else{return true;}
			}
			return false;
		}		
		#endregion



	}
}
