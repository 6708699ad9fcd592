using System;
using System.Xml.Serialization;
using SPO = Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents the metadata Regional Setting element from the WSS 4.0 schema.
	/// </summary>
	[Serializable]
	[XmlRoot("RegionalSettings", Namespace = DeploymentModel.SchemaNamespace, IsNullable = false)]
	public class BRIRERELRegionalSettingsElement : BRIRERELDeploymentElement
	{
		/// <summary>
		/// -1 and Undefined mark settings that were never read from a site.
		/// </summary>
		private Int16 _collation = -1;
		private BRIRERELDayOfWeek _firstDayOfWeek = BRIRERELDayOfWeek.Undefined;
		private Boolean _time24 = false;

		public BRIRERELRegionalSettingsElement()
		{
		}

		/// <summary>
		/// Unlike the copy constructor, it sets ElementId after base(parentWeb) has run.
		/// </summary>
		public BRIRERELRegionalSettingsElement(BRIRERELWebElement parentWeb, BRIRERELRegionalSettingsElement settings)
			: base(parentWeb)
		{
			if (settings != null)
			{
				this.ElementId = settings.ElementId;

				this._collation = settings._collation;
				this._firstDayOfWeek = settings._firstDayOfWeek;
				this._time24 = settings._time24;
			}
		}

		/// <exclude/>
		internal BRIRERELRegionalSettingsElement(BRIRERELRegionalSettingsElement settings)
			: base(settings.ElementId)
		{
			this._collation = settings._collation;
			this._firstDayOfWeek = settings._firstDayOfWeek;
			this._time24 = settings._time24;
		}

		/// <exclude/>
		internal BRIRERELRegionalSettingsElement(SPO.SPRegionalSettings settings)
		{
			this._collation = settings.Collation;
			// A direct cast, so it relies on the numbering of the two day enums matching.
			this._firstDayOfWeek = (BRIRERELDayOfWeek)settings.FirstDayOfWeek;
			this._time24 = settings.Time24;
		}

		/// <summary>
		/// Identifier of the collation order that will be used for this particular site.
		/// </summary>
		[XmlAttribute(AttributeName = "collation")]
		public Int16 Collation
		{
			get
			{
				return this._collation;
			}
			set
			{
				this.FailIfFrozen();

				this._collation = value;
			}
		}

		/// <summary>
		/// First day of the week as defined by the user.
		/// </summary>
		[XmlAttribute(AttributeName = "firstDayOfWeek")]
		public BRIRERELDayOfWeek FirstDayOfWeek
		{
			get
			{
				return this._firstDayOfWeek;
			}
			set
			{
				this.FailIfFrozen();

				this._firstDayOfWeek = value;
			}
		}

		/// <summary>
		/// Whether or not to use the time format ("13:00") for the site instead of 12-hour AM/PM format ("1 PM").
		/// </summary>
		[XmlAttribute(AttributeName = "time24")]
		public Boolean Time24
		{
			get
			{
				return this._time24;
			}
			set
			{
				this.FailIfFrozen();

				this._time24 = value;
			}
		}

		public override void Accept(ISPPDeploymentElementVisitor visitor, Object context)
		{
			visitor.Visit(this, context);
		}
	}
}
