// Stand-in for SharePoint Server 2013: the settings of a document set content type.
using Microsoft.SharePoint;

namespace Microsoft.Office.DocumentManagement.DocumentSets
{
    public class DocumentSetTemplate
    {
        private readonly SPContentType contentType;

        private DocumentSetTemplate(SPContentType contentType)
        {
            this.contentType = contentType;
        }

        public SPContentType ContentType
        {
            get { return this.contentType; }
        }

        /// <summary>The content types allowed in sets of this type.</summary>
        public AllowedContentTypeCollection AllowedContentTypes
        {
            get { return new AllowedContentTypeCollection(this.contentType); }
        }

        public static DocumentSetTemplate GetDocumentSetTemplate(SPContentType ct)
        {
            return ct != null && ct.Id.IsChildOf(SPBuiltInContentTypeId.DocumentSet) ? new DocumentSetTemplate(ct) : null;
        }
    }
}
