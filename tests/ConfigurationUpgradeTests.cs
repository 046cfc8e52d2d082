using System;
using System.IO;
using System.Reflection;
using BELNEREN.ALVIVIA;
using Xunit;

namespace BELNEREN.Tests
{
	/// <summary>BELNEREN.upg beside BELNEREN.dll is read by every interface that starts, so these tests run alone.</summary>
	[CollectionDefinition("upg", DisableParallelization = true)]
	public class UpgradeCollection {}

	/// <summary>
	/// Each test gets its own temp root for its nodes. The constructor rewrites the shared .upg
	/// file, and Dispose deletes it.
	/// </summary>
	[Collection("upg")]
	public class ConfigurationUpgradeTests : IDisposable
	{
		// CConfigurationUpgrade reads <calling assembly>.upg beside the calling assembly: this one.
		private static readonly AssemblyName moCaller = typeof(ConfigurationUpgradeTests).Assembly.GetName();
		private static readonly string msUpgPath = Path.Combine(
			Path.GetDirectoryName(typeof(ConfigurationUpgradeTests).Assembly.Location), moCaller.Name + ".upg");
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh GUID folder and
		/// node names like ABC never collide.
		/// </summary>
		private readonly string msRoot = Path.Combine(Path.GetTempPath(), "upg" + Guid.NewGuid().ToString("N"));

		public ConfigurationUpgradeTests()
		{
			File.WriteAllText(msUpgPath,
				"<CConfigurationUpgradeInfo AssemblyName='" + moCaller.Name + "' FirstAssemblyVersion='0.9.0.0'>" +
				"<UpgradeProfile BaseVersion='0.9.0.0' TargetVersion='" + moCaller.Version + "'>" +
				"<UpgradeDetail Action='Rename' SectionName='Format' OriginalKeyName='Host' KeyName='HostName'/>" +
				"<UpgradeDetail Action='Delete' SectionName='Format' KeyName='Obsolete'/>" +
				"<UpgradeDetail Action='Delete' SectionName='Legacy'/>" +
				"<UpgradeDetail Action='Rename' SectionName='Output' OriginalSectionName='Out'/>" +
				"<UpgradeDetail Action='AddModify' SectionName='Format' KeyName='Port'><KeyDefaultValue>5000</KeyDefaultValue></UpgradeDetail>" +
				"</UpgradeProfile></CConfigurationUpgradeInfo>");
		}

		/// <summary>
		/// msRoot exists only once Node has run.
		/// </summary>
		public void Dispose()
		{
			File.Delete(msUpgPath);
			if (Directory.Exists(msRoot)) Directory.Delete(msRoot, true);
		}

		/// <summary>
		/// The ini file name is a parameter so both NODE.INI and node.ini spellings are exercised.
		/// The config is always node.ini.config.
		/// </summary>
		private string Node(string tsName, string tsIniName, string tsIni, string tsConfig)
		{
			string lsNode = Directory.CreateDirectory(Path.Combine(msRoot, tsName)).FullName;
			File.WriteAllText(Path.Combine(lsNode, tsIniName), tsIni);
			File.WriteAllText(Path.Combine(lsNode, "node.ini.config"), tsConfig);
			return lsNode;
		}

		[Fact]
		public void UpgradeNowAppliesTheProfileOnce()
		{
			// The node holds everything the profile touches: Host to rename, Obsolete and Legacy
			// to delete, Out to rename. Port is absent, so AddModify has to add it.
			string lsNode = Node("ABC", "NODE.INI",
				"[VersionInfo]\r\nAssemblyName=" + moCaller.Name + "\r\nAssemblyVersion=0.9.0.0\r\n" +
				"[Format]\r\nHost=abc\r\nObsolete=1\r\n[Legacy]\r\nA=1\r\n[Out]\r\nDir=x\r\n",
				"<ConfigurationDefinition AssemblyName='" + moCaller.Name + "' AssemblyVersion='0.9.0.0'><Sections>" +
				"<Section Name='Format'><Keys><Key Name='Host' Value='abc'/><Key Name='Obsolete'/></Keys></Section>" +
				"<Section Name='Legacy'><Keys><Key Name='A'/></Keys></Section>" +
				"<Section Name='Out'><Keys><Key Name='Dir'/></Keys></Section></Sections></ConfigurationDefinition>");

			// The exact message is matched, including both versions.
			Assert.Equal(string.Format("Node.ini and node.ini.config files for {0} dll has been upgraded from 0.9.0.0 to {1}",
				moCaller.Name, moCaller.Version), new CConfigurationUpgrade(lsNode).UpgradeNow());

			CINIAccessor loIni = new CINIAccessor(Path.Combine(lsNode, "NODE.INI"));
			Assert.Equal("abc", loIni.GetKeyValue("Format", "HostName", null));
			Assert.Equal("5000", loIni.GetKeyValue("Format", "Port", null));
			Assert.Equal("x", loIni.GetKeyValue("Output", "Dir", null));
			Assert.False(loIni.HasKey("Format", "Obsolete") || loIni.HasSection("Legacy") || loIni.HasSection("Out"));
			// Rewriting AssemblyVersion to the target is what makes a second run find nothing to
			// do.
			Assert.Equal(moCaller.Version.ToString(), loIni.GetKeyValue("VersionInfo", "AssemblyVersion", null));
			string lsConfig = File.ReadAllText(Path.Combine(lsNode, "node.ini.config"));
			// The config is written back with double quotes, so the parts are looked for in that
			// form.
			foreach (string lsPart in new[] { "AssemblyVersion=\"" + moCaller.Version + "\"", "<Key Name=\"HostName\" Value=\"abc\"", "<Key Name=\"Port\" Value=\"5000\"", "<Section Name=\"Output\"" })
				Assert.Contains(lsPart, lsConfig);
			Assert.DoesNotContain("Obsolete", lsConfig);
			Assert.DoesNotContain("Legacy", lsConfig);

			// The node is now at the version: a second run leaves both files alone.
			string lsIni = File.ReadAllText(Path.Combine(lsNode, "NODE.INI"));
			// Nothing to upgrade gives null, not a message.
			Assert.Null(new CConfigurationUpgrade(lsNode).UpgradeNow());
			Assert.Equal(lsIni, File.ReadAllText(Path.Combine(lsNode, "NODE.INI")));
			Assert.Equal(lsConfig, File.ReadAllText(Path.Combine(lsNode, "node.ini.config")));
		}

		[Fact]
		public void AKeyRenameInADefinitionSectionWithoutKeysStillSavesTheUpgrade()
		{
			// The Format section has no Keys element and the ini has no Format section, yet Port
			// must still be added and the version saved.
			string lsNode = Node("ABC", "NODE.INI", "[VersionInfo]\r\nAssemblyName=" + moCaller.Name + "\r\nAssemblyVersion=0.9.0.0\r\n",
				"<ConfigurationDefinition AssemblyName='" + moCaller.Name + "' AssemblyVersion='0.9.0.0'><Sections><Section Name='Format'/></Sections></ConfigurationDefinition>");

			Assert.NotNull(new CConfigurationUpgrade(lsNode).UpgradeNow());
			string lsConfig = File.ReadAllText(Path.Combine(lsNode, "node.ini.config"));
			Assert.Contains("AssemblyVersion=\"" + moCaller.Version + "\"", lsConfig);
			Assert.Contains("<Key Name=\"Port\" Value=\"5000\"", lsConfig);
		}

		/// <summary>A library user's interface: it upgrades its node when it starts.</summary>
		private class CUpgradedInterface : CISInterface
		{
			public CUpgradedInterface(string tsNodePath) : base(tsNodePath) {}
			/// <summary>
			/// The assertions expect msConfiguration to hold the upgrade message, or null when
			/// nothing was upgraded.
			/// </summary>
			public string Upgrade { get { return msConfiguration; } }
		}

		[Fact]
		public void AnInterfaceUpgradesItsNodeToTheLibrarysVersionOnce()
		{
			// CISInterface calls the upgrade, so BELNEREN.upg beside BELNEREN.dll is read; a node without [VersionInfo] is at the library's version.
			AssemblyName loLibrary = typeof(CISInterface).Assembly.GetName();
			// The test profile is reused with the library's name and version. The quotes in the
			// Replace keep it to whole attribute values. BaseVersion stays 0.9.0.0.
			string lsUpgPath = Path.Combine(Path.GetDirectoryName(typeof(CISInterface).Assembly.Location), loLibrary.Name + ".upg");
			File.WriteAllText(lsUpgPath, File.ReadAllText(msUpgPath).Replace(moCaller.Name, loLibrary.Name).Replace("'" + moCaller.Version + "'", "'" + loLibrary.Version + "'")
				.Replace("FirstAssemblyVersion='0.9.0.0'", "FirstAssemblyVersion='" + loLibrary.Version + "'"));
			// The file sits beside the library DLL, where any interface that starts would read it,
			// so it is always removed.
			try
			{
				// AssemblyName must be the library's name, or the upgrade refuses the node (see
				// the last test).
				string lsNode = Node("IFU01", "node.ini", "[VersionInfo]\r\nAssemblyName=BELNEREN\r\nAssemblyVersion=0.9.0.0\r\n[Format]\r\nHost=abc\r\n",
					"<ConfigurationDefinition AssemblyName='BELNEREN' AssemblyVersion='0.9.0.0'><Sections><Section Name='Format'><Keys><Key Name='Host' Value='abc'/></Keys></Section></Sections></ConfigurationDefinition>");
				Assert.Equal("Node.ini and node.ini.config files for BELNEREN dll has been upgraded from 0.9.0.0 to " + loLibrary.Version, new CUpgradedInterface(lsNode).Upgrade);
				Assert.Equal("abc", new CINIAccessor(Path.Combine(lsNode, "node.ini")).GetKeyValue("Format", "HostName", null));
				Assert.Contains("<Key Name=\"HostName\" Value=\"abc\"", File.ReadAllText(Path.Combine(lsNode, "node.ini.config")));
				Assert.Null(new CUpgradedInterface(lsNode).Upgrade);
			}
			finally
			{
				File.Delete(lsUpgPath);
			}
		}

		[Fact]
		public void PatchInterfaceRenamesFormatKeysOnce()
		{
			// The misspelled keys are what the patch renames. There is no [VersionInfo] here.
			string lsNode = Node("ABC", "node.ini",
				"[Format]\r\nINPUTDataProcessorName=CHL7Processor\r\nInputDataENcodingCharactres=|^~\\&\r\n",
				"<ConfigurationDefinition><Sections><Section Name='Format'><Keys>" +
				"<Key Name='INPUTDataProcessorName'/><Key Name='InputDataENcodingCharactres'/></Keys></Section></Sections></ConfigurationDefinition>");

			new CPatchInterface(lsNode);

			CINIAccessor loIni = new CINIAccessor(Path.Combine(lsNode, "node.ini"));
			// The renamed keys keep their places, in order.
			Assert.Equal(new[] { "InputDataProcessorName", "InputDataEncodingCharacters" }, loIni.GetKeys("Format"));
			Assert.Equal("|^~\\&", loIni.GetKeyValue("Format", "InputDataEncodingCharacters", null));
			string lsConfig = File.ReadAllText(Path.Combine(lsNode, "node.ini.config"));
			Assert.Contains("<Key Name=\"InputDataProcessorName\" />", lsConfig);
			Assert.Contains("<Key Name=\"InputDataEncodingCharacters\" />", lsConfig);
			Assert.Contains("ALVIVIA Patch #1", File.ReadAllText(Path.Combine(lsNode, "InterfacePatches.xml")));

			// Recorded as applied: a misspelling that comes back later is not patched again.
			File.WriteAllText(Path.Combine(lsNode, "node.ini"), "[Format]\r\nINPUTDataProcessorName=CHL7Processor\r\n");
			new CPatchInterface(lsNode);
			Assert.Equal(new[] { "INPUTDataProcessorName" }, new CINIAccessor(Path.Combine(lsNode, "node.ini")).GetKeys("Format"));
		}

		[Fact]
		public void UpgradeRefusesAMissingNodeAndAnotherAssemblysFiles()
		{
			// A missing node folder is refused in the constructor, before UpgradeNow.
			CIFLException loError = Assert.Throws<CIFLException>(() => new CConfigurationUpgrade(Path.Combine(msRoot, "None")));
			Assert.Equal("NodePathNotFound", loError.ErrorCode);

			// AssemblyName differs from the one in the .upg, so UpgradeNow refuses it.
			string lsNode = Node("ABC", "NODE.INI", "[VersionInfo]\r\nAssemblyName=Other\r\n", "<ConfigurationDefinition AssemblyName='Other'/>");
			loError = Assert.Throws<CIFLException>(() => new CConfigurationUpgrade(lsNode).UpgradeNow());
			Assert.Equal("InvalidAssemblyInConfigFiles", loError.ErrorCode);
		}
	}
}
