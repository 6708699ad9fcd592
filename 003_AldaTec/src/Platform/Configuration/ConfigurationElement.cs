/*
 * Abstract base for configuration elements that hands identity or parent to Element, lets
 * same-assembly code re-parent an element, and ignores visitors.
 */
namespace AldaTec.Platform.Configuration
{
	using System;
	using AldaTec.ComponentModel;

	public abstract class ConfigurationElement : Element
	{
		protected ConfigurationElement()
		{
		}

		protected ConfigurationElement(Guid internalId)
			: base(internalId)
		{
		}

		protected ConfigurationElement(ConfigurationElement parent)
			: base(parent)
		{

		}

		#region Internals
		internal void SetParentInternal(ConfigurationElement parent)
		{
			SetParent(parent);
		}
		#endregion

		public override void Accept(IElementVisitor visitor, object context)
		{

		}
	}
}
