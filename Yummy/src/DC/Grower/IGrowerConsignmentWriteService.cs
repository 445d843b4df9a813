/*
 * Declares saving a grower consignment DTO and creating one keyed by a Guid.
 */
using System;

namespace Yummy.DC.Grower
{
    public interface IGrowerConsignmentWriteService
    {
        void Save(GrowerConsignmentDTO con);
        void Create(Guid guid, GrowerConsignmentDTO conNote);
    }
}
