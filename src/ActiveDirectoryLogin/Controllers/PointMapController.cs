/*
 * Takes a JSON point edit from the client, normalizes its auto, manual and timed override fields
 * into a PRPoint, and sends it to the Webview service for the system id in the URL.
 * BuildPointReportPoint changes the deserialized item before copying it, so its switch decides
 * which change bits and timed override value reach the service.
 */
using System.Net;
using System.Web.Mvc;
using ActiveDirectoryLogin.Components;
using Newtonsoft.Json;
using Torrinor.MvcInfrastructure;

namespace ActiveDirectoryLogin.Controllers
{
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class PointMapController : BaseController
    {
        /// <summary>
        /// Bit ORed into the change mask when a point is set to manual, so the cleared timed
        /// override is also sent.
        /// </summary>
        private const int TimedOverrideUpdateMask = 1;
        /// <summary>
        /// Change bits used when the client sends no mask; 7 sets the three lowest bits.
        /// </summary>
        private const int AllFieldsUpdateMask = 7;

        private enum AutoManualState
        {
            AUTO = 0,
            MANUAL = 1,
            TIMED_OVERRIDE = 2
        }

        [HttpPut]
        [SiteSystemAccessFilter]
        public ActionResult UpdatePointValue(string pointJson)
        {
            var action = new EmptyResult() as ActionResult;

            // A request without a usable system id is refused with 403 before any JSON is parsed.
            if (AppUrl.SystemIdToInt.HasValue)
            {
                var pointToUpdate = JsonConvert.DeserializeObject<PointItem>(pointJson);

                RCWebviewServiceLib.PRPoint reportPoint = BuildPointReportPoint(pointToUpdate);

                RCWebviewServiceLib.Webview wv = new RCWebviewServiceLib.Webview();
                wv.UpdateGroupPoint(AppUrl.SystemIdToInt.Value, pointToUpdate.SourceMnemonic, reportPoint);

                action = SuccessResponse();
            }
            else
            {
                action = new HttpStatusCodeResult(HttpStatusCode.Forbidden, "Invalid system id");
            }

            return action;
        }

        private RCWebviewServiceLib.PRPoint BuildPointReportPoint(PointItem pointToUpdate)
        {
            // InManual is read as the requested state. Values other than 0, 1 and 2 match no case
            // and leave the item unchanged.
            AutoManualState intentState = (AutoManualState) pointToUpdate.InManual;

            switch (intentState)
            {
                // Manual clears the timed override and adds bit 1 to the mask; for example, a mask
                // of 4 becomes 5. A null mask stays null under the lifted OR, and the default of 7
                // applies below.
                case AutoManualState.MANUAL:
                    pointToUpdate.TimedOverride = 0;
                    pointToUpdate.ChangeMask = (pointToUpdate.ChangeMask | TimedOverrideUpdateMask);
                    break;
                // A timed override is sent as manual, with a missing override time defaulting to
                // 0.
                case AutoManualState.TIMED_OVERRIDE:
                    pointToUpdate.InManual = 1;
                    pointToUpdate.TimedOverride = pointToUpdate.TimedOverride ?? 0;
                    break;
            }

            var pointForUpdate = new RCWebviewServiceLib.PRPoint
            {
                ChangeBits = pointToUpdate.ChangeMask ?? AllFieldsUpdateMask,
                Mne = pointToUpdate.Mnemonic,
                Manual = pointToUpdate.InManual == 1,
                TimedOverride = pointToUpdate.TimedOverride ?? -1,
                Value = pointToUpdate.Value
            };

            return pointForUpdate;
        }
    }
}
