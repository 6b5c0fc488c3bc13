using System;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Stamp background, whose Value is read according to Type.
    /// </summary>
    public interface ISignatureLabelBackground
    {
        //тип фону
        ESignatureLabelBackground Type { get; set; }
        //значення тип фону (значення для типу Шаблон - назва шаблону, значення для типу Картинка - ID документа)
        string Value { get; set; }

        //Показувати логотип видавця фону
        bool ShowIssuerLogo { get; set; }
    }
}
