// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): an object holding dependency property values.
using System;
using System.Collections.Generic;

namespace System.Workflow.ComponentModel
{
    /// <summary>Holds the values of the <see cref="DependencyProperty"/> instances set on it.</summary>
    [Serializable]
    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dependencyProperty)
        {
            if (dependencyProperty == null) throw new ArgumentNullException("dependencyProperty");
            object value;
            // The value is returned as stored, and an unset property gives its type's default.
            // Unlike WF3, this stub has no activity bindings to resolve.
            return this.values.TryGetValue(dependencyProperty, out value) ? value : dependencyProperty.DefaultValue;
        }

        public void SetValue(DependencyProperty dependencyProperty, object value)
        {
            if (dependencyProperty == null) throw new ArgumentNullException("dependencyProperty");
            if (value != null && !dependencyProperty.PropertyType.IsInstanceOfType(value))
            {
                throw new ArgumentException("The value is not of type " + dependencyProperty.PropertyType.FullName + ".", "value");
            }
            this.values[dependencyProperty] = value;
        }
    }
}
