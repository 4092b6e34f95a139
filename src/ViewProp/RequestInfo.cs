/*
 * Holds one queued request: its action type, a text line, an optional spot that the two-argument
 * constructor leaves null, and the UTC time it was created.
 */
using System;

namespace ViewProp
{
    public class RequestInfo
    {
        public string Line { get; set; }
        public Spot Spot { get; set; }
        public ActionType Action { get; set; }
        public DateTime TimeQueued { get; set; }

        public RequestInfo(ActionType action, string line)
        {
            Action = action;
            Line = line;
            TimeQueued = DateTime.UtcNow;
        }

        public RequestInfo(ActionType action, string line, Spot spot) : this(action, line)
        {
            Spot = spot;
        }
    }
}
