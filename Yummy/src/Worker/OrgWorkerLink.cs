/*
 * Ties a worker under one employer to an organisation code, with an optional LocalEmployeeId.
 * EmploymentRecord keeps a collection of these as its WorkPlaces, and the constructor sets every
 * value.
 */
namespace Yummy.Worker;

public class OrgWorkerLink
{
    public OrgWorkerLink(long id, long workerId, int employerId, string organisationCode, int? localEmployeeId)
    {
        Id = id;
        WorkerId = workerId;
        EmployerId = employerId;
        OrganisationCode = organisationCode;
        LocalEmployeeId = localEmployeeId;
    }

    public long Id { get; private set; }
    public long WorkerId { get; private set; }
    public int EmployerId { get; private set; }
    public string OrganisationCode { get; private set; }
    public int? LocalEmployeeId { get; private set; }
}
