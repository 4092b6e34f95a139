/*
 * Pairs a skimmer callsign with a count that starts at 1; sorting puts the highest count first and
 * breaks ties by ascending callsign string comparison.
 */
using System;

namespace ViewProp
{
    public class SkimmerCount : IComparable
    {
        public SkimmerCount(string callsign)
        {
            Skimmer = callsign;
            Count = 1;
        }

        public string Skimmer { get; set; }
        public int Count { get; set; }

        public int CompareTo(object obj)
        {
            SkimmerCount c = (SkimmerCount)obj;
            if (Count != c.Count) 
                return c.Count.CompareTo(Count);
            else
                return Skimmer.CompareTo(c.Skimmer);
        }
    }
}
