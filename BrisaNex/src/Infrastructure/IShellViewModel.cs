namespace BrisaNex.Infrastructure
{
    /// <summary>
    /// The contract of the shell's view model, the root that the bootstrapper shows: App hands it
    /// the command-line arguments of each launch.
    /// </summary>
    public interface IShellViewModel
    {
        void ProcessArguments(string[] args);
    }
}
