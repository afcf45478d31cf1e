/*
 * Builds one tab per calendar year spanned by a set of DRande date ranges and marks each day of a
 * range in its year's tab. SetRange replaces all ranges with one, and AddRange appends one. Both
 * go through SetPoint, which creates missing year tabs from the overall minimum year to the
 * maximum year, rebuilds the sorted Years list and colors the days. dYears maps a year to its tab
 * and supplies the contents of Years. Changes to the Ranges collection are reported as property
 * changes of Ranges.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Termostat.Common;


namespace YearClendar
{
    public class YearsTabsModel : BaseModel
    {
        ObservableCollection<DRande> _Ranges;
        public ObservableCollection<DRande> Ranges {
            get { return _Ranges; }
            // Moves the CollectionChanged handler to the new collection, so adding or removing
            // ranges notifies listeners about Ranges. The setter itself raises no notification.
            set
            {
                if (_Ranges != null)
                {
                    _Ranges.CollectionChanged -= Ranges_CollectionChanged;
                }
                _Ranges = value;
                if (_Ranges != null)
                {
                    _Ranges.CollectionChanged += Ranges_CollectionChanged;
                }
            }
        }

        void Ranges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
	        OnPropertyChanging(() => Ranges);
            OnPropertyChanged(() => Ranges);
        }

        private ObservableCollection<Tabitem> _Years;
        public ObservableCollection<Tabitem> Years
        {
            get { return _Years; }
            set { _Years = value; OnPropertyChanged(() => Years); }
        }

        public Dictionary<int, Tabitem> dYears { get; set; }
               
        /// <summary>
        /// Returns the earliest date among all begins and ends, so a range whose End is before its
        /// Begin still widens the span. It throws InvalidOperationException when Ranges is empty.
        /// </summary>
        private DateTime findmin()
        {
            var a = Ranges.Select(it => it.Begin).Min();
            var b = Ranges.Select(it => it.End).Min();
            return (a <= b) ? a : b;
        }

        /// <summary>
        /// Returns the latest date among all begins and ends, mirroring findmin. It also throws on
        /// an empty Ranges.
        /// </summary>
        private DateTime findmax()
        {
            var a = Ranges.Select(it => it.Begin).Max();
            var b = Ranges.Select(it => it.End).Max();
            return (b >= a) ? b : a;
        }

        /// <summary>
        /// Empties the ranges and year tabs and creates collections that are missing. dYears is
        /// always replaced with a new dictionary.
        /// </summary>
        public void ClearCollections()
        {
            if (Ranges == null) 
                Ranges = new ObservableCollection<DRande>();
            else
                Ranges.Clear();
            if (dYears != null)
                dYears.Clear();
            if (Years != null)
                Years.Clear();
            else
                Years = new ObservableCollection<Tabitem>();
            dYears = new Dictionary<int, Tabitem>();
        }

        /// <summary>
        /// Replaces every range with _rage, drops all year tabs and rebuilds tabs for this range
        /// only.
        /// </summary>
        public void SetRange(DRande _rage)
        {
            if (Ranges == null) 
                Ranges = new ObservableCollection<DRande>();
            else
                Ranges.Clear();
            Ranges.Add(_rage);
            if (dYears != null) 
                dYears.Clear();
            if (Years != null) 
                Years.Clear();
            dYears = new Dictionary<int, Tabitem>();
            SetPoint(_rage, @"#FF4BF553", "#ff000000");
        }

        public void AddRange(DRande _rage)
        {
            if (Ranges == null) 
                Ranges = new ObservableCollection<DRande>();
            Ranges.Add(_rage);
            if (dYears == null) 
                dYears = new Dictionary<int, Tabitem>();
            SetPoint(_rage, @"#FF4BF553", "#ff000000");
        }


        /// <summary>
        /// Example: with one range from 2023-12-30 to 2024-01-02, min is 2023 and max is 2024. Tabs
        /// 2023 and 2024 are created if missing, days 30 and 31 are marked in the 2023 tab, and
        /// days 1 and 2 in the 2024 tab.
        /// </summary>
        private void SetPoint(DRande _rage, string brush, string foreground)
        {
            DateTime min = findmin();
            DateTime max = findmax();
            for (int i = min.Year; i <= max.Year; i++)
            {
                Tabitem outTabitem = null;
                if (!dYears.TryGetValue(i, out outTabitem))
                    dYears.Add(i, new Tabitem(i));
            }
            // Each call replaces Years with a new collection sorted by Header. SelectedTab is not
            // updated.
            Years = BConverter.ToObservableCollection<Tabitem>(dYears.Values.OrderBy(it => it.Header).ToList());
            // The start drops the time of day so the Begin day is always marked. End is compared
            // inclusively, so an End with a time still marks its own day.
            var Current = new DateTime(_rage.Begin.Year, _rage.Begin.Month, _rage.Begin.Day);
            // A do/while loop marks the Begin day even when End is earlier than Begin. That year's
            // tab exists because findmin covers Begin.
            do
            {
                dYears[Current.Year].ItemContext.setPoint(_rage.num, brush, foreground, Current);
                Current = Current.AddDays(1);
            } while (Current <= _rage.End);
            // Refreshes every year tab from min to max, not only the years this range touches.
            for (var i = min.Year; i <= max.Year; i++)
            {
                dYears[i].OnUpdate();
                dYears[i].ItemContext.ONupdate();
            }
        }

        /// <summary>
        /// Starts with one default tab, which is selected. The first SetRange or AddRange replaces
        /// Years, while SelectedTab still refers to this default tab until it is set again.
        /// </summary>
        public YearsTabsModel()
        {
            Years = new ObservableCollection<Tabitem>();
            Years.Add(new Tabitem());
            SelectedTab = Years.FirstOrDefault();
        }

        private Tabitem _SelectedTab;
        public Tabitem SelectedTab 
        {
            get { return _SelectedTab; }
            set 
            {
                _SelectedTab = value; 
                OnPropertyChanged(() => SelectedTab);
            }   
        }

    }
}
