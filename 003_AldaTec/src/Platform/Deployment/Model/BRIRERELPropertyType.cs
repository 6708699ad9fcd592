namespace AldaTec.Platform.Deployment.Model
{
	/// <summary>
	/// Type of the value a property element holds; the value is written as a string and read
	/// back as this type.
	/// </summary>
	public enum BRIRERELPropertyType
	{
		String = 0,
		Boolean,
		DateTime,
		Double,
		Integer,
		Guid
	}
}
