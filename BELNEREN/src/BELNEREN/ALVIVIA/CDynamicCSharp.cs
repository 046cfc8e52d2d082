using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using BELNEREN;
//CSHARPFILE
namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// This class is used to compile C# code at run time.
    ///   The compiled methods are meant to be used as C# custom commands within an XMP
    /// </summary>
    public class CDynamicCSharp
    {
        #region Types

        /// <summary>
        /// Contract of the generated class. The name and signature must match the text built in
        /// createCSharpSource.
        /// </summary>
        public interface IDynamicCSharp
        {
            /// <summary>
            /// The generated method may name its parameters differently. Only the types, their
            /// order and the params array must match.
            /// </summary>
            string CustomMethod(CRecord InputRecord, CRecord OutputRecord, params string[] taArgs);
        }

        /// <summary>
        /// A plain class with public fields and a parameterless constructor, which XmlSerializer
        /// needs to write and read the lookup file.
        /// </summary>
        public class DictionaryEntry
        {
            public object Key;
            public object Value;
            public DictionaryEntry(object key,
               object value)
            {
                this.Key = key;
                this.Value = value;
            }
            public DictionaryEntry()
            {
            }
        }

        #endregion
        #region MemberVariables

        /// <summary>
        /// Path of the directory on the file system for the currently running node.
        /// </summary>
        private string msNodePath;

        /// <summary>
        /// Doesn't really need to be static, etiher object for each interface node, or one static for interface engine.
        /// </summary>
        private static Dictionary<string, CDynamicCSharp> moInstanceList = new Dictionary<string, CDynamicCSharp>();

        /// <summary>
        /// Taken while the lookup file is read, the source compiled and the file written, so that
        /// instances on other threads neither collide on the file nor drop each other's entries.
        /// </summary>
        private static object moDLLLookupLock = new object();

        /// <summary>
        /// Used to access the node.ini file.
        /// </summary>
        private CINIAccessor moNodeINIAccessor;

        /// <summary>
        /// gets file name for where to store the DLLfile named 
        /// </summary>
        private string dllListFileName
        {
            // Read from node.ini on each access. Every instance for the same node path shares this
            // file, whatever thread it belongs to.
            get { return msNodePath + "\\" + moNodeINIAccessor.GetKeyValue("CSharp", "DLLTableFileName"); }
        }

        /// <summary>
        /// StringBuilder containing the using statements to respresent the dynamic C#.  For example,
        /// 
        /// using System;
        /// using System.Data;
        /// using System.Data.SqlClient;
        /// 
        /// </summary>
        private StringBuilder mosImportStatements = new StringBuilder("");

        /// <summary>
        /// Dictionary containing mapping from CS source code to the filepath of dynamic DLL.  This
        ///   avoids repeated calls to the compiler with the same source code.
        /// </summary>
        private Dictionary<string, string> moSourceCodeToDLLNameDictionary;

        /// <summary>
        /// Dictionary containing mapping from CS source code to the dynamic instance produced from
        /// the source code.  This avoids repeated calls to Assembly.LoadFile() with the same source code.
        /// </summary>
        private Dictionary<string, IDynamicCSharp> moSourceToObjectDictionary;

        /// <summary>
        /// Get just node name from the node path.
        /// </summary>
        private string msNodeName;

        /// <summary>
        /// The tran\bin path determined from the node path.
        /// </summary>
        private string msTransBinPath;

        /// <summary>
        /// The path of the directory where dynamic CS belneren input files are written.
        /// </summary>
        private string msTransBinDynamicCSharpPath;

        #endregion
        #region CTORs


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tsNodePath"></param>
        private CDynamicCSharp(string tsNodePath)
        {

            msNodePath = tsNodePath;
            moNodeINIAccessor = new CINIAccessor(tsNodePath + "\\node.ini");
            moSourceCodeToDLLNameDictionary = new Dictionary<string, string>();
            moSourceToObjectDictionary = new Dictionary<string, IDynamicCSharp>();

            #region [] Pull settings out of node.ini

            // The ini file should have this invocation listed already.
            moNodeINIAccessor.GetKeyValue("CSharp", "Imports", "System.Collections.Generic");

            // The ini file should have this invocation listed already.
            moNodeINIAccessor.GetKeyValue("CSharp", "CompilerStatement"
                , "{0}Csc.exe /noconfig /nowarn:1701,1702 /errorreport:prompt /warn:4 /define:TRACE /reference:{1} /reference:{0}System.Data.dll /reference:{0}System.dll /reference:{0}System.Xml.dll /optimize+ /out:{2} /target:library {3} > {4}");

            // The ini file should have this invocation listed already.
            moNodeINIAccessor.GetKeyValue("CSharp", "CompilerTimeoutInSeconds", "5");

            // The ini file should have this invocation listed already.
            moNodeINIAccessor.GetKeyValue("CSharp", "ExpectedLinesInOutFile", "4");

            // The ini file should have this invocation listed already.
            moNodeINIAccessor.GetKeyValue("CSharp", "DLLTableFileName", "DLLFileNames.xml");

            // The ini file should have this invocation listed already.
            moNodeINIAccessor.GetKeyValue("CSharp", "LengthOfTimeInSecondsToRetainDLL_CS_and_OutFiles", "-1");

            #endregion [] Pull settings out of node.ini

            // Imports is a comma-separated list; each entry becomes "using X;". The default gives
            // "using System.Collections.Generic;".
            foreach (string sImpt in moNodeINIAccessor.GetKeyValue("CSharp", "Imports").Split(",".ToCharArray()))
            {
                // Entries are trimmed, so "System.Data, System.Linq" gives two well-formed using
                // lines. An empty entry gives "using ;" and the compile fails.
                mosImportStatements.AppendFormat("using {0};\n", sImpt.Trim());
            }

            //determine trans\bin folder.
            msTransBinPath = msNodePath;

            // The node name is the last path segment, and its length decides how many segments are
            // stripped below. For "C:\x\root\grp\ABCD" (length 4) the switch removes two, the line
            // after it a third, giving "C:\x\trans\bin".
            msNodeName = msNodePath.Substring(msNodePath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }) + 1);

            switch (msNodeName.Length)
            {
                case 4:
                    msTransBinPath = msTransBinPath.Substring(0, msTransBinPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));
                    msTransBinPath = msTransBinPath.Substring(0, msTransBinPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));
                    break;
                // Counting the line after the switch, a five-character name strips four segments
                // in all, and any other length strips two.
                case 5:
                    msTransBinPath = msTransBinPath.Substring(0, msTransBinPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));
                    msTransBinPath = msTransBinPath.Substring(0, msTransBinPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));
                    msTransBinPath = msTransBinPath.Substring(0, msTransBinPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));
                    break;
                default:
                    msTransBinPath = msTransBinPath.Substring(0, msTransBinPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));
                    break;
            }

            msTransBinPath = msTransBinPath.Substring(0, msTransBinPath.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }));
            // Joined with a backslash, so the paths built here assume Windows separators.
            msTransBinPath += @"\trans\bin";
            // Each node gets its own folder, for example ...\trans\bin\DynamicCSharp\ABCD, and
            // cleanup scans only that folder.
            msTransBinDynamicCSharpPath = Path.Combine(Path.Combine(msTransBinPath, "DynamicCSharp"), msNodeName);

            if (!Directory.Exists(msTransBinDynamicCSharpPath))
            {
                Directory.CreateDirectory(msTransBinDynamicCSharpPath);
            }


            // Cleanup runs only when an instance is created, not on each compile.
            cleanUpFilesWhichExceedLastAccessTimeLimit();
        }

        /// <summary>
        /// The .Net version of a lookup table called a "Dictionary" doesn't support serialization in either directions.
        /// 
        /// This method serializes the source-to-DLL lookup as a list of entries.
        /// </summary>
        private void SerializeDLLLookup()
        {
            // The file is overwritten with the whole in-memory table. Every caller here holds
            // moDLLLookupLock, and getDynamicAssembly rereads the file first, so entries saved by
            // other instances survive the rewrite.
            using (StreamWriter textWS = new StreamWriter(this.dllListFileName))
            {
                List<DictionaryEntry> liDictEntries = new List<DictionaryEntry>(moSourceCodeToDLLNameDictionary.Count);
                foreach (object key in moSourceCodeToDLLNameDictionary.Keys)
                {
                    liDictEntries.Add(new DictionaryEntry(key, moSourceCodeToDLLNameDictionary[(string)key]));
                }

                XmlSerializer soXmlSerializer = new XmlSerializer(typeof(List<DictionaryEntry>));
                soXmlSerializer.Serialize(textWS, liDictEntries);
            }
        }

        private void DeserializeDLLLookup()
        {
            // The file replaces what is in memory. Entries whose DLL no longer exists are dropped,
            // and the file is rewritten without them.
            if (File.Exists(dllListFileName))
            {
                bool lbSerializeAgain = false;
                using (StreamReader textRS = new StreamReader(this.dllListFileName))
                {
                    // Cleared only once the file has opened. If the file is absent, the in-memory
                    // table is kept as is.
                    moSourceCodeToDLLNameDictionary.Clear();
                    XmlSerializer soXmlSerializer = new XmlSerializer(typeof(List<DictionaryEntry>));
                    List<DictionaryEntry> liDictEntries = (List<DictionaryEntry>)soXmlSerializer.Deserialize(textRS);

                    foreach (DictionaryEntry oDictEntry in liDictEntries)
                    {
                        if (File.Exists((string)oDictEntry.Value))
                        {
                            moSourceCodeToDLLNameDictionary[(string)oDictEntry.Key] = (string)oDictEntry.Value;
                        }
                        else
                        {
                            lbSerializeAgain = true;
                        }

                    }
                }
                // Rewritten after the reader is disposed, since the file cannot be overwritten
                // while it is still open for reading.
                if (lbSerializeAgain)
                {
                    SerializeDLLLookup();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public entry point.
        /// </summary>
        /// <param name="tsNodePath"></param>
        /// <returns></returns>
        public static CDynamicCSharp Instance(string tsNodePath)
        {
            lock (typeof(CDynamicCSharp))
            {
                // Instances are keyed by node path plus thread hash code, so each thread has its
                // own caches. The lock covers only lookup and creation; instance methods take no
                // lock.
                string sThreadHashedNodePath = tsNodePath + Thread.CurrentThread.GetHashCode();

                CDynamicCSharp oCDynamicCSharp = null;
                moInstanceList.TryGetValue(sThreadHashedNodePath, out oCDynamicCSharp);

                if (oCDynamicCSharp == null)
                {
                    oCDynamicCSharp = new CDynamicCSharp(tsNodePath);
                    // Entries are never removed, so one instance and its caches live for each node
                    // path and thread for the life of the process.
                    moInstanceList[sThreadHashedNodePath] = oCDynamicCSharp;
                }

                return oCDynamicCSharp;
            }
        }

        /// <summary>
        /// taStrings holds the arguments for the custom method followed by, last, the method body
        /// with its braces.
        /// </summary>
        public string RunCSharp(CRecord toInputRecord, CRecord toOutputRecord, CFunctions toCFunctions, params string[] taStrings)
        {

            // The cache key is the whole generated source, imports included, so changing the
            // Imports setting misses every cached DLL.
            string sCSharpWellFormedSource = createCSharpSource(taStrings);

            IDynamicCSharp oCSharpObject = null;
            // This dictionary belongs to the current thread's instance, so it is read without the
            // lock.
            moSourceToObjectDictionary.TryGetValue(sCSharpWellFormedSource, out oCSharpObject);

            if (oCSharpObject == null)
            {
                // The lock is static, so compiles for all nodes and threads run one at a time.
                // This also serialises every access to the lookup file.
                lock (moDLLLookupLock)
                {
                    Assembly asmDynamic = getDynamicAssembly(sCSharpWellFormedSource);

                    // The CFunctions passed on first use is kept by the cached object; later calls
                    // with another CFunctions reuse that first instance.
                    oCSharpObject = (IDynamicCSharp)asmDynamic.CreateInstance("Valvonix.XMP.CDynamic", true, BindingFlags.CreateInstance, null, new object[] { toCFunctions }, null, null);

                    // CreateInstance returns null when the assembly holds no type of that name.
                    // The name is matched ignoring case.
                    if (oCSharpObject == null)
                    {
                        // The lookup file is saved before the retry because getDynamicAssembly reloads
                        // it first. The dropped entry therefore stays dropped, and a fresh compile
                        // follows.
                        moSourceToObjectDictionary.Remove(sCSharpWellFormedSource);
                        moSourceCodeToDLLNameDictionary.Remove(sCSharpWellFormedSource);
                        SerializeDLLLookup();
                        asmDynamic = getDynamicAssembly(sCSharpWellFormedSource);
                        oCSharpObject = (IDynamicCSharp)asmDynamic.CreateInstance("Valvonix.XMP.CDynamic", true, BindingFlags.CreateInstance, null, new object[] { toCFunctions }, null, null);
                    }

                    if (oCSharpObject == null)
                    {
                        throw new Exception(string.Format("Failed to instantiate a object representing the following C#: {0}.  \\\\n Please stop the interface engine and delete the directories located in \\valvonix\\belneren\\trans\\bin\\DynamicCSharp.", sCSharpWellFormedSource));
                    }
                    else
                    {
                        moSourceToObjectDictionary[sCSharpWellFormedSource] = oCSharpObject;
                    }
                }
            }

            List<string> loList = new List<string>();
            // The last argument is the method body and is not passed on, so CustomMethod's taArgs
            // holds all but the last. An empty argument list fails in createCSharpSource.
            for (int i = 0; i < taStrings.Length - 1; i++)
            {
                loList.Add(taStrings[i]);
            }

            // Runs outside the lock. The cached object is only reached through this thread's
            // instance.
            string lsResult = oCSharpObject.CustomMethod(toInputRecord, toOutputRecord, loList.ToArray());

            return lsResult;
        }

        /// <summary>
        /// Write out the source code to a file with unique name, feed it into the compiler, and get back
        /// a dynamically created DLL.
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        private Assembly getDynamicAssembly(string sourceCode)
        {
            // The lookup file is reread on every call, so entries saved by another instance or
            // thread are picked up.
            DeserializeDLLLookup();
            //input - String encapsulating the Custom C# code to be compiled.

            Assembly retAssembly;

            // Check for presence of input string in the cache, using catch to detect
            //  that the DLL we are caching has been deleted.
            if (moSourceCodeToDLLNameDictionary.ContainsKey(sourceCode))
            {
                try
                {
                    //Update last access time.
                    try
                    {
                        // Refreshing the access time keeps the cleanup from treating a DLL in use
                        // as stale.
                        File.SetLastAccessTime(moSourceCodeToDLLNameDictionary[sourceCode], DateTime.Now);
                    }
                    catch (Exception) { }// Don't care if can't set the access time.

                    // A cached DLL that has been deleted or cannot be loaded ends up in the catch
                    // below.
                    retAssembly = Assembly.LoadFile(moSourceCodeToDLLNameDictionary[sourceCode]);
                }
                catch (Exception)
                {
                    moSourceCodeToDLLNameDictionary.Remove(sourceCode);
                    SerializeDLLLookup();
                    // The failing entry is removed and saved before recursing, so the reload at
                    // the top cannot bring it back and the next pass compiles.
                    return getDynamicAssembly(sourceCode);
                }
            }
            else
            {
                // Generate a unqiue file base name
                Guid newGuid = Guid.NewGuid();
                // A fresh GUID per compile keeps the .cs, .dll and .out files of concurrent
                // compiles from clashing, and ties the three files together for cleanup.
                string baseFileName = newGuid.ToString();

                // Generate a unique input file path
                string cSharpInputFilePath = System.String.Format("{0}\\{1}.dynamic.cs",
                    msTransBinDynamicCSharpPath, baseFileName);

                // Generate a unique output file path
                string outFilePath = System.String.Format("{0}\\{1}.dynamic.dll",
                    msTransBinDynamicCSharpPath, baseFileName);

                //Generate path of out file (where the compiler logs information).
                string outLogFilePath = System.String.Format("{0}\\{1}.dynamic.out",
                    msTransBinDynamicCSharpPath, baseFileName);

                // Create a temporary c# input file
                using (StreamWriter writer = new StreamWriter(cSharpInputFilePath))
                {
                    // The source file is written before the compiler starts and is left on disk
                    // for cleanup.
                    writer.Write(sourceCode);
                }

                // Build the runtime directory path
                string runtimeDir = RuntimeEnvironment.GetRuntimeDirectory();

                // Setup compilation service
                // Determine the DLL of the node, which the dynamic code references.
                CINIAccessor loNodeStageIni = new CINIAccessor(String.Format(@"{0}\node.stg", msNodePath));
                // node.stg is read on each compile, so a changed DllFile takes effect only for
                // sources not yet cached.
                string dllFilePath = loNodeStageIni.GetKeyValue("Node", "DllFile");
                // A bare DLL name is placed under trans\bin beside the last \ROOT\ segment, found
                // case-insensitively. Without that segment the name stays bare.
                if (Path.GetDirectoryName(dllFilePath) == "")
                {
                    // ToUpper serves only the search. The index is then applied to the original
                    // path, so its casing is kept.
                    int index = msNodePath.ToUpper().Replace(Path.DirectorySeparatorChar, '\\').LastIndexOf(@"\ROOT\");

                    if (index != -1)
                    {
                        // For "C:\x\Root\grp\ABCD" and "Node.dll" this gives
                        // "C:\x\trans\bin\Node.dll".
                        dllFilePath = msNodePath.Substring(0, index) + @"\trans\bin\" + dllFilePath;
                    }
                }

                ProcessStartInfo oStartInfo = new ProcessStartInfo();
                oStartInfo.FileName = "cmd.exe";

                // Read on each compile, so a changed CompilerStatement affects only sources not
                // yet cached.
                string lsArguments = moNodeINIAccessor.GetKeyValue("CSharp", "CompilerStatement");

                // Placeholders: {0} runtime directory, {1} node DLL, {2} output DLL, {3} source
                // file, {4} log file. Compiler output is redirected into the log file.
                lsArguments = string.Format(lsArguments, runtimeDir, "\"" + dllFilePath + "\"", "\"" + outFilePath + "\"", "\"" + cSharpInputFilePath + "\"", "\"" + outLogFilePath + "\"");

                // /c runs the statement through cmd.exe so the > redirection works.
                oStartInfo.Arguments = string.Format(@"/c {0}", lsArguments);
                oStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                //Start n execute the process
                int liExitCode;
                // Seconds become milliseconds: the default 5 waits 5000 ms. A timeout throws
                // before the log is read or anything is recorded.
                using (Process pro = Process.Start(oStartInfo))
                {
                    //Wait for 'n' sec
                    if (!pro.WaitForExit(int.Parse(moNodeINIAccessor.GetKeyValue("CSharp", "CompilerTimeoutInSeconds")) * 1000))
                    {
                        throw new Exception(string.Format("The compile of temp file {0} did not finish in time.", cSharpInputFilePath));
                    }
                    // Read inside the using, since ExitCode is unavailable once the process is
                    // disposed.
                    liExitCode = pro.ExitCode;
                }

                // A compile fails when the compiler exits with an error and the log does not have
                // exactly ExpectedLinesInOutFile lines, 4 by default; it throws with the log text.
                // Warnings add lines to the log of a successful compile.
                int iTotalOutFileLines = 0;
                StringBuilder sbOutFileContent = new StringBuilder();
                using (StreamReader sr = new StreamReader(outLogFilePath))
                {
                    string sLineInFile;
                    // Find out how many line we have.
                    while ((sLineInFile = sr.ReadLine()) != null)
                    {
                        iTotalOutFileLines++;
                        sbOutFileContent.AppendLine(sLineInFile);
                    }
                }

                // If the compiler failed and the expected numbers of lines aren't found in the out file, then we've got a problem.
                if (liExitCode != 0 && int.Parse(moNodeINIAccessor.GetKeyValue("CSharp", "ExpectedLinesInOutFile")) != iTotalOutFileLines)
                {
                    throw new Exception(string.Format("The compile of temp file {0} failed for the following reason:  {1}", cSharpInputFilePath, sbOutFileContent.ToString()));
                }

                // Load the temp dynamic DLL into ram
                retAssembly = Assembly.LoadFile(outFilePath);
                // Recorded only after the DLL has loaded, so a failed compile leaves no entry and
                // the next call compiles again.
                moSourceCodeToDLLNameDictionary[sourceCode] = outFilePath;
                SerializeDLLLookup();
            }

            //return the Assembly object
            return retAssembly;
        }

        /// <summary>
        /// Removes *.cs, *.out, and *.dll files written during dynamic C# execution.
        /// </summary>
        private void cleanUpFilesWhichExceedLastAccessTimeLimit()
        {
            // Read when each instance is built. int.Parse throws on a non-numeric setting, which
            // stops the constructor.
            int iDeleteDelayInUpdateIntervals = int.Parse(moNodeINIAccessor.GetKeyValue("CSharp", "LengthOfTimeInSecondsToRetainDLL_CS_and_OutFiles"));

            // -1 turns cleanup off; any other value is the age limit in seconds.
            if (iDeleteDelayInUpdateIntervals != -1)
            {
                string[] filesWritten = Directory.GetFiles(msTransBinDynamicCSharpPath, "*.dynamic.dll");
                foreach (string file in filesWritten)
                {
                    // the lookup table "waits" one pass through the interface engine's while loop before purging the dictionar entry
                    // the next time the lookup fails, it attempts to re-read the dll which was deleted.
                    // we want to make sure we have had enough time to get through the while loop before purging the file.

                    if (File.GetLastAccessTimeUtc(file) < (DateTime.UtcNow - new TimeSpan(0, 0, 0, iDeleteDelayInUpdateIntervals, 0)))
                    {
                        try
                        {
                            // A DLL that cannot be deleted, such as one loaded into a process,
                            // throws here, and its .cs and .out files are skipped as well.
                            File.Delete(file);
                            // The name without extension keeps ".dynamic", so "<guid>.dynamic.dll"
                            // also removes "<guid>.dynamic.cs" and "<guid>.dynamic.out".
                            File.Delete(String.Format(@"{0}\{1}.cs", msTransBinDynamicCSharpPath, Path.GetFileNameWithoutExtension(file)));
                            File.Delete(String.Format(@"{0}\{1}.out", msTransBinDynamicCSharpPath, Path.GetFileNameWithoutExtension(file)));
                        }
                        catch (Exception) { } // Don't care if cannot delete.
                    }
                }
            }
        }

        /// <summary>
        /// Sorted by tasks to create a syntactically correct and wellformed C# source method to be feed into the compiler.
        /// 
        /// 1 ".using" statements declaring imports for method the custom method to compile.
        ///   The imports are listed in the node.ini file
        ///   
        /// 2 "Namespace declaration"
        /// 4 "class declaration"
        /// 5 "constructor declaration"
        /// 
        /// 3 string encapsulating the custom method Use ALVIVIA C# e.g.
        /// </summary>
        /// <param name="taStrings"></param>
        /// <returns></returns>
        private string createCSharpSource(params string[] taStrings)
        {
            // Doubled braces are literal braces for string.Format. {0} takes the import lines and
            // {1} the method.
            const string lsCsharpClassDeclaration = "using System; \n{0} \nusing System.Text; \nusing BELNEREN.ALVIVIA; \n\nnamespace Valvonix.XMP \n{{ \n    public class CDynamic : CDynamicCSharp.IDynamicCSharp\n    {{ \n        CFunctions moCFunctions; \n        public CDynamic(CFunctions toCFunctions) \n        {{ \n            moCFunctions = toCFunctions; \n        }} \n{1} \n    }} \n}}";

            // The interface method is implemented implicitly and must be public, so this text must
            // keep this return type and parameter list.
            StringBuilder loSB = new StringBuilder("public string CustomMethod(CRecord toInputRecord, CRecord toOutputRecord, params string[] taArgs)\n");

            // Only the signature precedes the last argument, so that argument must be a complete
            // body with its own braces.
            loSB.AppendFormat("{0}\n", taStrings[taStrings.Length - 1]);

            // The method body goes in as a format argument, so braces in the custom code need no
            // doubling.
            string lsFinalCsharpSource = string.Format(lsCsharpClassDeclaration, mosImportStatements.ToString(), loSB.ToString());

            return lsFinalCsharpSource;
        }

        #endregion
    }
}
