using System;

namespace BraneDor.SignaturePolicy.Enum
{
    //Тип подписи
    public enum ESignType
    {
        /// <summary>
        /// -1 marks an unset type; explicit numbers keep stored values stable if members are
        /// reordered.
        /// </summary>
        Unknown = -1,
        //KeyAgreement - Печать может поставить только лицо с юридическим ключом, сертификат которого выдан на пару ЮЛ-ФЛ (на ЮЛ с полем CN=ФЛ), т.е. CertificateAttributes.Subject.CN равно CertificateAttributes.Subject.O
        Seal = 0,
        //KeyEncipherment - Подписывать может только ФЛ с юр. ключем, сертификат выдан на пару ЮЛ-ФЛ.
        Personal = 1,
        //Нотаріальний підпис
        Notarial = 2,
        //Виза (согласование)
        SignatureVisa = 3,
        //Одиночная подпись
        Single = 4
    }
}
