/*
 * Declares async lookups of a current Version and an installer string, each keyed by organisation
 * code and application name.
 */
using System;

using System.Threading.Tasks;

namespace Yummy.Central;

public interface IAutoUpdateQuery
{
    Task<Version> GetCurrentVersionAsync(string organisationCode, string applicationName);

    Task<string> GetInstallerAsync(string organisationCode, string applicationName);
}
