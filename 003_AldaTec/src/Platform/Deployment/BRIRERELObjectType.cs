namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// Types of the SharePoint objects a deployment names, from the farm down to a file.
    /// </summary>
    public enum BRIRERELObjectType
    {
        Undefined = 0,
        Farm,
        WebApplication,
        Site,
        Web,
        List,
        Folder,
        ListItem,
        File
    }
}
