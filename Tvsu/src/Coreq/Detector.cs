using System;
using Tvsu.Beans;

namespace Tvsu.Coreq
{
    /// <summary>What the rules of an update found: the candidate updates its Coreq rules matched.</summary>
    public class Detector
    {
        public Update[] CoreqUpdates { get; set; }
    }
}
