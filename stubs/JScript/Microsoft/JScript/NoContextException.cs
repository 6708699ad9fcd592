// Stand-in for Microsoft.JScript (the JScript .NET runtime, absent from Mono): script code run without its engine.
using System;

namespace Microsoft.JScript
{
    /// <summary>Raised when JScript code runs without the engine context it needs.</summary>
    public class NoContextException : ApplicationException
    {
        public NoContextException()
            : base("No JScript engine context is available.")
        {
        }
    }
}
