namespace BrisaNex.Infrastructure
{
    /// <summary>
    /// An entry that can be selected in a list.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
