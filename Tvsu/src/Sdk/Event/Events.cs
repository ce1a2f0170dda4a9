namespace Tvsu.Sdk.Event
{
    /// <summary>Progress of a running process, in percent.</summary>
    public interface IEvent
    {
        int Progress { get; }

        string ProcessName { get; }
    }

    public class ProcessEvent : IEvent
    {
        public int Progress { get; set; }

        public string ProcessName { get; set; }

        public string GroupProcessName { get; set; }

        public override string ToString()
        {
            return Progress.ToString();
        }
    }

    /// <summary>Progress of the install: the update installing and how many of the visible ones.</summary>
    public class InstallProcessEvent : ProcessEvent
    {
        public string CurrentDescriptionInstalling { get; set; }

        public int CurrentUpdateInstalled { get; set; }

        public int TotalUpdatesToInstall { get; set; }
    }

    /// <summary>Progress of a task: its running process's event, or null when none runs.</summary>
    public class TaskEvent
    {
        public TaskEvent(bool running, IEvent processEvent)
        {
            Running = running;
            ProcessEvent = processEvent;
        }

        public bool Running { get; private set; }

        public IEvent ProcessEvent { get; private set; }
    }

    /// <summary>Shows an error of a task to the user.</summary>
    public delegate void showErrMsgDelegate(string message);
}
