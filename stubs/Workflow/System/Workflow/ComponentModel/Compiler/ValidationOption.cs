// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel.Compiler): whether a property must be set.
namespace System.Workflow.ComponentModel.Compiler
{
    public enum ValidationOption
    {
        Required = 1,
        Optional = 2,
    }
}
