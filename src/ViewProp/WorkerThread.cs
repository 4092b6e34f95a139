using System.Windows;
using System.Threading;
using System.Net.Sockets;

namespace ViewProp
{
    /// <summary>
    /// Base for a background worker: Start runs the subclass's Work on a new background thread
    /// named after the worker. Stop only raises ExitFlag, which Work must poll to finish.
    /// </summary>
    public abstract class WorkerThread
    {
        public Thread ActiveThread { get; set; }
        public Model Model { get; set; }
        public WorkItemQueue WorkItemQueue { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Volatile so a Stop called from another thread is seen by the Work loop.
        /// </summary>
        protected volatile bool ExitFlag;

        public WorkerThread(Model model, WorkItemQueue workItemQueue, string name)
        {
            this.Model = model;
            this.WorkItemQueue = workItemQueue;
            this.ExitFlag = false;
            this.Name = name;
        }

        public void Start()
        {
            this.ActiveThread = new Thread(new ThreadStart(this.Work));
            // A background thread does not keep the process alive at exit.
            this.ActiveThread.IsBackground = true;
            this.ActiveThread.Name = Name;
            this.ActiveThread.Start();
        }

        public void Stop()
        {
            this.ExitFlag = true;
        }

        protected abstract void Work();
    }

}
