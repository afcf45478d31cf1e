/*
 * Keeps a calendar year as twelve MonthModel objects, stored at indexes 0 to 11, and marks days in
 * them. SetRange walks one day at a time from Begin's date through End and calls setPoint for each
 * day. setPoint stores a SelectDayElemet in that month's SelectedDays, keyed by the day at
 * midnight. An existing entry with a higher NUM is kept. SetRange and ONupdate then call Update on
 * every month. The properties Jan through Dec read and write slots of the same Year array.
 */
using System;
using System.Collections.Generic;
using Termostat.Common;
using MonthCalendar;
using MonthCalendar.Model;
using System.Linq.Expressions;

namespace YearClendar
{
   public class YearModel:BaseModel
    {
   
        /// <summary>
        /// Slot i holds month i+1. Replacing the whole array changes what every month property
        /// returns, but it raises no notification.
        /// </summary>
        public MonthModel[] Year { get; set;  }
        /// <summary>
        /// Setting a month property replaces its array slot and notifies only that property. The
        /// other eleven months follow the same pattern, each with its own index.
        /// </summary>
        public MonthModel Jan { get { return Year[0]; } set {
                Year[0] = value;
                OnPropertyChanged(() => this.Jan);
            } }
        public MonthModel Feb { get {
                return Year[1]; } set {
                Year[1] = value;
                OnPropertyChanged(() => this.Feb);
            } }
        public MonthModel Mar { get {
                return Year[2]; } set {
                Year[2] = value;
                OnPropertyChanged(() => this.Mar);
            } }
        public MonthModel Apr { get {
                return Year[3]; } set
			{
                Year[3] = value;
                OnPropertyChanged(() => this.Apr);
            } }
        public MonthModel May { get {
                return Year[4]; } set
			{
                Year[4] = value;
                OnPropertyChanged(() => this.May);
            } }
        public MonthModel Jun { get {
                return Year[5]; } set
			{
                Year[5] = value;
                OnPropertyChanged(() => this.Jun);
            } }
        public MonthModel Jul { get {
                return Year[6]; } set
			{
                Year[6] = value;
                OnPropertyChanged(() => this.Jul);
            } }
        public MonthModel Aug { get {
                return Year[7]; } set
			{
                Year[7] = value;
                OnPropertyChanged(() => this.Aug);
            } }
        public MonthModel Sep { get {
                return Year[8]; } set
			{
                Year[8] = value;
                OnPropertyChanged(() => this.Sep);
            } }
        public MonthModel Oct { get {
                return Year[9]; } set
			{
                Year[9] = value;
                OnPropertyChanged(() => this.Oct);
            } }
        public MonthModel Nov { get {
                return Year[10]; } set
			{
                Year[10] = value;
                OnPropertyChanged(() => this.Nov);
            } }
        public MonthModel Dec { get {
                return Year[11]; } set
			{
                Year[11] = value;
                OnPropertyChanged(() => this.Dec);
            } }
        /// <summary>
        /// set Single Point
        /// </summary>
        /// <param name="num">NUM</param>
        /// <param name="brush">brush color for brushes</param>
        /// <param name="step">date in step</param>
        public void setPoint(int num,string brush,string ForeGround, DateTime step)
        {  SelectDayElemet val = null;
            // Drops the time of day so that all points for one calendar day share a key. For
            // example, 5 Mar 14:30 and 5 Mar 08:00 both map to 5 Mar 00:00.
            DateTime stepBar = new DateTime(step.Year, step.Month, step.Day);
            //update  for time brackets 
            if (Year[step.Month - 1].SelectedDays.TryGetValue(stepBar, out val))
            {
                // A lower num never overwrites a higher one. With 3 stored, a new 2 keeps the 3,
                // while a new 3 or 4 replaces it.
                if (val.NUM > num) {
                    return;
                }
                // The old entry is removed first, so the Add below does not meet an existing key.
                Year[step.Month - 1].SelectedDays.Remove(stepBar);

            }
            Year[step.Month-1].SelectedDays.Add(stepBar, new SelectDayElemet(num, brush, ForeGround));
        }
        
        /// <summary>
        /// add show brush color to daypack
        /// </summary>
        /// <param name="num">NUM</param>
        /// <param name="brush">brush color as str huecolor</param>
        /// <param name="Begin">start date and time</param>
        /// <param name="End">end date and time</param>
        public void SetRange( int num, string brush, DateTime Begin, DateTime End ) {
            // Starts at midnight of Begin, so Begin's time is ignored, and the do-while marks
            // Begin's day even when End is earlier. With Begin at 8 Mar 17:00 and End at 10 Mar
            // 09:00, it marks 8, 9 and 10 Mar.
            DateTime stepBar = new DateTime(Begin.Year, Begin.Month, Begin.Day);
            do
            {
                // The foreground is fixed here, so only the brush differs from one range to
                // another.
                setPoint(num, brush, "#ff000000",stepBar);
                stepBar = stepBar.AddDays(1);

            } while (stepBar <= End);
            // Refreshes the months once, after all days are set, instead of once per day.
            foreach (var month in Year)
                month.Update();
        }

        /// <summary>
        /// Refreshes every month without changing any selected day.
        /// </summary>
        public void ONupdate()
        {
            foreach (var month in Year)
                month.Update();
        }

        int _Yearheader;
        /// <summary>
        /// A new value only raises a notification. The months keep the WorkMonth dates they were
        /// given in the constructor.
        /// </summary>
        public int Yearheader
        {
            get { return _Yearheader; }
            set {
                
                    _Yearheader = value;
              
        

                OnPropertyChanged(() => this.Yearheader);
            }
        }

        /// <summary>
        /// Uses the current year from the local clock. Each WorkMonth is the first day of its
        /// month, so index 2 gets 1 March.
        /// </summary>
        public YearModel()
        {
            _Yearheader = System.DateTime.Now.Year;

            Year = new MonthModel[12];
            for (int i= 0; i<12;i++)
            {
                Year[i] = new MonthModel();
                Year[i].WorkMonth = new DateTime(_Yearheader, i + 1, 1);
            }
        }

        /// <summary>
        /// Builds the same layout for a given year. A year outside DateTime's range of 1 to 9999
        /// makes the DateTime constructor throw.
        /// </summary>
        public YearModel(int __Yearheader)
        {
            _Yearheader = __Yearheader;

            Year = new MonthModel[12];

            for (int i = 0; i < 12; i++)
            {
                Year[i] = new MonthModel();
                Year[i].WorkMonth = new DateTime(_Yearheader, i + 1, 1);
            }
        }

    }
}
