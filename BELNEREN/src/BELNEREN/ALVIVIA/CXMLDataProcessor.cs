using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;

namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// A XML document reader and writer for an XML record.
    /// </summary>
    public class CXMLDataProcessor : IDataProcessor
    {
        #region Members

		/// <summary>
		/// The one document that every path lookup and edit in this class works on.
		/// </summary>
		private XmlDocument mXmlStore;
	
        #endregion

        #region IDataProcessor Members
		
		/// <summary>
        /// 
        /// Appends the XML record to the current list of sibling element trees.
		/// 
        /// </summary>
        public void Append(string tsXmlInput)
        {
			// The store creates the fragment, so its nodes belong to mXmlStore and can be appended
			// below without importing them.
			XmlDocumentFragment loAppendXmlFragment = mXmlStore.CreateDocumentFragment();
			// Parsing through a fragment allows several sibling top-level elements in one input
			// string.
			loAppendXmlFragment.InnerXml = tsXmlInput;

			XmlElement loCurrentDocumentElement = mXmlStore.DocumentElement;
			if (loCurrentDocumentElement == null)
			{
				// An empty store gets an XML declaration, and the fragment becomes the document
				// content. A document has one root, so the first element of the fragment becomes it
				// and the nodes after it become its children, as later records would.
				mXmlStore.AppendChild(mXmlStore.CreateXmlDeclaration("1.0", "UTF-8", null));
				XmlNode loRootNode = loAppendXmlFragment.SelectSingleNode("*");
				// Each AppendChild moves the sibling out of the fragment, so NextSibling moves on
				// to the next node and the loop ends when the root is the fragment's last node.
				// Nodes before the first element stay in front of it. When the fragment holds no
				// element, loRootNode is null and the loop does not run.
				while (loRootNode != null && loRootNode.NextSibling != null)
				{
					loRootNode.AppendChild(loRootNode.NextSibling);
				}
				// Appending a fragment moves its children into the document and leaves the
				// fragment empty.
				mXmlStore.AppendChild(loAppendXmlFragment);
			}
			else
			{
				// Once a root element exists, later records are added as its children, not as its
				// siblings.
				loCurrentDocumentElement.AppendChild(loAppendXmlFragment);
			}
        }
		
		/// <summary>
		/// 
		/// Clears XML record that has been inputted or retrieved from the server.
		/// 
		/// </summary>
        public void Clear()
        {
			// RemoveAll also drops the declaration, so the next Append on the empty store adds a
			// new one.
			mXmlStore.RemoveAll();
        }

        /// <summary>
        /// The serialized text passes through CFunctions.UnEscape in the constructor, the same step
        /// that Parse applies.
        /// </summary>
        public IDataProcessor DeepCopy()
        {
            // The copy is made by reparsing the serialized text, so it shares no nodes with this
            // instance. An empty store gives "" and therefore an empty copy.
            return new CXMLDataProcessor(this.mXmlStore.OuterXml);
        }

        /// <summary>
        /// Encoding characters have no meaning here: the getter always returns null and the setter
        /// ignores its value.
        /// </summary>
        public string EncodingCharacters
        {
            get
            {
                return null;
            }
            set
            {
            }
        }        
		
		/// <summary>
		/// 
        /// Checks if an XML tree exists.
		/// 
		/// </summary>
		/// <param name="tsXPath">Path to the XML tree.</param>
		/// <returns>true/false</returns>
        public bool Exists(string tsXPath)
        {
            if (mXmlStore.SelectNodes(tsXPath).Count > 0)
			{
				return true;
			}
			
			return false;
        }
		
		/// <summary>
		/// 
        /// Retrieves an XML value.
		/// </summary>
		/// <param name="tsXPath">Path to the XML tree.</param>
		/// <returns>Value of the specified XML Node.</returns>
        public string Get(string tsXPath)
        {
			if (mXmlStore.SelectSingleNode(tsXPath) != null)
			{
				// Only the first matching node's text is returned. Null means no match, which is
				// distinct from an empty text.
				return mXmlStore.SelectSingleNode(tsXPath).InnerText;
			}
			
			return null;
		}

        public string Get(string tsFrom, string tsTo)
        {
            // Range lookups are not supported for XML; this always returns null.
            return null;
        }
		
		/// <summary>
		/// 
        /// Inserts a value into an XML tree.
		/// </summary>
		/// <param name="tsXPath">Path to the XML tree.</param>
		/// <param name="tsValue">Value of the specified XML Node.</param>
        public void Insert(string tsXPath, string tsValue)
        {
            // A null value makes Insert do nothing, and the path is not checked in that case.
            if (tsValue != null)
            {
                if (tsXPath == null)
                {
					throw new ArgumentNullException("CXMLProcessor: Insert: XPath can not be null");
                }
                
                if (tsXPath == "")
                {
					throw new ArgumentException("CXMLProcessor: Insert: XPath can not be empty");
                }
                
                // Only absolute paths are accepted because the prefix test below rebuilds every
                // prefix starting from "/".
                if (tsXPath.StartsWith("/") == false)
                {
					throw new ArgumentException("CXMLProcessor: Insert: XPath must be absolute");
                }
		
				// When a root exists, the first step must select it, so "/Order/Item" is checked
				// against "/Order". A path naming another root is rejected rather than adding a
				// second root.
				if (mXmlStore.DocumentElement != null)
				{                
					// The search starts at index 1 to skip the leading slash. "/Order" has no
					// second slash, so the whole path is taken as the root part. A path starting
					// with "//" gives "/" as its root part, which selects the document node.
					int lnNextSlashIndex = tsXPath.IndexOf('/', 1);
					string lsRootOfPath;
	                
					if (lnNextSlashIndex > -1)
					{
						lsRootOfPath = tsXPath.Substring(0, lnNextSlashIndex);
					}
					else
					{
						lsRootOfPath = tsXPath;
					}
	                
					if (mXmlStore.SelectSingleNode(lsRootOfPath) == null )
					{
						throw new ArgumentException("CXMLProcessor: Insert: XPath does not include document element.");
					}
				}
                
                
				// An absolute path splits with an empty first step: "/A/B" gives ["", "A", "B"]. A
				// '/' inside a predicate would split it as well.
				string[] laPathSteps = tsXPath.Split('/');
				// The search starts at the document node. The "/" prefix always matches, so this
				// is reassigned before InsertNode uses it.
				XmlNode loCurrentXmlNode = mXmlStore;
				int lnLastSatisfiedPathStep = 0;
                
				// Counts the prefixes that already exist. For "/A/B" the tested paths are "/", "/"
				// and "//A". On a document holding <A/> all three match, giving position 2, so "B"
				// is created under A. The last step is never tested, so it is always created.
				for (int i = 0; i < laPathSteps.Length; i++)
				{
					string lsXPath = "/" + string.Join("/", laPathSteps, 0, i);
					if (mXmlStore.SelectSingleNode(lsXPath) != null)
					{
						loCurrentXmlNode = mXmlStore.SelectSingleNode(lsXPath);
						lnLastSatisfiedPathStep++;
					}
				}
                
				// The count includes the two tests of "/" that always match, so subtracting one
				// gives the index of the first step still to create. On an empty document the
				// count is 2, so index 1, the root step, is created under the document node.
				InsertNode(loCurrentXmlNode, lnLastSatisfiedPathStep - 1, laPathSteps, tsValue);
			}
        }
		
		private void InsertNode(XmlNode toCurrent, int tnPosition, string[] taPathSteps, string tsValue)
		{
			string lsSplitRegex = @"[\[\]]";
			// Splits a step on its brackets: "Item[2]" gives ["Item", "2", ""], and a plain "Item"
			// gives one element.
			string[] la = System.Text.RegularExpressions.Regex.Split(taPathSteps[tnPosition], lsSplitRegex);
            
			if (la.Length <= 1)
			{
				CreateSingleStep(toCurrent, tnPosition, taPathSteps, tsValue, null);
			}
            
			if (la.Length > 1)
			{
				// taPathSteps is the array that Insert split and passes down the recursion.
				// Reducing a step to its bare name therefore stays in place for the later calls.
				bool lbCreateQualifiedElementStep = true;
                // The step is reduced to its bare name, which later element creation and ordinal
                // queries use.
                taPathSteps[tnPosition] = la[0];

				
                // "[@id='5']" is passed on as "id='5'" and becomes an attribute of the new
                // element.
                if (la[1].StartsWith("@"))
                {
                    CreateSingleStep(toCurrent, tnPosition, taPathSteps, tsValue, la[1].Substring(1));
                    lbCreateQualifiedElementStep = false;
                }
                
                // Text starting with "@" never parses as an integer, so at most one of the
                // attribute and ordinal branches runs. The flag then keeps the element-predicate
                // branch from running as well.
                int ln;
                // A numeric predicate is treated as a position among same-named siblings.
                if (int.TryParse(la[1], out ln))
                {
                    CreateOrdinalStep(toCurrent, tnPosition, taPathSteps, tsValue, la[1]);
                    lbCreateQualifiedElementStep = false;
                }
                
                if (lbCreateQualifiedElementStep == true)
				{
					CreateQualifiedElementStep(toCurrent, tnPosition, taPathSteps, tsValue, la[1]);
				}
			}
		}

        private void CreateQualifiedElementStep(XmlNode toCurrent, int tnPosition, string[] taPathSteps, string tsValue, string tsPredicate)
		{
			XmlElement xmlOwnedElement = null;
			XmlElement xmlStepElement = mXmlStore.CreateElement(taPathSteps[tnPosition]);

            // "Code='X'" becomes <Code>X</Code> inside the new step element, with quotes
            // stripped. A bare name gives an empty element.
            string[] la = tsPredicate.Split('=');

            if (la.Length > 1)
            {
                xmlOwnedElement = toCurrent.OwnerDocument.CreateElement(la[0]);
                xmlOwnedElement.InnerText = la[1].Replace("\'", "").Replace("\"", "");
            }
            else
            {
                xmlOwnedElement = toCurrent.OwnerDocument.CreateElement(tsPredicate);
                xmlOwnedElement.InnerText = string.Empty;
            }    
                
			xmlStepElement.AppendChild(xmlOwnedElement);
			toCurrent.AppendChild(xmlStepElement);

			// Recursion continues under the element just created, so every step after the first
			// missing one is created new.
			if (tnPosition < taPathSteps.Length - 1)
			{
				InsertNode(xmlStepElement, tnPosition + 1, taPathSteps, tsValue);
			}
			else
			{
				// The value follows the predicate element as text, so the path still selects the step.
				xmlStepElement.AppendChild(mXmlStore.CreateTextNode(tsValue));
			}
		}
        
        private void CreateOrdinalStep(XmlNode toCurrent, int tnPosition, string[] taPathSteps, string tsValue, string tsOrdinal)
        {
            XmlElement xmlOwnedElement = null;

            // When the Nth sibling already exists, the new element goes before it and the old one
            // moves to position N+1.
            XmlNode loOrdinalNode = toCurrent.SelectSingleNode(string.Format("./{0}[{1}]", taPathSteps[tnPosition], tsOrdinal));
			if (loOrdinalNode != null) //Insert specified "before" node
            {
                xmlOwnedElement = toCurrent.OwnerDocument.CreateElement(taPathSteps[tnPosition]);
                // The new element is empty at this point; its value or its deeper steps are added
                // below.
                toCurrent.InsertBefore(xmlOwnedElement, loOrdinalNode);
            }
            else //Count the ordinal number and make filler nodes as necessary
            {
                // Otherwise the missing siblings up to N are appended: with two Items present,
                // "Item[4]" appends the 3rd and 4th. xmlOwnedElement is left at the Nth. The parse
                // cannot fail because TryParse already accepted the text.
                int lnOrdinalNumber = int.Parse(tsOrdinal);

                for (int i = 1; i <= lnOrdinalNumber; i++)
                {
					// Each position from 1 to N is tested on its own, so siblings that already
					// exist are skipped and only the missing ones are appended. i.ToString("0")
					// writes the number without separators.
					loOrdinalNode = toCurrent.SelectSingleNode(string.Format("./{0}[{1}]", taPathSteps[tnPosition], i.ToString("0")));
					if (loOrdinalNode == null)
                    {
                        xmlOwnedElement = toCurrent.OwnerDocument.CreateElement(taPathSteps[tnPosition]);
                        toCurrent.AppendChild(xmlOwnedElement);
                    }
                }
            }
			
            if (tnPosition < taPathSteps.Length - 1)
			{
                InsertNode(xmlOwnedElement, tnPosition + 1, taPathSteps, tsValue);
			}
			else
			{
				xmlOwnedElement.InnerText = tsValue;
			}
        }

        private void CreateSingleStep(XmlNode toCurrent, int tnPosition, string[] taPathSteps, string tsValue, string tsAttribute)
        {
			// An "@name" step puts an attribute on the current node and always ends the path.
			if (taPathSteps[tnPosition].StartsWith("@"))
			{
				XmlAttribute xmlAttribute = toCurrent.OwnerDocument.CreateAttribute(taPathSteps[tnPosition].Substring(1));
				xmlAttribute.Value = tsValue;
				// Appending an attribute whose name is already present removes the old one first,
				// so a repeated "@name" path overwrites the value.
				toCurrent.Attributes.Append(xmlAttribute);
			}
			else
			{
				XmlElement xmlOwnedElement = mXmlStore.CreateElement(taPathSteps[tnPosition]);
				
				// "id='5'" gives id="5" with quotes stripped. A predicate without '=' gives an
				// attribute with an empty value.
				if (tsAttribute != null)
				{
					XmlAttribute xmlAttribute = null;

                    string[] la = tsAttribute.Split('=');

                    if (la.Length > 1)
                    {
                        xmlAttribute = xmlOwnedElement.OwnerDocument.CreateAttribute(la[0]);
                        xmlAttribute.Value = la[1].Replace("\'", "").Replace("\"", "");
                    }
                    else
                    {
                        xmlAttribute = xmlOwnedElement.OwnerDocument.CreateAttribute(tsAttribute);
                        xmlAttribute.Value = string.Empty;
                    }

					xmlOwnedElement.Attributes.Append(xmlAttribute);
				}
				
				toCurrent.AppendChild(xmlOwnedElement);
							
				if (tnPosition < taPathSteps.Length - 1)
				{
					InsertNode(xmlOwnedElement, tnPosition + 1, taPathSteps, tsValue);
				}
				else
				{
					xmlOwnedElement.InnerText = tsValue;
				}
			}
        }
		
		/// <summary>
		/// 
		/// Removes an XML tree.
		/// 
		/// </summary>
		/// <param name="tsXPath">Path to the XML tree.</param>
        public void Remove(string tsXPath)
        {
			// Only the first match is removed, and a path with no match is ignored.
			XmlNode loCurrentXmlNode = mXmlStore.SelectSingleNode(tsXPath);
            if (loCurrentXmlNode is XmlAttribute)
            {
                // An attribute has no parent node; it is removed from its owner element.
                ((XmlAttribute)loCurrentXmlNode).OwnerElement.Attributes.Remove((XmlAttribute)loCurrentXmlNode);
            }
            else if (loCurrentXmlNode != null)
            {
                // Removing the document element leaves the store without a root. The next Insert
                // then skips the root check and can create any root.
                loCurrentXmlNode.ParentNode.RemoveChild(loCurrentXmlNode);
            }
        }
		
		/// <summary>
		/// 
		/// Sets an XML value.  This provides insert/update capabilities.
		/// 
		/// </summary>
		/// <param name="tsXPath">Path to the XML tree.</param>
		/// <param name="tsValue">Value of the specified XML Node.</param>
        public void Set(string tsXPath, string tsValue)
        {
			// Update replaces all children of the first match with text. Missing paths go through
			// Insert and its absolute-path rules.
			if (mXmlStore.SelectSingleNode(tsXPath) != null)
			{
				// When the match is an attribute, this sets its value.
				mXmlStore.SelectSingleNode(tsXPath).InnerText = tsValue;
			}
			else
			{
				Insert(tsXPath, tsValue);
			}
        }
		
		/// <summary>
		/// 
		/// Inputs an XML record with the option of escaped characters.
		/// 
		/// </summary>
		/// <param name="tsXmlInput">XML record to replace the current internal XML record.</param>
        public void Parse(string tsXmlInput)
        {
			// Replaces the whole document with the unescaped input.
			mXmlStore.LoadXml(CFunctions.UnEscape(tsXmlInput));
        }
		
		/// <summary>
		/// 
		/// Outputs the XML record to be sent in the same format as what was input
		/// for the felixible use of escaped characters.
		/// 
		/// </summary>
		/// <returns>String value of the XmlDocument member.</returns>
        public override string ToString()
        {
			// The text includes the declaration that Append adds to an empty store. An empty store
			// gives "".
			return mXmlStore.OuterXml;

        }

        #endregion
		
		/// <summary>
		/// 
		/// Gets a given sub-tree of the current XmlStore member.
		/// 
		/// </summary>
		/// <param name="tsXPath">Path to the sub-tree.</param>
        public string GetSubTree(string tsXPath)
        {
            // Returns the node including its own tags, or null when nothing matches.
            XmlNode loCurrentXmlNode = mXmlStore.SelectSingleNode(tsXPath);
            if (loCurrentXmlNode == null)
            {
                return null;
            }
            else
            {
                return loCurrentXmlNode.OuterXml;
            }
        }
		
		/// <summary>
		/// 
		/// Sets a given sub-tree in the current XmlStore member.
		/// 
		/// </summary>
		/// <param name="tsXPath">Path to the sub-tree.</param>
		/// <param name="tsDocFragment">XML document string to set the sub-tree.</param>
        public void SetSubTree(string tsXPath, string tsDocFragment)
        {
            XmlNode loCurrentXmlNode = mXmlStore.SelectSingleNode(tsXPath);
            if (loCurrentXmlNode == null)
            {
                throw new ArgumentException("XML Node specified in tsXpath arguement does not exist.");
            }

            // The node itself is kept and only its content is replaced. The fragment must be
            // well-formed content.
            loCurrentXmlNode.InnerXml = tsDocFragment;
        }

        /// <summary>
        /// 
        /// Returns the number of nodes the internal XML document
        /// holds for element name matching tsXPath
        /// 
        /// </summary>
        /// <param name="tsXPath">Path to the nodes.</param>
        public int GetCount(string tsXPath)
        {
            // Every selected node is counted, whatever its type. An invalid expression throws
            // XPathException.
            return mXmlStore.SelectNodes(tsXPath).Count;
        }

        public string GetRootElementName()
        {
            // Requires a loaded document; on an empty store DocumentElement is null.
            return mXmlStore.DocumentElement.Name;
        }

        /// <summary>
        /// 
        /// Returns a string array containing the inner text for the xmlnode tsXPath
        /// 
        /// Inputs:
        /// string tsXPath path to the nodes
        /// 
        /// Outputs: None
        /// 
        /// Return: string array of inner texts
        /// </summary>
        public string[] GetValues(string tsXPath)
        {
            XmlNodeList loNodes = mXmlStore.SelectNodes(tsXPath);
            List<string> loStrings = new List<string>();

            // An attribute's InnerText is its value. No match gives an empty array, not the null
            // that Get returns.
            foreach (XmlNode loNode in loNodes)
            {
                loStrings.Add(loNode.InnerText);
            }

            return loStrings.ToArray();
        }

        /// <summary>
        /// Transforms the document with the given XSLT stylesheet text and returns the result.
        /// </summary>
        /// <param name="tsXslt">The XSLT stylesheet itself, not a path to it.</param>
        public string Transform(string tsXslt)
        {
            XslCompiledTransform loTransform = new XslCompiledTransform();
            StringWriter loWriter = new StringWriter();

            XmlTextWriter loXMLWriter = new XmlTextWriter(loWriter);
            // The output is indented, unlike ToString, which returns the document without added
            // indentation.
            loXMLWriter.Formatting = Formatting.Indented;

            // Load without XsltSettings uses the defaults, under which the stylesheet's document()
            // function and embedded script are not enabled. XmlReader.Create with default settings
            // rejects a DTD in the stylesheet text.
            loTransform.Load(XmlReader.Create(new StringReader(tsXslt)));
            loTransform.Transform(mXmlStore, loXMLWriter);

            return loWriter.ToString();
        }

        #region Constructor/Destructors
        /// <summary>
		/// 
		/// Initializes an instance of an XmlDataProcessor object.
        /// All interaction for XmlRecord manipulation is through the IDataProcessor
		/// interface.  
		/// 
		/// </summary>
        public CXMLDataProcessor()
        {
            mXmlStore = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched when XML is loaded.
            mXmlStore.XmlResolver = null;
        }

        /// <summary>
		/// 
		/// Initializes an instance of an XmlDataProcessor object.
        /// All interaction for XmlRecord manipulation is through the IDataProcessor
		/// interface.  
		/// 
		/// </summary>
		/// <param name="tsXmlInput">XML record to use for the constructor input.</param>
		public CXMLDataProcessor(string tsXmlInput) : this()
		{
			// Null or empty input leaves an empty document.
			if (tsXmlInput == null || tsXmlInput == "")
			{
				return;
			}
			
			// Malformed input makes LoadXml throw XmlException.
			mXmlStore.LoadXml(CFunctions.UnEscape(tsXmlInput));
		}
        #endregion

        public eDataProcessorType DataProcessorType
        {
            // The enum member is found by this class's name, so renaming the class requires a
            // matching eDataProcessorType member.
            get { return (eDataProcessorType)Enum.Parse(typeof(eDataProcessorType), this.GetType().Name); }
        }
    }
}
