/*
 * Holds a string setting with no constraint: Validate accepts every value, including null.
 */
namespace Termostat.ContentClasess
{
    /// <summary>
    /// Строковое значение настройки (заводской номер).
    /// </summary>
    public class StringContent : EXTContent<string>
    {
        public StringContent(string value, string name, int index) : base(value, name, index)
        {
        }

        public override bool Validate(string value)
        {
            return true;
        }
    }
}
