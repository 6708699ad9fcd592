namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Kind of principal a role assignment is given to.
	/// </summary>
	public enum BRIRERELPrincipalType
	{
		None = 0,
		User,
		DistributionList,
		Group
	}
}
