using System.ComponentModel.DataAnnotations;

namespace BrisaNex.Infrastructure.GeneratingKey
{
    /// <summary>
    /// Регион владельца сертификата. Названия и коды регионов (серии номерных знаков) обозначают
    /// одни и те же значения; СВ записан кириллицей, как его пишет EnumRegionToStringConverter.
    /// </summary>
    public enum Region
    {
        None,
        [Display(Name = "Автономна Республіка Крим")]
        AR_Krym,
        [Display(Name = "Вінницька область")]
        Vinnytsia_Oblast,
        [Display(Name = "Волинська область")]
        Volyn_Oblast,
        [Display(Name = "Дніпропетровська область")]
        Dnepropetrovsk_Oblast,
        [Display(Name = "Донецька область")]
        Donetsk_Oblast,
        [Display(Name = "Житомирська область")]
        Zhytomyr_Oblast,
        [Display(Name = "Закарпатська область")]
        Zakarpattia_Oblast,
        [Display(Name = "Запорізька область")]
        Zaporizhzhia_Oblast,
        [Display(Name = "Івано-Франківська область")]
        Ivano_Frankivsk_Oblast,
        [Display(Name = "Київ")]
        kiev,
        [Display(Name = "Київська область")]
        Kyiv_Oblast,
        [Display(Name = "Кіровоградська область")]
        Kirovohrad_Oblast,
        [Display(Name = "Луганська область")]
        Luhansk_Oblast,
        [Display(Name = "Львівська область")]
        Lviv_Oblast,
        [Display(Name = "Миколаївська область")]
        Mykolaiv_Oblast,
        [Display(Name = "Одеська область")]
        Odessa_Oblast,
        [Display(Name = "Полтавська область")]
        Poltava_Oblast,
        [Display(Name = "Рівненська область")]
        Rivne_Oblast,
        [Display(Name = "Севастополь")]
        Sevastopol,
        [Display(Name = "Сумська область")]
        Sumy_Oblast,
        [Display(Name = "Тернопільська область")]
        Ternopil_Oblast,
        [Display(Name = "Харківська область")]
        Kharkiv_Oblast,
        [Display(Name = "Херсонська область")]
        Kherson_Oblast,
        [Display(Name = "Хмельницька область")]
        Khmelnytsky_Oblast,
        [Display(Name = "Черкаська область")]
        Cherkasy_Oblast,
        [Display(Name = "Чернівецька область")]
        Chernivtsi_Oblast,
        [Display(Name = "Чернігівська область")]
        Chernihiv_Oblast,
        Other,

        AK = AR_Krym,
        AB = Vinnytsia_Oblast,
        AC = Volyn_Oblast,
        AE = Dnepropetrovsk_Oblast,
        AH = Donetsk_Oblast,
        AM = Zhytomyr_Oblast,
        AO = Zakarpattia_Oblast,
        AP = Zaporizhzhia_Oblast,
        AT = Ivano_Frankivsk_Oblast,
        AA = kiev,
        AI = Kyiv_Oblast,
        BA = Kirovohrad_Oblast,
        BB = Luhansk_Oblast,
        BC = Lviv_Oblast,
        BE = Mykolaiv_Oblast,
        BH = Odessa_Oblast,
        BI = Poltava_Oblast,
        BK = Rivne_Oblast,
        CH = Sevastopol,
        BM = Sumy_Oblast,
        BO = Ternopil_Oblast,
        AX = Kharkiv_Oblast,
        BT = Kherson_Oblast,
        BX = Khmelnytsky_Oblast,
        CA = Cherkasy_Oblast,
        CE = Chernivtsi_Oblast,
        СВ = Chernihiv_Oblast
    }
}
