using System;

namespace Termostat.Drivers
{
    /// <summary>
    /// Сообщение обмена: время, адрес, порт и кадр через табуляцию (" ==> " - отправлено, " <== " - принято).
    /// </summary>
    public class MsgEventArgs : EventArgs
    {
        public MsgEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
