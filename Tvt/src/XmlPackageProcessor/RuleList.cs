using System.Collections.Generic;

namespace Tvt.XmlPackageProcessor
{
    /// <summary>
    /// The rules a logical enclosure holds, in document order.
    /// </summary>
    public class RuleList : List<IRule>
    {
    }
}
