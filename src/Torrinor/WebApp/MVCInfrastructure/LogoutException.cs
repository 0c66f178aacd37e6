/*
 * Plain Exception subclass with the two standard message and inner-exception constructors and no
 * added members.
 */
using System;

namespace Torrinor.WebApp.MVCInfrastructure
{
    public class LogoutException : Exception
    {
        public LogoutException(string message) : base(message)
        {
        }

        public LogoutException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
