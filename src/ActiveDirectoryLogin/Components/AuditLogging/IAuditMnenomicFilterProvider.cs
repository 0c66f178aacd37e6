/*
 * Contract whose ApplyFilter takes no input and returns a list of integers.
 */
using System.Collections.Generic;

namespace ActiveDirectoryLogin.Components.AuditLogging
{
    public interface IAuditMnenomicFilterProvider
    {
        List<int> ApplyFilter();
    }
}
