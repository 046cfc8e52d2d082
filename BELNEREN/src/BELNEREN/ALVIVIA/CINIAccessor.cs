using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BELNEREN.ALVIVIA
{
	/// <summary>
	/// CINIAccessor reads and writes an INI file as Windows does: section and key names match
	/// ignoring case, names and values are trimmed, a value runs from the first '=' to the end of
	/// the line, and lines starting with ';' are comments that stay when the file is rewritten.
	/// A missing file, section or key reads as null. Every change is written to the file at once;
	/// no file is held open between calls.
	/// </summary>
	public class CINIAccessor
	{
		#region Member declarations

		private eINIAccessMode		meMode;
		private string				msFilePath;
		private List<string>		moLines;
		private string				msStamp;
		/// <summary>
		/// Defaults are keyed "section\nkey" by DefaultsKey and match ignoring case, like the names
		/// in the file.
		/// </summary>
		private Dictionary<string, string>	moDefaults = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		#endregion

		#region Constructors

		/// <summary>
		/// Opens tsFilePath; reads come from a snapshot of the file that is read again when the file
		/// changes, writes go to the file at once. The file need not exist.
		/// </summary>
		public CINIAccessor(string tsFilePath) : this(eINIAccessMode.CachedGetOnly, tsFilePath)
		{
		}

		/// <summary>
		/// Opens tsFilePath in the access mode teMode. Immediate reads the file on every call; the
		/// other modes read a snapshot. The file need not exist.
		/// </summary>
		public CINIAccessor(eINIAccessMode teMode, string tsFilePath)
		{
			meMode = teMode;
			msFilePath = tsFilePath;
		}

		#endregion

		#region Properties

		/// <summary>
		/// FilePath is the path of the INI file as given.
		/// </summary>
		public string FilePath
		{
			get { return msFilePath; }
		}

		/// <summary>
		/// Sections holds the names of all sections, in file order and spelled as in the file.
		/// </summary>
		public string[] Sections
		{
			get
			{
				List<string> loSections = new List<string>();
				foreach (string lsLine in ReadLines(false))
				{
					string lsSection = GetSectionName(lsLine);
					if (lsSection != null)
						loSections.Add(lsSection);
				}
				return loSections.ToArray();
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns the value of the key, "" for a key without a value, or null when the file, the
		/// section or the key is missing (or the default given to an earlier call of the
		/// three-argument form).
		/// </summary>
		public string GetKeyValue(string tsSectionName, string tsKeyName)
		{
			string lsValue = ReadValue(tsSectionName, tsKeyName);
			if (lsValue == null)
				moDefaults.TryGetValue(DefaultsKey(tsSectionName, tsKeyName), out lsValue);
			return lsValue;
		}

		/// <summary>
		/// Returns the value of the key, or tsDefaultValue when the key is missing. This accessor
		/// then answers the key with tsDefaultValue until the file holds it; the file is not changed.
		/// </summary>
		public string GetKeyValue(string tsSectionName, string tsKeyName, string tsDefaultValue)
		{
			string lsValue = ReadValue(tsSectionName, tsKeyName);
			if (lsValue == null)
			{
				moDefaults[DefaultsKey(tsSectionName, tsKeyName)] = tsDefaultValue;
				lsValue = tsDefaultValue;
			}
			return lsValue;
		}

		/// <summary>
		/// Sets the key to tsKeyValue (null writes it empty), adding the section and the key as
		/// needed, and writes the file at once.
		/// </summary>
		public void SetKey(string tsSectionName, string tsKeyName, string tsKeyValue)
		{
			List<string> loLines = ReadLines(true);
			int lnSection = FindSection(loLines, tsSectionName);
			if (lnSection < 0)
			{
				// A missing section is added at the end of the file.
				loLines.Add("[" + tsSectionName.Trim() + "]");
				lnSection = loLines.Count - 1;
			}

			int lnLine = FindKey(loLines, lnSection, tsKeyName);
			// The new value is written as given, untrimmed; a null value leaves "key=" with
			// nothing after it.
			if (lnLine >= 0)
			{
				// The key keeps its spelling and layout up to the '='.
				loLines[lnLine] = loLines[lnLine].Substring(0, loLines[lnLine].IndexOf('=') + 1) + tsKeyValue;
			}
			else
			{
				// A new key goes after the last key of the section, before any blank or comment
				// lines that lead to the next section.
				int lnInsert = lnSection + 1;
				// i walks the lines up to the next header, and lnInsert follows the last key line.
				// With "[A]", "x=1", "", "[B]" the new key goes at index 2, before the blank line.
				for (int i = lnSection + 1; i < loLines.Count && GetSectionName(loLines[i]) == null; i++)
					if (GetKeyName(loLines[i]) != null)
						lnInsert = i + 1;
				loLines.Insert(lnInsert, tsKeyName.Trim() + "=" + tsKeyValue);
			}
			WriteLines(loLines);
		}

		/// <summary>
		/// Returns the names of the keys of the section in file order, or an empty array when the
		/// section is missing.
		/// </summary>
		public string[] GetKeys(string tsSectionName)
		{
			List<string> loLines = ReadLines(false);
			List<string> loKeys = new List<string>();
			int lnSection = FindSection(loLines, tsSectionName);
			if (lnSection >= 0)
				for (int i = lnSection + 1; i < loLines.Count && GetSectionName(loLines[i]) == null; i++)
					if (GetKeyName(loLines[i]) != null)
						loKeys.Add(GetKeyName(loLines[i]));
			return loKeys.ToArray();
		}

		/// <summary>
		/// HasSection tells whether the file has the section.
		/// </summary>
		public bool HasSection(string tsSectionName)
		{
			return FindSection(ReadLines(false), tsSectionName) >= 0;
		}

		/// <summary>
		/// HasKey tells whether the file has the key in the section.
		/// </summary>
		public bool HasKey(string tsSectionName, string tsKeyName)
		{
			return ReadValue(tsSectionName, tsKeyName) != null;
		}

		/// <summary>
		/// Removes the key from the section; a missing key is no error.
		/// </summary>
		public void RemoveKey(string tsSectionName, string tsKeyName)
		{
			List<string> loLines = ReadLines(true);
			int lnLine = FindKey(loLines, FindSection(loLines, tsSectionName), tsKeyName);
			if (lnLine >= 0)
			{
				loLines.RemoveAt(lnLine);
				WriteLines(loLines);
			}
		}

		/// <summary>
		/// Removes the section with all its lines; a missing section is no error.
		/// </summary>
		public void RemoveSection(string tsSectionName)
		{
			List<string> loLines = ReadLines(true);
			int lnSection = FindSection(loLines, tsSectionName);
			if (lnSection >= 0)
			{
				int lnEnd = lnSection + 1;
				while (lnEnd < loLines.Count && GetSectionName(loLines[lnEnd]) == null)
					lnEnd++;
				loLines.RemoveRange(lnSection, lnEnd - lnSection);
				WriteLines(loLines);
			}
		}

		/// <summary>
		/// Renames the key in the section, keeping its value; a missing key is no error.
		/// </summary>
		public void RenameKey(string tsSectionName, string tsOldKeyName, string tsNewKeyName)
		{
			List<string> loLines = ReadLines(true);
			int lnLine = FindKey(loLines, FindSection(loLines, tsSectionName), tsOldKeyName);
			if (lnLine >= 0)
			{
				// Leading spaces and the old name are replaced; the '=' and the value stay as they
				// were.
				loLines[lnLine] = tsNewKeyName.Trim() + loLines[lnLine].Substring(loLines[lnLine].IndexOf('='));
				WriteLines(loLines);
			}
		}

		/// <summary>
		/// Renames the section, keeping its keys; a missing section is no error.
		/// </summary>
		public void RenameSection(string tsOldSectionName, string tsNewSectionName)
		{
			List<string> loLines = ReadLines(true);
			int lnSection = FindSection(loLines, tsOldSectionName);
			if (lnSection >= 0)
			{
				loLines[lnSection] = "[" + tsNewSectionName.Trim() + "]";
				WriteLines(loLines);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Returns the path of the file: the path as given, or, when no file has that name, the
		/// file in the same folder whose name matches ignoring case, as on Windows.
		/// </summary>
		internal string ResolvePath()
		{
			if (File.Exists(msFilePath))
				return msFilePath;

			// Both '\\' and the platform separator split the path, so a Windows-style path also
			// splits where '/' is the separator.
			int lnSlash = msFilePath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
			string lsFolder = lnSlash < 0 ? "." : msFilePath.Substring(0, lnSlash + 1);
			string lsName = msFilePath.Substring(lnSlash + 1);
			if (Directory.Exists(lsFolder))
				foreach (string lsFile in Directory.GetFiles(lsFolder))
					if (string.Equals(Path.GetFileName(lsFile), lsName, StringComparison.OrdinalIgnoreCase))
						return lsFile;
			return msFilePath;
		}

		/// <summary>
		/// Returns the lines of the file (none for a missing file). The snapshot is read again
		/// when tbFresh is set, in Immediate mode, or when the file has changed since.
		/// </summary>
		private List<string> ReadLines(bool tbFresh)
		{
			string lsPath = ResolvePath();
			FileInfo loInfo = new FileInfo(lsPath);
			// A missing file stamps as "", so creating the file makes the stamps differ and forces
			// a read.
			string lsStamp = loInfo.Exists ? lsPath + "|" + loInfo.LastWriteTimeUtc.Ticks + "|" + loInfo.Length : "";

			// Every writing method passes tbFresh, so its edits start from the file as it is now,
			// not from an older snapshot.
			if (tbFresh || meMode == eINIAccessMode.Immediate || moLines == null || lsStamp != msStamp)
			{
				moLines = loInfo.Exists ? new List<string>(File.ReadAllLines(lsPath, Encoding.Default)) : new List<string>();
				msStamp = lsStamp;
			}
			// The snapshot list itself is returned, not a copy; the writing methods change it in
			// place before WriteLines.
			return moLines;
		}

		/// <summary>
		/// Writes the lines to the file at once and keeps them as the snapshot.
		/// </summary>
		private void WriteLines(List<string> toLines)
		{
			string lsPath = ResolvePath();
			File.WriteAllLines(lsPath, toLines.ToArray(), Encoding.Default);
			FileInfo loInfo = new FileInfo(lsPath);
			moLines = toLines;
			// The stamp is taken after the write, so the next read keeps this snapshot instead of
			// reading the file back.
			msStamp = lsPath + "|" + loInfo.LastWriteTimeUtc.Ticks + "|" + loInfo.Length;
		}

		/// <summary>
		/// Returns the trimmed value of the key as the file holds it, or null when it is missing.
		/// </summary>
		private string ReadValue(string tsSectionName, string tsKeyName)
		{
			List<string> loLines = ReadLines(false);
			int lnLine = FindKey(loLines, FindSection(loLines, tsSectionName), tsKeyName);
			// Only the first '=' splits the line, so "A=b=c" gives "b=c".
			return lnLine < 0 ? null : loLines[lnLine].Substring(loLines[lnLine].IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// Returns the index of the header line of the section, or -1.
		/// </summary>
		private static int FindSection(List<string> toLines, string tsSectionName)
		{
			// With duplicate sections only the first one is found. A null name throws on Trim.
			for (int i = 0; i < toLines.Count; i++)
				if (string.Equals(GetSectionName(toLines[i]), tsSectionName.Trim(), StringComparison.OrdinalIgnoreCase))
					return i;
			return -1;
		}

		/// <summary>
		/// Returns the index of the line of the key in the section that starts at line
		/// tnSection, or -1.
		/// </summary>
		private static int FindKey(List<string> toLines, int tnSection, string tsKeyName)
		{
			// A section ends at the next header line or at the end of the file; only the first
			// matching key in it is found.
			if (tnSection >= 0)
				for (int i = tnSection + 1; i < toLines.Count && GetSectionName(toLines[i]) == null; i++)
					if (string.Equals(GetKeyName(toLines[i]), tsKeyName.Trim(), StringComparison.OrdinalIgnoreCase))
						return i;
			return -1;
		}

		/// <summary>
		/// Returns the section name of a "[name]" line, or null for any other line.
		/// </summary>
		private static string GetSectionName(string tsLine)
		{
			string lsLine = tsLine.Trim();
			if (!lsLine.StartsWith("["))
				return null;
			int lnEnd = lsLine.IndexOf(']');
			// A header without ']' takes the rest of the line, e.g. "[Main" gives "Main"; any text
			// after ']' is dropped.
			return (lnEnd < 0 ? lsLine.Substring(1) : lsLine.Substring(1, lnEnd - 1)).Trim();
		}

		/// <summary>
		/// Returns the key name of a "key=value" line, or null for a comment, a section header or
		/// a line without '='.
		/// </summary>
		private static string GetKeyName(string tsLine)
		{
			string lsLine = tsLine.Trim();
			// Only ';' at the start of the trimmed line marks a comment; any other line with '='
			// counts as a key.
			if (lsLine.StartsWith(";") || lsLine.StartsWith("[") || lsLine.IndexOf('=') < 0)
				return null;
			return lsLine.Substring(0, lsLine.IndexOf('=')).Trim();
		}

		/// <summary>
		/// Returns the key under which a default given for the section and key is kept.
		/// </summary>
		private static string DefaultsKey(string tsSectionName, string tsKeyName)
		{
			return tsSectionName.Trim() + "\n" + tsKeyName.Trim();
		}

		#endregion
	}
}
