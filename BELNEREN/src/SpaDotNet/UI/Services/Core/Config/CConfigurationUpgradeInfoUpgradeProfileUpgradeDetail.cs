namespace SpaDotNet.UI.Services.Core.Config
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class CConfigurationUpgradeInfoUpgradeProfileUpgradeDetail
    {
        
        private Dependent sectionDependOnField;
        
        private string sectionDisplayNameField;
        
        private string sectionHelpTextField;
        
        private eNodeTypes sectionNodeTypeField;
        
        private bool sectionNodeTypeFieldSpecified;
        
        private string keyDisplayNameField;
        
        private string keyHelpTextField;
        
        private eKeyDataType keyDataTypeField;
        
        private bool keyDataTypeFieldSpecified;
        
        private bool keyEncryptedField;
        
        private bool keyEncryptedFieldSpecified;
        
        private string keyDefaultValueField;
        
        private int keyMaximumSizeField;
        
        private bool keyMaximumSizeFieldSpecified;
        
        private bool keyIsRequiredField;
        
        private bool keyIsRequiredFieldSpecified;
        
        private bool keyIsSystemField;
        
        private bool keyIsSystemFieldSpecified;
        
        private string keyRegularExpressionField;
        
        private string keyRegularExpressionErrorMessageField;
        
        private float keyLowerRangeField;
        
        private bool keyLowerRangeFieldSpecified;
        
        private float keyUpperRangeField;
        
        private bool keyUpperRangeFieldSpecified;
        
        private SelectionValues selectionValuesField;
        
        private eConfigurationAction actionField;
        
        private string sectionNameField;
        
        private string keyNameField;
        

        private string originalSectionNameField;
        
        private string originalKeyNameField;
        
        public Dependent SectionDependOn {
            get {
                return this.sectionDependOnField;
            }
            set {
                this.sectionDependOnField = value;
            }
        }
        
        public string SectionDisplayName {
            get {
                return this.sectionDisplayNameField;
            }
            set {
                this.sectionDisplayNameField = value;
            }
        }
        
        public string SectionHelpText {
            get {
                return this.sectionHelpTextField;
            }
            set {
                this.sectionHelpTextField = value;
            }
        }
        
        public eNodeTypes SectionNodeType {
            get {
                return this.sectionNodeTypeField;
            }
            set {
                this.sectionNodeTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SectionNodeTypeSpecified {
            get {
                return this.sectionNodeTypeFieldSpecified;
            }
            set {
                this.sectionNodeTypeFieldSpecified = value;
            }
        }
        
        public string KeyDisplayName {
            get {
                return this.keyDisplayNameField;
            }
            set {
                this.keyDisplayNameField = value;
            }
        }
        
        public string KeyHelpText {
            get {
                return this.keyHelpTextField;
            }
            set {
                this.keyHelpTextField = value;
            }
        }
        
        public eKeyDataType KeyDataType {
            get {
                return this.keyDataTypeField;
            }
            set {
                this.keyDataTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyDataTypeSpecified {
            get {
                return this.keyDataTypeFieldSpecified;
            }
            set {
                this.keyDataTypeFieldSpecified = value;
            }
        }
        
        public bool KeyEncrypted {
            get {
                return this.keyEncryptedField;
            }
            set {
                this.keyEncryptedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyEncryptedSpecified {
            get {
                return this.keyEncryptedFieldSpecified;
            }
            set {
                this.keyEncryptedFieldSpecified = value;
            }
        }
        
        public string KeyDefaultValue {
            get {
                return this.keyDefaultValueField;
            }
            set {
                this.keyDefaultValueField = value;
            }
        }
        
        public int KeyMaximumSize {
            get {
                return this.keyMaximumSizeField;
            }
            set {
                this.keyMaximumSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyMaximumSizeSpecified {
            get {
                return this.keyMaximumSizeFieldSpecified;
            }
            set {
                this.keyMaximumSizeFieldSpecified = value;
            }
        }
        
        public bool KeyIsRequired {
            get {
                return this.keyIsRequiredField;
            }
            set {
                this.keyIsRequiredField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyIsRequiredSpecified {
            get {
                return this.keyIsRequiredFieldSpecified;
            }
            set {
                this.keyIsRequiredFieldSpecified = value;
            }
        }
        
        public bool KeyIsSystem {
            get {
                return this.keyIsSystemField;
            }
            set {
                this.keyIsSystemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyIsSystemSpecified {
            get {
                return this.keyIsSystemFieldSpecified;
            }
            set {
                this.keyIsSystemFieldSpecified = value;
            }
        }
        
        public string KeyRegularExpression {
            get {
                return this.keyRegularExpressionField;
            }
            set {
                this.keyRegularExpressionField = value;
            }
        }
        
        public string KeyRegularExpressionErrorMessage {
            get {
                return this.keyRegularExpressionErrorMessageField;
            }
            set {
                this.keyRegularExpressionErrorMessageField = value;
            }
        }
        
        public float KeyLowerRange {
            get {
                return this.keyLowerRangeField;
            }
            set {
                this.keyLowerRangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyLowerRangeSpecified {
            get {
                return this.keyLowerRangeFieldSpecified;
            }
            set {
                this.keyLowerRangeFieldSpecified = value;
            }
        }
        
        public float KeyUpperRange {
            get {
                return this.keyUpperRangeField;
            }
            set {
                this.keyUpperRangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyUpperRangeSpecified {
            get {
                return this.keyUpperRangeFieldSpecified;
            }
            set {
                this.keyUpperRangeFieldSpecified = value;
            }
        }
        
        public SelectionValues SelectionValues {
            get {
                return this.selectionValuesField;
            }
            set {
                this.selectionValuesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttribute()]
        public eConfigurationAction Action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttribute()]
        public string SectionName {
            get {
                return this.sectionNameField;
            }
            set {
                this.sectionNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttribute()]
        public string KeyName {
            get {
                return this.keyNameField;
            }
            set {
                this.keyNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttribute()]
        public string OriginalSectionName {
            get {
                return this.originalSectionNameField;
            }
            set {
                this.originalSectionNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttribute()]
        public string OriginalKeyName {
            get {
                return this.originalKeyNameField;
            }
            set {
                this.originalKeyNameField = value;
            }
        }
    }
}
