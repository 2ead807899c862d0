/*
 * Copies INPUT to OUTPUT node by node through XmlTextReadWriter, recording one attribute change
 * per element; only elements, end tags, text, comments and CDATA are copied, and the do-while
 * handles the current node before calling Read.
 */
#:project ../src/XmlReadWriter_CS
namespace XmlNet.CS
{
	using System.Xml;

	public class Example
	{
		// Arguments: INPUT OUTPUT NODE ATTRIBUTE OLDVALUE NEWVALUE
		public static void Main(string[] args)
		{
			XmlTextReadWriter rw = new XmlTextReadWriter(args[0], args[1]);
			rw.WriteStartDocument();
			do {
				switch (rw.NodeType) {
					case XmlNodeType.Element:
						// Read before anything is written; an empty element has no EndElement
						// node, so it is closed right here.
						bool empty = rw.Reader.IsEmptyElement;
						rw.Writer.WriteStartElement(rw.Reader.Prefix, rw.Reader.LocalName, rw.Reader.NamespaceURI);
						// Arguments 2 to 5 map to NODE, ATTRIBUTE, OLDVALUE and NEWVALUE.
						rw.AddAttributeChange(args[2], args[3], args[4], args[5]);
						rw.WriteAttributes(rw.Reader.Name);
						if (empty)
							rw.Writer.WriteEndElement();
						break;
					case XmlNodeType.EndElement:
						rw.Writer.WriteFullEndElement();
						break;
					case XmlNodeType.Text:
						rw.Writer.WriteString(rw.Reader.Value);
						break;
					case XmlNodeType.Comment:
						rw.Writer.WriteComment(rw.Reader.Value);
						break;
					case XmlNodeType.CDATA:
						rw.Writer.WriteCData(rw.Reader.Value);
						break;
				}
			} while (rw.Read());
			rw.WriteEndDocument();
		}
	}
}
