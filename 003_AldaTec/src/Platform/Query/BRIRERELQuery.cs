namespace AldaTec.Platform.Query
{
    using AldaTec.Query;

    /// <summary>
    /// Provides the base for SPPQL.
    /// </summary>
    public abstract class BRIRERELQuery : global::AldaTec.Query.Query
    {
    }
}
