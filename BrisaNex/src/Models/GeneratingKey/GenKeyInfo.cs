using BrisaNex.Infrastructure.GeneratingKey;

namespace BrisaNex.Models.GeneratingKey
{
    /// <summary>
    /// Вспомогательный класс: параметры для генерации ключей
    /// </summary>
    public class GenKeyInfo
    {
        /// <summary>
        /// CertParams and PrivateKeyParams are not set here and stay null until assigned after
        /// construction.
        /// </summary>
        public GenKeyInfo(Algorithm algorithm, bool needEncCert, BitAmount signBitAmount, BitAmount encBitAmount, string catalog)
        {
            this.Algorithm = algorithm;
            this.NeedEncCert = needEncCert;
            this.SignBitAmount = signBitAmount;
            // EncBitAmount is stored even when needEncCert is false; nothing here ties the two
            // values together.
            this.EncBitAmount = encBitAmount;
            // Catalog is kept as given, with no check for null, empty or a missing directory.
            this.Catalog = catalog;
        }
        /// <summary>
        /// Алгоритм
        /// </summary>
        public Algorithm Algorithm { get; set; }
        /// <summary>
        /// Генерировать сертификат для шифрования?
        /// </summary>
        public bool NeedEncCert { get; set; }
        /// <summary>
        /// Длина ключа для сертификата ЭЦП
        /// </summary>
        public BitAmount SignBitAmount { get; set; }
        /// <summary>
        /// Длина ключа для сертификата для шифрования
        /// </summary>
        public BitAmount EncBitAmount { get; set; }
        /// <summary>
        /// Директория для сохранения результатов генерации
        /// </summary>
        public string Catalog { get; set; }
        /// <summary>
        /// Параметры для генерации сертификатов ключей
        /// </summary>
        public CertParams CertParams { get; set; }
        /// <summary>
        /// Параметры для формирования файла с ключом
        /// </summary>
        public PrivateKeyParams PrivateKeyParams { get; set; }
    }
}
