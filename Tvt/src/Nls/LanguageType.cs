/*
 * Language source values, numbered 0 to 4 in declaration order.
 */
namespace Tvt.Nls
{
    /// <summary>
    /// 首选项，操作系统，默认，英语，错误
    /// </summary>
    public enum LanguageType
    {
        Override, OS, Default, English, Error
    }
}
