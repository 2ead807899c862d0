/*
 * xUnit tests run a copy loop through XmlTextReadWriter into a new file, back into the input file,
 * and into a caller's stream, then compare the output root with an expected string. Others check
 * the comments written by WriteStartDocument, and that a change applies only where node name,
 * attribute name and old value all match.
 */
namespace XmlNet.CS
{
	using System.IO;
	using System.Linq;
	using System.Xml;
	using System.Xml.Linq;
	using Xunit;

	public class XmlTextReadWriterTests
	{
		/// <summary>
		/// xUnit makes a new instance per test, so each test gets its own directory for in.xml and
		/// out.xml.
		/// </summary>
		private string m_dir = Directory.CreateTempSubdirectory().FullName;

		private const string Books = "<books><book id=\"1\" lang=\"en\">Dune</book><author id=\"1\" lang=\"en\" /></books>";
		/// <summary>
		/// Only book's lang differs; author keeps "en" because its node name does not match.
		/// </summary>
		private const string Changed = "<books><book id=\"1\" lang=\"de\">Dune</book><author id=\"1\" lang=\"en\" /></books>";

		private string Input(string xml)
		{
			string path = Path.Combine(m_dir, "in.xml");
			File.WriteAllText(path, xml);
			return path;
		}

		private static string Root(XDocument doc)
		{
			// Only the root is compared, so the declaration and top-level comments do not affect
			// these checks.
			return doc.Root.ToString(SaveOptions.DisableFormatting);
		}

		// The caller's copy loop, recording book/lang OLDVALUE -> de before each element.
		private static void Copy(XmlTextReadWriter rw, string oldValue = "en")
		{
			do {
				switch (rw.NodeType) {
					case XmlNodeType.Element:
						bool empty = rw.Reader.IsEmptyElement;
						rw.Writer.WriteStartElement(rw.Reader.Prefix, rw.Reader.LocalName, rw.Reader.NamespaceURI);
						rw.AddAttributeChange("book", "lang", oldValue, "de");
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
				}
			} while (rw.Read());
			rw.WriteEndDocument();
		}

		[Fact]
		public void CopyToNewFileChangesTheRecordedAttribute()
		{
			string output = Path.Combine(m_dir, "out.xml");
			XmlTextReadWriter rw = new XmlTextReadWriter(Input(Books), output);
			// Per StartDocumentComments, false with null writes no comment.
			rw.WriteStartDocument(false, null);
			Copy(rw);
			Assert.Equal(Changed, Root(XDocument.Load(output)));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RewriteInPlace(bool oneArgument)
		{
			string input = Input(Books);
			// Both constructor forms rewrite the input file itself.
			XmlTextReadWriter rw = oneArgument ? new XmlTextReadWriter(input) : new XmlTextReadWriter(input, input);
			rw.WriteStartDocument(false, null);
			Copy(rw);
			Assert.Equal(Changed, Root(XDocument.Load(input)));
			// A relative path, so this checks the process's current directory.
			Assert.False(File.Exists("__temp.xml"));
		}

		[Fact]
		public void WriteToCallersStream()
		{
			MemoryStream stream = new MemoryStream();
			XmlTextReadWriter rw = new XmlTextReadWriter(Input(Books), stream);
			rw.WriteStartDocument(false, null);
			Copy(rw);
			// ToArray gives a new stream at position 0, so loading starts at the beginning
			// whatever the written stream's position.
			Assert.Equal(Changed, Root(XDocument.Load(new MemoryStream(stream.ToArray()))));
		}

		[Theory]
		[InlineData(null, null, "Modified")]
		[InlineData(true, "note", "Modified|note")]
		[InlineData(false, "note", "note")]
		[InlineData(false, "", "")]
		[InlineData(false, null, "")]
		public void StartDocumentComments(bool? defComment, string comment, string expected)
		{
			string output = Path.Combine(m_dir, "out.xml");
			XmlTextReadWriter rw = new XmlTextReadWriter(Input(Books), output);
			if (defComment == null)
				rw.WriteStartDocument();
			else
				rw.WriteStartDocument(defComment.Value, comment);
			Copy(rw);
			XDocument doc = XDocument.Load(output);
			// Keeps each comment's text up to its first colon, so a default comment followed by
			// "note" joins to "Modified|note".
			Assert.Equal(expected, string.Join("|", doc.Nodes().OfType<XComment>().Select(c => c.Value.Split(':')[0])));
		}

		[Fact]
		public void ChangeMatchesNodeAttributeAndOldValue()
		{
			string output = Path.Combine(m_dir, "out.xml");
			// Only the first book matches on node, attribute and old value; the second has another
			// value and author another node name.
			XmlTextReadWriter rw = new XmlTextReadWriter(Input("<books><book lang=\"it's\" /><book lang=\"en\" /><author lang=\"it's\" /></books>"), output);
			rw.WriteStartDocument(false, null);
			Copy(rw, "it's");
			Assert.Equal("<books><book lang=\"de\" /><book lang=\"en\" /><author lang=\"it's\" /></books>", Root(XDocument.Load(output)));
		}
	}
}
