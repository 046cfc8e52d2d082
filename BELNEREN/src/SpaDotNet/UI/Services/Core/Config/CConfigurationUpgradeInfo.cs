namespace SpaDotNet.UI.Services.Core.Config
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class CConfigurationUpgradeInfo
    {
        
        private CConfigurationUpgradeInfoUpgradeProfile[] upgradeProfileField;
        
        private string assemblyNameField;
        
        private string firstAssemblyVersionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UpgradeProfile")]
        public CConfigurationUpgradeInfoUpgradeProfile[] UpgradeProfile {
            get {
                return this.upgradeProfileField;
            }
            set {
                this.upgradeProfileField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute()]
        public string AssemblyName {
            get {
                return this.assemblyNameField;
            }
            set {
                this.assemblyNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute()]
        public string FirstAssemblyVersion {
            get {
                return this.firstAssemblyVersionField;
            }
            set {
                this.firstAssemblyVersionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CConfigurationUpgradeInfoUpgradeProfile
    {
        
        private CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail[] upgradeDetailField;
        
        private string baseVersionField;
        
        private string targetVersionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UpgradeDetail")]
        public CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail[] UpgradeDetail {
            get {
                return this.upgradeDetailField;
            }
            set {
                this.upgradeDetailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute()]
        public string BaseVersion {
            get {
                return this.baseVersionField;
            }
            set {
                this.baseVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute()]
        public string TargetVersion {
            get {
                return this.targetVersionField;
            }
            set {
                this.targetVersionField = value;
            }
        }
    }
}
