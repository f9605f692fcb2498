/*
 * Holds descriptive metadata for a file (identifier, names, description, link and version) and
 * renders it either as an HTML header block or as XML prefixed with comment markers. The HTML
 * properties, file name, compiled type and compile errors are marked to be left out of XML
 * serialization, while Version is written through XmlVersion.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
	[System.Serializable]
	public class MTFileInfoHeader
	{
		private string _shortName;
		public string ID { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Getting returns Name whenever the stored value is null, empty or whitespace, so setting
		/// "  " still reads back Name.
		/// </summary>
		public string ShortName { get { if (string.IsNullOrWhiteSpace(_shortName)) { return Name; } else { return _shortName; } } set { _shortName = value; } }
		public string Description { get; set; }

		public string MoreInfoURL { get; set; }

		[XmlIgnore]
		public string HTMLDescription
        {
			get
            {
				// With no description the property returns null rather than a header-only table.
				if (string.IsNullOrWhiteSpace(Description)) return null;
				// The link text is appended inside the same div, after the description.
				string more = string.IsNullOrWhiteSpace(MoreInfoURL) ? "" : string.Format("<br>Click <a href=\"{0}\">here for more details</a>", MoreInfoURL);
				string ret = string.Format(@"
<table><tr>
  <td><parm></parm></td>
  <td><b><parm>{0}</parm></b></td>
</tr></table>
<parm><hr noshade size=1 style='margin:2' color=#0066cc></parm>
<div style='margin:1 12'><parm>{1}{2}</parm></div>
", Name, Description, more);

				return ret;
			}
        }

		[XmlIgnoreAttribute]
		public string HTMLDescriptionNoURL
		{
			get
			{
				string desc = Description;
				if (string.IsNullOrWhiteSpace(desc)) return null;
				// Unlike HTMLDescription, no more-info link is added here.
				desc = desc.ReplaceAll("<A ", "<Axxx ");
				string ret = string.Format(@"
<table><tr>
  <td><parm></parm></td>
  <td><b><parm>{0}</parm></b></td>
</tr></table>
<parm><hr noshade size=1 style='margin:2' color=#0066cc></parm>
<div style='margin:1 12'><parm>{1}</parm></div>
", Name, desc);

				return ret;
			}
		}


		[XmlIgnore]
		public string FileName { get; set; }
		[XmlElement(Type = typeof(PRIRONOR.Util.XmlVersion))]
		public System.Version Version { get; set; }
		public override string ToString() { return Name; }
		[XmlIgnore]
		public System.Type CompiledType { get; set; }
		public string GetXML()
        {
			string s = PRIRONOR.Util.Serializer.Serialize(this, true, false);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			var reader = new System.IO.StringReader(s);
			while (true)
			{
				string str = reader.ReadLine();
				if (str == null) { break; }
				// Each serialized line gets a "//" prefix, so the whole XML becomes a block of
				// line comments.
				sb.Append("//");
				sb.AppendLine(str);
			}
			return sb.ToString();
		}
		[XmlIgnore]
		public string CompileErrors { get; set; }
	}

}
