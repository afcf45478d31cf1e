namespace Termostat.TreeBuilder
{
    /// <summary>
    /// Построитель дерева приборов: код узла подключенного прибора.
    /// </summary>
    public static class Buider
    {
        /// <summary>
        /// Код узла дерева подключенного прибора (задает дерево при подключении); 46082, 1026 и -3 - приборы с ∆Тр.
        /// </summary>
        public static int TREECode;
    }
}
