// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel.Compiler): marks whether an activity property must be set.
using System;

namespace System.Workflow.ComponentModel.Compiler
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ValidationOptionAttribute : Attribute
    {
        public ValidationOptionAttribute(ValidationOption validationOption)
        {
        }
    }
}
