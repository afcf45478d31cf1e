// The maker's report library (IxneTra), written here with the members the program calls; RDLC rendering (ReportViewer) is not available, so the report shows its tables plainly.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using IxneTra.GUI.UserControls.Element;

namespace IxneTra.GUI.Forms
{
    /// <summary>
    /// Окно отчета: параметры секции в шапке и по таблице (только чтение) на каждую таблицу наборов данных
    /// </summary>
    public class PasportReport : Form
    {
        private readonly Report_info _info;

        public PasportReport(Report_info info)
        {
            _info = info;
            Text = "Отчет";
            if (info != null && !string.IsNullOrEmpty(info.filename1))
            {
                Text = "Отчет - " + Path.GetFileNameWithoutExtension(info.filename1);
            }
            StartPosition = FormStartPosition.CenterScreen;
            Width = 900;
            Height = 600;
        }

        /// <summary>
        /// Наборы данных отчета
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<DataSet> Ds { get; set; }

        /// <summary>
        /// Имена источников данных отчета (по одному на набор в Ds)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<string> Names { get; set; }

        /// <summary>
        /// Строит форму: шапка из параметров секции section, затем таблицы всех наборов Ds.
        /// </summary>
        /// <param name="section">Секция параметров отчета (ReportParams)</param>
        /// <param name="showParams">Показывать параметры секции в шапке (все вызовы передают true)</param>
        public new void Load(string section, bool showParams)
        {
            SuspendLayout();
            Controls.Clear();

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            if (Ds != null)
            {
                for (int i = 0; i < Ds.Count; i++)
                {
                    DataSet ds = Ds[i];
                    if (ds == null)
                    {
                        continue;
                    }
                    string name = (Names != null && i < Names.Count) ? Names[i] : null;
                    foreach (DataTable table in ds.Tables)
                    {
                        string title = string.IsNullOrEmpty(name) ? table.TableName : name;
                        if (ds.Tables.Count > 1 && !string.IsNullOrEmpty(name))
                        {
                            title = name + " / " + table.TableName;
                        }
                        TabPage page = new TabPage(title);
                        DataGridView grid = new DataGridView();
                        grid.Dock = DockStyle.Fill;
                        grid.ReadOnly = true;
                        grid.AllowUserToAddRows = false;
                        grid.AllowUserToDeleteRows = false;
                        grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
                        grid.DataSource = table;
                        page.Controls.Add(grid);
                        tabs.TabPages.Add(page);
                    }
                }
            }
            Controls.Add(tabs);

            string header = HeaderText(section, showParams);
            if (header.Length > 0)
            {
                Label label = new Label();
                label.Dock = DockStyle.Top;
                label.AutoSize = true;
                label.Padding = new Padding(6);
                label.Text = header;
                Controls.Add(label);
            }

            ResumeLayout();
        }

        /// <summary>
        /// Текст шапки: все ключи и значения секции параметров
        /// </summary>
        private string HeaderText(string section, bool showParams)
        {
            StringBuilder sb = new StringBuilder();
            if (!showParams || _info == null || _info.ReportParams == null || _info.ReportParams.Base == null || string.IsNullOrEmpty(section))
            {
                return string.Empty;
            }
            ConcurrentDictionary<string, string> values;
            if (_info.ReportParams.Base.TryGetValue(section, out values) && values != null)
            {
                foreach (KeyValuePair<string, string> kv in values)
                {
                    if (sb.Length > 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(kv.Key + ": " + kv.Value);
                }
            }
            return sb.ToString();
        }
    }
}
