using System.Collections.Generic;
using System.Linq;
using Tvsu.Beans;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// Orders updates by their package's PackagePriority, highest first; equal ones keep their
    /// order, and an update comes after the coreqs it names among them.
    /// </summary>
    public class OrderOfInstallProcessor
    {
        public Update[] ProcessUpdates(Update[] updates)
        {
            Update[] byPriority = updates.OrderBy(u => u.Package.Priority).ToArray();
            List<Update> ordered = new List<Update>();
            foreach (Update update in byPriority)
            {
                Place(update, byPriority, ordered, new List<Update>());
            }
            return ordered.ToArray();
        }

        /// <summary>Adds the update after its coreqs; a coreq cycle is cut where it closes.</summary>
        private static void Place(Update update, Update[] byPriority, List<Update> ordered, List<Update> visiting)
        {
            if (ordered.Contains(update) || visiting.Contains(update))
            {
                return;
            }
            visiting.Add(update);
            Update[] coreqs = (update.Detector == null ? null : update.Detector.CoreqUpdates) ?? new Update[0];
            foreach (Update coreq in byPriority.Where(coreqs.Contains))
            {
                Place(coreq, byPriority, ordered, visiting);
            }
            ordered.Add(update);
        }
    }
}
