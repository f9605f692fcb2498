// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace C1.Win.C1SuperTooltip
{
    /// <summary>A label for HTML text: shows the text without its tags; a click on it raises LinkClicked with the first link's href.</summary>
    public class C1SuperLabel : Label
    {
        string html = "";

        public override string Text
        {
            get => html;
            set { html = value ?? ""; base.Text = System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", "")); }
        }

        public event C1SuperLabelLinkClickedEventHandler LinkClicked;

        protected override void OnClick(System.EventArgs e)
        {
            base.OnClick(e);
            Match m = Regex.Match(html, "href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
            if (m.Success) LinkClicked?.Invoke(this, new C1SuperLabelLinkClickedEventArgs(m.Groups[1].Value));
        }
    }
}
