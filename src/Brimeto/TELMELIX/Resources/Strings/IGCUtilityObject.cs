/*
 * Exposes one read-only Guid that identifies whichever object implements this interface.
 */
using System;

namespace Brimeto.TELMELIX.Resources.Strings
{
    public interface IGCUtilityObject
    {
        Guid ObjectGuid { get; }
    }
}
