/*
 * Describes two deployment batch methods that fill in the base class's method-specific XML step
 * with name/value settings through the static WriteSetVar helper. Each reports its own command
 * kind. The page method always writes its type, template, title and overwrite flag, while the save
 * method writes its file reference only when one is set.
 */
using System.Xml;

namespace AldaTec.Platform.Deployment.Batch
{
    // Deployment command types.
    // ================================================
    public class BRIRERELBatchNewWebPageMethod : BRIRERELBatchMethod
    {
        private string templateField;
        private string titleField;
        /// <summary>
        /// Starts as true, so a page command overwrites unless a caller turns this off.
        /// </summary>
        private bool overwriteField = true;

        // constructors.
        // ================================================
        public BRIRERELBatchNewWebPageMethod() { }
        // ================================================
        public BRIRERELBatchNewWebPageMethod(string id) : base(id) { }

        // override method.
        // ================================================
        public override BRIRERELBatchCommand Command
        {
            get { return BRIRERELBatchCommand.NewWebPage; }
        }
        // ================================================
        public string Template
        {
            get { return templateField; }
            set { templateField = value; }
        }
        // ================================================
        public string Title
        {
            get { return titleField; }
            set { titleField = value; }
        }
        // ================================================
        public bool Overwrite
        {
            get { return overwriteField; }
            set { overwriteField = value; }
        }
        // ================================================
        protected override void WriteMethodSpecificXml(XmlWriter writer)
        {
            // The page type is a fixed value, written before the caller-set fields, whatever the
            // template.
            BRIRERELBatchMethod.WriteSetVar(writer, @"Type", @"WebPartPage");
            BRIRERELBatchMethod.WriteSetVar(writer, @"WebPartPageTemplate", templateField);
            BRIRERELBatchMethod.WriteSetVar(writer, @"Title", titleField);
            // Boolean.ToString gives "True" or "False"; lowering turns these into "true" or
            // "false".
            BRIRERELBatchMethod.WriteSetVar(writer, @"Overwrite", overwriteField.ToString().ToLower());
        }
    }

    public class BRIRERELBatchSaveMethod : BRIRERELBatchMethod
    {
        private string fileServerUrlField;

        /// <summary>
        /// Every save method gets the fixed id "New", because this constructor takes no id.
        /// </summary>
        public BRIRERELBatchSaveMethod() : base("New") { }

        public string FileServerUrl { get { return fileServerUrlField; } set { fileServerUrlField = value; } }

        public override BRIRERELBatchCommand Command
        {
            get { return BRIRERELBatchCommand.Save; }
        }

        protected override void WriteMethodSpecificXml(XmlWriter writer)
        {
            // A null or empty URL writes no owsfileref setting at all, not an empty one.
            if (!string.IsNullOrEmpty(fileServerUrlField))
            {
                BRIRERELBatchMethod.WriteSetVar(writer, @"owsfileref", fileServerUrlField);
            }
        }
    }
}
