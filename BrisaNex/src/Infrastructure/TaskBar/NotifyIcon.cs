using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace BrisaNex.Infrastructure.TaskBar
{
    /// <summary>
    /// Значок иконки всплывающего сообщения
    /// </summary>
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// The tray icon: H.NotifyIcon's TaskbarIcon (its context menu is the program's menu) with the
    /// balloon call the shell makes.
    /// </summary>
    public class NotifyIcon : TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, ToNotificationIcon(symbol));
        }

        private static NotificationIcon ToNotificationIcon(BalloonIcon symbol)
        {
            switch (symbol)
            {
                case BalloonIcon.Info:
                    return NotificationIcon.Info;
                case BalloonIcon.Warning:
                    return NotificationIcon.Warning;
                case BalloonIcon.Error:
                    return NotificationIcon.Error;
                default:
                    return NotificationIcon.None;
            }
        }
    }
}
