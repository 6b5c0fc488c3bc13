namespace BrisaNex.Infrastructure.GeneratingKey
{
    /// <summary>
    /// Алгоритм ключей
    /// </summary>
    public enum Algorithm
    {
        DSTU41452002
    }
}
