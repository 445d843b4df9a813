namespace Yummy.Hardware;

/// <summary>
/// PossiblePrefix also matches symbols later in the preamble, while IsPrefix concerns the prefix
/// itself.
/// </summary>
public interface IScanDecoder
{

    bool IsPrefix(char symbol);

    /// <summary>
    /// The symbol forms part of the preamble of a scan code of this type,
    /// but is not necessarily the first
    /// </summary>
    /// <param name="symbol"></param>
    /// <returns></returns>
    bool PossiblePrefix(char symbol);

    /// <summary>
    /// Call before Decode to check the raw input suits this decoder.
    /// </summary>
    bool CanDecode(string rawinput);

    Scancode Decode(string input);

}
