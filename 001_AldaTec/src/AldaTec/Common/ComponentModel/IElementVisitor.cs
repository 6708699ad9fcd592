namespace AldaTec.ComponentModel
{
    /// <summary>
    /// A visitor of elements (visitor pattern), passed to <see cref="Element.Accept"/>. Each family of
    /// elements declares its own visitor interface derived from this one, with one Visit method per
    /// element type, and dispatches a visitor of that interface; other visitors are passed over.
    /// </summary>
    public interface IElementVisitor
    {
    }
}
