/*
 * Describes one link between a worker and an employer, with audit data (creator and creation time,
 * plus an optional modifier and modification time) and the organisation links listed as
 * workplaces. The constructor assigns every value, and the properties have private setters.
 */
using System;
using System.Collections.Generic;
using Yummy.Types;

namespace Yummy.Worker;

public class EmploymentRecord
{
    public EmploymentRecord(
        long id,
        long workerId,
        int employerId,
        string employerName,
        string employerShortCode,
        string homeDb,
        DateTimeOffset created,
        string creator,
        DateTimeOffset? modified,
        string modifier,
        IEnumerable<OrgWorkerLink> workPlaces
    )
    {
        Id = id;
        WorkerId = workerId;
        EmployerId = employerId;
        EmployerName = employerName;
        EmployerShortCode = employerShortCode;
        HomeDb = homeDb;
        Created = created;
        Creator = creator;
        Modified = modified;
        Modifier = modifier;
        // A null workPlaces becomes an empty list, so WorkPlaces is never null and callers can
        // enumerate it without checking.
        WorkPlaces = workPlaces ?? new List<OrgWorkerLink>();
    }

    public long Id { get; private set; }
    public long WorkerId { get; private set; }
    public int EmployerId { get; private set; }
    public string EmployerName { get; private set; }
    public string EmployerShortCode { get; private set; }
    public string HomeDb { get; private set; }
    public DateTimeOffset Created { get; private set; }
    public string Creator { get; private set; }
    public DateTimeOffset? Modified { get; private set; }
    public string Modifier { get; private set; }
    public IEnumerable<OrgWorkerLink> WorkPlaces { get; private set; }
}
