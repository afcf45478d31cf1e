/*
 * Holds a numbered date span with a begin and an end; the public constructor sets all three, while
 * the private one leaves num at zero and both dates at DateTime's default value.
 */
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
        public DRande(int num, DateTime begin, DateTime end)
        {
            this.num = num;
            this.Begin = begin;
            this.End = end;
        }
        public int num { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }


    }
}
