/*
 * Copies an XML file node by node from a forward-only reader into an indented writer, replacing
 * attribute values that callers register as changes. Construction opens both ends and places the
 * reader on the first content node. Callers then drive Read and the Write methods, adding changes
 * with AddAttributeChange before calling WriteAttributes for the element. WriteEndDocument must
 * come last: it closes both ends and, in replace mode, copies the temp output over the input and
 * deletes it.
 */
namespace XmlNet.CS
{
	using System;
	using System.Xml;
	using System.IO;
	using System.Data;

	public class XmlTextReadWriter
	{
		private XmlTextReader	m_reader;
		private XmlTextWriter	m_writer;

		protected bool			m_ReplaceFile = false;
		/// <summary>
		/// Relative path, so it resolves against the process working directory.
		/// </summary>
		protected string		m_tempOutputFile = "__temp.xml";
		
		protected string		m_InputFile;
		protected Stream		m_OutputStream;
		protected DataTable		m_tableOfChanges;

		public XmlTextReader Reader
		{
			get
			{
				return m_reader;
			}
		}

		public XmlTextWriter Writer
		{
			get
			{
				return m_writer;
			}
		}

		public XmlNodeType NodeType
		{
			get
			{
				return m_reader.NodeType;
			}
		}

		/// <summary>
		/// Rewrites inputFile in place: output goes to the temp file until WriteEndDocument copies
		/// it back.
		/// </summary>
		public XmlTextReadWriter(string inputFile)
		{
			m_InputFile = inputFile;
			m_ReplaceFile = true;
			m_OutputStream = new FileStream(m_tempOutputFile, FileMode.Create);
			InitializeComponents();
		}

		public XmlTextReadWriter(string inputFile, string outputFile)
		{
			m_InputFile = inputFile;
			// Writing straight to the input path would truncate it through FileMode.Create before
			// the reader opens it.
			if (inputFile == outputFile) {
				outputFile = m_tempOutputFile;
				m_ReplaceFile = true; 
			}
			m_OutputStream = new FileStream(outputFile, FileMode.Create);
			InitializeComponents();
		}

		/// <summary>
		/// Replace mode stays off; WriteEndDocument closes the writer, which also closes this
		/// stream.
		/// </summary>
		public XmlTextReadWriter(string inputFile ,Stream outputStream)
		{
			m_InputFile = inputFile;
			this.m_OutputStream = outputStream;
			InitializeComponents();
		}

		public void WriteStartDocument()
		{
			m_writer.WriteStartDocument();
			m_writer.WriteComment(string.Format("Modified: {0}",DateTime.Now.ToString()));
		}

		public void WriteStartDocument(bool defComment, string comment)
		{
			m_writer.WriteStartDocument();
			if (defComment)
				m_writer.WriteComment(string.Format("Modified: {0}",DateTime.Now.ToString()));
			if(comment!=null && comment!="")
				m_writer.WriteComment(comment);
		}

		public bool Read()
		{
			return m_reader.Read();
		}

		public void WriteEndDocument()
		{
			m_writer.WriteEndDocument();
			m_reader.Close();
			m_writer.Close();
			if (m_ReplaceFile) {
				File.Copy(m_tempOutputFile,m_InputFile,true);
				File.Delete(m_tempOutputFile);
			}
		}

		public void AddAttributeChange(string node, string attrib, string oldVal, string newVal)
		{
			DataRow dr = m_tableOfChanges.NewRow();
			dr["Node"] = node;
			dr["Attribute"] = attrib;
			dr["OldValue"] = oldVal;
			dr["NewValue"] = newVal;
			m_tableOfChanges.Rows.Add(dr);
			m_tableOfChanges.AcceptChanges();
		}

		public void WriteAttributes(string nodeName)
		{
			if (m_reader.HasAttributes) {

				DataView dv = new DataView(m_tableOfChanges);
				// Quotes are doubled so a value like O'Brien becomes 'O''Brien' instead of ending
				// the literal.
				dv.RowFilter = "Node='" + EscapeFilterValue(nodeName) + "'";
			
				while (m_reader.MoveToNextAttribute()) {
					m_writer.WriteStartAttribute(m_reader.Prefix, m_reader.LocalName, m_reader.NamespaceURI);
					
					// A change applies only when node, attribute local name and current value all
					// match; with duplicate matches the first row wins.
					DataRow[] rows = m_tableOfChanges.Select(dv.RowFilter + " AND Attribute='" + EscapeFilterValue(m_reader.LocalName) + "' AND OldValue='" + EscapeFilterValue(m_reader.Value) + "'");	
					if (rows.Length > 0){
						DataRow dr = rows[0];
						m_writer.WriteString(dr["NewValue"].ToString());
					}
					else
						m_writer.WriteString(m_reader.Value);
					m_writer.WriteEndAttribute();
				}
			}
			// Returns the reader from the last attribute to its element so the next Read moves on
			// to the following node.
			m_reader.MoveToElement();
			// Every pending change is dropped here, including rows registered for other node
			// names.
			m_tableOfChanges.Rows.Clear();
			m_tableOfChanges.AcceptChanges();
		}

		private static string EscapeFilterValue(string value)
		{
			if (value == null)
				return value;
			return value.Replace("'", "''");
		}

		protected void InitializeComponents()
		{
			m_tableOfChanges = new DataTable();
			m_tableOfChanges.Columns.Add(new DataColumn("Node", typeof(string)));
			m_tableOfChanges.Columns.Add(new DataColumn("Attribute", typeof(string)));
			m_tableOfChanges.Columns.Add(new DataColumn("OldValue", typeof(string)));
			m_tableOfChanges.Columns.Add(new DataColumn("NewValue", typeof(string)));
			
			m_reader = new XmlTextReader(m_InputFile);
			m_writer = new XmlTextWriter(m_OutputStream, null);
			m_reader.WhitespaceHandling = WhitespaceHandling.None;
			m_writer.Formatting = Formatting.Indented;
			// MoveToContent skips the declaration, comments and processing instructions, leaving
			// the reader on the first content node.
			m_reader.Read();
			m_reader.MoveToContent();
		}
	}
}
