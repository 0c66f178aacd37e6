/*
 * Lets exactly one caller through: the first TryEnter atomically returns true, and every later
 * call returns false.
 */
using System.Threading;

namespace ActiveDirectoryLogin.Models.CMD_Routing
{
    internal sealed class SingleEntryGate
    {
        const int NOTENTERED = 0, ENTERED = 1;

        int status;

        public bool TryEnter()
        {
            return Interlocked.Exchange(ref status, ENTERED) == NOTENTERED;
        }
    }
}
