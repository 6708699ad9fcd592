namespace AldaTec.Platform.WebControls
{
    /// <summary>
    /// The kind of a <see cref="BRIRERELMessage"/>, which picks its icon; errors render in red.
    /// </summary>
    public enum BRIRERELMessageType
    {
        Info,
        Question,
        Warning,
        Error
    }

    /// <summary>
    /// The size of the icon of a <see cref="BRIRERELMessage"/>, or none.
    /// </summary>
    public enum BRIRERELMessageIcon
    {
        None,
        Small,
        Large
    }
}
