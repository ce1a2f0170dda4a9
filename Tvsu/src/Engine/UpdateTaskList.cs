namespace Tvsu.Engine
{
    /// <summary>The saved update task list: when it was made, its stage and each package's status.</summary>
    public class UpateTaskListInfo
    {
        public string CreateTime { get; set; }

        public string Stage { get; set; }

        public UpdateStatusItem[] UpdateStatusList { get; set; }
    }

    public class UpdateStatusItem
    {
        public string PackageID { get; set; }

        public string Status { get; set; }
    }

    /// <summary>The status of one package in the task list.</summary>
    public enum UpdateTaskStatus
    {
        pendingdownload,
        downloading,
        downloaded,
        downloadfailed,
        pendinginstall,
        installing,
        installed,
        installfailed,
        IgnoredDueToACNotPlugged
    }

    /// <summary>What the task list is doing.</summary>
    public enum UpdateTaskStage
    {
        idle,
        checking,
        downloading,
        installing
    }
}
