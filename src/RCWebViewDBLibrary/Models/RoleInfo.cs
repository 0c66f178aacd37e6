namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// The login info a role gives the users it is given to when they are added: where they land
    /// after login and what they are assigned, the same fields as a user's
    /// (<see cref="UserItemLoginInfo"/>). A role keeps it as JSON (<see cref="Role.LoginInfo"/>).
    /// </summary>
    public class RoleInfo : UserItemLoginInfo
    {
    }
}
