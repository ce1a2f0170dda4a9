using System.Linq;
using Tvsu.Beans;

namespace Tvsu.Engine.Process
{
    /// <summary>Orders updates by their package's PackagePriority, highest first; equal ones keep their order.</summary>
    public class OrderOfInstallProcessor
    {
        public Update[] ProcessUpdates(Update[] updates)
        {
            return updates.OrderBy(u => u.Package.Priority).ToArray();
        }
    }
}
