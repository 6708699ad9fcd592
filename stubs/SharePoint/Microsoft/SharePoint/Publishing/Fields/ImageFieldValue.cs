// Stand-in for SharePoint Server 2013: the value of a publishing image field (an image tag).
namespace Microsoft.SharePoint.Publishing.Fields
{
    /// <summary>The value of a publishing image field; ImageUrl is the source of its image.</summary>
    public class ImageFieldValue
    {
        public string ImageUrl { get; set; }
    }
}
