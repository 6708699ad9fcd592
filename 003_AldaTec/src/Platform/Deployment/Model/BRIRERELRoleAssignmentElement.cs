using System;
using System.Xml.Serialization;
using AldaTec.Platform;
using SPO = Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Represents the metadata RoleAssignment element from the WSS 4.0 schema.
	/// <para>This class represents an assignment of a user or group to a role.</para>
	/// </summary>
	[Serializable]
	[XmlRoot("RoleAssignment", Namespace = DeploymentModel.SchemaNamespace, IsNullable = false)]
	public class BRIRERELRoleAssignmentElement : BRIRERELDeploymentElement
	{
		/// <summary>
		/// Skipped on capture, so this binding is never written to the package.
		/// </summary>
		private const Int32 LimitedAccessRoleId = 1073741825;

		private Int32 _principal = 0;
		private BRIRERELPrincipalType _type = BRIRERELPrincipalType.None;

		private BRIRERELRoleDefinitionElementCollection _roleDefinitions = null;

		public BRIRERELRoleAssignmentElement()
			: base()
		{
		}

		/// <exclude/>
		internal BRIRERELRoleAssignmentElement(BRIRERELRoleAssignmentElement source)
			: base(source.ElementId)
		{
			// Never reached when source is null, because source.ElementId is read before the body
			// runs.
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			this._principal = source._principal;
			this._type = source._type;
		}

		/// <exclude/>
		internal BRIRERELRoleAssignmentElement(SPO.SPRoleAssignment source)
			: base()
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// A member that is neither a user nor a group keeps principal 0 and type None.
			SPO.SPUser user = source.Member as SPO.SPUser;

			if (user != null)
			{
				this._principal = user.ID;
				this._type = user.IsDomainGroup ? BRIRERELPrincipalType.DistributionList : BRIRERELPrincipalType.User;
			}
			else
			{
				SPO.SPGroup group = source.Member as SPO.SPGroup;

				if (group != null)
				{
					this._principal = group.ID;
					this._type = BRIRERELPrincipalType.Group;
				}
			}

			foreach (SPO.SPRoleDefinition roleDefinitionBinding in source.RoleDefinitionBindings)
			{
				// Limited Access to ECB seems to be always there.
				if (roleDefinitionBinding.Id != LimitedAccessRoleId)
				{
					this.RoleDefinitionBindings.Add(roleDefinitionBinding.Id, roleDefinitionBinding.Name, roleDefinitionBinding.BasePermissions);
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID of the user or group to which the role is assigned.
		/// <para>ID refers to the PrincipalId element if the Type attribute is User or Group.</para>
		/// <para>ID refers to the ListId element if the Type attribute is OfficialFile.</para>
		/// </summary>
		[XmlAttribute(AttributeName = "principal")]
		public Int32 Principal
		{
			get
			{
				return this._principal;
			}
			set
			{
				this.FailIfFrozen();

				this._principal = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of object to which the role is assigned.
		/// </summary>
		[XmlAttribute(AttributeName = "type")]
		public BRIRERELPrincipalType Type
		{
			get
			{
				return this._type;
			}
			set
			{
				this.FailIfFrozen();

				this._type = value;
			}
		}

		/// <summary>
		/// Represents the role definition that is assigned to the user or group.
		/// </summary>
		[XmlArray(ElementName="RoleDefinitionBindings")]
		[XmlArrayItem(ElementName="RoleDefinition")]
		public BRIRERELRoleDefinitionElementCollection RoleDefinitionBindings
		{
			get
			{
				// Null after freezing when there were no bindings.
				if ((this._roleDefinitions == null) && (!this.IsFrozen))
				{
					this._roleDefinitions = new BRIRERELRoleDefinitionElementCollection(this);
				}

				return this._roleDefinitions;
			}
		}

		[XmlIgnore]
		public Boolean HasRoleDefinitionBindings
		{
			get
			{
				return ((this._roleDefinitions != null) && (this._roleDefinitions.Count > 0));
			}
		}

		protected override void OnFreeze()
		{
			if (this.HasRoleDefinitionBindings)
			{
				this._roleDefinitions.Freeze();
			}
			else
			{
				this._roleDefinitions = null;
			}
		}

		public override void Accept(ISPPDeploymentElementVisitor visitor, Object context)
		{
			visitor.Visit(this, context);
		}
	}
}
