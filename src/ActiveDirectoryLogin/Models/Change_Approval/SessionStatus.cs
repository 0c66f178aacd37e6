/*
 * Approval session states, numbered like HTTP 401 and 200.
 */
namespace ActiveDirectoryLogin.Models.Change_Approval
{
    public enum SessionStatus
    {
        ApprovalRequired = 401,
        ValidSession = 200
    }
}
