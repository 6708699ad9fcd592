using System;
using Caching;

namespace AldaTec.Common.Resources
{
///<summary>
/// Represents an exception thrown when a resource does not exist.
///</summary>
public class MissingResourceException : ApplicationException
{
    private readonly string resourceName;

    /// <summary>
    /// Creates a new MissingResourceException.
    /// </summary>
    /// <param name="name">The name of the missing resource.</param>
    public MissingResourceException(string name) : base(CalculateMessageFor(name))
    {
        resourceName = name;
    }
    /// <summary>
    /// The supplied message is used as is; no template lookup happens.
    /// </summary>
    public MissingResourceException(string name, string message, Exception innerException)
        : base(message, innerException)
    {
        resourceName = name;
    }




    public string Name
    {
        get { return resourceName; }
    }

    private static string CalculateMessageFor(string name)
    {
        string template = ResourceStrings.GetString("MissingResourceException.Message.Template");
        return string.Format(template, name); 
    }
}


}
