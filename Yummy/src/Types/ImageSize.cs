/*
 * Named image size variants, serializable and numbered from FHD (0).
 */
using System;

namespace Yummy.Types
{
    [Serializable]
    public enum ImageSize
    {
        FHD = 0,
        HD = 1,
        Face = 2,
        Thumbnail = 3,
        IDCard = 4,
    }
}
