/*
 * Turns unhandled MVC action exceptions into JSON error responses and logs them.
 * CustomExceptionFilter.OnException first runs shared eligibility checks and then asks the
 * subclass's WillHandleException whether the exception is its kind. If both agree, it builds a
 * WebAppError, lets the subclass's HandleException fill in Remarks and choose the result and
 * status code, and writes that response. It then logs the error to an error reporter and to the
 * database. Each subclass changes only which exceptions it accepts, its remark and its status
 * code. Once a filter handles an exception it sets ExceptionHandled, so every later filter's
 * checks decline it.
 */
using System;
using System.Net;
using System.Web;
using System.Web.Mvc;
using ActiveDirectoryLogin.Components;
using ActiveDirectoryLogin.Models.Errors;
using Newtonsoft.Json;
using Torrinor.CrossCuttingServices.Logging;
using RCWebViewDBLibrary.Database_Accessors;

namespace ActiveDirectoryLogin.App_Start
{
    /// <summary>
    /// Accepts any exception that passes the base checks and answers 500, so it works as a
    /// catch-all for exceptions no more specific filter has already claimed.
    /// </summary>
    public class DefaultExceptionFilter : CustomExceptionFilter
    {
        protected override (ActionResult actionResult, HttpStatusCode statusCode) HandleException(ExceptionContext context, WebAppError errorDetails)
        {
            errorDetails.Remarks = "Default exception handler caught an exception. We may want to create a specialized exception handler for this event.";

            return (GetJsonResult(errorDetails), HttpStatusCode.InternalServerError);
        }

        protected override bool WillHandleException(ExceptionContext exceptionContext)
        {
            return true;
        }
    }

    public class RequestValidationExceptionFilter : CustomExceptionFilter
    {
        protected override (ActionResult actionResult, HttpStatusCode statusCode) HandleException(ExceptionContext context, WebAppError errorDetails)
        {
            errorDetails.Remarks = "Use of illegal characters (* ? \" < > / |) in request parameters.";

            return (GetJsonResult(errorDetails), HttpStatusCode.InternalServerError);
        }

        protected override bool WillHandleException(ExceptionContext exceptionContext)
        {
            // Only request-validation failures are matched here; every other exception type is
            // left to other filters.
            if (!(exceptionContext.Exception is HttpRequestValidationException))
            {
                return false;
            }

            // The prefix is compared case-insensitively, so only dangerous Form values match;
            // validation failures worded differently, such as those for other request collections,
            // are declined.
            const string EXPECTED_MESSAGE_START = "A potentially dangerous Request.Form value was detected from the client";
            if (!exceptionContext.Exception.Message.StartsWith(EXPECTED_MESSAGE_START, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }

    public class ActionDescriptorParameterExceptionFilter : CustomExceptionFilter
    {
        protected override (ActionResult actionResult, HttpStatusCode statusCode) HandleException(ExceptionContext context, WebAppError errorDetails)
        {
            errorDetails.Remarks = "There was an error while binding parameters to its action method.";

            return (GetJsonResult(errorDetails), HttpStatusCode.InternalServerError);
        }

        protected override bool WillHandleException(ExceptionContext exceptionContext)
        {
            if (!(exceptionContext.Exception is ArgumentException))
            {
                return false;
            }
            // An ArgumentException with no ParamName throws at this call; CanHandleException
            // catches that and treats it as a decline.
            if (!((ArgumentException)exceptionContext.Exception).ParamName.Equals("parameters", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }

    public abstract class CustomExceptionFilter : FilterAttribute, IExceptionFilter
    {
        public virtual void OnException(ExceptionContext exceptionContext)
        {
            if (exceptionContext == null)
            {
                throw new ArgumentNullException("exceptionContext");
            }

            // Returning here leaves the exception untouched, so other filters or the framework's
            // default handling still see it.
            if (!CanHandleException(exceptionContext))
            {
                return;
            }

            // The error details are built before the subclass runs so that HandleException can add
            // Remarks to the same object that is later logged.
            WebAppError errorResponse = GetErrorResponse(exceptionContext);
            (ActionResult actionResult, HttpStatusCode statusCode) = HandleException(exceptionContext, errorResponse);

            // The response is written before logging, so a slow or failing log step cannot change
            // what the client receives; TryLogException swallows its own failures.
            SetExceptionResponse(exceptionContext, actionResult, statusCode);

            TryLogException(errorResponse);
        }

        protected ActionResult GetJsonResult(object data)
        {
            try
            {
                return new ContentResult
                {
                    Content = JsonConvert.SerializeObject(data),
                    ContentType = "application/json"
                };
            }
            catch (Exception)
            {
                // Used when the error details cannot be serialized, for example because of a
                // reference loop, so the client still gets valid JSON.
                return new ContentResult
                {
                    Content = JsonConvert.SerializeObject(new { msg = "Web app ran into an unhandled exception. Failed to serialize error details." }),
                    ContentType = "application/json"
                };
            }
        }

        protected abstract (ActionResult actionResult, HttpStatusCode statusCode) HandleException(ExceptionContext context, WebAppError errorDetails);

        protected abstract bool WillHandleException(ExceptionContext exceptionContext);

        private bool CanHandleException(ExceptionContext exceptionContext)
        {
            try
            {
                // Child actions are skipped so that the error reaches the parent request instead
                // of one partial view being replaced with JSON.
                if (exceptionContext.IsChildAction)
                {
                    return false;
                }

                // Declines when an earlier filter already handled the exception, or when custom
                // errors are off, so the framework's detailed error page is shown instead.
                if (exceptionContext.ExceptionHandled || !exceptionContext.HttpContext.IsCustomErrorEnabled)
                {
                    return false;
                }

                Exception baseException = exceptionContext.Exception;

                // Wrapping the exception in HttpException yields the HTTP code it maps to. A plain
                // exception maps to 500 and passes; a wrapped HttpException carrying 404 gives 404
                // and is declined.
                if (new HttpException(null, baseException).GetHttpCode() < 500)
                {
                    return false;
                }

                // This is false when the exception is null, so a context without an exception is
                // declined.
                if (!typeof(Exception).IsInstanceOfType(baseException))
                {
                    return false;
                }

                // The subclass check runs last, after the shared checks, so subclasses only ever
                // see eligible exceptions.
                if (!WillHandleException(exceptionContext))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // Any failure in the checks above, including one thrown by a subclass, counts as
                // "not handled" rather than raising a new exception from the filter.
                return false;
            }

            return true;
        }

        private WebAppError GetErrorResponse(ExceptionContext exceptionContext)
        {
            // Using an object for a small wrapper class that gets returned to the user.
            WebAppErrorBuilder builder = new WebAppErrorBuilder(exceptionContext);
            WebAppError errorResponse = builder.WebAppErrorInfo;
            // Records the concrete subclass, such as RequestValidationExceptionFilter, so the
            // logged error shows which filter produced the response.
            errorResponse.ExceptionHandlerName = this.GetType().FullName;

            return errorResponse;
        }

        private void SetExceptionResponse(ExceptionContext exceptionContext, ActionResult result, HttpStatusCode statusCode)
        {
            exceptionContext.Result = result;
            // Clearing the response drops any output the action had already written, so the body
            // holds only the JSON error.
            exceptionContext.HttpContext.Response.Clear();
            exceptionContext.HttpContext.Response.StatusCode = (int)statusCode;
            // Setting ExceptionHandled makes the framework use Result, and it makes
            // CanHandleException in any later custom filter decline.
            exceptionContext.ExceptionHandled = true;

            // Keeps IIS from replacing the JSON body with its own error page for this status code.
            exceptionContext.HttpContext.Response.TrySkipIisCustomErrors = true;
        }

        private void TryLogException(WebAppError webAppError)
        {
            // Falls back to the plain exception message if full serialization fails below.
            string serializedError = webAppError.ExceptionInfo.Message;

            try
            {
                serializedError = JsonConvert.SerializeObject(webAppError);
            }
            catch (Exception)
            {
                // Ignore failure to seriealize error details, 
                // because the object may be problematic (such as self referencing loops.)
            }

            try
            {
                // Writes the serialized error to a temporary file that is passed to the reporter
                // along with the exception, the message and the user name.
                string jsonFileName = TryGetErrorJsonFileName(serializedError);
                BugSplatReporter.ReportToBugSplat(webAppError.ExceptionInfo, jsonFileName, webAppError.ExceptionInfo.Message, webAppError.UserName);
            }
            catch (Exception)
            {
                // Ignore failure to report error. Continue to try logging exception's details to the database.
            }

            try
            {
                // The database insert is tried even if reporting failed, so the error is logged
                // whenever either step works.
                GeneralDBAccessor.InsertException(webAppError.ExceptionInfo, serializedError);
            }
            catch (Exception)
            {
                // Ignore failure to insert exception into the database.
            }
        }

        private string TryGetErrorJsonFileName(string serializedError)
        {
            string jsonFileName = string.Empty;
            try
            {
                // GetTempFileName creates an empty placeholder file. Only its unique name is
                // wanted: the JSON goes to the same path with a .JSON extension, and the
                // placeholder is deleted afterwards.
                string tempFilePath = System.IO.Path.GetTempFileName();
                string jsonFilePath = System.IO.Path.ChangeExtension(tempFilePath, ".JSON");
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(jsonFilePath))
                {
                    sw.Write(serializedError);
                }
                System.IO.File.Delete(tempFilePath);

                jsonFileName = jsonFilePath;
            }
            catch (Exception)
            {
                // Ignore if something fails. 
                // Not being able to create a temp file is ok. Use default one provided in above when serializing webAppError object.
            }

            // An empty name is returned if any step failed.
            return jsonFileName;
        }
    }

    /// <summary>
    /// Derives from DefaultExceptionFilter but overrides both methods, so it accepts only timeouts
    /// rather than every exception.
    /// </summary>
    public class HandleTimeoutErrorAttribute : DefaultExceptionFilter
    {
        protected override (ActionResult actionResult, HttpStatusCode statusCode) HandleException(ExceptionContext context, WebAppError errorDetails)
        {
            errorDetails.Remarks = "The end-point exceeded the max request processing timeout";

            // Answers 504 instead of the 500 that the other filters use.
            return (GetJsonResult(errorDetails), HttpStatusCode.GatewayTimeout);
        }

        protected override bool WillHandleException(ExceptionContext exceptionContext)
        {
            // Both conditions must hold: a TimeoutException thrown from a controller that is not
            // an AsyncController is declined.
            return exceptionContext.Exception is TimeoutException && exceptionContext.Controller is AsyncController;
        }
    }
}
