/*
 * A compact spot record that also serves as a node in QsoLog's UTC-ordered list through Next and
 * Prev.
 */
using System;

namespace ViewProp
{
    public class SpotMini
    {
        public string DE { get; set; }
        public float Freq { get; set; }
        public string DX { get; set; }
        public int SNR { get; set; }
        public DateTime UTC { get; set; }
        public SpotMini Next { get; set; }
        public SpotMini Prev { get; set; }
    }
}
