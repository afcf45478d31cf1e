/*
 * Shows the lines that the given StatusTranslator produces for a status value, under the
 * translator's header.
 */
using System.Collections.Generic;
using System.Windows;
using Termostat.Common.DATA.PCU;

namespace Termostat.Win
{
    /// <summary>
    /// Список нештатных ситуаций по маске.
    /// </summary>
    public partial class SumNSParsWindow : Window
    {
        public SumNSParsWindow(StatusTranslator translator, uint value)
        {
            InitializeComponent();
            Title = translator.Header;
            List<string> texts = translator.Translate(value);
            // An empty translation shows a single "no NS" line instead of an empty list.
            NsList.ItemsSource = texts.Count > 0 ? texts : new List<string> { "Нештатных ситуаций нет" };
        }
    }
}
