// Stand-in for SharePoint Server 2013: how EncodedLiteral encodes its text.
namespace Microsoft.SharePoint.WebControls
{
    public enum SPEncodeMethod
    {
        HtmlEncode = 0,
        HtmlEncodeAllowSimpleTextFormatting = 1,
        EcmaScriptStringLiteralEncode = 2,
        NoEncode = 3
    }
}
