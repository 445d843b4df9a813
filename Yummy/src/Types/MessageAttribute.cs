namespace Yummy.Types;

/// <summary>
/// Marks a message with its wire name and version, e.g. [Message("pick_record_added", 2)].
/// Nothing reads them back yet.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MessageAttribute : Attribute
{
    public MessageAttribute(string name, int version)
    {
    }
}
