/*
 * Runs an asynchronous query for a given date.
 */
using System;
using System.Threading.Tasks;

namespace GalviVan.UI;

public interface ILoadByDate
{
    public Task RunQuery(DateTime date);
}
