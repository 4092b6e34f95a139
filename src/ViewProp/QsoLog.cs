/*
 * Keeps one log per callsign in a static map and holds that log's spots in a doubly linked list
 * ordered by UTC. Setting Callsign registers the log in LogMap, Lookup reads it back, and Add
 * inserts spots so the order from Head to Tail stays ascending.
 */
using System.Collections.Generic;

namespace ViewProp
{
    public class QsoLog
    {
        private string _Callsign;

        public static Dictionary<string, QsoLog> LogMap = new Dictionary<string, QsoLog>();

        public QsoLog()
        {
        }

        public string Callsign
        {
            get
            {
                return _Callsign;
            }

            set
            {
                _Callsign = value;
                // Dictionary.Add throws ArgumentException if the callsign is already registered
                // and ArgumentNullException for null; setting a new value adds a second key and
                // leaves the old one.
                LogMap.Add(value, this);
            }
        }

        public string Power
        {
            get;
            set;
        }

        public string Operator
        {
            get;
            set;
        }

        public bool IsMulti
        {
            get;
            set;
        }

        public SpotMini Head
        {
            get;
            set;
        }

        public SpotMini Tail
        {
            get;
            set;
        }
        public SpotMini Current
        {
            get;
            set;
        }

        /// <summary>
        /// Walks back from Tail to the last spot whose UTC is not later than the new one and links
        /// the new spot after it, so equal times keep arrival order. With spots at 10, 20 and 30,
        /// adding 25 stops at 20 and goes between 20 and 30. When every spot is later, the new spot
        /// becomes Head and Current moves to it; otherwise Current is unchanged.
        /// </summary>
        public void Add(SpotMini spot)
        {
            if (Head == null)
            {
                Head = spot;
                Tail = spot;
                Current = spot;
            }
            else
            {
                SpotMini tmp = Tail;
                while (tmp != null)
                {
                    if ((spot.UTC - tmp.UTC).TotalSeconds >= 0.0)
                    {
                        if (tmp.Next == null)
                        {
                            Tail = spot;
                        }
                        else
                        {
                            tmp.Next.Prev = spot;
                        }
                        spot.Next = tmp.Next;
                        tmp.Next = spot;
                        spot.Prev = tmp;
                        break;
                    }
                    tmp = tmp.Prev;
                }

                if (tmp == null)
                {
                    Head.Prev = spot;
                    spot.Prev = null;
                    spot.Next = Head;
                    Head = spot;
                    Current = Head;
                }
            }
        }

        /// <summary>
        /// Returns null when no log has that callsign.
        /// </summary>
        public static QsoLog Lookup(string call)
        {
            QsoLog val = null;
            LogMap.TryGetValue(call, out val);
            return val;
        }
    }
}
