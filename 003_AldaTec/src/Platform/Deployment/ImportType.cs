namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// What an import does with an object: nothing, add it, or update the one that exists.
    /// </summary>
    internal enum ImportType
    {
        None,
        Add,
        Update
    }
}
