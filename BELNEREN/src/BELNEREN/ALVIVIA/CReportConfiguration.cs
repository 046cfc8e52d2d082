namespace BELNEREN.ALVIVIA
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class CReportConfiguration
    {

        private CReportConfigurationReportColumn[] reportColumnField;

        private string reportTitleField;

        private string reportDescriptionField;

        private int columnPaddingField;

        private int headerWidthField;

        private bool includeSubFooterField;

        public CReportConfiguration()
        {
            this.columnPaddingField = ((int)(2));
            this.headerWidthField = ((int)(50));
            this.includeSubFooterField = true;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ReportColumn")]
        public CReportConfigurationReportColumn[] ReportColumn
        {
            get
            {
                return this.reportColumnField;
            }
            set
            {
                this.reportColumnField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReportTitle
        {
            get
            {
                return this.reportTitleField;
            }
            set
            {
                this.reportTitleField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReportDescription
        {
            get
            {
                return this.reportDescriptionField;
            }
            set
            {
                this.reportDescriptionField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(2)]
        public int ColumnPadding
        {
            get
            {
                return this.columnPaddingField;
            }
            set
            {
                this.columnPaddingField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(50)]
        public int HeaderWidth
        {
            get
            {
                return this.headerWidthField;
            }
            set
            {
                this.headerWidthField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IncludeSubFooter
        {
            get
            {
                return this.includeSubFooterField;
            }
            set
            {
                this.includeSubFooterField = value;
            }
        }
    }
}
