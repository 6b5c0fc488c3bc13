/*
 * Turns an ESC key press into a back or close action on the page view model the user is currently
 * on. The caller supplies the dictionary of page view models, which is only read here. EscCommand
 * wraps GoBack, which picks the first entry whose IsActive is true, or else the last entry. It
 * then calls a public method on that model by name through reflection: ExecuteBackCommand for
 * three key-generation and certificate-choice models, ExecuteCloseCommand for every other model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BrisaNex.Infrastructure;
using BrisaNex.ViewModels.Base;
using BrisaNex.ViewModels.Configuration;
using BrisaNex.ViewModels.DecryptionFiles;
using BrisaNex.ViewModels.EncryptionFiles;
using BrisaNex.ViewModels.GeneratingKey;
using BraneDor.Core.Service.License;
using BraneDor.Core.Service.License.Visual;
using BraneDor.Document.Pdf;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.EscProcessing
{
    /// <summary>
    /// Модель представления обработки клавиши ESC
    /// </summary>
    public class EscProcessingViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Коллекция активных моделей представления
        /// </summary>
        private readonly Dictionary<ViewPageType, ViewModelBase> _viewModelsCollection;

        /// <summary>
        /// Обработка клавиши ESC
        /// </summary>
        private RelayCommand _escCommand;

        /// <summary>
        /// Инициализация параметров
        /// </summary>
        /// <param name="viewModelsCollection">Коллекция активных моделей представления</param>
        public EscProcessingViewModel(Dictionary<ViewPageType, ViewModelBase> viewModelsCollection)
        {
            // Only the reference is kept, so GoBack always sees the caller's current set of pages,
            // including ones added or removed later.
            _viewModelsCollection = viewModelsCollection;
        }

        #region Команды

        /// <summary>
        /// Обработка клавиши ESC
        /// </summary>
        public ICommand EscCommand
        {
            get
            {
                // The command is built on the first read and the same instance is returned after
                // that.
                if (_escCommand != null)
                    return _escCommand;
                _escCommand = new RelayCommand(param =>
                    {
                        // The command parameter is ignored.
                        GoBack();
                    });
                return _escCommand;
            }
        }

        #endregion

        #region Обработчики

        /// <summary>
        /// Шаг назад
        /// </summary>
        public void GoBack()
        {
            // With a null or empty collection, ESC does nothing.
            if(_viewModelsCollection != null && _viewModelsCollection.Count > 0)
            {
                ViewModelBase viewModelBase = null;
                // Ищем активную модель представления
                bool exist = false;
                // The search follows the dictionary's enumeration order, so if several models are
                // active, the first one found wins.
                foreach (var viewItem in _viewModelsCollection)
                {
                    viewModelBase = viewItem.Value;
                    if (viewModelBase.IsActive)
                    {
                        exist = true;
                        break;
                    }
                }
                // Если таковой нет, выбираем последний элемент
                if (!exist)
                {
                    // Count is above zero here, so the last entry always exists.
                    viewModelBase = _viewModelsCollection.LastOrDefault().Value;
                }
                // Вызываем метод для обработки нажатия ESC
                bool executeBack = (viewModelBase is GenKeyPrivateKeyParamsViewModel);
                if (viewModelBase is GenKeyCertParamsViewModel) executeBack = true;
                if (viewModelBase is EncryptionFilesChoiceCertsViewModel) executeBack = true;
                var method = executeBack ? 
                    viewModelBase.GetType().GetMethod("ExecuteBackCommand") :
                    viewModelBase.GetType().GetMethod("ExecuteCloseCommand");
                // A model without a public method of that name silently ignores ESC.
                if (method != null)
                {
                    // An empty argument array means the target method must take no parameters.
                    method.Invoke(viewModelBase, new object[] { });
                }
            }
        }

        #endregion
    }
}
