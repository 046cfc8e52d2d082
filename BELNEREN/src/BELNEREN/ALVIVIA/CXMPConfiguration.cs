namespace BELNEREN.ALVIVIA
{
    using System.Xml.Serialization;

    /// <summary>
    /// An XMP file: the processors and encoding characters of the input and output records, and the
    /// fields of the output record with the data expression that gives each one's value.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CXMPConfiguration
    {

        private CXMPConfigurationField[] fieldField;

        private eDataProcessorType inputDataProcessorNameField;

        private string inputDataEncodingCharactersField;

        private eDataProcessorType outputDataProcessorNameField;

        private string outputDataEncodingCharactersField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Field")]
        public CXMPConfigurationField[] Field
        {
            get
            {
                return this.fieldField;
            }
            set
            {
                this.fieldField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public eDataProcessorType InputDataProcessorName
        {
            get
            {
                return this.inputDataProcessorNameField;
            }
            set
            {
                this.inputDataProcessorNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InputDataEncodingCharacters
        {
            get
            {
                return this.inputDataEncodingCharactersField;
            }
            set
            {
                this.inputDataEncodingCharactersField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public eDataProcessorType OutputDataProcessorName
        {
            get
            {
                return this.outputDataProcessorNameField;
            }
            set
            {
                this.outputDataProcessorNameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OutputDataEncodingCharacters
        {
            get
            {
                return this.outputDataEncodingCharactersField;
            }
            set
            {
                this.outputDataEncodingCharactersField = value;
            }
        }
    }

    /// <summary>
    /// A field of an XMP file: the output data path and the data expression that gives its value.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CXMPConfigurationField
    {

        private string pathField;

        private string valueField;

        private bool muteExceptionField;

        public CXMPConfigurationField()
        {
            this.muteExceptionField = false;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Path
        {
            get
            {
                return this.pathField;
            }
            set
            {
                this.pathField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool MuteException
        {
            get
            {
                return this.muteExceptionField;
            }
            set
            {
                this.muteExceptionField = value;
            }
        }
    }
}
