/*
 * Rewrites link targets inside an HTML string. MapLinks walks the text from one '<' to the next
 * '>', copies text and most tags unchanged, and parses anchor and image tags into the nested
 * HtmlTag. MapAnchor or MapImage then look up the href or src in urlMappings, edit the tag's
 * attribute collection, and rebuild the tag through ToString.
 */
using System;
using System.Collections.Specialized;
using System.Text;

namespace AldaTec.Platform.Deployment
{
    internal class BRIRERELHtmlLinkMapper
    {
        private class HtmlTag
        {
            private readonly string name;
            private readonly NameValueCollection attributes;
            private readonly bool selfClosing;

            /// <summary>
            /// The name runs from after '&lt;' to the first space, so the text must contain a
            /// space; MapLinks only passes tags starting with "&lt;a " or "&lt;img ", which ensures
            /// this. Each attribute is found by an '="' pair, its name read back to the previous
            /// space and its value read up to the next quote. For example, &lt;a href="x"
            /// class="y"&gt; gives name "a" with href=x and class=y. Unquoted or single-quoted
            /// values are never stored.
            /// </summary>
            internal HtmlTag(string e)
            {
                int nameEnd = e.IndexOf(' ');
                name = e.Substring(1, nameEnd - 1);
                selfClosing = e.EndsWith("/>");
                attributes = new NameValueCollection();

                int position = 0;
                while (true)
                {
                    int equalsIndex = e.IndexOf("=\"", position);
                    if (equalsIndex == -1)
                    {
                        // Parsing ends when no further '="' remains or a value has no closing
                        // quote; attributes read so far are kept.
                        return;
                    }
                    int nameStart = e.LastIndexOf(' ', equalsIndex);
                    int valueEnd = e.IndexOf('"', equalsIndex + 2);
                    if (valueEnd == -1)
                    {
                        return;
                    }
                    int nameLength = equalsIndex - nameStart;
                    int valueLength = valueEnd - equalsIndex - 2;
                    string attributeName = e.Substring(nameStart + 1, nameLength - 1);
                    string value = e.Substring(equalsIndex + 2, valueLength);
                    // Keys are lowercased, so lookups such as "href" match any source casing.
                    attributes.Add(attributeName.ToLower(), value);
                    position = valueEnd;
                }
            }

            internal string Name
            {
                get { return name; }
            }

            public NameValueCollection Attributes
            {
                get { return attributes; }
            }

            /// <summary>
            /// The tag is rebuilt with its attributes in parse order and every value double-quoted.
            /// Original spacing and unstored attributes do not appear in the output.
            /// </summary>
            public override string ToString()
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append('<').Append(name);
                for (int num = 0; num < attributes.Count; num++)
                {
                    stringBuilder.Append(' ').Append(attributes.GetKey(num));
                    stringBuilder.Append("=\"").Append(attributes.Get(num)).Append("\"");
                }
                if (selfClosing)
                {
                    stringBuilder.Append('/');
                }
                stringBuilder.Append('>');
                return stringBuilder.ToString();
            }
        }

        private BRIRERELUrlMappingCollection urlMappings;

        internal string MapLinks(string htmlSource)
        {
            StringBuilder stringBuilder = new StringBuilder(htmlSource.Length);
            int position = 0;
            // The position never becomes negative, so the loop ends only through the breaks.
            while (position >= 0)
            {
                int tagStart = htmlSource.IndexOf('<', position);
                if (tagStart == -1)
                {
                    if (position < htmlSource.Length)
                    {
                        stringBuilder.Append(htmlSource.Substring(position));
                    }
                    break;
                }

                int textLength = tagStart - position;
                if (textLength > 0)
                {
                    stringBuilder.Append(htmlSource.Substring(position, textLength));
                }
                position = tagStart;

                int tagEnd = htmlSource.IndexOf('>', position + 1);
                // A '<' with no later '>' makes the rest of the input be copied verbatim.
                if (tagEnd == -1)
                {
                    stringBuilder.Append(htmlSource.Substring(position));
                    break;
                }

                string tag = htmlSource.Substring(position, tagEnd - position + 1);
                // The trailing space is part of the match, so "<A HREF" matches, but "<abbr>" and
                // "<a>" pass through untouched.
                if (tag.StartsWith("<a ", StringComparison.OrdinalIgnoreCase))
                {
                    tag = MapAnchor(new HtmlTag(tag));
                }
                else if (tag.StartsWith("<img ", StringComparison.OrdinalIgnoreCase))
                {
                    tag = MapImage(new HtmlTag(tag));
                }
                stringBuilder.Append(tag);
                position = tagEnd + 1;
            }
            return stringBuilder.ToString();
        }

        private string MapAnchor(HtmlTag e)
        {
            string href = e.Attributes["href"];
            if (string.IsNullOrEmpty(href))
            {
                return e.ToString();
            }

            string targetUrl = urlMappings.GetTargetUrl(href);
            // When the lookup returns the same URL, the tag is still rebuilt from the parsed
            // attributes rather than returned as the original text.
            if (href == targetUrl)
            {
                return e.ToString();
            }

            e.Attributes["href"] = targetUrl;
            string cssClass = e.Attributes["class"];
            // The class is swapped and the id dropped only when the href actually changed and the
            // class is exactly this value.
            if ("ms-wikilink".Equals(cssClass))
            {
                e.Attributes["class"] = "ms-missinglink";
                e.Attributes.Remove("id");
            }
            return e.ToString();
        }

        private string MapImage(HtmlTag e)
        {
            string source = e.Attributes["src"];
            if (string.IsNullOrEmpty(source))
            {
                return e.ToString();
            }

            string targetUrl = urlMappings.GetTargetUrl(source);
            // As with anchors, an unchanged src still yields the rebuilt tag.
            if (source != targetUrl)
            {
                e.Attributes["src"] = targetUrl;
            }
            return e.ToString();
        }
    }
}
