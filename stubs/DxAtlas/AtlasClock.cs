// Stand-in for the DX Atlas clock: keeps its mode and the time it is given.
using System;

namespace DxAtlas
{
    public class AtlasClock
    {
        public bool FixedMode { get; set; }
        public bool UtcMode { get; set; }
        public DateTime Time { get; set; }
    }
}
