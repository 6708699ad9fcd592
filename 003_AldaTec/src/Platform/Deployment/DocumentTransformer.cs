using System;
using System.Collections.Specialized;
using System.Text;

namespace AldaTec.Platform.Deployment
{
	/// <summary>
	/// Copies a page's text unchanged except for the opening tags of links and images, whose href
	/// or src is rewritten through the URL mappings. Text outside tags and all other tags are
	/// copied as they are.
	/// </summary>
	internal class DocumentTransformer
	{
		/// <summary>
		///   The collection of URL mappings to be applied.
		/// </summary>
		private readonly AldaTec.Platform.Deployment.BRIRERELUrlMappingCollection _mappings;

		/// <summary>
		///   Construct the document transformer using the specified collection of mappings.
		/// </summary>
		internal DocumentTransformer(AldaTec.Platform.Deployment.BRIRERELUrlMappingCollection mappings)
		{
			if (mappings == null) throw new ArgumentNullException("mappings");
			this._mappings = mappings;
		}

		/// <summary>
		///   Transforms the specified document by looking for links and applying URL mappings.
		/// </summary>
		internal string Transform(string document)
		{
			// <a href="http://server/Site/Wiki Page/pagename.aspx">Test</a>
			StringBuilder result = new StringBuilder(document.Length);
			int pos = 0;
			// pos never goes negative, so the loop only ends through one of the breaks below.
			while (pos >= 0)
			{
				// locate the next tag
				int tagStart = document.IndexOf('<', pos);
				// With no further '<' the remainder is plain text; when pos already sits at the
				// end there is nothing left to append.
				if (tagStart == -1)
				{
					// no tag found, copy rest of document
					if (pos >= document.Length) break;
					result.Append(document.Substring(pos));
					break;
				}
				// copy everything between current pos and start of tag
				int copyLength = (tagStart - pos);
				if (copyLength > 0) result.Append(document.Substring(pos, copyLength));
				// update pos to start of tag
				pos = tagStart;
				// locate end of tag
				int tagEnd = document.IndexOf('>', pos + 1);
				// A '<' without a closing '>' is copied verbatim, so a truncated page is never
				// shortened.
				if (tagEnd == -1)
				{
					// no end of tag found, copy everything including rest of document
					result.Append(document.Substring(pos));
					break;
				}
				// try to transform tag
				int tagLength = (tagEnd - pos) + 1;
				string tag = document.Substring(pos, tagLength);
				// The trailing space in the prefix keeps tags such as <abbr> or <address> from
				// being treated as links.
				if (tag.StartsWith("<a ", StringComparison.OrdinalIgnoreCase))
				{
					// transform links e.g. <a class="ms-wikilink" href="a/b">Page</a>
					tag = this.TransformLink(new HTMLTag(tag));
				}
				else if (tag.StartsWith("<img ", StringComparison.OrdinalIgnoreCase))
				{
					// transform images e.g. <img src="a/b.gif" alt="..."/>
					tag = this.TransformImage(new HTMLTag(tag));
				}
				// append result and update pos to end of tag
				result.Append(tag);
				pos = tagEnd + 1;
			}
			return result.ToString();
		}

		private string TransformLink(HTMLTag link)
		{
			// NameValueCollection returns null for a missing key, and Get joins repeated keys with
			// commas, so a tag carrying href twice yields "a,b" here.
			var href = link.Attributes["href"];
			if (!String.IsNullOrEmpty(href))
			{
				var transformedHref = this._mappings.GetTargetUrl(href);
				// The collection returns the source URL itself when no mapping matches, so
				// equality means the link is left as it was.
				if (!href.Equals(transformedHref))
				{
					// Apply URL mappings
					link.Attributes["href"] = transformedHref;
					// Rename class and remove id to mark link as broken
					var className = link.Attributes["class"];
					// Only wiki links that were remapped get the missing-link class and lose their
					// id; ordinary anchors keep their class and id.
					if ("ms-wikilink".Equals(className))
					{
						link.Attributes["class"] = "ms-missinglink";
						link.Attributes.Remove("id");
					}
				}
			}
			// The tag is rebuilt even when nothing changed, so attribute quoting and spacing may
			// differ from the input.
			return link.ToString();
		}

		private string TransformImage(HTMLTag image)
		{
			var src = image.Attributes["src"];
			if (!String.IsNullOrEmpty(src))
			{
				var transformedSrc = this._mappings.GetTargetUrl(src);
				// Same rule as for links: an unchanged src leaves the attribute untouched.
				if (!src.Equals(transformedSrc))
				{
					// Apply URL mappings
					image.Attributes["src"] = transformedSrc;
				}
			}
			return image.ToString();
		}

		/// <summary>
		///   Simple wrapper class to represent individual HTML tags.
		/// </summary>
		private class HTMLTag
		{
			private readonly string _element;
			private readonly NameValueCollection _attributes;
			private readonly bool _selfClosed;

			/// <summary>
			///   Creates a new tag from a string.
			/// </summary>
			/// <param name="text">
			///   The tag text.
			/// </param>
			internal HTMLTag(string text)
			{
				// Parse element text = '<' + element + attribute* + '/'? + '>' 
				// attribute = ' ' + parameter + '=' + '"' + value + '"'
				
				// Get the element
				int elementEnd = text.IndexOf(' ') - 1;
				// Requires a space inside the tag; both callers only pass tags that start with "<a
				// " or "<img ", so the element is "a" or "img".
				this._element = text.Substring(1, elementEnd);
				// Keep track whether the tag is self-closed (<img .../>) or not (<img ...>) 
				this._selfClosed = text.EndsWith("/>");
				// Identify the attributes
				this._attributes = new NameValueCollection();
				// Attributes are read only in the form name="value"; unquoted, single-quoted or
				// valueless attributes are dropped when the tag is rebuilt.
				int pos = 0;
				while (true)
				{
					// Each pass finds the next '="' and takes the name from the last space before
					// it. For <a class="x" href="y"> the first pass gives class=x and the second
					// href=y.
					int assignment = text.IndexOf(@"=""", pos);
					if (assignment == -1) break;
					pos = text.LastIndexOf(' ', assignment);
					int valueEnd = text.IndexOf('"', assignment + 2);
					// An unterminated value ends parsing, and every attribute from there on is
					// lost.
					if (valueEnd == -1) break;
					int keyLength = (assignment - pos);
					int valueLength = (valueEnd - assignment - 2);
					var key = text.Substring(pos + 1, keyLength - 1);
					var value = text.Substring(assignment + 2, valueLength);
                    // Keys are lower-cased so lookups such as "href" also match HREF; values keep
                    // their case.
                    this._attributes.Add(key.ToLower(), value);
					pos = valueEnd;
				}
			}
			
			public NameValueCollection Attributes
			{
				get { return this._attributes; }
			}
			
			public override string ToString()
			{
				// Output is rebuilt from the parsed parts: one space before each attribute, double
				// quotes around every value, and "/>" only if the input ended with it.
				StringBuilder text = new StringBuilder();
				// element
				text.Append('<').Append(this._element);
				// attributes
				for (int i = 0; i < this._attributes.Count; i++)
				{
					text.Append(' ').Append(this._attributes.GetKey(i));
					text.Append(@"=""").Append(this._attributes.Get(i)).Append("\"");
				}
				// close tag
				if (_selfClosed)
					text.Append("/>");
				else
					text.Append('>');
				return text.ToString();
			}
		}
	}
}
