using System;

namespace BraneDor.SignaturePolicy.Enum
{
    /// <summary>
    /// Signature category; values are fixed numbers and may be persisted.
    /// </summary>
    public enum ESignCategory
    {
        //Обычная подпись
        Simple = 0,
        //Технологическая подпись
        Technological = 1,
        //Подпись лица, на которое ссылается документ
        ReferencedPerson = 2
    }
}
