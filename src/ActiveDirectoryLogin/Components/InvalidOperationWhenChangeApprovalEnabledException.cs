/*
 * Serializable exception for operations that are not allowed while change approval is enabled.
 * Callers outside the class can only use the parameterless constructor, so the message always
 * comes from the resource text.
 */
namespace ActiveDirectoryLogin.Components
{
    using System;
    using ActiveDirectoryLogin.Properties;

    [Serializable]
    public sealed class InvalidOperationWhenChangeApprovalEnabledException : Exception
    {
        public InvalidOperationWhenChangeApprovalEnabledException()
            : base(Resources.InvalidOperationChangeApproval)
        {
        }

        private InvalidOperationWhenChangeApprovalEnabledException(string message)
            : base(message)
        {
        }

        private InvalidOperationWhenChangeApprovalEnabledException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
