/*
 * Rule object contracts: every element exposes a name, a rule adds its RuleType, and a logical
 * enclosure holds a settable RuleList.
 */
using System.Xml.Serialization;

namespace Tvt.XmlPackageProcessor
{
    public interface IRule:IElement
    {
        RuleType RuleType
        {
            get;
        }
    }

    public interface ILogicalEnclosure
    {
        RuleList Rules
        {
            get;
            set;
        }
    }

    public interface IElement
    {
        string ElementName
        {
            get;
        }
    }
}
