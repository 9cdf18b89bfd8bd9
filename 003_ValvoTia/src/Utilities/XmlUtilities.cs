using System;
using System.Xml;

namespace ValvoTia.Utilities
{
    /// <summary>
    /// Helper for encoding and decoding XML
    /// </summary>
    static class XmlUtilities
    {
        /// <summary>
        ///   Destroys the unknown node.
        /// </summary>
        /// <param name="reader">The reader.</param>
        internal static void DestroyUnknownNode(XmlReader reader)
        {
            // Skips the current node: an element is consumed with its whole subtree, any other
            // node advances one step.
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    reader.ReadOuterXml();
                    break;
                default:
                    // None means the reader has nothing left, so reading on would never advance.
                    if (reader.NodeType == XmlNodeType.None)
                        throw new Exception("XML Parsing Expception");
                    reader.Read();
                    break;
            }
        }
    }
}
