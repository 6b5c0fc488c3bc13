/*
 * Lists the roles a signer can hold under a signing policy, with -1 meaning unknown.
 */
using System;

namespace BraneDor.SignaturePolicy.Enum
{
    public enum ESignPolicyRole
    {
        Unknown = -1,
        //Контроллер сертификатов
        CS = 0,
        //Подписант
        PS = 1,
        //Печать
        Seal = 2,
    }
}
