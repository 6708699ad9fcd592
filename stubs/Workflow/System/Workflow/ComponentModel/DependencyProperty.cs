// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): a registered property of an activity.
using System;

namespace System.Workflow.ComponentModel
{
    /// <summary>A property registered on an owner type; its values are kept by each <see cref="DependencyObject"/>.</summary>
    [Serializable]
    public sealed class DependencyProperty
    {
        private DependencyProperty(string name, Type propertyType, Type ownerType)
        {
            this.Name = name;
            this.PropertyType = propertyType;
            this.OwnerType = ownerType;
        }

        public string Name { get; private set; }

        public Type PropertyType { get; private set; }

        public Type OwnerType { get; private set; }

        /// <summary>The value a property holds before it is set: the default of its type.</summary>
        internal object DefaultValue
        {
            get { return this.PropertyType.IsValueType ? Activator.CreateInstance(this.PropertyType) : null; }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (propertyType == null) throw new ArgumentNullException("propertyType");
            if (ownerType == null) throw new ArgumentNullException("ownerType");
            return new DependencyProperty(name, propertyType, ownerType);
        }

        public override string ToString()
        {
            return this.OwnerType.Name + "." + this.Name;
        }
    }
}
