namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// First day of the week of a site's regional settings, numbered as SharePoint numbers it
	/// (0 = Sunday); Undefined marks a value never read from a site.
	/// </summary>
	public enum BRIRERELDayOfWeek
	{
		Undefined = -1,
		Sunday = 0,
		Monday,
		Tuesday,
		Wednesday,
		Thursday,
		Friday,
		Saturday
	}
}
