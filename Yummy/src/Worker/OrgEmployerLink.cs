/*
 * Positional record tying an employer to an organisation code, with optional effective and
 * cessation dates.
 */
using System;

namespace Yummy.Worker;

public record OrgEmployerLink(long Id,
    int EmployerId,
    string OrganisationCode,
    string Requester,
    string Approver,
    DateTime? EffectiveDate,
    DateTime? CessationDate);
