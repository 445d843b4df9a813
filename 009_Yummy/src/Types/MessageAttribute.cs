namespace Yummy.Types;

/// <summary>
/// The wire name and version of a message, e.g. [Message("pick_record_added", 2)].
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class MessageAttribute : Attribute
{
    public string Name { get; }
    public int Version { get; }

    public MessageAttribute(string name, int version)
    {
        Name = name;
        Version = version;
    }
}
