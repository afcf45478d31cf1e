/*
 * Shows messages to the user as standard message boxes on the application's UI thread. Every
 * overload ends in Show, which picks the icon and buttons from the message type and turns the
 * answer into a bool.
 */
using System.Windows;
using Termostat.Common.Interfaces;

namespace Termostat
{
    /// <summary>
    /// Сообщения пользователю (окно сообщения в потоке интерфейса).
    /// </summary>
    public class SysMsg : IsysMsg
    {
        public bool ReportMsg(string text, string header, MsgType type)
        {
            // Dispatcher.Invoke runs Show synchronously on the UI thread, so a caller on a worker
            // thread waits until the box is closed.
            return Application.Current.Dispatcher.Invoke(() => Show(text, header, type));
        }

        public bool ReportMsg(string text, MsgType type)
        {
            return ReportMsg(text, string.Empty, type);
        }

        public bool ReportMsg(string text, string header, MsgType Type, string dest)
        {
            return ReportMsg(text, header, Type);
        }

        private static bool Show(string text, string header, MsgType type)
        {
            bool ask = type == MsgType.Question || type == MsgType.ASK;
            MessageBoxImage image = ask ? MessageBoxImage.Question : type == MsgType.Error ? MessageBoxImage.Error
                : type == MsgType.Warning ? MessageBoxImage.Warning : MessageBoxImage.Information;
            MessageBoxResult result = MessageBox.Show(text, header, ask ? MessageBoxButton.YesNo : MessageBoxButton.OK, image);
            // Only Question and ASK can return false, when the user answers No; every other type
            // returns true after OK.
            return !ask || result == MessageBoxResult.Yes;
        }
    }
}
