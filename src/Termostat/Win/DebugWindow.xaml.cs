/*
 * Shows a live log of driver messages in a FlowDocument table with four columns for time, address,
 * port and message. The driver is read from the global property "wDriver" at construction and
 * again on each OnConnect event, and the Curdev setter moves the MsgEvent subscription to the new
 * driver. Each message is passed to the UI dispatcher, split on tabs into a row, colored by its
 * direction marker and scrolled into view. Clear rebuilds the table with only its header row,
 * either directly or on a background worker. OnExit and closing the window drop the event-pool
 * subscriptions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Termostat.Drivers;
using Termostat.Drivers._710;
using Termostat.units;
using Termostat.Win;
using System.ComponentModel;
using System.Threading;
using AppContext = Termostat.units.AppContext;

namespace Termostat.Win
{
	/// <summary>
	/// Interaction logic for DebugWindow.xaml
	/// </summary>
	public partial class DebugWindow : Window
	{
        /// <summary>
        /// Runs Clear from a worker thread when the button is pressed. Clear itself sends the table
        /// work back through the dispatcher, so the rebuild still happens on the UI thread.
        /// </summary>
        BackgroundWorker clearWorker;

        private Driver _Curdev;
        public Driver Curdev
        {
            get { return _Curdev; }
            set
            {
                // Unhooking first stops the previous driver from still writing into this window.
                // Assigning the same driver again leaves exactly one subscription.
                if (_Curdev != null)
                {
                    _Curdev.MsgEvent -= Curdev_MsgEvent;
                }
                _Curdev = value;
                if (_Curdev != null)
                {
                    _Curdev.MsgEvent += Curdev_MsgEvent;
                }
            }
        }
        public DebugWindow()
		{
			InitializeComponent();
            Clear();
            // A null value leaves the window without a message source until the next OnConnect. A
            // value that is not a Driver makes the cast throw.
            Curdev = (Driver)AppContext.Instance.GlobalProperty.GetValuebykey("wDriver");
            AppContext.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnConnect.ToString(), OnConnect);
            AppContext.Instance.Eventpool.Subscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);
            clearWorker = new BackgroundWorker();
            clearWorker.DoWork += new DoWorkEventHandler(clearWorker_DoWork);
		}

        private void OnExit(object sender, EventArgs e)
        {
            AppContext.Instance.Eventpool.UnSubscribe(EventPoolEnum.EventPoolAllowedEvents.OnConnect.ToString(), OnConnect);
            AppContext.Instance.Eventpool.UnSubscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);
            // Removing a newly created delegate works because delegate equality compares the
            // target and the method.
            clearWorker.DoWork -= new DoWorkEventHandler(clearWorker_DoWork);
            Clear();
            Close();
        }
        
        private void OnConnect(object sender, EventArgs e)
        {
            Curdev = (Driver)AppContext.Instance.GlobalProperty.GetValuebykey("wDriver");
        }



        private void Curdev_MsgEvent(object sender, MsgEventArgs e)
        {
           // Table elements may only be changed on the UI thread, so SetNew runs through the
           // application dispatcher. Invoke blocks the raising thread until the row has been
           // added.
           System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                      new Action(delegate { SetNew(e.Message); }));
        }

        /// <summary>
        /// Detaches from the current driver and from both event-pool events, so a closed window
        /// gets no further callbacks. Window_Closed calls it with true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Curdev != null) { Curdev.MsgEvent -= Curdev_MsgEvent; }
                AppContext.Instance.Eventpool.UnSubscribe(EventPoolEnum.EventPoolAllowedEvents.OnConnect.ToString(), OnConnect);
                AppContext.Instance.Eventpool.UnSubscribe(EventPoolEnum.EventPoolAllowedEvents.OnExit.ToString(), OnExit);
            }
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }



        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so a click
            // during a running clear is ignored.
            if (clearWorker.IsBusy)
            {
                return;
            }
            clearWorker.RunWorkerAsync();
        }

        private void clearWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Clear();
        }

        private void Clear()
        {
            // Removes all rows and columns, then adds four columns with widths 100, 60, 50 and
            // auto, and one row group whose first row is the bold header. SetNew appends to
            // RowGroups[0], so that group must exist before any message arrives.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                  new Action(delegate
                  {
                      table1.RowGroups.Clear();
                      table1.Columns.Clear();
                      table1.CellSpacing = 10;
                      table1.Background = Brushes.White;
                      for (var y = 0; y < 4; y++)
                      {
                          table1.Columns.Add(new TableColumn());
                      }
                      table1.Columns[0].Width = new GridLength(100);
                      table1.Columns[1].Width = new GridLength(60);
                      table1.Columns[2].Width = new GridLength(50);
                      table1.Columns[3].Width = GridLength.Auto;


                      table1.RowGroups.Add(new TableRowGroup());
                      table1.RowGroups[0].Rows.Add(new TableRow());

                      TableRow currentRow = table1.RowGroups[0].Rows[0];

                      // Global formatting for the title row.
                      currentRow.FontSize = 18;
                      currentRow.FontWeight = FontWeights.Bold;

                      // Add cells with content to the title row.
                      currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Время"))));
                      currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Адрес"))));
                      currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Порт"))));
                      currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Сообщение"))));
                  }));

        }

        private void SetNew(string str)
        {
            table1.RowGroups[0].Rows.Add(new TableRow());
            TableRow currentRow = table1.RowGroups[0].Rows.Last();
            // Needs at least four tab-separated fields. For example, "t\taddr\tport\ttext" fills
            // the cells t, addr, port and text. Fields after the fourth are dropped, and fewer
            // than four make the indexing throw.
            var mess = str.Split('\t');
            currentRow.Cells.Add(new TableCell(new Paragraph(new Run(mess[0]))));
            currentRow.Cells.Add(new TableCell(new Paragraph(new Run(mess[1]))));
            currentRow.Cells.Add(new TableCell(new Paragraph(new Run(mess[2]))));
            // Puts a line break after each direction marker so the payload starts on its own line.
            // The marker stays in the text, which the color checks below rely on.
            if (mess[3].Contains(" ==> ")) mess[3] = mess[3].Replace(" ==> ", " ==> \n");
            if (mess[3].Contains(" <== ")) mess[3] = mess[3].Replace(" <== ", " <== \n");
            Run n = new Run(mess[3]);
            n.Foreground = new SolidColorBrush(Colors.Black);
            // " ==> " messages turn blue and " <== " messages turn red. When both markers appear,
            // red wins because it is assigned last.
            if (mess[3].Contains(" ==> ")) n.Foreground = new SolidColorBrush(Colors.Blue);
            if (mess[3].Contains(" <== ")) n.Foreground = new SolidColorBrush(Colors.Red);
            currentRow.Cells.Add(new TableCell(new Paragraph(n)));
            // Finds the scroll viewer inside Conversation on every message and keeps the view on
            // the newest row.
            ScrollViewer sw = FindScroll(Conversation);
            if (sw != null)
            {
                sw.ScrollToBottom();
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first and returns the first ScrollViewer found, which may
        /// be the visual itself. Children that are not a Visual are skipped, and null comes back
        /// when no ScrollViewer exists.
        /// </summary>
        public static ScrollViewer FindScroll(Visual visual)
        {
            if (visual is ScrollViewer)
            {
                return visual as ScrollViewer;
            }
            ScrollViewer sw = null;
            for (int counter = 0; counter < VisualTreeHelper.GetChildrenCount(visual); counter++)
            {
                var v = VisualTreeHelper.GetChild(visual, counter);
                if (v is Visual) { sw = FindScroll(v as Visual); }
                if (sw != null) { return sw; }
            }
            return null;
        }
 
        private void Window_Closed(object sender, EventArgs e)
        {
            Dispose(true);
        }

        /// <summary>
        /// Running the bound command closes the window, which then disposes through Window_Closed.
        /// </summary>
        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

    }
}
