namespace RCWebViewDBLibrary.Database_Accessors
{
    using System.Collections.Generic;

    /// <summary>
    /// Compares user-role pairings by their user and role ids.
    /// </summary>
    public class UserRolePairingComparer : IEqualityComparer<IUserRolePairing>
    {
        public bool Equals(IUserRolePairing x, IUserRolePairing y)
        {
            return x.UserId == y.UserId && x.RoleId == y.RoleId;
        }

        public int GetHashCode(IUserRolePairing obj)
        {
            return (obj.UserId * 397) ^ obj.RoleId;
        }
    }
}
