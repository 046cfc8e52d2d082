namespace BELNEREN.ALVIVIA
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class CReportConfigurationReportColumn
    {

        private string nameField;

        private string captionField;

        private eReportDataType dataTypeField;

        private bool isGroupKeyField;

        private eRecordDirection recordDirectionField;

        private int maxWidthField;

        private bool maxWidthFieldSpecified;

        private bool isReportedField;

        private int groupingIndexField;

        private string formatStringField;

        private bool includeInHeaderField;

        private string dataPathField;

        public CReportConfigurationReportColumn()
        {
            this.isReportedField = true;
            this.groupingIndexField = ((int)(0));
            this.includeInHeaderField = false;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Caption
        {
            get
            {
                return this.captionField;
            }
            set
            {
                this.captionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public eReportDataType DataType
        {
            get
            {
                return this.dataTypeField;
            }
            set
            {
                this.dataTypeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsGroupKey
        {
            get
            {
                return this.isGroupKeyField;
            }
            set
            {
                this.isGroupKeyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public eRecordDirection RecordDirection
        {
            get
            {
                return this.recordDirectionField;
            }
            set
            {
                this.recordDirectionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxWidth
        {
            get
            {
                return this.maxWidthField;
            }
            set
            {
                this.maxWidthField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaxWidthSpecified
        {
            get
            {
                return this.maxWidthFieldSpecified;
            }
            set
            {
                this.maxWidthFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsReported
        {
            get
            {
                return this.isReportedField;
            }
            set
            {
                this.isReportedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(0)]
        public int GroupingIndex
        {
            get
            {
                return this.groupingIndexField;
            }
            set
            {
                this.groupingIndexField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FormatString
        {
            get
            {
                return this.formatStringField;
            }
            set
            {
                this.formatStringField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IncludeInHeader
        {
            get
            {
                return this.includeInHeaderField;
            }
            set
            {
                this.includeInHeaderField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DataPath
        {
            get
            {
                return this.dataPathField;
            }
            set
            {
                this.dataPathField = value;
            }
        }
    }

}
