/*
 * Defines log category and priority enums, where Priority None is the zero value.
 */
namespace Yummy.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn,
        Fatal
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }
}
