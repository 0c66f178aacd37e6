/*
 * Exposes a single flag, IsRequestAllowed, holding the outcome of the approval session check.
 */
namespace ActiveDirectoryLogin.Components.Request_Validation
{
    public interface IApprovalSessionValidator
    {
        bool IsRequestAllowed { get; }
    }
}
