namespace PelleNia
{
    /// <summary>
    /// Kind of certificate subject a store is filtered by (CCertStorage).
    /// </summary>
    public enum SubjectType
    {
    }

    /// <summary>
    /// Sub-kind of certificate subject a store is filtered by (CCertStorage).
    /// </summary>
    public enum SubjSubType
    {
    }
}
