using BraneDor.SignaturePolicy.Collection;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Signing-time rules: an absolute date or range, plus ordering relative to other signers.
    /// </summary>
    public interface ITimingAndSequence
    {
        //Абсолютный порядок подписания, дата со временем подписания или временной диапазон
        IAbsoluteInfo AbsoluteInfo { get; set; }
        //Относительный порядок подписания подписантов, каждая последующая подпись должна быть только после предыдущей
        RelationCollection RelationCollection { get; set; }
    }
}
