using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AldaTec.ComponentModel 
{
    /// <summary>
    /// Default implementation of <see cref="IElement"/>.
    /// </summary>
    [Serializable]
    public abstract class Element : IElement
    {
        /// <summary>
        /// <see cref="ElementId"/>.
        /// </summary>
        private Guid elementId;

        /// <summary>
        /// <see cref="ParentElement"/>
        /// </summary>
		private IElement parent;

        /// <summary>
        /// Contains state information.
        /// </summary>
        private int flags;

        // FLAG: 1 = Is Read-Only
        // FLAG: 2 = Is Dirty Flag

        /// <summary>
        /// Accepts a visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        /// <param name="context">Context passed on to the visitor.</param>
        [NonMutating]
        public abstract void Accept(IElementVisitor visitor, object context);

        /// <summary>
        /// Default constructor. Allocates a new globally-unique identifier.
        /// </summary>
		protected Element()
		{
            // Equals and GetHashCode depend only on this identifier, so every element built
            // without an explicit id is distinct from all others.
            this.elementId = Guid.NewGuid();
        }

        /// <summary>
        /// Used to specify the <see cref="ElementId"/> at construction time.
        /// </summary>
        /// <param name="elementId">See <see cref="ElementId"/></param>
        protected Element(Guid elementId)
        {
            // Two elements constructed with the same Guid compare equal and hash alike, whatever
            // their other state.
            this.elementId = elementId;
        }

        /// <summary>
        /// Sets parent and also allocates a new <see cref="ElementId" />.
        /// </summary>
        /// <param name="parent">See <see cref="ParentElement"/>.</param>
        protected Element(IElement parent)
        {
            this.elementId = Guid.NewGuid();
            this.parent = parent;
        }

        /// <summary>
        /// Sets both <see cref="ElementId"/> and <see cref="ParentElement" />.
        /// </summary>
        /// <param name="elementId">See <see cref="ElementId"/>.</param>
        /// <param name="parent">See <see cref="ParentElement"/>.</param>
        protected Element(Guid elementId, IElement parent)
        {
            this.elementId = elementId;
            this.parent = parent;
        }

        /// <summary>
        /// By default, all objects deriving from <see cref="Element"/> serialize to the same namespace.
        /// </summary>
        /// <returns>A URL that identifies the XML namespace to be used.</returns>
        protected virtual string GetXmlNamespace()
        {
            return "http://www.vendor.example";
        }

        /// <summary>
        /// Called when the element itself is frozen. Derived classes should recursively
        /// call freeze on nested child elements.
        /// </summary>
        protected virtual void OnFreeze()
        {
        }

        /// <summary>
        /// Call this method before modifying the element to detect when it has been frozen.
        /// </summary>
        /// <exception cref="FrozenElementException">Thrown if tho element is frozen.</exception>
        protected virtual void FailIfFrozen()
        {
            // Every mutating member must call this before changing state, because the call both
            // guards against frozen elements and marks the element dirty.
            if (this.IsFrozen)
            {
                throw new FrozenElementException(this);
            }

            // The frozen check above passed, so bit 1 is already clear here and assigning 2 only
            // sets the dirty bit. Any flag added beyond 1 and 2 would be wiped by this assignment.
            this.flags = 2;
        }

        /// <summary>
        /// Internal usage. Can be used to determine if XML serialization is currently in progress.
        /// </summary>
        /// <returns>true if currently serializing.</returns>
        protected bool IsSerializing()
        {
            StackTrace st = new StackTrace();
            // Frame 0 is this method and frame 1 its caller, so frame 2 is the caller's caller,
            // for example the serializer invoking a property accessor that asks this question.
            // Calling it through an extra helper shifts the frames and changes the answer.
            StackFrame sf = st.GetFrame(2);
            string declaringTypeName = sf.GetMethod().DeclaringType.FullName;

            // Only the type name prefix is compared, so any type in that namespace counts as
            // serializing.
            return declaringTypeName.StartsWith("Microsoft.Xml.Serialization");
        }

        /// <summary>
        /// Internal helper method to set the parent.
        /// </summary>
        /// <param name="value"></param>
        internal void AttachParent(IElement value)
        {
            this.parent = value;
        }

        /// <summary>
        /// Sets the parent element.
        /// </summary>
        /// <param name="parent">New parent.</param>
        protected void SetParent(IElement parent)
        {
            this.parent = parent;
        }

        #region IElement Members

        /// <summary>
        /// The parent object. 
        /// </summary>
        [XmlIgnore]
        public IElement ParentElement
        {
            get
            {
                return this.parent;
            }
        }

        /// <summary>
        /// A globally unique identifier for this element.
        /// </summary>
        [XmlIgnore]
        public Guid ElementId
        {
            get
            {
                return this.elementId;
            }
            set
            {
                this.FailIfFrozen();
                this.elementId = value;
            }
        }

        /// <summary>
        /// <b>true</b> if the object is currently frozen, <b>false</b> if it is not.
        /// </summary>
        public bool IsFrozen
        {
            get
            {
                // Bit 1 of flags means frozen.
                return (this.flags & 1) == 1;
            }
        }

        /// <summary>
        /// <b>true</b> means the data within the object has been modified since the last
        /// freeze and one should call <see cref="Freeze"/> once the data is fully set.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Bit 2 of flags means dirty; Freeze clears it and FailIfFrozen sets it.
                return (this.flags & 2) == 2;
            }
        }

        /// <summary>
        /// <b>true</b> if the element is in a valid state.
        /// </summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    // Validation runs in full on every read of IsValid. Only
                    // ElementValidationException maps to false; any other exception from Validate
                    // propagates.
                    this.Validate();
                    return true;
                }
                catch (ElementValidationException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Validates an element.
        /// </summary>
        /// <exception cref="ElementValidationException">Thrown by derived classes when validation fails.</exception>
        public virtual void Validate()
        {
        }

        /// <summary>
        /// Freezes the element, calls <see cref="OnFreeze"/> to give derived classes a step in which
        /// to freeze. Always start with the root element, freeze the tree from the root outward.
        /// </summary>
        public void Freeze()
        {
            // Sets bit 1 and clears bit 2 in one step, e.g. flags 2 becomes 1. The flag is set
            // before OnFreeze runs, so derived code in OnFreeze that calls FailIfFrozen on this
            // element throws.
            this.flags = (this.flags | 1) & ~2;

            this.OnFreeze();
        }

        /// <summary>
        /// Copies an instance of this element.
        /// </summary>
        /// <returns>A copy of the element.</returns>
        /// <remarks>It makes sense to derived classes to override the return type if it is possible
        /// to specialize it.</remarks>
        [NonMutating]
        public virtual IElement Copy()
        {
            // Derived classes that support copying must override this; the base never copies.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Serializes the element to uformatted Unicode string.
        /// </summary>
        /// <returns>The XML of the element.</returns>
        public string GetXml()
        {
            return this.GetXml(false);
        }

        /// <summary>
        /// Serializes the element to a formatted Unicode string.
        /// </summary>
        /// <param name="formatted"><b>true</b> to indent the XML.</param>
        /// <returns>The XML of the element.</returns>
        public string GetXml(bool formatted)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = UTF8Encoding.UTF8;
            // Without a declaration the result is a bare XML fragment that can be embedded in
            // other documents.
            settings.OmitXmlDeclaration = true;
            settings.Indent = formatted;
            // Disposing the XmlWriter also closes the StringWriter; the StringBuilder stays
            // readable.
            settings.CloseOutput = true;

            StringBuilder sb = new StringBuilder(512);

            using (XmlWriter writer = XmlWriter.Create(new StringWriter(sb), settings))
            {
                this.WriteXml(writer);
            }

            // Read only after the using block so the writer has flushed all output into sb.
            return sb.ToString();
        }

        /// <summary>
        /// Serializes the element to a stream.
        /// </summary>
        /// <param name="writer">Where to write to.</param>
        [NonMutating]
        public virtual void WriteXml(XmlWriter writer)
        {
            // A serializer is built on every call, using the runtime type and the possibly
            // overridden namespace.
            XmlSerializer serializer = new XmlSerializer(this.GetType(), this.GetXmlNamespace());
            serializer.Serialize(writer, this);
        }

        /// <summary>
        /// Upgrades a single version of an element. If upgrading to the version data currently available,
        /// override this to provide the upgrade logic. If this element is not a version of itself, throw
        /// <see cref="NotSupportedException"/>.
        /// </summary>
        public virtual void Upgrade() 
        {
            // The base upgrade only enforces the frozen rule and marks the element dirty.
            this.FailIfFrozen();
        }
        #endregion

        /// <summary>
        /// Serializes the element to an XML stream.
        /// </summary>
        /// <returns>The XML of the element.</returns>
        public override string ToString()
        {
            // Produces the full serialized XML, so it costs as much as GetXml and fails the same
            // way serialization does.
            return this.GetXml();
        }

        /// <summary>
        /// Equals() method.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns><b>true</b> if both elements have the same <see cref="ElementId"/>.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any Element subtype with the same id compares equal, even if the concrete types
            // differ.
            Element o = obj as Element;
            if (o == null)
            {
                return false;
            }

            if (!this.elementId.Equals(o.elementId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hascode based on <see cref="ElementId"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Kept consistent with Equals. Because the ElementId setter changes this value, an
            // element must not change its id while it sits in a hash-based collection.
            return this.elementId.GetHashCode();
        }
    }
}
