using System;
using System.Collections;
using Tvsu.Sdk.Event;

namespace Tvsu.Engine.Process
{
    /// <summary>What the processes of one task run share: the updates asked for, those deferred, and the answer.</summary>
    public class Session
    {
        public IList UpdateRequest { get; set; }

        public IList DeferredUpdates { get; set; }

        public ArrayList UpdateResponse { get; set; }
    }

    /// <summary>One step of a task: PreProcess, Start and PostProcess run in that order.</summary>
    public abstract class AbstractProcess
    {
        protected internal Session session;

        public abstract IEvent progress { get; }

        public abstract string GroupProcessName { get; }

        public abstract string processName { get; }

        public abstract void PreProcess();

        public abstract void Start();

        public abstract void PostProcess();

        public abstract void Cancel();

        /// <summary>Pauses or resumes; false when the process cannot.</summary>
        public virtual bool Pause(bool pause)
        {
            return false;
        }
    }

    /// <summary>A process that runs one piece of work; cancel and pause reach it through the flags it reads.</summary>
    public class WorkProcess : AbstractProcess
    {
        private readonly Action<WorkProcess> work;
        private readonly System.Threading.ManualResetEvent resumed = new System.Threading.ManualResetEvent(true);

        public WorkProcess(string name, Action<WorkProcess> work)
        {
            Event = new ProcessEvent { ProcessName = name, GroupProcessName = name };
            this.work = work;
        }

        public ProcessEvent Event { get; private set; }

        public Session Session { get { return session; } }

        public bool Canceled { get; private set; }

        /// <summary>Called on cancel, e.g. to stop a copy.</summary>
        public Action OnCancel { get; set; }

        public override IEvent progress { get { return Event; } }

        public override string GroupProcessName { get { return Event.GroupProcessName; } }

        public override string processName { get { return Event.ProcessName; } }

        public override void PreProcess()
        {
        }

        public override void Start()
        {
            work(this);
            Event.Progress = 100;
        }

        public override void PostProcess()
        {
        }

        public override void Cancel()
        {
            Canceled = true;
            resumed.Set();
            if (OnCancel != null)
            {
                OnCancel();
            }
        }

        public override bool Pause(bool pause)
        {
            return pause ? resumed.Reset() : resumed.Set();
        }

        /// <summary>Waits here while the process is paused.</summary>
        public void WaitWhilePaused()
        {
            resumed.WaitOne();
        }
    }
}
