namespace BrisaNex.Infrastructure
{
    /// <summary>
    /// What the certificates page starts with, when the shell stores it under its repository key.
    /// </summary>
    public enum StartUpCommand
    {
        ImportCerts
    }
}
