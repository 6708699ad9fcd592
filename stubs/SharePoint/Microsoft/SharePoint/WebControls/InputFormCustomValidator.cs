// Stand-in for SharePoint Server 2013: the custom validator of SharePoint's input forms (a CustomValidator shown as a dynamic error text).
namespace Microsoft.SharePoint.WebControls
{
    using System.Web.UI.WebControls;

    public class InputFormCustomValidator : CustomValidator
    {
        public InputFormCustomValidator()
        {
            this.Display = ValidatorDisplay.Dynamic;
        }
    }
}
