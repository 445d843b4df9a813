/*
 * Maps each image size to its pixel width and height and to a name suffix; HD has null instead of
 * a suffix.
 */
using System.Collections.Generic;

namespace Yummy.Types;

public static class ImageSizeUtils
{


  /// <summary>
  /// Face and IDCard are square, while FHD, HD and Thumbnail are all 16:9.
  /// </summary>
  public static readonly Dictionary<ImageSize, (int width, int height)> ImageDimensionsTable =
    new ()
    {
      { ImageSize.FHD, (1920, 1080) },
      { ImageSize.HD, (1280, 720) },
      { ImageSize.Face, (300, 300) },
      { ImageSize.Thumbnail, (384, 216) },
      { ImageSize.IDCard, (110, 110) }
    };

  public static readonly Dictionary<ImageSize, string?> ImageSizePostfix =
    new ()
    {
      { ImageSize.FHD, "-fhd" },
      { ImageSize.HD, null },
      { ImageSize.Face, "-face" },
      { ImageSize.Thumbnail, "-thumbnail" },
      { ImageSize.IDCard, "-id" }
    };

}
