/*
 * Holds the certificate-subject fields for one step of the key generation wizard and moves the
 * user to the next or the previous step. Each property stores its value behind an equality check
 * and raises a change notification, so bound fields stay in step with the stored values. Next runs
 * CheckFields, which trims and validates the entries, and then SaveDataToRepos, which copies them
 * into the CertParams of the GenKeyInfo stored under ShellViewModel.RepositoryKey. Only when both
 * succeed is this instance published with the private key parameters view as receiver. Back and
 * Close publish it at once with other receivers, and a failed save ends in Close.
 */
#region using

using BrisaNex.Infrastructure;
using BrisaNex.Infrastructure.Helpers;
using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.Models.GeneratingKey;
using BrisaNex.Properties;
using BrisaNex.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Caliburn.Micro;

#endregion

namespace BrisaNex.ViewModels.GeneratingKey
{
    /// <summary>
    /// Each navigation command sets ReceiverView and KeepAlive before it calls Publish(this), so
    /// both values are already set on the instance that goes out.
    /// </summary>
    public class GenKeyCertParamsViewModel : ViewModelBase
    {
        #region Свойства
        private Country _selectedCountry;
        /// <summary>
        /// The string fields start as empty strings rather than null, because CheckFields calls
        /// Trim on the matching properties and Trim on null would throw.
        /// </summary>
        private string _edrpou = string.Empty;
        private string _drfo = string.Empty;
        private string _address = string.Empty;
        private Country _country;
        private string _owner = string.Empty;
        private string _locality = string.Empty;
        private string _companyName = string.Empty;
        private string _lastName = string.Empty;
        private string _firstMiddleName = string.Empty;
        private string _position = string.Empty;
        private string _subdivision = string.Empty;
        private Region _selectedRegion;
        private string _phone = string.Empty;
        private string _email = string.Empty;
        private string _site = string.Empty;

        public GenKeyCertParamsViewModel()
        {
            // Marks this view model as the sender in the navigation messages it publishes.
            SenderView = ViewPageType.GenKeyCertParamsView;
        }

        /// <summary>
        /// Список стран
        /// </summary>
        /// 
        public ObservableCollection<Country> Countries
        {
            // A new collection is built on every read, and it holds a single entry.
            get { return new ObservableCollection<Country> { Country.UA }; }
        }
        /// <summary>
        /// Выбранная страна
        /// </summary>
        /// 
        public Country SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                // Returning early on an equal value means setting the same country again raises no
                // change notification.
                if (_selectedCountry == value)
                    return;
                _selectedCountry = value;
                NotifyOfPropertyChange(() => SelectedCountry);
            }
        }
        /// <summary>
        /// ЕДРПОУ
        /// </summary>
        /// 
        public string EDRPOU
        {
            get
            {
                return _edrpou;
            }
            set
            {
                // The same early-return pattern repeats in every setter below; string comparison
                // here is by value, so trimming to an identical string raises no notification.
                if (_edrpou == value)
                    return;
                _edrpou = value;
                NotifyOfPropertyChange(() => EDRPOU);
            }
        }
        /// <summary>
        /// ИНН
        /// </summary>
        /// 
        public string DRFO
        {
            get
            {
                return _drfo;
            }
            set
            {
                if (_drfo == value)
                    return;
                _drfo = value;
                NotifyOfPropertyChange(() => DRFO);
            }
        }
        /// <summary>
        /// Адресс
        /// </summary>
        /// 
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                if (value == _address)
                    return;
                _address = value;
                NotifyOfPropertyChange(() => Address);
            }
        }
        /// <summary>
        /// Выбранная страна местности
        /// </summary>
        /// 
        public Country Country
        {
            get
            {
                return _country;
            }
            set
            {
                if (_country == value)
                    return;
                _country = value;
                NotifyOfPropertyChange(() => Country);
            }
        }
        /// <summary>
        /// Владелец
        /// </summary>
        /// 
        public string Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                if (value == _owner)
                    return;
                _owner = value;
                NotifyOfPropertyChange(() => Owner);
            }
        }
        /// <summary>
        /// Город
        /// </summary>
        /// 
        public string Locality
        {
            get
            {
                return _locality;
            }
            set
            {
                if (value == _locality)
                    return;
                _locality = value;
                NotifyOfPropertyChange(() => Locality);
            }
        }
        /// <summary>
        /// Название организации
        /// </summary>
        /// 
        public string CompanyName
        {
            get
            {
                return _companyName;
            }
            set
            {
                if (value == _companyName)
                    return;
                _companyName = value;
                NotifyOfPropertyChange(() => CompanyName);
            }
        }
        /// <summary>
        /// Фамилия
        /// </summary>
        /// 
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                if (value == _lastName)
                    return;
                _lastName = value;
                NotifyOfPropertyChange(() => LastName);
            }
        }
        /// <summary>
        /// Имя Отчество
        /// </summary>
        /// 
        public string FirstMiddleName
        {
            get
            {
                return _firstMiddleName;
            }
            set
            {
                if (value == _firstMiddleName)
                    return;
                _firstMiddleName = value;
                NotifyOfPropertyChange(() => FirstMiddleName);
            }
        }
        /// <summary>
        /// Должность
        /// </summary>
        /// 
        public string Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (value == _position)
                    return;
                _position = value;
                NotifyOfPropertyChange(() => Position);
            }
        }
        /// <summary>
        /// Подразделения
        /// </summary>
        /// 
        public string Subdivision
        {
            get
            {
                return _subdivision;
            }
            set
            {
                if (value == _subdivision)
                    return;
                _subdivision = value;
                NotifyOfPropertyChange(() => Subdivision);
            }
        }
        /// <summary>
        /// Список регионов
        /// </summary>
        /// 
        public ObservableCollection<Region> Regions
        {
            get
            {
                // A new collection is built on every read, in the order shown, ending with
                // Region.Other; the SelectedRegion value comes from this list.
                return new ObservableCollection<Region>
                {
                    Region.AR_Krym, 
                    Region.Vinnytsia_Oblast, 
                    Region.Volyn_Oblast, 
                    Region.Dnepropetrovsk_Oblast, 
                    Region.Donetsk_Oblast, 
                    Region.Zhytomyr_Oblast, 
                    Region.Zakarpattia_Oblast,
                    Region.Zaporizhzhia_Oblast,
                    Region.Ivano_Frankivsk_Oblast,
                    Region.kiev,
                    Region.Kyiv_Oblast,
                    Region.Kirovohrad_Oblast,
                    Region.Luhansk_Oblast,
                    Region.Lviv_Oblast,
                    Region.Mykolaiv_Oblast,
                    Region.Odessa_Oblast,
                    Region.Poltava_Oblast,
                    Region.Rivne_Oblast,
                    Region.Sevastopol,
                    Region.Sumy_Oblast,
                    Region.Ternopil_Oblast,
                    Region.Kharkiv_Oblast,
                    Region.Kherson_Oblast,
                    Region.Khmelnytsky_Oblast,
                    Region.Cherkasy_Oblast,
                    Region.Chernivtsi_Oblast,
                    Region.Chernihiv_Oblast,
                    Region.Other
                };
            }
        }
        /// <summary>
        /// Выбранный регион
        /// </summary>
        /// 
        public Region SelectedRegion
        {
            get
            {
                return _selectedRegion;
            }
            set
            {
                if (_selectedRegion == value)
                    return;
                _selectedRegion = value;
                NotifyOfPropertyChange(() => SelectedRegion);
            }
        }
        /// <summary>
        /// Номер мобильного телефона
        /// </summary>
        /// 
        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                if (value == _phone)
                    return;
                _phone = value;
                NotifyOfPropertyChange(() => Phone);
            }
        }
        /// <summary>
        /// Еmail
        /// </summary>
        /// 
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                if (value == _email)
                    return;
                _email = value;
                NotifyOfPropertyChange(() => Email);
            }
        }
        /// <summary>
        /// Сайт
        /// </summary>
        /// 
        public string Site
        {
            get
            {
                return _site;
            }
            set
            {
                if (value == _site)
                    return;
                _site = value;
                NotifyOfPropertyChange(() => Site);
            }
        }

        #endregion
        #region Команды

        /// <summary>
        /// Закрытие окна ввода данных сертификата на данном этапе и переход к следующему
        /// </summary>
        /// 
        public void ExecuteCloseCommand()
        {
            // Close sends the user back to the navigation panel. KeepAlive is false, so this
            // screen is not kept.
            ReceiverView = ViewPageType.NavigationPanelView;
            KeepAlive = false;
            // Nothing is published when no aggregator is set, and then no navigation happens.
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }
        /// <summary>
        /// Сохранение введенных пользователем данных в репозиторий
        /// </summary>
        /// 
        private bool SaveDataToRepos()
        {
            try
            {
                // The item is looked up by the key that the earlier wizard step stored in
                // ShellViewModel.RepositoryKey.
                var item = Repository.GetRepositoryItem<GenKeyInfo>(ShellViewModel.RepositoryKey);

                // When no item is returned, nothing is written and the method still returns true.
                if (item != null)
                {
                    // Existing parameters are updated in place; a new CertParams is created only
                    // when none exist yet, so fields that are not set here keep their values.
                    var certParams = item.Value.CertParams ?? new CertParams();
                    // SelectedCountry, not the Country property, is the value written here.
                    certParams.Country = SelectedCountry;
                    certParams.EDRPOU = EDRPOU;
                    certParams.DRFO = DRFO;
                    certParams.Region = SelectedRegion;
                    certParams.Locality = Locality;
                    certParams.Adress = Address;
                    certParams.Department = Subdivision;
                    certParams.Owner = Owner;
                    certParams.LastName = LastName;
                    certParams.FirstMiddleName = FirstMiddleName;
                    certParams.Position = Position;
                    certParams.Organization = CompanyName;
                    certParams.Phone = Phone;
                    certParams.Email = Email;
                    certParams.Site = Site;
                    // The object is assigned back to the item so that a newly created CertParams
                    // is attached to the stored GenKeyInfo.
                    item.Value.CertParams = certParams;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                // A missing repository key gets its own message (MSG11 followed by DataLeakage)
                // instead of the exception text.
                Logger.Error(ex);
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + Resources.DataLeakage);
                // After the error is shown, the wizard is closed and false stops
                // ExecuteNextCommand from moving on.
                ExecuteCloseCommand();
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any other failure shows MSG11 followed by the exception message, then closes the
                // same way.
                WpfMessageHelper.ShowError(Resources.Error, Resources.MSG11 + ex.Message);
                ExecuteCloseCommand();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Проверка полей формы на корректность введенных данных
        /// </summary>
        /// <returns></returns>
        /// 
        private bool CheckFields()
        {
            // The trimmed values go back through the setters, so bound fields show the trimmed
            // text before validation runs.
            EDRPOU = EDRPOU.Trim();
            DRFO = DRFO.Trim();
            Address = Address.Trim();
            Owner = Owner.Trim();
            Locality = Locality.Trim();
            CompanyName = CompanyName.Trim();
            LastName = LastName.Trim();
            FirstMiddleName = FirstMiddleName.Trim();
            LastName = LastName.Trim();
            Position = Position.Trim();
            Phone = Phone.Trim();
            Site = Site.Trim();

            // Every check runs even after one fails, so a single message lists all wrong fields.
            bool flag = true;
            // The message grows one line per failure, e.g. with EDRPOU "1234567" and DRFO "123" it
            // becomes IncorrectFields, then a line " - " plus Edrpou, then a line " - " plus Drfo.
            string incorrectFields = Resources.IncorrectFields + ":";

            // An empty EDRPOU passes. Otherwise only its length is checked, and it must be 8 or 9
            // characters, e.g. "1234567" (7) fails.
            if (!string.IsNullOrWhiteSpace(EDRPOU) && EDRPOU.Length != 8 && EDRPOU.Length != 9)
            {
                flag = false;
                incorrectFields = incorrectFields + Environment.NewLine + " - " + Resources.Edrpou;
            }

            // An empty DRFO passes. Otherwise it must be exactly 10 characters; only the length is
            // checked.
            if (!string.IsNullOrWhiteSpace(DRFO) && DRFO.Length != 10)
            {
                flag = false;
                incorrectFields = incorrectFields + Environment.NewLine + " - " + Resources.Drfo;
            }

            // An empty Email passes. Otherwise the format is decided by
            // RegexUtilities.IsValidEmail.
            if (!string.IsNullOrWhiteSpace(Email) && !RegexUtilities.IsValidEmail(Email))
            {
                flag = false;
                incorrectFields = incorrectFields + Environment.NewLine + " - " + Resources.Email;
            }

            if (!string.IsNullOrWhiteSpace(Site))
            {
                // Only the first dot is checked: it must exist and be neither the first nor the
                // last character. So "example.com" passes, while ".com" and "site." fail.
                if (!Site.Contains(".") || Site.IndexOf(".", StringComparison.Ordinal) == 0 || Site.IndexOf(".", StringComparison.Ordinal) == Site.Length-1)
                {
                    flag = false;
                    incorrectFields = incorrectFields + Environment.NewLine + " - " + Resources.Site;
                }
            }

            if (!flag)
            {
                // The combined list is logged as an exception object and then shown to the user as
                // the same text.
                Logger.Error(new Exception(incorrectFields));
                
                WpfMessageHelper.ShowError(Resources.Error, incorrectFields);
            }
            // True means either no field failed or all checked fields were empty.
            return flag;
        }

        /// <summary>
        /// Переход к следующему окну генерации ключей
        /// </summary>

        public void ExecuteNextCommand()
        {
            // Validation runs first, so nothing is saved when any field is wrong.
            if (CheckFields())
            {
                // On a failed save, SaveDataToRepos has already published Close, so this method
                // must not publish a second navigation.
                if (!SaveDataToRepos())
                    return;
                // KeepAlive is true so the entered values remain when the user comes back from the
                // next step.
                KeepAlive = true;
                ReceiverView = ViewPageType.GenKeyPrivateKeyParamsView;
                if (EventAggregator != null)
                    EventAggregator.Publish(this);
            }
        }

        /// <summary>
        /// Возврат к предыдущему окну
        /// </summary>
        public void ExecuteBackCommand()
        {
            // Going back also keeps this screen alive, which preserves the entered fields.
            KeepAlive = true;
            ReceiverView = ViewPageType.GenKeyView;
            if (EventAggregator != null)
                EventAggregator.Publish(this);
        }

        #endregion
        #region Прочее
        /// <summary>
        /// When a particular screen is closed (in whole or in part).
        /// </summary>
        /// <param name="close">Inidicates whether or not this instance is being closed.</param>
        /// <param name="item">ViewModel</param>
        public override void DeactivateItem(IScreen item, bool close)
        {
            // The base deactivation runs first; the GC calls follow it.
            base.DeactivateItem(item, close);
            // Asks the runtime not to run a finalizer for this instance.
            GC.SuppressFinalize(this);
            // Forces a full garbage collection each time an item is deactivated.
            GC.Collect();
        }
        #endregion
    }
}
