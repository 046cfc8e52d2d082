/*
 * Defines assembly-level attributes that record a version, a branch or a year; each keeps its
 * constructor argument in a private field and hands it back through a getter. Only ALVIVIAVersion
 * declares AttributeUsage. The other three get the default usage: any target, at most once per
 * target, inherited.
 */
using System;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Assembly attributes describing the version of the ALVIVIA
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true,
        Inherited = true)]
    public class ALVIVIAVersion : System.Attribute
    {
        /// <summary>
        /// ALVIVIAVersion may appear several times on one assembly.
        /// </summary>
        private Version version;

        public Version GetALVIVIAVersion()
        {
            return version;
        }

        public ALVIVIAVersion(string version)
        {
            // System.Version needs two to four numeric parts, so "2.1" parses, while "2" or "2.x"
            // throws when the attribute is built.
            this.version = new Version(version);
        }

    }
    public class IFSVersion : System.Attribute
    {
        private Version version;
        public Version GetIFSVersion()
        {
            return version;
        }
        public IFSVersion(string version)
        {
            this.version = new Version(version);
        }
    }
    public class ValvonixYearInterfaceWasCreated : System.Attribute
    {
        private string year;
        public string GetYear()
        {
            return year;
        }
        /// <summary>
        /// The year is kept as raw text and is never parsed or checked.
        /// </summary>
        public ValvonixYearInterfaceWasCreated(string year)
        {
            this.year = year;
        }
    }
    public class ALVIVIABranch : System.Attribute
    {
        private string branch;
        public string GetALVIVIABranch()
        {
            return branch;
        }

        public ALVIVIABranch(string branch)
        {
            this.branch = branch;
        }
    }
}
