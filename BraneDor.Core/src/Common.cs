/*
 * Builds the lists a caller uses to choose a crypto provider and then a key device for it.
 * GetLibraryTypes asks the crypto factory for providers, filtered by the kind of action.
 * GetDevices builds the device list for one provider in a fixed order: a placeholder entry first,
 * then the drives, then the devices reported by a new crypto service instance.
 */
namespace BraneDor.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using BraneDor.Crypto;
    using BraneDor.Crypto.Factory;
    using BraneDor.Crypto.Enum;
    using BraneDor.Core.Service.Interface;

    /// <summary>
    /// Класс общих функций
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Возвращает доступные провайдеры
        /// </summary>
        /// <remarks>ЭД ФСРАР 2</remarks>
        /// <param name="actionType">Тип действия</param>
        /// <returns>Список провайдеров</returns>
        public static List<CryptoProviderInfo> GetLibraryTypes(ActionType actionType)
        {
            // Decrypt and verify ask the factory for TRANSFORM providers; every other action gets
            // the NONE set.
            return actionType == ActionType.DECRYPT || actionType == ActionType.VERIFY ?
                        CryptoFactory.GetCryptoProviders(ECryptoTransform.TRANSFORM).ToList() :
                        CryptoFactory.GetCryptoProviders(ECryptoTransform.NONE).ToList();
        }

        /// <summary>
        /// Получает список устройств
        /// </summary>
        /// <remarks>ЭД ФСРАР 2</remarks>
        /// <param name="value">Информация о криптопромере</param>
        /// <returns>Список устройств</returns>
        public static List<ICryptoKeyParameters> GetDevices(CryptoProviderInfo value)
        {
            // A null provider yields an empty list, so even the placeholder entry is left out.
            if (value == null)
            {
                return new List<ICryptoKeyParameters>();
            }

            // The placeholder has DeviceIndex -10 and NONE device and container types, but still
            // carries the provider's index, name and service id.
            ICryptoKeyParameters empty = new SignConfig()
            {
                DeviceIndex = -10,
                DeviceTypeIndex = (int)EDeviceTypes.NONE,
                TypeIndex = (int)KeyContainerType.NONE,
                ProviderId = value.Index,
                ProviderName = value.Name,
                CryptoServiceId = value.CryptoServiceId
            };


            List<ICryptoKeyParameters> result = new List<ICryptoKeyParameters>() { empty };

            // Only drives that are ready and are CD-ROM or removable are kept.
            List<DriveInfo> drivers = DriveInfo.GetDrives().Where(o =>
                         o.IsReady &&
                         (o.DriveType == DriveType.CDRom || o.DriveType == DriveType.Removable)).ToList();

            // Both indexes are the drive's position in the filtered list: with two drives, they
            // get 0 and 1. TypeIndex holds the DriveType value cast to int.
            result.AddRange(drivers.Select(o => new SignConfig
            {
                DeviceTypeName = o.VolumeLabel,
                DeviceName = o.Name,
                DeviceTypeIndex = drivers.IndexOf(o),
                TypeIndex = (int)o.DriveType,
                DeviceIndex = drivers.IndexOf(o),
                ProviderId = value.Index,
                ProviderName = value.Name,
                CryptoServiceId = value.CryptoServiceId
            }).Cast<ICryptoKeyParameters>()
                .ToList());

            ICryptoService cryptoService = CryptoFactory.NewInstance();
            // The provider's devices go after the drives, and ignoreDisk is passed as true.
            result.AddRange(cryptoService.GetDevices(value.Index, true));

            return result;
        }
    }
}
