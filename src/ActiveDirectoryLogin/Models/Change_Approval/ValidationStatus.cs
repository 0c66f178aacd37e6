/*
 * Validation results that reuse the numbers 200 and 401.
 */
namespace ActiveDirectoryLogin.Models.Change_Approval
{
    public enum ValidationStatus
    {
        Validated = 200,
        Failed = 401

    }
}
