namespace BrisaNex.Infrastructure.GeneratingKey
{
    /// <summary>
    /// Длина ключа ДСТУ 4145: кривые в порядке Dstu4145NamedCurves (без 163 бит). Кривой в 193 бита
    /// нет: bits193, который предлагает GenKeyViewModel, это кривая в 191 бит.
    /// </summary>
    public enum BitAmount
    {
        bits167,
        bits173,
        bits179,
        bits191,
        bits193 = bits191,
        bits233,
        bits257,
        bits307,
        bits367,
        bits431
    }
}
