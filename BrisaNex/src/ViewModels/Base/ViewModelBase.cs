using System;
using BrisaNex.LocalConverters;
using BrisaNex.Repository;
using PelleNia;
using Caliburn.Micro;

namespace BrisaNex.ViewModels.Base
{
    /// <summary>
    /// A page of the shell. To move on, a page sets ReceiverView (and KeepAlive, to be kept for
    /// coming back) and publishes itself on the event aggregator; the shell opens the receiver.
    /// Pages hand data on through the shared repository. The aggregator, the repository and the
    /// log come from the container (IoC); without one, as in the tests, the aggregator and the
    /// repository are null and the log writes nothing.
    /// </summary>
    public class ViewModelBase : Conductor<IScreen>
    {
        public ViewModelBase()
        {
            EventAggregator = Resolve<IEventAggregator>();
            Repository = Resolve<IRepository<IRepositoryItem>>();
            Logger = Resolve<ILog>() ?? LogManager.GetLog(GetType());
        }

        /// <summary>
        /// Эта страница
        /// </summary>
        public ViewPageType SenderView { get; set; }

        /// <summary>
        /// Страница, которую откроет оболочка
        /// </summary>
        public ViewPageType ReceiverView { get; set; }

        /// <summary>
        /// Оболочка хранит страницу после перехода
        /// </summary>
        public bool KeepAlive { get; set; }

        public IEventAggregator EventAggregator { get; private set; }

        public IRepository<IRepositoryItem> Repository { get; private set; }

        public ILog Logger { get; private set; }

        /// <summary>
        /// The text shown for a failed CryptoCore call: the message of its error code for the
        /// call, else the library's own message.
        /// </summary>
        public static string ErrorText(string errKey, string errMessage, string method)
        {
            OblaNoErrorCode code;
            return Enum.TryParse(errKey, out code) ? new OblaNoException(code, errMessage).ToMsgResource(method) : errMessage;
        }

        private static T Resolve<T>() where T : class
        {
            try
            {
                return IoC.GetInstance(typeof(T), null) as T;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
