/*
 * Extends IOrganisationQuery with synchronous access to OrganisationInfo records, either all of
 * them or one by code.
 */
using System.Collections;
using System.Collections.Generic;

namespace Yummy.Central;

public interface IOrganisationInfoQuery: IOrganisationQuery
{
    public  IEnumerable<OrganisationInfo> GetInfos();
        
    public  OrganisationInfo GetInfo(string code);
        
}
