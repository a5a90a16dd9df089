using System.Xml;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// XPath queries on application design documents.
    /// </summary>
    public class XMLHandler
    {
        /// <summary>
        /// Selects the nodes that match the XPath. The prefix "commonSA" stands for the namespace the
        /// document's root element declares for it (src builds fragments as
        /// &lt;XMLFrag xmlns:commonSA="..."&gt;), or else for the root element's own namespace.
        /// </summary>
        public static XmlNodeList GetXPathNodes(XmlDocument document, string xpath)
        {
            XmlElement root = document.DocumentElement;
            string commonSA = root.GetNamespaceOfPrefix("commonSA");
            if (commonSA.Length == 0)
                commonSA = root.NamespaceURI;
            XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace("commonSA", commonSA);
            return document.SelectNodes(xpath, namespaces);
        }
    }
}
