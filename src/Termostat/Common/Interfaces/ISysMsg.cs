/*
 * A message reporter with three ReportMsg overloads, adding a header and then a destination to the
 * text and type, plus the MsgType kinds.
 */
namespace Termostat.Common.Interfaces
{
    /// <summary>
    /// Интерефейс отчетника об ошибках
    /// </summary>
    public interface IsysMsg
    {
        bool ReportMsg(string text, string header, MsgType type);
        bool ReportMsg(string text, MsgType type);
        bool ReportMsg(string text, string header, MsgType Type, string dest);
    }



    public enum MsgType { Error, Warning, Info, Question, ASK, ExtendedAsk, Null }

}
