namespace Torrinor.BusinessDomains.Users.Permissions
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The permissions that changes of objects need.
    /// </summary>
    public static class PermissionMaps
    {
        /// <summary>
        /// The permission bits a user needs to change the points of an object type, by the type's
        /// letters in its mnemonic: the commandable outputs and values (analog, binary,
        /// multi-state) need no bit beyond access to their system; other types cannot be changed
        /// from a points report.
        /// </summary>
        public static readonly Dictionary<string, long> MnemonicToPermissionNeed = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase)
        {
            ["AO"] = 0,
            ["AV"] = 0,
            ["BO"] = 0,
            ["BV"] = 0,
            ["MO"] = 0,
            ["MV"] = 0
        };
    }
}
