/*
 * Immutable record holding four string fields that summarize an organization.
 */
namespace Yummy.Central;

public record OrgSumm(string Code,
                      string Name,
                      string ShortCode,
                      string DbType);
