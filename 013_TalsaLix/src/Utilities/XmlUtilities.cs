/*
 * Skips the node an XmlReader is on. An element is skipped together with its whole subtree through
 * ReadOuterXml; any other node is skipped with a single Read.
 */
using System;
using System.Xml;

namespace TalsaLix.Utilities
{
    static class XmlUtilities
    {
        internal static void DestroyUnknownNode(XmlReader reader)
        {
            switch (reader.NodeType)
            {
                // NodeType None means the reader is before its first node or past the end, so
                // there is nothing to skip.
                case XmlNodeType.None:
                    throw new Exception("XML Parsing Expception");
                case XmlNodeType.Element:
                    reader.ReadOuterXml();
                    break;
                default:
                    reader.Read();
                    break;
            }
        }
    }
}
