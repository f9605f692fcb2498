using System;
using System.Windows.Forms;

namespace System.Windows.Forms
{
  public static class LinkLabelExtensions
  {
    public static void ParseLinks(this LinkLabel linkControl)
    {
      linkControl.ParseLinks(linkControl.Text, 0);
    }

    #region extension methods on LinkLabel object

    /// <summary>
    /// Parses the text for links (tags) and converts them into LinkLabel.Link objects.
    /// </summary>
    public static void ParseLinks(this LinkLabel linkControl, string text, int start = 0)
    {
      // Handles only tags in the form <A href="...">title</A> or <A href="..." />. Each tag is
      // replaced by its title and recorded as a Link over that span.
      int absoluteTagStart = 0;
      int tagLength = 0;
      linkControl.Links.Clear();
      int PreviousStart = -1;
      // The loop stops when start no longer advances. An iteration that throws leaves start
      // unchanged, so it ends the loop too.
      while (PreviousStart < start)
      {
        try
        {
          // Parsing stops after 31 links.
          if (linkControl.Links.Count > 30)
          {
            break;
          }

          PreviousStart = start;
          string tagTitle = null;
          string link = null;
          int pos = start;
          // The space in "<A " is needed, so "<a>" without attributes and tags like "<ABBR" are
          // not matched.
          int absoluteStart = text.IndexOf("<A ", start, StringComparison.InvariantCultureIgnoreCase);
          if (absoluteStart < 0)
          {
            //No <A> exists
            break;
          }
          pos = absoluteStart + 3;

          absoluteTagStart = text.IndexOf("href=\"", pos, StringComparison.InvariantCultureIgnoreCase);
          if (absoluteTagStart < 0)
          {
            //no href= exists
            break;
          }
          pos = absoluteTagStart + 6;
          absoluteTagStart = text.IndexOf("\"", pos);
          if (absoluteTagStart < 0)
          {
            //No closing quote exists
            break;
          }
          link = text.Substring(pos, absoluteTagStart - pos);
          pos = absoluteTagStart + 1;
          int absoluteOpenTagClose = text.IndexOf(">", pos);
          int absoluteSelfTagClose = text.IndexOf("/>", pos);
          if (absoluteOpenTagClose < 0)
          {
            //No closing > exists
            break;
          }
          // A "/>" that comes before the first ">" marks a self-closing tag, and its href doubles
          // as the title.
          if (absoluteSelfTagClose >= 0 && absoluteSelfTagClose < absoluteOpenTagClose)
          {
            //self closing tag
            tagTitle = link;
            tagLength = absoluteSelfTagClose + 2 - absoluteStart;
          }
          else
          {
            pos = absoluteOpenTagClose + 1;
            absoluteTagStart = text.IndexOf("</A>", pos, StringComparison.InvariantCultureIgnoreCase);

            if (absoluteTagStart < 0)
            {
              //No </A> exists
              break;
            }

            //title is the text between the opening and closing tags(now)
            tagTitle = text.Substring(pos, absoluteTagStart - pos);

            //calculate length of the enter tag
            tagLength = absoluteTagStart + 4 - absoluteStart;
          }

          //strip the tag out
          text = string.Format("{0}{1}{2}", text.Substring(0, absoluteStart), tagTitle, text.Substring(absoluteStart + tagLength, text.Length - absoluteStart - tagLength));

          //add a link for this tag to the link collection
          linkControl.Links.Add(new LinkLabel.Link(absoluteStart, tagTitle.Length, link));

          //pick up where we would be if the tag wasn't there.
          //that means just after the tag title.
          //note that the tagTitle might recurively contain tags.
          start = absoluteStart + tagTitle.Length;
        }
        catch (Exception ex)
        {
          System.Diagnostics.Debug.WriteLine(ex);
          //do something with the exception, but ignore it and continue
          //it could just be a close tag with no open tag and shouldn't
          //stop us processing the rest of the controls text
        }
      } //While

      //if there was an error in the initial Substring for loop
      //assume the tag was invalid and set the text as is
      try
      {
        linkControl.Text = text;
      }
      catch (Exception ex)
      {
        System.Diagnostics.Debug.WriteLine(ex);
      }
    }
    #endregion extension methods on LinkLabel object
  }
}
