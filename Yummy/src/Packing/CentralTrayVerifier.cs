/*
 * Stores the punnet type, cultivar, grade and size sequences passed to the constructor. Only the
 * references are kept, with no copying or enumeration, so later changes to a caller's collection
 * show through these fields.
 */
using System.Collections.Generic;
using Yummy.List;

namespace Yummy.Packing;

public class CentralTrayVerifier
{
    private readonly IEnumerable<PunnetType> punnets;
    private readonly IEnumerable<Cultivar> cultivars;
    private readonly IEnumerable<FruitGrade> grades;
    private readonly IEnumerable<FruitSize> sizes;

    public CentralTrayVerifier(IEnumerable<PunnetType> punnets, IEnumerable<Cultivar> cultivars, IEnumerable<FruitGrade> grades, IEnumerable<FruitSize> sizes)
    {
        this.punnets = punnets;
        this.cultivars = cultivars;
        this.grades = grades;
        this.sizes = sizes;
    }
}
