/*
 * Renders a bare HTML checkbox input whose name, value and checked state are set directly by the
 * caller.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AldaTec.CopyMove.WebControls
{
    internal sealed class ItemSelectCheckBox : WebControl
    {
        string m_name;
        string m_value;
        bool m_checked;

        public ItemSelectCheckBox()
            : base()
        { }

        internal string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        internal string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public bool Selected
        {
            get { return m_checked; }
            set { m_checked = value; }
        }

        /// <summary>
        /// Replaces all of WebControl's rendering, so properties such as ID or CssClass are not
        /// written; only the attributes added here appear on the input.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox"); //input type=
            writer.AddAttribute(HtmlTextWriterAttribute.Name, Name); //name=
            
            if (Selected)
                writer.AddAttribute(HtmlTextWriterAttribute.Checked, "1");
           
            // When no value is set, the attribute is left out, and browsers then post a checked
            // box as "on".
            if (!String.IsNullOrEmpty(Value))
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Value);

            // Copies every entry in Attributes after the fixed ones, so callers can attach extra
            // attributes such as script handlers.
            foreach (var key in Attributes.Keys)
            {
                writer.AddAttribute((string) key, Attributes[ (string) key]);
            }

            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

        }


    }
}
