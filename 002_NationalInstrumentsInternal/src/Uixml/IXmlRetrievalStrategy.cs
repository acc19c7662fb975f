using System.Collections.Generic;

namespace NationalInstruments.Internal.Uixml
{
    /// <summary>
    /// Basic abstraction for how to communicate with a server-type component to retrieve data, regardless of transport strategy.
    /// </summary>
    /// <remarks>
    /// <para>For more information about threading, see topic <see href="cref= 'Threading_Model_for_UIXML' "/>.</para>
    /// </remarks>
    public interface IXmlRetrievalStrategy
    {
        /// <summary>
        /// Gets the XML for the Bindings.xml file.       
        /// </summary>
        void BeginGetBindingsXml(XmlRetrievedCallback callback);
        /// <summary>
        /// Gets the XML for the SharedTemplates.xml file. 
        /// </summary>
        void BeginGetSharedTemplatesXml(XmlRetrievedCallback callback);
        
        /// <summary>
        /// Shared multi-properties use XPath to consolidate XML into one file for easier management.
        /// </summary>
        /// <remarks>
        /// ItemName format is SharedPropertyName/DefinitionName.
        /// Gets the individual definition XML (containing rows, views, and other properties) for the item's ItemDefinition.
        /// </remarks>
        void BeginGetItemDefinitionXml(System.Collections.Generic.ICollection<string> itemNamesToFetch, XmlRetrievedCallback callback);
    }
}
