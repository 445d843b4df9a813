/*
 * Settable form of an employment record that is filled property by property and then turned into
 * an EmploymentRecord.
 */
using System;
using System.Collections.Generic;

namespace Yummy.Worker;

public class EmploymentRecordDto
{
    public long Id { get; set; }
    public long WorkerId { get; set; }
    public int EmployerId { get; set; }
    public string EmployerName { get; set; }
    public string EmployerShortCode { get; set; }
    public string HomeDb { get; set; }
    public DateTimeOffset Created { get; set; }
    public string Creator { get; set; }
    public DateTimeOffset? Modified { get; set; }
    public string Modifier { get; set; }

    /// <summary>
    /// The DTO holds no workplace links, so the caller supplies them here; passing null gives an
    /// empty WorkPlaces.
    /// </summary>
    public EmploymentRecord ToReal(IEnumerable<OrgWorkerLink> workPlaces)
    {
        return new EmploymentRecord(Id, WorkerId, EmployerId, EmployerName, EmployerShortCode, HomeDb, Created, Creator,
            Modified, Modifier, workPlaces);
    }
}
