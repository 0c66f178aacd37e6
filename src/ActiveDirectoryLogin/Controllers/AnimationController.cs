/*
 * Serves animation data for the system named in the URL: the animation JSON and other files from
 * the system's animation folder. LoadFileAsync runs LoadFile on a background task and stores its
 * result under the key "action" in AsyncManager.Parameters, which the async pattern passes to
 * LoadFileCompleted. LoadFile sends any name containing the animation JSON name to
 * GenerateAnimation and resolves every other name through ImageFileFinder with the system's job
 * configuration. GenerateAnimation first tries a stored job-data record and otherwise builds the
 * JSON from the XML under the picture folder. When there is no system id or nothing is found, the
 * result is an EmptyResult.
 */
using Torrinor.BusinessDomains.Systems;
using Torrinor.BusinessDomains.Users;
using Torrinor.BusinessDomains.Users.Permissions;
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Mvc;
using RCWebViewDBLibrary.Models.Animation;
using Torrinor.WebApp.MVCInfrastructure;
using ActiveDirectoryLogin.Models.GroupImageFiles;
using RCWebViewDBLibrary.Components;
using Torrinor.WebView.Core.Legacy;
using Torrinor.DataPersistence.CachedJobData;
using Torrinor.MvcInfrastructure;
using ActiveDirectoryLogin.Models;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class AnimationController : AsyncController
    {
        /// <summary>
        /// Matched case-insensitively as a substring anywhere in the requested file name, so a name
        /// like "data/annimation.json" also yields the generated JSON.
        /// </summary>
        protected const string AnimationJSON = "annimation.json";
        
        private readonly ISessionReader sessionReader;
        private readonly IAppUrl appUrl;
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;
        private readonly IUserPermissions userPermissions;

        public AnimationController(ISystemJobConfigurationFactory systemJobConfigurationFactory,
            ICurrentUserProvider currentUserProvider, IUserInfoFactory userInfoFactory, ISessionReader sessionReader, IAppUrl appUrl)
        {
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
            // Permissions are resolved once, for the user current when the controller is
            // constructed.
            this.userPermissions = userInfoFactory.GetPermissions(currentUserProvider.GetCurrentUser());
            this.sessionReader = sessionReader;
            this.appUrl = appUrl;

        }

        [SiteSystemAccessFilter]
        public ActionResult GenerateAnimation()
        {
            ActionResult animation = null;
            if (!string.IsNullOrEmpty(appUrl.SystemId))
            {
                string jsonAnim = string.Empty;
                // A status of 200 means a stored record was found; any other status rebuilds the
                // JSON, and a SystemId that is not numeric makes Convert.ToInt32 throw.
                if (LegacyDataAccessor.GetJobDataRecord(Convert.ToInt32(appUrl.SystemId),
                    JobDataType.AnnimationJSON, ref jsonAnim) != 200)
                {
                    // The folder is formed by plain string concatenation, so PicFolder has to end
                    // with a path separator for "grp\XML\" to land inside it.
                    jsonAnim = new CAnimationJSON(systemJobConfigurationFactory.GetJobConfiguration(Convert.ToInt32(appUrl.SystemId)).PicFolder + "grp\\XML\\").GetAnimationJSON();

                }
                if (!string.IsNullOrEmpty(jsonAnim))
                {
                    animation = new CachedFileStreamResult(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonAnim)), "application/json");
                }
                else
                {
                    animation = new EmptyResult();
                }

            }
            else
            {
                animation = new EmptyResult();
            }

            return animation;
        }

        [NotModifiedFilter, SiteSystemAccessFilter]
        public void LoadFileAsync(string file = "")
        {
            // The counter is incremented before the task starts, and the finally block decrements
            // it, so the completion step runs even when LoadFile throws; in that case no action is
            // stored.
            AsyncManager.OutstandingOperations.Increment();
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    ActionResult action = LoadFile(file);
                    AsyncManager.Parameters["action"] = action;
                }
                finally
                {
                    AsyncManager.OutstandingOperations.Decrement();
                }
            });
        }

        /// <summary>
        /// Found by name as the completion of LoadFileAsync; its parameter name matches the
        /// "action" key set in AsyncManager.Parameters.
        /// </summary>
        public ActionResult LoadFileCompleted(ActionResult action)
        {
            return action;
        }

        protected ActionResult FileFromAnimationFolder(string file = "")
        {
            ActionResult result = null;
            if (!string.IsNullOrEmpty(appUrl.SystemId))
            {
                // The MIME type is derived from the requested file name's extension.
                string mimePath = System.Web.MimeMapping.GetMimeMapping(file);
                SystemJobConfiguration jobConfig = systemJobConfigurationFactory.GetJobConfiguration(Convert.ToInt32(appUrl.SystemId));
                string imagefile = ImageFileFinder.GetAnimationFile(file, jobConfig);

                if (!string.IsNullOrEmpty(imagefile))
                {
                    result = new ImageFilePathResult(imagefile, mimePath);
                }
                else
                {
                    result = new EmptyResult();
                }
            }
            else
            {
                result = new EmptyResult();
            }
            return result;
        }

        protected ActionResult LoadFile(string file)
        {
            if (file.IndexOf(AnimationJSON,
                0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return GenerateAnimation();
            }
            else
            {
                return FileFromAnimationFolder(file);
            }
        }
    }
}
