/*
 * Brings a node directory's NODE.INI and node.ini.config up to the version of the assembly that
 * constructs the upgrader, by replaying version-to-version profiles from an XML upgrade file
 * stored next to that assembly. The constructor checks the directory, works out the node type from
 * the length of the directory name, and loads whichever settings files exist. UpgradeNow then
 * loads the profiles and runs UpgradeINIConfig once per loaded file, config first.
 * UpgradeINIConfig chains profiles from the file's recorded version and applies each profile's
 * delete, rename and add-or-modify details. For NODE.INI these go to the CINIAccessor; for the
 * config they go through the private *InConfig helpers to the ConfigurationDefinition held in
 * moConfigFile, which is written back only after the chain ends.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Reflection;
using SpaDotNet.UI.Services.Core.Config;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Holds one node directory's settings models between the constructor and UpgradeNow, which are
    /// the only public members.
    /// </summary>
    public class CConfigurationUpgrade
    {
        # region Private Member Variables
        /// <summary>
        /// The directory given to the constructor, already checked to exist; the NODE.INI and
        /// node.ini.config paths and error messages are built from it.
        /// </summary>
        private string msNodePath;
        /// <summary>
        /// Accessor for NODE.INI, left null when the file is missing; UpgradeNow uses that null to
        /// skip the INI pass.
        /// </summary>
        private CINIAccessor moINIFile;
        /// <summary>
        /// Deserialized node.ini.config. Every *InConfig helper edits this object in memory, and
        /// UpgradeINIConfig serializes it back to msConfigFilePath only once a profile has been
        /// applied. It stays null when the file is absent.
        /// </summary>
        private ConfigurationDefinition moConfigFile;

        /// <summary>
        /// Name of the calling assembly, used to build the .upg file name and in the messages
        /// UpgradeNow returns.
        /// </summary>
        private string msAssemblyName;
        /// <summary>
        /// Version of the calling assembly, as text. A file whose recorded version is already at or
        /// above it is left alone, and no profile whose target is above it is applied.
        /// </summary>
        private string msAssemblyVersion;
        /// <summary>
        /// Path of the XML upgrade description: the calling assembly's folder plus its name with
        /// ".upg" appended.
        /// </summary>
        private string msConfigUpgradeInfoPath;
        private string msConfigFilePath;
        /// <summary>
        /// Node type taken from the directory name; it is read only when adding keys to NODE.INI.
        /// </summary>
        private eNodeTypes meNodeType; 
        # endregion

        #region Constructor
        public CConfigurationUpgrade(string tsNodePath)
        {
            // Null, empty and whitespace-only paths are all rejected before the file system is
            // touched.
            if (tsNodePath == null || tsNodePath.Trim() == string.Empty)
            {
                throw new CIFLException(eALVIVIAMessageCode.NodePathEmpty);
            }

            if (!Directory.Exists(tsNodePath))
            {
                // The directory must already exist, because the upgrader never creates it.
                throw new CIFLException(eALVIVIAMessageCode.NodePathNotFound, tsNodePath);
            }

            msNodePath = tsNodePath;
            DirectoryInfo oDInfo = new DirectoryInfo(msNodePath);
            // The node type comes only from the length of the directory's last path segment: 3
            // characters gives Input, 4 gives Translation and 5 gives Output. Any other length
            // leaves meNodeType at the enum's default value. For example, a directory named ABCD
            // gives Translation.
            if (oDInfo.Name.Length == 3)
            {
                meNodeType = eNodeTypes.Input;
            }
            if (oDInfo.Name.Length == 4)
            {
                meNodeType = eNodeTypes.Translation;
            }
            if (oDInfo.Name.Length == 5)
            {
                meNodeType = eNodeTypes.Output;
            }

            // GetCallingAssembly returns the assembly whose code called this constructor, so the
            // target version and the upgrade file follow the caller, not the assembly that holds
            // this class.
            Assembly oAssembly = Assembly.GetCallingAssembly();
            msAssemblyVersion = oAssembly.GetName().Version.ToString();
            msAssemblyName = oAssembly.GetName().Name;
            // For an assembly named Foo loaded from a folder bin, this gives bin\Foo.upg.
            msConfigUpgradeInfoPath = Path.Combine(Path.GetDirectoryName(oAssembly.Location),
           msAssemblyName + ".upg");

            // Either settings file may be absent. A missing file leaves its field null, and
            // UpgradeNow then skips it. CINIAccessor finds NODE.INI ignoring case.
            if (File.Exists(new CINIAccessor(Path.Combine(msNodePath, "NODE.INI")).ResolvePath()))
            {
                moINIFile = new CINIAccessor(Path.Combine(msNodePath, "NODE.INI"));
            }

            msConfigFilePath = Path.Combine(msNodePath, "node.ini.config");
            if (File.Exists(msConfigFilePath))
            {
                // The whole config is loaded now so the helpers can edit it in memory. A malformed
                // file makes Deserialize throw, and construction fails. FileShare.ReadWrite lets
                // the open succeed while other handles hold the file for reading or writing.
                XmlSerializer oXmlSerializer = new XmlSerializer(typeof(ConfigurationDefinition));
                using (FileStream oConfigFileStream = new FileStream(msConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    moConfigFile = (ConfigurationDefinition)oXmlSerializer.Deserialize(oConfigFileStream);
                }
            }
        } 
        #endregion

        #region Private Member Functions
        /// <summary>
        /// Parses both strings with System.Version and returns 1, -1 or 0. A string that is not a
        /// valid version makes the Version constructor throw. A component missing from a string
        /// counts as lower than zero, so "1.2" compares below "1.2.0".
        /// </summary>
        private int CompareVersion(string tsVer1, string tsVer2)
        {
            Version oVer1 = new Version(tsVer1);
            Version oVer2 = new Version(tsVer2);

            if (oVer1 > oVer2)
            {
                return 1;
            }
            else
            {
                if (oVer1 < oVer2)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Removes the first key named tsKeyName from the first section named tsSectionName. Names
        /// are matched with ordinal, case-sensitive string equality. A missing section, a section
        /// without a Keys element or a missing key leaves the model unchanged.
        /// </summary>
        private void DeleteKeyInConfig(string tsSectionName, string tsKeyName)
        {
            // The ArrayList holds the same section objects as the model's array, so oSection below
            // is the object moConfigFile holds; only changes in array membership have to be
            // assigned back.
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);
            ConfigurationDefinitionSectionsSectionKeysKey oKeyToBeDeleted = null;

            foreach (ConfigurationDefinitionSectionsSection oSection in oSectionsList)
            {
                if (oSection.Name == tsSectionName)
                {
                    if (oSection.Keys == null)
                    {
                        break;
                    }
                    ArrayList oBaseKeysList = new ArrayList(oSection.Keys.Key);

                    foreach (ConfigurationDefinitionSectionsSectionKeysKey oKey in oBaseKeysList)
                    {
                        if (oKey.Name == tsKeyName)
                        {
                            oKeyToBeDeleted = oKey;
                            break;
                        }
                    }

                    if (oKeyToBeDeleted == null)
                    {
                        break;
                    }
                    
                    oBaseKeysList.Remove(oKeyToBeDeleted);
                    // The key array is rebuilt without the removed entry and assigned back to the
                    // section; the sections array is assigned again with the same members.
                    oSection.Keys.Key = (ConfigurationDefinitionSectionsSectionKeysKey[])oBaseKeysList.ToArray(typeof(ConfigurationDefinitionSectionsSectionKeysKey));
                    moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the first section named tsSectionName, keys included, and does nothing when no
        /// section matches.
        /// </summary>
        private void DeleteSectionInConfig(string tsSectionName)
        {
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);
            ConfigurationDefinitionSectionsSection oSectionToBeDeleted = null;

            foreach (ConfigurationDefinitionSectionsSection oSection in oSectionsList)
            {
                if (oSection.Name == tsSectionName)
                {
                    oSectionToBeDeleted = oSection;
                    break;
                }
            }
            if (oSectionToBeDeleted != null)
            {
                oSectionsList.Remove(oSectionToBeDeleted);

                moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name over the model's current sections array.
        /// </summary>
        private bool SectionExistInConfig(string tsSectionName)
        {
            foreach (ConfigurationDefinitionSectionsSection oSection in moConfigFile.Sections.Section)
            {
                if (oSection.Name == tsSectionName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the first section with the given name has a Keys element holding
        /// a key of that name. A later section with the same name is never examined, because the
        /// method returns as soon as the first one has been checked.
        /// </summary>
        private bool KeyExistInConfig(string tsSectionName, string tsKeyName)
        {
            foreach (ConfigurationDefinitionSectionsSection oSection in moConfigFile.Sections.Section)
            {
                if (oSection.Name == tsSectionName)
                {
                    if (oSection.Keys == null)
                    {
                        return false;
                    }

                    ArrayList oKeysList = new ArrayList(oSection.Keys.Key);

                    foreach (ConfigurationDefinitionSectionsSectionKeysKey oKey in oKeysList)
                    {
                        if (oKey.Name == tsKeyName)
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
            

            return false;
        }

        /// <summary>
        /// Appends toKey to the first section named tsSectionName in taSections and creates the
        /// Keys element when the section has none. It does not look for an existing key of the same
        /// name, so RenameSectionInConfig checks with KeyExistInConfig first. The list holds the
        /// same section objects as the model, so the added key shows in moConfigFile at once.
        /// </summary>
        private void AddKeyInSectionInConfig(ArrayList taSections, string tsSectionName, ConfigurationDefinitionSectionsSectionKeysKey toKey)
        {
            foreach (ConfigurationDefinitionSectionsSection oSection in taSections)
            {
                if (oSection.Name == tsSectionName)
                {
                    ArrayList oKeysList = null;
                    // A null Keys means the section was serialized without a Keys element, so an
                    // empty list is started instead.
                    if (oSection.Keys != null)
                    {
                        oKeysList = new ArrayList(oSection.Keys.Key);
                    }
                    else
                    {
                        oKeysList = new ArrayList();
                    }
                    oKeysList.Add(toKey);

                    if (oSection.Keys != null)
                    {
                        oSection.Keys.Key = (ConfigurationDefinitionSectionsSectionKeysKey[])oKeysList.ToArray(typeof(ConfigurationDefinitionSectionsSectionKeysKey));
                    }
                    else
                    {
                        oSection.Keys = new ConfigurationDefinitionSectionsSectionKeys();
                        oSection.Keys.Key = (ConfigurationDefinitionSectionsSectionKeysKey[])oKeysList.ToArray(typeof(ConfigurationDefinitionSectionsSectionKeysKey));
                    }

                    break;
                }
            }
        }
        
        /// <summary>
        /// Renames a section. If a section named tsNewSectionName already exists, the old section's
        /// keys are merged into it and the old section is dropped; otherwise the old section's Name
        /// is changed in place.
        /// </summary>
        private void RenameSectionInConfig(string tsOldSectionName, string tsNewSectionName)
        {
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);
            ConfigurationDefinitionSectionsSection oSectionToBeDeleted = null;

            foreach (ConfigurationDefinitionSectionsSection oSection in oSectionsList)
            {
                if (oSection.Name == tsOldSectionName)
                {
                    // Merge case. For example, with old [A]{x,y} and existing [B]{y,z}, renaming A
                    // to B adds x to B and keeps B's own y. It then removes A, which leaves
                    // [B]{y,z,x}.
                    if (SectionExistInConfig(tsNewSectionName))
                    {
                        if (oSection.Keys != null)
                        {
                            ArrayList oBaseKeysList = new ArrayList(oSection.Keys.Key);

                            foreach (ConfigurationDefinitionSectionsSectionKeysKey oKey in oBaseKeysList)
                            {
                                // KeyExistInConfig reads moConfigFile, whose target section is the
                                // same object that AddKeyInSectionInConfig updates. A key added
                                // earlier in this loop therefore counts as existing, so of two
                                // same-named keys in the old section only the first is carried
                                // over.
                                if (!KeyExistInConfig(tsNewSectionName, oKey.Name))
                                {
                                    AddKeyInSectionInConfig(oSectionsList, tsNewSectionName, oKey);
                                }
                            }
                        }
                        // Only the old section is removed, after the loop; the target section
                        // keeps its place in the array.
                        oSectionToBeDeleted = oSection;
                    }
                    else
                    {
                        // With no section yet under the new name, the old section object keeps its
                        // place and its keys, and only its name changes.
                        oSection.Name = tsNewSectionName;
                    }

                    break;
                }
            }
            if (oSectionToBeDeleted != null)
            {
                oSectionsList.Remove(oSectionToBeDeleted);
                moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));
            }
        }

        /// <summary>
        /// Renames a key within one section. Nothing changes when the new key name is already taken
        /// in that section, or when the section has no Keys element.
        /// </summary>
        private void RenameKeyInConfig(string tsSectionName, string tsOldKeyName, string tsNewKeyName)
        {
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);

            foreach (ConfigurationDefinitionSectionsSection oSection in oSectionsList)
            {
                if (oSection.Name == tsSectionName)
                {
                    if (oSection.Keys == null)
                    {
                        break;
                    }
                    ArrayList oKeysList = new ArrayList(oSection.Keys.Key);

                    foreach (ConfigurationDefinitionSectionsSectionKeysKey oKey in oKeysList)
                    {
                        // The rename happens only when no key already has the new name.
                        // KeyExistInConfig checks the first section with this name, which is this
                        // same section. For example, in [S]{a,b} renaming a to b does nothing,
                        // while renaming a to c gives {c,b} with c still first.
                        if (oKey.Name == tsOldKeyName && !KeyExistInConfig(tsSectionName, tsNewKeyName))
                        {
                            oKey.Name = tsNewKeyName;
                            oSection.Keys.Key = (ConfigurationDefinitionSectionsSectionKeysKey[])oKeysList.ToArray(typeof(ConfigurationDefinitionSectionsSectionKeysKey));
                            moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));
                            break;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Appends a new section built from the detail's section fields and does not check whether
        /// the name is already used; AddModifyConfig calls it only after SectionExistInConfig
        /// returns false. Value-typed fields are copied only when their XmlSerializer Specified
        /// flag is set, and reference fields only when non-null, so left-out values keep the new
        /// object's defaults.
        /// </summary>
        private void AddSectionInConfig(CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail toDetail)
        {
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);

            ConfigurationDefinitionSectionsSection oSection = new ConfigurationDefinitionSectionsSection();

            oSection.Name = toDetail.SectionName;
            if (toDetail.SectionNodeTypeSpecified)
            {
                oSection.NodeType = toDetail.SectionNodeType;
            }
            if (toDetail.SectionDisplayName != null)
            {
                oSection.DisplayName = toDetail.SectionDisplayName;
            }
            if (toDetail.SectionDependOn != null)
            {
                oSection.DependOn = toDetail.SectionDependOn;
            }
            if (toDetail.SectionHelpText != null)
            {
                oSection.HelpText = toDetail.SectionHelpText;
            }

            // The new section goes last and has no Keys element until AddKeyInConfig adds one.
            oSectionsList.Add(oSection);
            moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));
        }

        /// <summary>
        /// Builds a key from the detail and appends it to the first section named
        /// toDetail.SectionName. Nothing happens when that section does not exist. No existing key
        /// of the same name is looked for, so AddModifyConfig checks with KeyExistInConfig before
        /// calling this.
        /// </summary>
        private void AddKeyInConfig(CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail toDetail)
        {
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);


            foreach (ConfigurationDefinitionSectionsSection oSection in oSectionsList)
            {
                if (oSection.Name == toDetail.SectionName)
                {
                    ArrayList oKeysList = null;

                    if (oSection.Keys != null)
                    {
                        oKeysList = new ArrayList(oSection.Keys.Key);
                    }
                    else
                    {
                        oKeysList = new ArrayList();
                    }

                    ConfigurationDefinitionSectionsSectionKeysKey oKey = new ConfigurationDefinitionSectionsSectionKeysKey();

                    oKey.Name = toDetail.KeyName;
                    // Keys follow the same rule as sections: Specified flags control value-typed
                    // fields and null checks control the rest. DataType, Size, MinValue and
                    // MaxValue are stored as text through ToString.
                    if (toDetail.KeyDataTypeSpecified)
                    {
                        oKey.DataType = toDetail.KeyDataType.ToString();
                    }
                    if (toDetail.KeyDisplayName != null)
                    {
                        oKey.DisplayName = toDetail.KeyDisplayName;
                    }
                    if (toDetail.KeyDefaultValue != null)
                    {
                        oKey.Value = toDetail.KeyDefaultValue;
                    }
                    if (toDetail.KeyMaximumSizeSpecified)
                    {
                        oKey.Size = toDetail.KeyMaximumSize.ToString();
                    }
                    if (toDetail.KeyIsRequiredSpecified)
                    {
                        oKey.IsRequired = toDetail.KeyIsRequired;
                    }
                    if (toDetail.KeyRegularExpression != null)
                    {
                        oKey.RegularExpression = toDetail.KeyRegularExpression;
                    }
                    if (toDetail.KeyLowerRangeSpecified)
                    {
                        oKey.MinValue = toDetail.KeyLowerRange.ToString();
                    }
                    if (toDetail.KeyUpperRangeSpecified)
                    {
                        oKey.MaxValue = toDetail.KeyUpperRange.ToString();
                    }
                    if (toDetail.SelectionValues != null)
                    {
                        oKey.SelectionValues = toDetail.SelectionValues;
                    }
                    if (toDetail.KeyIsSystemSpecified)
                    {
                        oKey.IsSystem = toDetail.KeyIsSystem;
                    }
                    if (toDetail.KeyEncryptedSpecified)
                    {
                        oKey.Encrypted = toDetail.KeyEncrypted;
                    }
                    if (toDetail.KeyRegularExpressionErrorMessage != null)
                    {
                        oKey.RegularExpressionErrorMessage = toDetail.KeyRegularExpressionErrorMessage;
                    }
                    if (toDetail.KeyHelpText != null)
                    {
                        oKey.HelpText = toDetail.KeyHelpText;
                    }

                    // The new key goes at the end of the section's key list.
                    oKeysList.Add(oKey);

                    if (oSection.Keys != null)
                    {
                        oSection.Keys.Key = (ConfigurationDefinitionSectionsSectionKeysKey[])oKeysList.ToArray(typeof(ConfigurationDefinitionSectionsSectionKeysKey));
                    }
                    else
                    {
                        oSection.Keys = new ConfigurationDefinitionSectionsSectionKeys();
                        oSection.Keys.Key = (ConfigurationDefinitionSectionsSectionKeysKey[])oKeysList.ToArray(typeof(ConfigurationDefinitionSectionsSectionKeysKey));
                    }
                    
                    moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));
                    break;
                }
            }
        }

        /// <summary>
        /// Overwrites the section-level attributes of the first section with the detail's name,
        /// using the same Specified and null rules. Attributes the detail leaves out keep their
        /// current values, and keys are not touched.
        /// </summary>
        private void ModifySectionInConfig(CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail toDetail)
        {
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);
            foreach (ConfigurationDefinitionSectionsSection oSection in oSectionsList)
            {
                if (oSection.Name == toDetail.SectionName)
                {
                    if (toDetail.SectionNodeTypeSpecified)
                    {
                        oSection.NodeType = toDetail.SectionNodeType;
                    }
                    if (toDetail.SectionDisplayName != null)
                    {
                        oSection.DisplayName = toDetail.SectionDisplayName;
                    }
                    if (toDetail.SectionDependOn != null)
                    {
                        oSection.DependOn = toDetail.SectionDependOn;
                    }
                    if (toDetail.SectionHelpText != null)
                    {
                        oSection.HelpText = toDetail.SectionHelpText;
                    }
                    
                    moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));
                    break;
                }
            }
        }

        /// <summary>
        /// Updates one existing key in place under the same rules as AddKeyInConfig, so attributes
        /// the detail leaves out stay as they were. AddModifyConfig calls it only after
        /// KeyExistInConfig has found the key.
        /// </summary>
        private void ModifyKeyInConfig(CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail toDetail)
        {
            ArrayList oSectionsList = new ArrayList(moConfigFile.Sections.Section);

            foreach (ConfigurationDefinitionSectionsSection oSection in oSectionsList)
            {
                if (oSection.Name == toDetail.SectionName)
                {  
                    ArrayList oKeysList = new ArrayList(oSection.Keys.Key);

                    foreach (ConfigurationDefinitionSectionsSectionKeysKey oKey in oKeysList)
                    {
                        if (oKey.Name == toDetail.KeyName)
                        {
                            if (toDetail.KeyDataTypeSpecified)
                            {
                                oKey.DataType = toDetail.KeyDataType.ToString();
                            }
                            if (toDetail.KeyDisplayName != null)
                            {
                                oKey.DisplayName = toDetail.KeyDisplayName;
                            }
                            if (toDetail.KeyDefaultValue != null)
                            {
                                oKey.Value = toDetail.KeyDefaultValue;
                            }
                            if (toDetail.KeyMaximumSizeSpecified)
                            {
                                oKey.Size = toDetail.KeyMaximumSize.ToString();
                            }
                            if (toDetail.KeyIsRequiredSpecified)
                            {
                                oKey.IsRequired = toDetail.KeyIsRequired;
                            }
                            if (toDetail.KeyRegularExpression != null)
                            {
                                oKey.RegularExpression = toDetail.KeyRegularExpression;
                            }
                            if (toDetail.KeyLowerRangeSpecified)
                            {
                                oKey.MinValue = toDetail.KeyLowerRange.ToString();
                            }
                            if (toDetail.KeyUpperRangeSpecified)
                            {
                                oKey.MaxValue = toDetail.KeyUpperRange.ToString();
                            }
                            if (toDetail.SelectionValues != null)
                            {
                                oKey.SelectionValues = toDetail.SelectionValues;
                            }
                            if (toDetail.KeyIsSystemSpecified)
                            {
                                oKey.IsSystem = toDetail.KeyIsSystem;
                            }
                            if (toDetail.KeyEncryptedSpecified)
                            {
                                oKey.Encrypted = toDetail.KeyEncrypted;
                            }
                            if (toDetail.KeyRegularExpressionErrorMessage != null)
                            {
                                oKey.RegularExpressionErrorMessage = toDetail.KeyRegularExpressionErrorMessage;
                            }
                            if (toDetail.KeyHelpText != null)
                            {
                                oKey.HelpText = toDetail.KeyHelpText;
                            }

                            oSection.Keys.Key = (ConfigurationDefinitionSectionsSectionKeysKey[])oKeysList.ToArray(typeof(ConfigurationDefinitionSectionsSectionKeysKey));
                            moConfigFile.Sections.Section = (ConfigurationDefinitionSectionsSection[])oSectionsList.ToArray(typeof(ConfigurationDefinitionSectionsSection));

                            break;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Adds or updates the XML model for one detail. An existing section gets its key added or
        /// updated when a key name is given, then has its own attributes refreshed. A missing
        /// section is created before its key is added, because AddKeyInConfig needs the section to
        /// be present. A detail with an empty key name only affects the section.
        /// </summary>
        private void AddModifyConfig(CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail toDetail)
        {
            if (SectionExistInConfig(toDetail.SectionName))
            {
                if (toDetail.KeyName != null && toDetail.KeyName != string.Empty)
                {
                    if (KeyExistInConfig(toDetail.SectionName, toDetail.KeyName))
                    {
                        ModifyKeyInConfig(toDetail);
                    }
                    else
                    {
                        AddKeyInConfig(toDetail);
                    }
                }
                ModifySectionInConfig(toDetail);
            }
            else
            {
                AddSectionInConfig(toDetail);
                if (toDetail.KeyName != null && toDetail.KeyName != string.Empty)
                {
                    AddKeyInConfig(toDetail);
                }
            }
        }

        /// <summary>
        /// Brings one settings file up to msAssemblyVersion; tsType chooses the file, and
        /// UpgradeNow passes either "node.ini" or "node.ini.config". tsFromVer receives the base
        /// version of the first profile applied and tsToVer the target of the last. Both stay
        /// unchanged when nothing applies, and UpgradeNow passes them in as null and reads them
        /// back to build its message.
        /// </summary>
        private void UpgradeINIConfig(CConfigurationUpgradeInfo toConfigUpgradeInfo, string tsType, ref string tsFromVer, ref string tsToVer)
        {
            string lsAssemblyName;
            if (tsType == "node.ini")
            {
                lsAssemblyName = moINIFile.GetKeyValue("VersionInfo", "AssemblyName", toConfigUpgradeInfo.AssemblyName);
            }
            else
            {
                // A config without an AssemblyName is stamped with the upgrade file's name, so the
                // check below passes for it. The stamp reaches disk only if a profile is applied
                // later.
                if (moConfigFile.AssemblyName == null || moConfigFile.AssemblyName == string.Empty)
                {
                    moConfigFile.AssemblyName = toConfigUpgradeInfo.AssemblyName;
                }

                lsAssemblyName = moConfigFile.AssemblyName;
            }
            
            // Settings recorded for a different assembly stop the upgrade with an exception that
            // gives the name found, the file, the expected name and the upgrade file path.
            // UpgradeNow runs the config pass first, so a mismatch there also prevents the INI
            // pass.
            if (lsAssemblyName != toConfigUpgradeInfo.AssemblyName)
            {
                string lsFilePath = msConfigFilePath;
                if (tsType == "node.ini")
                {
                    lsFilePath = Path.Combine(msNodePath, "NODE.INI");
                }
                throw new CIFLException(eALVIVIAMessageCode.InvalidAssemblyInConfigFiles, lsAssemblyName, lsFilePath, toConfigUpgradeInfo.AssemblyName, msConfigUpgradeInfoPath);
            }

            string lsCurrentFileVersion;
            if (tsType == "node.ini")
            {
                lsCurrentFileVersion = moINIFile.GetKeyValue("VersionInfo", "AssemblyVersion", toConfigUpgradeInfo.FirstAssemblyVersion);
            }
            else
            {
                // For the config, an empty recorded version is taken to be the upgrade file's
                // FirstAssemblyVersion.
                if (moConfigFile.AssemblyVersion == null || moConfigFile.AssemblyVersion == string.Empty)
                {
                    moConfigFile.AssemblyVersion = toConfigUpgradeInfo.FirstAssemblyVersion;
                }

                lsCurrentFileVersion = moConfigFile.AssemblyVersion;
            }

            // compare the version
            if (CompareVersion(lsCurrentFileVersion, msAssemblyVersion) < 0)
            {
                // Reached only when the file's version is below the running assembly's; otherwise
                // nothing changes and the ref versions stay null.
                CConfigurationUpgradeInfoUpgradeProfile[] oUpgradeProfileArray = toConfigUpgradeInfo.UpgradeProfile;
                if (oUpgradeProfileArray.Length > 0)
                {
                    // Collects "Section:Key" entries for keys added to NODE.INI that are required
                    // but have no default value; they are reported once the chain is finished.
                    ArrayList oRequiredKeysArray = new ArrayList();
                    bool lbStart;
                    // Each pass of the do loop applies at most one profile: the first whose
                    // BaseVersion equals the current version and whose TargetVersion is not above
                    // the assembly version. The current version then advances and the scan starts
                    // again. For example, with the file at 1.0, the assembly at 1.2 and profiles
                    // 1.0→1.1, 1.1→1.2 and 1.2→1.3, the first two apply. The third is rejected
                    // because 1.3 is above 1.2, and the result is 1.0 to 1.2.
                    do
                    {
                        lbStart = false;
                        foreach (CConfigurationUpgradeInfoUpgradeProfile oConfigUpgradeInfoUpgradeProfile in oUpgradeProfileArray)
                        {

                            // BaseVersion is compared as a string, so a profile must spell the
                            // version exactly as the file records it; "1.0" does not match
                            // "1.0.0".
                            if (oConfigUpgradeInfoUpgradeProfile.BaseVersion == lsCurrentFileVersion &&
                                CompareVersion(oConfigUpgradeInfoUpgradeProfile.TargetVersion, msAssemblyVersion) <= 0)
                            {
                                // Only the first applied profile sets tsFromVer, since it arrives
                                // null; every applied profile moves tsToVer forward.
                                if (tsFromVer == null)
                                {
                                    tsFromVer = oConfigUpgradeInfoUpgradeProfile.BaseVersion;
                                }
                                tsToVer = oConfigUpgradeInfoUpgradeProfile.TargetVersion;
                                lbStart = true;

                                // Details run in document order, so a detail can act on a section
                                // or key that an earlier detail of the same profile created or
                                // renamed.
                                foreach (CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail oDetail in oConfigUpgradeInfoUpgradeProfile.UpgradeDetail)
                                {
                                    switch (oDetail.Action)
                                    {
                                        case eConfigurationAction.Delete:
                                            // With a key name, one key is removed; without one,
                                            // the whole section is removed.
                                            if (oDetail.KeyName != null && oDetail.KeyName != string.Empty)
                                            {
                                                if (tsType == "node.ini.config")
                                                {
                                                    DeleteKeyInConfig(oDetail.SectionName, oDetail.KeyName);
                                                }
                                                else
                                                {
                                                    moINIFile.RemoveKey(oDetail.SectionName, oDetail.KeyName);
                                                }
                                            }
                                            else
                                            {
                                                if (tsType == "node.ini.config")
                                                {
                                                    DeleteSectionInConfig(oDetail.SectionName);
                                                }
                                                else
                                                {
                                                    moINIFile.RemoveSection(oDetail.SectionName);
                                                }
                                            }

                                            break;

                                        case eConfigurationAction.Rename:
                                            // A key rename needs both the new and the original key
                                            // names. The key is looked up under
                                            // OriginalSectionName when one is given, because the
                                            // section rename below has not happened yet. The key
                                            // rename has to come first for that lookup to find the
                                            // section.
                                            if (oDetail.KeyName != null &&
                                                oDetail.KeyName != string.Empty &&
                                                oDetail.OriginalKeyName != null &&
                                                oDetail.OriginalKeyName != string.Empty)
                                            {
                                                string lsSectionName = oDetail.SectionName;
                                                if (oDetail.OriginalSectionName != null &&
                                                     oDetail.OriginalSectionName != string.Empty)
                                                {
                                                    lsSectionName = oDetail.OriginalSectionName;
                                                }

                                                if (tsType == "node.ini.config")
                                                {
                                                    RenameKeyInConfig(lsSectionName, oDetail.OriginalKeyName, oDetail.KeyName);
                                                }
                                                else
                                                {
                                                    moINIFile.RenameKey(lsSectionName, oDetail.OriginalKeyName, oDetail.KeyName);
                                                }
                                            }

                                            // The same detail can also rename a section: with
                                            // OriginalSectionName set, that section is renamed to
                                            // SectionName after any key rename. For example,
                                            // OriginalSectionName Old, SectionName New,
                                            // OriginalKeyName k and KeyName k2 rename Old/k to
                                            // Old/k2, then Old to New.
                                            if (oDetail.OriginalSectionName != null &&
                                                oDetail.OriginalSectionName != string.Empty)
                                            {
                                                if (tsType == "node.ini.config")
                                                {
                                                    RenameSectionInConfig(oDetail.OriginalSectionName, oDetail.SectionName);
                                                }
                                                else
                                                {
                                                    moINIFile.RenameSection(oDetail.OriginalSectionName, oDetail.SectionName);
                                                }
                                            }

                                            break;

                                        case eConfigurationAction.AddModify:
                                            // The config gets the full add-or-modify. NODE.INI
                                            // only gains missing keys with their default values,
                                            // and keys it already has are left as they are.
                                            if (tsType == "node.ini.config")
                                            {
                                                AddModifyConfig(oDetail);
                                            }
                                            else
                                            {
                                                // A key is added only when it has a name and is not
                                                // yet in the file. In addition, its section must
                                                // already exist, or the detail must name no node
                                                // type, or the named node type must equal this
                                                // node's type. So a section meant for Output nodes
                                                // is not created in an Input node's NODE.INI.
                                                if (oDetail.KeyName != null && oDetail.KeyName != string.Empty &&
                                                (moINIFile.HasSection(oDetail.SectionName) || !oDetail.SectionNodeTypeSpecified || oDetail.SectionNodeType == meNodeType) &&
                                                !moINIFile.HasKey(oDetail.SectionName, oDetail.KeyName))
                                                {
                                                    if (oDetail.KeyIsRequiredSpecified && oDetail.KeyIsRequired &&
                                                        oDetail.KeyDefaultValue == null)
                                                    {
                                                        // For example, section Conn with key Host gives the
                                                        // entry "Conn:Host". SetKey is still called below,
                                                        // with the null default.
                                                        oRequiredKeysArray.Add(string.Format("{0}:{1}", oDetail.SectionName, oDetail.KeyName));
                                                    }
                                                    moINIFile.SetKey(oDetail.SectionName, oDetail.KeyName, oDetail.KeyDefaultValue);
                                                }
                                            }
                                            break;

                                        default:
                                            break;
                                    }

                                }
                                // The version is recorded in the file's model after each profile,
                                // so the next scan looks for a profile whose base is this target.
                                lsCurrentFileVersion = oConfigUpgradeInfoUpgradeProfile.TargetVersion;

                                if (tsType == "node.ini.config")
                                {
                                    moConfigFile.AssemblyVersion = lsCurrentFileVersion;
                                }
                                else
                                {
                                    moINIFile.SetKey("VersionInfo", "AssemblyVersion", lsCurrentFileVersion);
                                }
                                // Stops the foreach so the do loop restarts the search from the
                                // first profile with the new current version.
                                break;
                            }
                        }
                    } while (lbStart);
                    
                    // tsFromVer is non-null only when at least one profile ran, because UpgradeNow
                    // passes it in as null; only then is anything written or reported.
                    if (tsFromVer != null)
                    {
                        if (tsType == "node.ini.config")
                        {
                            //Write the config file
                            XmlSerializer oXmlSerializer = new XmlSerializer(typeof(ConfigurationDefinition));
                            // FileMode.Create truncates the file and rewrites the whole config
                            // from the in-memory model, including any stamped AssemblyName and the
                            // new AssemblyVersion.
                            using (FileStream oConfigFileStream = new FileStream(msConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                            {
                                oXmlSerializer.Serialize(oConfigFileStream, moConfigFile);
                            }
                        }
                        else
                        {
                            // Required keys without defaults end the INI pass with a
                            // NewMandatoryKeys exception, thrown after all profiles have been
                            // applied to the accessor.
                            if (oRequiredKeysArray.Count >= 1)
                            {
                                // The entries are joined with trailing commas, and ToString(0,
                                // Length - 1) below drops the last one: "Conn:Host,Conn:Port,"
                                // becomes "Conn:Host,Conn:Port".
                                StringBuilder requiredKeysBuilder = new StringBuilder();
                                foreach (string key in oRequiredKeysArray)
                                {
                                    requiredKeysBuilder.Append(key + ",");
                                }
                                throw new CIFLException(eALVIVIAMessageCode.NewMandatoryKeys,
                                    Path.Combine(msNodePath, "NODE.INI"),
                                    requiredKeysBuilder.ToString(0,
                                        requiredKeysBuilder.Length - 1)
                                    );
                            }
                        }
                    }
                }
            }
        } 
        #endregion

        #region Public Member Functions
        /// <summary>
        /// Runs the upgrades and returns a one-line summary. It returns null when the .upg file is
        /// missing or when neither file needed an upgrade. Exceptions from UpgradeINIConfig, such
        /// as an assembly mismatch or new mandatory INI keys, reach the caller.
        /// </summary>
        public string UpgradeNow()
        {
            string lsMessage = null;

            // read the upgrade config file from the App Directory
            if (File.Exists(msConfigUpgradeInfoPath))
            {
                // de-serialize the upgrade file
                CConfigurationUpgradeInfo oConfigUpgradeInfo = null;
                // A malformed upgrade file makes Deserialize throw before either settings file is
                // changed.
                System.Xml.Serialization.XmlSerializer oXmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(CConfigurationUpgradeInfo));
                using (FileStream oUpgradeFileStream = new FileStream(msConfigUpgradeInfoPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    oConfigUpgradeInfo = (CConfigurationUpgradeInfo)oXmlSerializer.Deserialize(oUpgradeFileStream);
                }

                //Upgrade INI
                string lsINIFromVer = null;
                string lsINIToVer = null;

                string lsConfigFromVer = null;
                string lsConfigToVer = null;

                // The config pass runs before the INI pass, and each pass has its own pair of ref
                // versions.
                if (moConfigFile != null)
                {
                    UpgradeINIConfig(oConfigUpgradeInfo, "node.ini.config", ref lsConfigFromVer, ref lsConfigToVer);
                }
                if (moINIFile != null)
                {
                    UpgradeINIConfig(oConfigUpgradeInfo, "node.ini", ref lsINIFromVer, ref lsINIToVer);
                }

                // UpgradeINIConfig always sets each from/to pair together, so each pair is either
                // both null or both set, and these four branches cover every outcome. For example,
                // INI 1.0 to 1.2 with config 1.1 to 1.2 differs and falls to the last branch,
                // which reports the two files separately.
                if (lsINIFromVer == null &&
                    lsINIToVer == null &&
                    lsConfigFromVer == null &&
                    lsConfigToVer == null)
                {
                    return null;
                }
                else if (lsINIFromVer == null &&
                    lsINIToVer == null &&
                    lsConfigFromVer != null &&
                    lsConfigToVer != null)
                {
                    return string.Format("Node.ini.config for {0} dll has been upgraded from {1} to {2}",
                               msAssemblyName, lsConfigFromVer, lsConfigToVer);
                }
                else if (lsINIFromVer != null &&
                    lsINIToVer != null &&
                    lsConfigFromVer == null &&
                    lsConfigToVer == null)
                {
                    return string.Format("Node.ini for {0} dll has been upgraded from {1} to {2}",
                               msAssemblyName, lsINIFromVer, lsINIToVer);
                }
                else if (lsINIFromVer != null &&
                    lsINIToVer != null &&
                    lsConfigFromVer != null &&
                    lsConfigToVer != null)
                {
                    // Matching ranges for both files are reported in a single sentence.
                    if (lsINIFromVer == lsConfigFromVer && lsINIToVer == lsConfigToVer)
                    {
                        return string.Format("Node.ini and node.ini.config files for {0} dll has been upgraded from {1} to {2}",
                               msAssemblyName, lsINIFromVer, lsINIToVer);
                    }
                    else
                    {
                        return string.Format("Node.ini for {0} dll has been upgraded from {1} to {2}. Node.ini.config for {3} dll has been upgraded from {4} to {5}",
                           msAssemblyName, lsINIFromVer, lsINIToVer, msAssemblyName, lsConfigFromVer, lsConfigToVer);
                    }
                }
            }

            // Reached only when the upgrade file does not exist, and returns null.
            return lsMessage;
        }
        #endregion
    }
}
