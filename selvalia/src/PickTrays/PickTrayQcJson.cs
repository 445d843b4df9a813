/*
 * Records mirroring a JSON detection payload, with a conversion of each detection into a
 * DetectedObject, plus a flat record of tray information keyed by PickTrayQcId.
 */
namespace selvalia.PickTrays;
public record PickTrayQcFromJson(string msg, IEnumerable<Detection_picktray> Info);
public record Detection_picktray(Detection_bb Bb, string Class, float Conf)
{
    /// <summary>
    /// Flattens the nested box into positional DetectedObject arguments in this order: class,
    /// confidence, x centre, y centre, width, height.
    /// </summary>
    public DetectedObject ToDetection() => new(Class, Conf, Bb.x_cen, Bb.y_cen, Bb.width, Bb.height);
};
public record Detection_bb(float x_cen, float y_cen, float width, float height);

public record PickTrayInfoMapped(long PickTrayQcId,
                                string FarmCode,
                                string Division,
                                string Cultivar,
                                string Location,
                                string Block,
                                string Station,
                                string Container,
                                int TrayDefinitionId,
                                int? ContainerWidthMm,
                                int? ContainerLengthMm);
