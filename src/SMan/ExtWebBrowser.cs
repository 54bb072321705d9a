/*
 * Extends the WinForms browser control with two ways of building a page: appending markup to the
 * sHtmldoc string, and creating DOM elements in the Htmldoc document that the constructor opens.
 * The string builders escape their text and wrap it in tags, and AddHtmlLink writes to both the
 * string and the DOM. SetText, GetHtmlDocument, AppendText and AddHtmlElementEventHandler use
 * Invoke to move their work onto the control's thread when called from another thread.
 * AppendLinewLinks turns markers of the form "[c]" into anchors whose href is that single
 * character, then appends the result to the displayed page.
 */
using System;
using System.Linq;
using System.Net;


using System.Windows.Forms;
using System.Drawing;


namespace SMan
{
    class ExtWebBrowser:WebBrowser
    {
        public HtmlDocument Htmldoc ;
        /// <summary>
        /// Markup collected by the AddTextElement overloads, HtmldocAppendText and both link
        /// methods; no method in this class loads it into the control.
        /// </summary>
        public string sHtmldoc = "";

        public ExtWebBrowser()
        {
            // Setting DocumentText first makes Document non-null, so OpenNew can be called on the
            // next line; without a browser engine (Mono) Document stays null and so does Htmldoc.
            DocumentText = " ";
            Htmldoc = Document?.OpenNew(true);
        }
        public HtmlElement AddHtmlElement(HtmlElement parent, string element, string InnerText, string[,] attribute)
        {
            HtmlElement newElement = AddHtmlElement(parent, element, InnerText);

            // Each row of the n-by-2 array is a name/value pair, e.g. {{"href","x"}} sets
            // href="x"; an array with zero rows adds no attributes.
            for (int i = 0; i < attribute.GetLength(0); i++)
            {
                newElement.SetAttribute(attribute[i, 0], attribute[i, 1]);
            }
            return newElement;
        }
        public HtmlElement AddHtmlElement(HtmlElement parent, string element, string InnerText = "")
        {
            // Depends on the Htmldoc set by the constructor; when that is null, this line throws.
            HtmlElement newElement = Htmldoc.CreateElement(element);

            newElement.InnerText = InnerText;
            parent.AppendChild(newElement);

            return newElement;
        }
        public HtmlElement AddHtmlLink(HtmlElement parent, string link, string attribute, string text)
        {
            // The attribute text is placed raw inside the tag and appears only in this string
            // form; the DOM anchor below gets just href and text.
            string s = "<a href=" + "\"" + link + "\" " + attribute + ">" + text + "</a>";
            sHtmldoc += s;

            return AddHtmlElement(parent, "a", text, new string[,] { { "href", link } });

        }

        public void AddTextElement(string element)
        {
            AddTextElement(element, "");
        }
        public void AddTextElement(string element, string value)
        {
            // Either branch ends in the three-argument overload with no style, where an empty
            // value emits only the opening tag.
            if (value == "")
                AddTextElement(element, "", "");
            else
                AddTextElement (element, "", value);
        }
        public void AddTextElement(string element,string style,string value)
        {
            
            // An empty value writes just "<element>" with no closing tag, e.g. "br" gives "<br>".
            if (value == "")
                sHtmldoc += "<" + element + ">";
            else
            {
                // Short values swap spaces for &nbsp; so runs of spaces keep their width; values
                // of 80 or more characters keep normal spaces.
                if (value.Length < 80 )
                {
                    // Ampersands are escaped first so the &nbsp;, &lt; and &gt; entities added
                    // next are not turned into &amp;nbsp; and the like; "a  b" becomes
                    // "a&nbsp;&nbsp;b".
                    value = value.Replace("&", "&amp;");
                    value = value.Replace(" ", "&nbsp;");
                    value = value.Replace("<", "&lt;");
                    value = value.Replace(">", "&gt;");
                }
                else  { value = WebUtility.HtmlEncode(value); } // do not replace spaces in logfile, formatted logs seem to hang browser when too long

                    // The style goes inside quotes with a trailing space, e.g. "color:red" gives
                    // <p style="color:red " >.
                    if (style == "")
                    sHtmldoc += "<" + element + ">" + value + "</" + element + ">";
                else
                    sHtmldoc += "<" + element + " style=\"" + style + " \" >" + value + "</" + element + ">";
            }
           
        }
       public void HtmldocAppendText(string text)
        {
            // Spaces and angle brackets are escaped and the text is added without an enclosing
            // element.
            text = text.Replace(" ", "&nbsp;");
            text= text.Replace("<", "&lt;");
           text =  text.Replace(">", "&gt;");
            sHtmldoc += text;
        }
        public string AddTextElementLink(string link,string attribute, string text)
        {

            // Builds the same anchor string as AddHtmlLink, appends it and also returns it to the
            // caller.
            string s = "<a href=" + "\"" + link + "\" "+  attribute+ ">" + text + "</a>";
            sHtmldoc += s;
            return s;
        }


        public void SetText(string text)
        {
            // From another thread the two steps run as separate synchronous Invoke calls; Update
            // repaints the control after the new text is assigned.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate
                {
                    DocumentText = text;



                }));

                Invoke(new MethodInvoker(delegate
                {
                    Update();
                }));
            }
            else
            {
                DocumentText = text;
                Update();
            }

        }
        public HtmlDocument GetHtmlDocument()
        {
            HtmlDocument doc = null;
            // Invoke blocks until the delegate has run, so doc is assigned before it is returned.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(delegate
                {
                    doc=Document;

                }));
            }
            else
            {       doc = Document;
            }
            return doc;
        }

        public void AddHtmlElementEventHandler(HtmlElement element, HtmlElementEventHandler ev)
        {
            if (InvokeRequired)
                Invoke(new MethodInvoker(delegate
                {
                    // The handler is attached to the element's KeyPress event on the control's
                    // thread.
                    element.KeyPress += new HtmlElementEventHandler(ev);
                }));

            else
                element.KeyPress += new HtmlElementEventHandler(ev);
        }

        public void AppendText (string text)
        {
            // Pending window messages are processed before the current text is read.
            System.Windows.Forms.Application.DoEvents();
            string oldtext = "";

            if (InvokeRequired)
            {
                // The first delegate captures oldtext and the second uses it; assigning
                // DocumentText reloads the whole page with the old markup plus the new text.
                Invoke(new MethodInvoker(delegate
               {
                   oldtext = DocumentText;
               }));
                Invoke(new MethodInvoker(delegate
                 {
                     DocumentText = oldtext + text;
                 }));
            }
            else
            {
                oldtext = DocumentText;
                DocumentText = oldtext + text;
            }




        }

        private int GetIndexOfMenuChar (string  text)
        {
            // Finds the first "[" whose character two places on is "]", so "a[b]c" gives 1 and
            // "[ab]" gives -1; the i + 2 bound keeps Substring inside the string.
            int i= text.IndexOf("[");
            if (i == -1) return -1;
            while (i != -1 && i + 2 < text.Count())
            {
                if (text.Substring(i+2, 1) == "]")
                    return i;
                i = text.IndexOf("[", i + 1);
            }
            return -1;
        }
        public string AppendLinewLinks ( string text, System.Drawing.Color Textcolor, System.Drawing.Color bkColor, System.Drawing.FontStyle tfontstyle)
        {
            int index =GetIndexOfMenuChar(text);
            string ltext="";
            if (index != -1)
            {
                // Each pass encodes the text before the marker, writes the marker as an anchor
                // whose href is its middle character, and drops the three marker characters.
                while (text.Count() >0)
                {
                    ltext += WebUtility.HtmlEncode(text.Substring(0, index));
                    ltext += "<a href=\"" + WebUtility.HtmlEncode(text.Substring(index + 1, 1)) + "\">" + WebUtility.HtmlEncode(text.Substring(index, 3)) + "</a>";
                   text= text.Substring(index + 3);
                    index = GetIndexOfMenuChar(text);
                    // After the last marker, text up to the next CRLF ends with <br> and the rest
                    // is returned; for "Quit [q]\r\nNext" the page gets Quit <a
                    // href="q">[q]</a><br> and "Next" is returned.
                    if (index == -1)
                    { int cindex = text.IndexOf("\r\n");
                        if (cindex != -1)
                        {
                            ltext += WebUtility.HtmlEncode(text.Substring(0, cindex))+"<br>";
                            text = text.Substring(cindex + 2);
                        }
                        break;
                    }
                }
                AppendText(ltext);
            }
            else
            {
                int cindex = text.IndexOf("\r\n");
                // Without markers, a leading CRLF is dropped and the rest goes out as one
                // paragraph, after which an empty string is returned.
                if (text.StartsWith("\r\n"))
                {
                    text = text.Substring(2);
                }

                if (text.Count() > 0)
                {
                    // Drops the line break at the end, if there is one.
                    AppendText("<P>" + WebUtility.HtmlEncode(text.TrimEnd('\r', '\n')) + "</P>");
                    
                    text = "";
                }
            }
            return text;
        }
    }
}
