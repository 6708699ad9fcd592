// Stand-in for Microsoft.JScript (the JScript .NET runtime, absent from Mono): the error a script raises.
using System;

namespace Microsoft.JScript
{
    /// <summary>An error raised while a JScript block (for example an msxsl:script of an XSL template) runs.</summary>
    public class JScriptException : ApplicationException
    {
        public JScriptException(string message)
            : base(message)
        {
        }

        public JScriptException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
