/*
 * Models a hot-spot question whose answer areas are groups of rectangles, each with an optional
 * name, an optional value and a value type. Groups and rectangles read and write their own XML
 * through IXmlSerializable. HotSpotGroup.ReadXml walks a group's children up to its end tag and
 * hands each rectangle element to HotSpotRectangle.ReadXml. Unknown nodes go to
 * XmlUtilities.DestroyUnknownNode, and WriteXml writes the same layout back. Hit-testing asks each
 * rectangle of a group in turn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ValvoTia.Utilities;

namespace ValvoTia.ZenriVex.Models
{
    public class TWHotSpotQuestionModel : TWQuestionModel
    {
        public GroupBlock areas = new GroupBlock();
        /// <summary>
        /// Stored as a string produced by ToLorvoniaBoolean rather than as a bool, like the other
        /// flags in the question models.
        /// </summary>
        public string showCorrectAnswerAreas = Utilities.Extensions.ToLorvoniaBoolean(true);

        public class GroupBlock
        {
            /// <summary>
            /// With XmlElement, each group is written as a repeated &lt;group&gt; element directly
            /// inside &lt;areas&gt;, with no extra wrapper for the list.
            /// </summary>
            [XmlElement]
            public List<HotSpotGroup> group {get;set;}
            public GroupBlock()
            {
                group = new List<HotSpotGroup>();
            }
        }

        public class HotSpotGroup : IXmlSerializable
        {
            public string name;
            /// <summary>
            /// When null, no &lt;value&gt; element is written, and reading a group that has no
            /// &lt;value&gt; leaves it null.
            /// </summary>
            public double? value = null;
            public TTValueType valueType = TTValueType.Correct;

            public List<HotSpotRectangle> shapes = new List<HotSpotRectangle>();

            public void Add(HotSpotRectangle newSpot)
            {
                shapes.Add(newSpot);
            }

            /// <summary>
            /// Returns true as soon as any rectangle holds the point, and false for a group with no
            /// shapes. RectangleF.Contains includes the left and top edges but not the right and
            /// bottom ones. For a rectangle at 10,10 with size 20x20, the point (10,10) is inside
            /// and (30,15) is not.
            /// </summary>
            public bool Contains(float x, float y)
            {
                foreach (HotSpotRectangle r in shapes)
                {
                    if (r.Contains(x, y))
                        return true;
                }
                return false;
            }

            #region IXmlSerializable Members

            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// Expects the reader to be on the &lt;group&gt; start tag. A self-closing group is
            /// stepped over and keeps its default name, value and value type.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    return;
                }

                reader.Read();
                // Every branch below must move the reader forward, or this loop never reaches
                // </group>.
                while (reader.NodeType != XmlNodeType.EndElement || reader.Name != "group")
                {
                    switch (reader.Name)
                    {
                        case "shapes":
                            reader.Read();
                            // Collects rectangles until </shapes>; any other node inside the block
                            // is discarded.
                            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != "shapes")
                            {
                                switch (reader.Name)
                                {
                                    case "rectangle":
                                        HotSpotRectangle newRect = new HotSpotRectangle();
                                        // The rectangle reads its own attributes and then moves
                                        // one node forward, which steps past a self-closing
                                        // <rectangle/> such as WriteXml produces.
                                        newRect.ReadXml(reader);
                                        this.Add(newRect);
                                        break;

                                    default:
                                        XmlUtilities.DestroyUnknownNode(reader);
                                        break;
                                }
                            }

                            reader.Read();// Skip </shapes>
                            break;

                        case "name":
                            this.name = reader.ReadElementContentAsString();
                            break;

                        case "value":
                            // Parsed in XML number format, which matches the XmlConvert.ToString
                            // used on write.
                            this.value = reader.ReadElementContentAsDouble();
                            break;

                        case "valuetype":
                            // The value type is stored as its integer (-1, 0 or 1) and cast
                            // straight back, so an integer outside those is still accepted as an
                            // enum value.
                            this.valueType = (TTValueType)reader.ReadElementContentAsInt();
                            break;

                        default:
                            XmlUtilities.DestroyUnknownNode(reader);
                            break;
                    }
                }
                reader.Read(); //Skip </group>
            }

            public void WriteXml(XmlWriter writer)
            {
                // A group with no shapes writes no children at all. Reading it back gives a null
                // name, a null value and the Correct value type.
                if (shapes.Count > 0)
                {
                    if (name != null)
                        writer.WriteElementString("name", name);

                    if (value != null)
                        writer.WriteElementString("value", XmlConvert.ToString(this.value.Value));

                    // When shapes exist, the value type is always written, even when it is the
                    // default.
                    writer.WriteElementString("valuetype", ((int)this.valueType).ToString());

                    writer.WriteStartElement("shapes");
                    foreach (HotSpotRectangle shape in shapes)
                    {
                        shape.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                }
            }

            #endregion IXmlSerializable Members
        }

        /// <summary>
        /// Stores one axis-aligned rectangle. Its XML holds the four edge coordinates, and on read
        /// they are turned back into a position plus width and height.
        /// </summary>
        public class HotSpotRectangle : IXmlSerializable
        {
            private RectangleF rectangle;

            public RectangleF RawRectangle 
            { 
                get
                {
                    return rectangle;
                }
            }

            public PointF topLeft 
            { 
                get
                {
                    return new PointF(rectangle.Left, rectangle.Top);
                }
            }

            public PointF bottomRight 
            { 
                get
                {
                    // Equal to RectangleF.Right and Bottom, the corner diagonally opposite
                    // topLeft.
                    return new PointF(rectangle.Left + rectangle.Width, rectangle.Top + rectangle.Height);
                }
            }

            public HotSpotRectangle()
            {
            }

            public HotSpotRectangle(RectangleF newRect)
            {
                rectangle = newRect;
            }

            public bool Contains(float x, float y)
            {
                return rectangle.Contains(x, y);
            }

            #region IXmlSerializable Members

            public XmlSchema GetSchema()
            {
                return null;
            }

            /// <summary>
            /// A missing or unparsable attribute becomes 0. Reading and writing use the invariant
            /// culture, so the XML is the same under every locale.
            /// </summary>
            public void ReadXml(XmlReader reader)
            {
                float.TryParse(reader.GetAttribute("left"), NumberStyles.Float, CultureInfo.InvariantCulture, out float left);
                float.TryParse(reader.GetAttribute("top"), NumberStyles.Float, CultureInfo.InvariantCulture, out float top);
                float.TryParse(reader.GetAttribute("right"), NumberStyles.Float, CultureInfo.InvariantCulture, out float right);
                float.TryParse(reader.GetAttribute("bottom"), NumberStyles.Float, CultureInfo.InvariantCulture, out float bottom);

                // For example, left 10, top 20, right 50 and bottom 80 give width 40 and height
                // 60. If right is less than left, the width comes out negative.
                rectangle = new RectangleF(left, top, right - left, bottom - top);
                // Moves past the rectangle element itself, and assumes it has no child nodes.
                reader.Read();
            }

            public void WriteXml(XmlWriter writer)
            {
                writer.WriteStartElement("rectangle");
                writer.WriteAttributeString("left", rectangle.Left.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("top", rectangle.Top.ToString(CultureInfo.InvariantCulture));
                // Right and Bottom equal Left+Width and Top+Height, so the same edges that were
                // read are written back.
                writer.WriteAttributeString("right", rectangle.Right.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("bottom", rectangle.Bottom.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            #endregion IXmlSerializable Members
        }
    }
}
