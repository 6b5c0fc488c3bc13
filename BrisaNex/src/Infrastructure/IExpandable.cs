namespace BrisaNex.Infrastructure
{
    /// <summary>
    /// A tree entry that can be expanded.
    /// </summary>
    public interface IExpandable
    {
        bool IsExpanded { get; set; }
    }
}
