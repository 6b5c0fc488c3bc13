namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Интерфейс сервиса взаимодействия с сервером
    /// </summary>
    public interface IBraneDorServerService
    {
        /// <summary>Добавляет ЭД в конец документа</summary>
        /// <param name="filename">полный путь к подписываемому файлу</param>
        /// <param name="signers">отсоритрованная строка подписывающих серйной номер и время подписания</param>
        /// <returns>если null - то ЭД не добавлено по причине самого документа</returns>
        string MakeED(string filename, string signers);

        /// <summary>Возвращает GUID привязыванный к сертификату</summary>
        /// <param name="policyId">Идентификатор политики подписи</param>
        /// <param name="signerId">Ссер и Номер сертификата подписчика</param>
        string GetSignerUid(string policyId, string signerId);

        /// <summary>Вычисляет хэш от файла</summary>
        /// <param name="filename">полный путь к файлу</param>
        string GetHash(string filename);

        /// <summary>Проверяет файл</summary>
        /// <param name="filename">полный путь к файлу</param>
        /// <param name="errorDir"></param>
        string Validate(string filename, string errorDir);

        /// <summary>
        /// На сервер отправляет ЭД и получает их запись в файле. Ответный файл дублируется в нужные даректории
        /// </summary>
        /// <param name="filename">полный путь к файлу</param>
        string WriteED(string filename);

        /// <summary>
        /// Обновляет данные ЭД на сервере
        /// </summary>
        /// <param name="filename">полный путь к файлу</param>
        string UpdateED(string filename);

        /// <summary>
        ///Сохраняет ЭД на сервере
        /// </summary>
        /// <param name="filename">полный путь к подписываемому файлу</param>
        string SaveED(string filename);

        /// <summary>
        /// Сохраняет ЭД на сервере
        /// </summary>
        /// <param name="filename">полный путь к подписываемому файлу</param>
        string SaveEdWithGIUD(string filename, string giud);

        /// <summary>
        /// Отправляет на сервер имя файла для точной идентификации, и в ответ получает последнию запись о ЭД
        /// </summary>
        /// <param name="filename">полный путь к подписываемому файлу</param>
        string ReadED(string filename, string path);

        /// <summary>
        /// Отправляет на сервер GUID для точной идентификации, и в ответ получает последнию запись о ЭД
        /// </summary>
        /// <param name="guid">GUID файла</param>
        /// <param name="path">путь к в котором будет запись</param>
        string ReadEdByGiud(string guid, string path);

        /// <summary>Отправляет на сервер имя файла для точной идентификации, и удаляет все что об этом файле знает сервер</summary>
        /// <param name="filename">полный путь к подписываемому файлу</param>
        string DeleteED(string filename);

        /// <summary>Возвращает для заданной серверной константы текст</summary>
        string GetErrorMessage(string res);
    }
}
