/*
 * Holds the limits and checks for a copy or move as a freezable configuration element. Every
 * setter calls FailIfFrozen, and the mapping collection is created once in the constructor with
 * this object as owner.
 */
using System.Xml.Serialization;

using AldaTec.Platform.Configuration;

using AldaTec.Platform.Deployment;

namespace AldaTec.CopyMove.Configuration 
{
	/// <summary>
	/// Values run from 0 to 4; Ignore, which is zero, is the value of an unset field.
	/// </summary>
	public enum ValidationLevel
	{
		Ignore = 0,
		WarningOnMove = 1,
		WarningOnCopyMove = 2,
		ErrorOnMove = 3,
		ErrorOnCopyMove = 4
	};

	public class ValidationSettings : ConfigurationElement
	{
		private readonly BRIRERELUrlMappingCollection mappings;
		/// <summary>
		/// All limits start at zero, and both loss checks and the workflow check start switched
		/// off.
		/// </summary>
		private int maxItemCount = 0;
		private int maxFolderCount = 0;
		private long maxFilesSize = 0;
		private bool validateVersionHistoryLoss = false;
		private bool validateContentTypeLoss = false;
		private ValidationLevel activeWorkflowValidationLevel = ValidationLevel.Ignore;

		public ValidationSettings()
		{
			this.mappings = new BRIRERELUrlMappingCollection(this);
		}

		public BRIRERELUrlMappingCollection Mappings
		{
			get { return this.mappings; }
		}

		public long MaxFilesSize
		{
			get { return maxFilesSize; }
			set { FailIfFrozen(); maxFilesSize = value; }
		}

		public int MaxItemCount
		{
			get { return maxItemCount; }
			set { FailIfFrozen(); maxItemCount = value; }
		}

		public int MaxFolderCount
		{
			get { return maxFolderCount; }
			set { FailIfFrozen(); maxFolderCount = value; }
		}

		public bool ValidateVersionHistoryLoss
		{
			get { return validateVersionHistoryLoss; }
			set { FailIfFrozen(); validateVersionHistoryLoss = value; }
		}

		public bool ValidateContentTypeLoss
		{
			get { return validateContentTypeLoss; }
			set { FailIfFrozen(); validateContentTypeLoss = value; }
		}

		public ValidationLevel ActiveWorkflowValidation
		{
			get { return activeWorkflowValidationLevel; }
			set { FailIfFrozen(); activeWorkflowValidationLevel = value; }
		}
	}
}
