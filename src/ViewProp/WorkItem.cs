using System.Collections.Generic;
using System;

namespace ViewProp
{
    /// <summary>
    /// Class represents a collection of "work" to be performed by a background thread
    /// </summary>
    public class WorkItem
    {
        public ActionType Action { get; private set; }
        // May be null/unused
        public DateTime? ActionTime { get; set; }
        // May be null/unused
        public TimeSpan? RepeatInterval { get; set; }
        public ICollection<RequestInfo> RequestInfoList { get; private set; }

        public WorkItem(ActionType action) {
            this.Action = action;
            this.RequestInfoList = new List<RequestInfo>();
        }

        public int Count {
            get {
                return RequestInfoList.Count;
            }
        }

        public void Add(RequestInfo info) {
            RequestInfoList.Add(info);
        }
    }
}
