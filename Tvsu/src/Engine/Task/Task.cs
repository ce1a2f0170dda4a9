using System.Collections;
using System.Collections.Generic;
using Tvsu.Engine.Process;
using Tvsu.Sdk.Event;

namespace Tvsu.Engine.Task
{
    /// <summary>
    /// Runs its processes in order on the caller's thread with one session; Response is the
    /// session's answer. Cancel and Pause reach the running process from other threads; after a
    /// cancel the processes still to come are cancelled before they start.
    /// </summary>
    public abstract class Task
    {
        private readonly Session session = new Session();
        private volatile AbstractProcess current;
        private volatile bool canceled;

        public IList Request
        {
            get { return session.UpdateRequest; }
            set { session.UpdateRequest = value; }
        }

        public IList Deferred
        {
            get { return session.DeferredUpdates; }
            set { session.DeferredUpdates = value; }
        }

        public object Response
        {
            get { return session.UpdateResponse; }
        }

        public bool Running { get; private set; }

        public TaskEvent Progress
        {
            get
            {
                AbstractProcess process = current;
                return new TaskEvent(Running, process == null ? null : process.progress);
            }
        }

        /// <summary>The processes, made when the task starts, so settings made after construction count.</summary>
        protected abstract IEnumerable<AbstractProcess> Processes();

        public void StartExecution()
        {
            Running = true;
            try
            {
                foreach (AbstractProcess process in Processes())
                {
                    process.session = session;
                    current = process;
                    if (canceled)
                    {
                        process.Cancel();
                    }
                    process.PreProcess();
                    process.Start();
                    process.PostProcess();
                }
            }
            finally
            {
                Running = false;
            }
        }

        public void Cancel()
        {
            canceled = true;
            AbstractProcess process = current;
            if (process != null && Running)
            {
                process.Cancel();
            }
        }

        /// <summary>Pauses (true) or resumes (false) the running process; false when it cannot.</summary>
        public bool Pause(bool pause)
        {
            AbstractProcess process = current;
            return process != null && Running && process.Pause(pause);
        }
    }
}
