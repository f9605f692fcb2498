// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Linq;

namespace C1.Win.C1Themes
{
    /// <summary>
    /// A named set of values addressed by paths such as "WinForms\Containers\BackColor".
    /// A theme file is XML: the root's Name attribute names the theme (else the file name does),
    /// and every leaf element holds a value whose path is the chain of element names below the root.
    /// </summary>
    public class C1Theme
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        public C1Theme(string name) { Name = name; }

        public string Name { get; set; }

        public bool HasValue(string path) => values.ContainsKey(path);

        /// <summary>The colour at the path; a path the theme lacks throws, as the callers expect.</summary>
        public Color GetColor(string path)
        {
            if (!values.TryGetValue(path, out string s))
                throw new KeyNotFoundException("Theme " + Name + " has no value at " + path);
            return (Color)new ColorConverter().ConvertFromInvariantString(s);
        }

        public void SetColor(string path, Color value) => values[path] = new ColorConverter().ConvertToInvariantString(value);

        public static C1Theme Load(string file)
        {
            var root = XDocument.Load(file).Root;
            var theme = new C1Theme((string)root.Attribute("Name") ?? Path.GetFileNameWithoutExtension(file));
            Read(theme, root, "");
            return theme;
        }

        static void Read(C1Theme theme, XElement el, string path)
        {
            foreach (var child in el.Elements())
            {
                string p = path.Length == 0 ? child.Name.LocalName : path + "\\" + child.Name.LocalName;
                if (child.HasElements) Read(theme, child, p);
                else theme.values[p] = child.Value.Trim();
            }
        }
    }
}
