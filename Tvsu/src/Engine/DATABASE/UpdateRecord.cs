/*
 * The per-update fields that DataBase serializes to its XML file, matched to updates by Id.
 */
using Tvsu.Beans;

namespace Tvsu.Engine.DATABASE
{
    /// <summary>The kept state of one update.</summary>
    public class UpdateRecord
    {
        public string Id { get; set; }
        public UpdateStatus Status { get; set; }
        public long InstallDate { get; set; }
        public long DeferredDate { get; set; }
    }
}
