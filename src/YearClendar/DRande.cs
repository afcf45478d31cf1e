using System;

namespace YearClendar
{
   public class DRande
    {//[n]:[начало]:[конец]
        DRande()
        {
            Begin = new DateTime();
            End = new DateTime();
        }
        public DRande(int v, DateTime dateTime1, DateTime dateTime2)
        {
            this.num = v;
            this.Begin = dateTime1;
            this.End = dateTime2;
        }
        public int num { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }


    }
}
