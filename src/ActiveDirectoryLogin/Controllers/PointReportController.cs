/*
 * Serves a points report, meaning a saved list of control points. It reads report definitions from
 * XML under each system job's "dat" folder and point values through Webview, edits report
 * contents, and writes point changes as a background process. GetPointsReport returns placeholder
 * rows and registers the report's mnemonics with Webview. GetPointReportData returns the current
 * values. UpdatePoints starts a save with a fresh processId, which GetPointsReportStatus takes to
 * report progress. Report edits and point changes also write audit log entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Mvc;
using System.Web.SessionState;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ActiveDirectoryLogin.DescriptorManager;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.PointsReport;
using RCWebViewDBLibrary.Utilities;
using RCWebViewDBLibrary.Utilities.RefactorAttributes;
using Torrinor.BusinessDomains.Users.Permissions;
using Torrinor.CrossCuttingUtilities.Extensions;
using Torrinor.MvcInfrastructure;
using Torrinor.BusinessDomains.Systems;
using RCWebviewServiceLib;
using PRPoint = RCWebviewServiceLib.PRPoint;

namespace ActiveDirectoryLogin.Controllers
{
	[SessionState(SessionStateBehavior.ReadOnly)]
	public class PointReportController : BaseController
	{
		protected const int DisplayEditable = 1;
		protected const int DisplayInvisible = 4;
		protected const int DisplayReadOnly = 2;
		protected const int MaxNameWidth = 32;
		/// <summary>
		/// Used as the change bits when a point arrives without a changeMask; 15 sets bits 1, 2, 4
		/// and 8, so it leaves out the PRChangesPriorityArray bit 16.
		/// </summary>
		protected const int PRChangesAllFields = 15;
		protected const int PRChangesAutoManual = 4;
		protected const int PRChangesPresentValue = 2;
		protected const int PRChangesPriorityArray = 16;
		protected const int PRChangesTimedOverride = 1;
		protected const int StateError = 4;
		protected const int StateLoaded = 1;
		protected const int StateLoading = 0;
		protected const int StateSaved = 3;
		protected const int StateSaving = 2;
		protected const byte StatusBitInAlarm = 1;
		protected const byte StatusBitInFault = 2;
		protected const byte StatusBitOutOfServ = 8;
		protected const byte StatusBitOvrRiddn = 4;

		/// <summary>
		/// Resolves a system id to its job configuration; every report file path here is that
		/// JobDirectory plus "dat".
		/// </summary>
		private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

		public PointReportController(ISystemJobConfigurationFactory systemJobConfigurationFactory)
		{
			this.systemJobConfigurationFactory = systemJobConfigurationFactory;
		}

		/// <summary>
		/// Captures the letters that follow an optional numeric prefix, either digits or digits,
		/// optional hyphen, A or B, digits, and that come before the next digit run. For example
		/// "AV12" gives ObjectTypeMne "AV", and "3-A2BO7" gives "BO"; a mnemonic with no digit
		/// after the letters does not match.
		/// </summary>
		private static readonly Regex ExtractObjectTypeMnemonicRe = new Regex(@"^(?:(?:\d+-?(?:a|b)\d+)|\d+)?(?<ObjectTypeMne>\D+)(\d+)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Response code returned for every permission or security-level refusal in this
		/// controller.
		/// </summary>
		private const int NoAccessLevelPermissionCode = 506;
		private const string NoAccessLevelPermissionMessage = "Access level too low for report";

		#region Public methods

		/// <summary>
		/// Records one audit entry per changed point. When reportWasUpdated is set and both
		/// mnemonic and name are non-empty, it first requires report-creation permission and the
		/// report's security level, then logs the report update before any point entries.
		/// </summary>
		[HttpPut]
		public ActionResult AddAuditEntries(string auditEntries, int systemId, string changeReason = "", bool reportWasUpdated = false,
			string mnemonic = "", string name = "")
		{
			if (!this.UserPermissions.CanUserAccessSystem(systemId))
			{
				return GetSystemNotFoundErrorResult();
			}

			var auditArray = JArray.Parse(auditEntries);

			if (reportWasUpdated && !mnemonic.Equals(string.Empty) && !name.Equals(string.Empty))
			{
				if (!UserPermissions.PermissionEnabled((long)AllPermissions.CanCreateReports))
				{
					return CreateResult(NoAccessLevelPermissionCode, "Cannot modify reports", null);
				}

				ActionResult accessResult;
				if (!CheckAccessLevelPermission(Path.Combine(this.systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory, "dat"), mnemonic, out accessResult)) { return accessResult; }

				LogReportUpdated(CurrentUser.Id, systemId, mnemonic, name);
			}

			// Entries are written in parallel, each through its own database accessor in
			// WriteAuditEntry, so the log order need not follow the array order.
			Parallel.ForEach(auditArray, pointToEnter =>
			{
				string details = "Point changed to";

				var changeMask = Convert.ToInt32(pointToEnter["changeMask"]);

				var value = (JObject)pointToEnter["value"];

				// Analog and time values are logged as given; for other types the value is an
				// index into the point's units, e.g. units ["Off","On"] with value 1 logs "Point
				// changed to On".
				if ((string)value["type"] == "analog" || (string)value["type"] == "time")
				{
					details = $"{details} {value["value"]}";
				}
				else
				{
					var unitsList = (JArray)pointToEnter["units"];
					details = $"{details} {unitsList[Convert.ToInt32(value["value"])]}";
				}

				// Values other than the three known states append nothing.
				switch (Convert.ToInt32(pointToEnter["autoManual"]))
				{
					case (int)PointManualState.Auto:
						details += " Auto";
						break;
					case (int)PointManualState.Manual:
						details += " Manual";
						break;
					case (int)PointManualState.TimedOverride:
						details += " Timed";
						break;
				}

				// The duration is appended only when the TimedOverride change bit is set and
				// autoManual equals 2.
				if ((changeMask & (int)PRChangesBitFlags.TimedOverride) != 0 && Convert.ToInt32(pointToEnter["autoManual"]) == 2)
				{
					string timedOverride = string.Empty;
					int timedOverrideMinutes = Convert.ToInt32(pointToEnter["timedOverride"]);
					// Splits minutes into zero-padded hours and minutes, e.g. 135 gives "02:15"
					// and 600 gives "10:00"; hours of 100 or more print with three digits.
					int hours = (int)Math.Floor((double)timedOverrideMinutes / 60);
					int minutes = timedOverrideMinutes - hours * 60;
					if (hours < 10)
					{
						timedOverride += "0";

					}
					timedOverride += hours + ":";
					if (minutes < 10)
					{
						timedOverride += "0";
					}
					timedOverride += minutes;
					details = $"{details} for {timedOverride}";
				}

				WriteAuditEntry(systemId, CurrentUser.Id, details, pointToEnter["mne"].ToString(), changeReason);
			});

			return new EmptyResult();
		}

		[HttpDelete]
		[UserPermissionAuthorize(AllPermissions.CanCreateReports, NoAccessLevelPermissionCode, "Cannot modify reports")]
		public ActionResult DeletePoints(PointsReportUpdate update)
		{
			// A null position list is refused before any file is touched.
			if (update.PointsPositions == null)
			{
				return CreateResult(504, "Points positions empty", null);
			}

			string jobDirectoryPath = this.systemJobConfigurationFactory.GetJobConfiguration(update.SystemId).JobDirectory;
			string reportsFolder = Path.Combine(jobDirectoryPath, "dat");

			ActionResult result;
			if (!CheckAccessLevelPermission(reportsFolder, update.Mnemonic, out result)) { return result; }
			// The report name is always looked up from the summary by mnemonic, replacing any name
			// sent by the client, so the file opened matches the mnemonic that passed the security
			// check.
			update.ReportName = new PointsReportSummaryXml(reportsFolder, false).GetReportByMnemonic(update.Mnemonic).Name;

			using (var reportXml = new PointsReportXml(reportsFolder, update.ReportName))
			{
				// The last-modified stamp is written while the report XML is still open, before it
				// is disposed.
				reportXml.DeletePoints(update.PointsPositions);
				UpdateReportLastModified(jobDirectoryPath, update.Mnemonic);
			}

			// After the file change, the descriptor manager is told over the named-pipe endpoint
			// configuration that this system's reports changed.
			using (var dmClient = new DescriptorManagerClient("NetNamedPipeBinding_IDescriptorManager"))
			{
				dmClient.PointsReportChanged(update.SystemId);
			}

			LogReportUpdated(CurrentUser.Id, update.SystemId, update.Mnemonic, update.ReportName);
			return SuccessResponse();
		}

		[HttpGet]
		public ActionResult GetPointReportData(string mne, int systemId)
		{
			if (!this.UserPermissions.CanUserAccessSystem(systemId))
			{
				return GetSystemNotFoundErrorResult();
			}

			// Returns current values for every point in the report; see GetPointDataJSON for the
			// per-point status codes.
			ResponseObject result = GetPointDataJSON(systemId, mne);

			return CreateResult(result);
		}

		[HttpGet]
		public ActionResult GetPointsReport(string mne, int systemId)
		{
			if (!this.UserPermissions.CanUserAccessSystem(systemId))
			{
				return GetSystemNotFoundErrorResult();
			}

			// The placeholder rows come first, and their ErrorStatus is what the wrapped response
			// carries.
			ResponseObject result = GetPointsForPointReport(systemId, mne);
			var pointsReport = GetPointsReportInfo(systemId, mne);

			JObject showListObject;
			using (var reportXml = new PointsReportXml(Path.Combine(this.systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory, "dat"), pointsReport.Name))
			{
				showListObject = JObject.FromObject(reportXml.ShowList());
			}

			// Wraps the point list with the report's name, security level, point count and column
			// show map. On failure the pointList entry becomes null.
			result.ResponseData = new JObject
			{
				["pointList"] = (JToken)result.ResponseData,
				["reportName"] = (JToken)pointsReport.Name,
				["securityLevel"] = (JToken)pointsReport.Security,
				["pointCount"] = (JToken)pointsReport.PointCount,
				["showList"] = (JToken)showListObject
			};

			return CreateResult(result);
		}

		[HttpGet]
		public ActionResult GetPointsReportStatus(string mne, string processId, string systemId)
		{
			// Convert.ToInt32 runs outside GetStatus's try block, so a non-numeric systemId throws
			// here and does not produce a 504 response.
			ResponseObject result = GetStatus(Convert.ToInt32(systemId), mne, processId);

			return CreateResult(result);
		}

		[HttpPut]
		[UserPermissionAuthorize(AllPermissions.CanCreateReports, NoAccessLevelPermissionCode, "Cannot modify reports")]
		public ActionResult Update(PointsReportUpdate update, string columnShow)
		{
			// Parsing through JObject requires columnShow to be a JSON object; this happens before
			// the no-update check, so invalid JSON fails even when nothing changed.
			update.ColumnShow = JsonConvert.DeserializeObject<Dictionary<string, bool>>(JObject.Parse(columnShow).ToString());
			bool changedColumn = update.ColumnChanged;
			bool anyUpdates = update.PointsMnemonics != null || update.UpdatedPoints != null || update.ColumnChanged;

			// pointsToUpdate is never null, since an empty JArray stands in when no updated points
			// are sent.
			var pointsToUpdate = update.UpdatedPoints != null ? new JArray(update.UpdatedPoints.Select(point => JObject.Parse(point))) : new JArray();

			var newPoints = update.PointsMnemonics;
			// Nothing is read or written unless new mnemonics, display-name changes or a column
			// change was sent.
			if (!anyUpdates)
			{
				return new EmptyResult();
			}

			string jobDirectoryPath = this.systemJobConfigurationFactory.GetJobConfiguration(update.SystemId).JobDirectory;
			string reportsFolder = Path.Combine(jobDirectoryPath, "dat");

			ActionResult result;
			if (!CheckAccessLevelPermission(reportsFolder, update.Mnemonic, out result)) { return result; }
			update.ReportName = new PointsReportSummaryXml(reportsFolder, false).GetReportByMnemonic(update.Mnemonic).Name;

			using (var reportXml = new PointsReportXml(reportsFolder, update.ReportName))
			{
				if (newPoints != null)
				{
					reportXml.AddPoints(newPoints);
					// Only adding points updates the last-modified stamp; display-name and column
					// changes leave it alone.
					UpdateReportLastModified(jobDirectoryPath, update.Mnemonic);
				}

				if (pointsToUpdate != null)
				{
					// Runs on every update, with an empty array when no display names changed.
					reportXml.UpdatePointsDisplayNames(pointsToUpdate);
				}

				if (changedColumn)
				{
					reportXml.UpdateShow(update.ColumnShow);
				}
			}

			// Because pointsToUpdate is never null, this notification happens exactly when new
			// points were added.
			if (newPoints != null && pointsToUpdate != null)
			{
				using (var dmClient = new DescriptorManagerClient("NetNamedPipeBinding_IDescriptorManager"))
				{
					dmClient.PointsReportChanged(update.SystemId);
				}
			}

			result = CreateResult(200, "Success", null);

			return result;
		}

		[HttpPut]
		public ActionResult UpdatePoints(string mne, string points, int systemId, int siteId)
		{
			if (!this.UserPermissions.CanUserAccessSystem(systemId))
			{
				return GetSystemNotFoundErrorResult();
			}

			// A non-null result from the change-approval check ends the request unchanged.
			var ActionResult = ChangeApprovalValidation(CurrentUser.Id, siteId);
			if ((ActionResult != null)) { return ActionResult; }
			JArray pointsToUpdate = JArray.Parse(points);

			ActionResult resultFromParallelForLoop;
			// All points must pass the permission checks before any value is sent.
			if (!CanEditAllPoints(pointsToUpdate, out resultFromParallelForLoop)) { return resultFromParallelForLoop; }

			// The processId ties this save to later GetPointsReportStatus calls.
			string processId = Guid.NewGuid().ToString();
			ResponseObject result = UpdatePointValues(systemId, mne, pointsToUpdate, processId);

			return CreateResult(result);
		}

		#endregion
		
		#region Private methods

		/// <summary>
		/// Returns false and a 506 result if any point fails either check. Each point's mnemonic
		/// must match ExtractObjectTypeMnemonicRe, and its letters must map in PermissionMaps to a
		/// permission the user holds; e.g. "AV3" looks up "AV". Any point whose changeMask carries
		/// the Auto_Manual or TimedOverride bit also needs auto/manual edit rights.
		/// </summary>
		[NeedsRefactor]
		private bool CanEditAllPoints(JArray pointsToUpdate, out ActionResult result)
		{
			result = new EmptyResult();
			bool permissionsValid = true;

			// The shared flag is only ever set to false, so concurrent iterations can't undo a
			// failure; Break stops new iterations beyond the current one, but those already
			// running finish.
			Parallel.ForEach(pointsToUpdate, (pointToCheck, state) =>
			{
				var pointMnemonic = ((string)pointToCheck["mne"]);
				var match = ExtractObjectTypeMnemonicRe.Match(pointMnemonic.ToUpper());
				long permissionNeeded;
				if (!match.Success ||
					!PermissionMaps.MnemonicToPermissionNeed.TryGetValue(match.Groups["ObjectTypeMne"].Value, out permissionNeeded) ||
					!UserPermissions.PermissionEnabled(permissionNeeded))
				{
					permissionsValid = false;
					state.Break();
				}

				//Special handling for Auto/Manual.
				if (((int)pointToCheck["changeMask"] & ((int)PRChangesBitFlags.Auto_Manual | (int)PRChangesBitFlags.TimedOverride)) != 0 
					&& !UserPermissions.CanEditAutoManual())
				{
					permissionsValid = false;
					state.Break();
				}
			});

			if (!permissionsValid )
			{
				result = CreateResult(NoAccessLevelPermissionCode, "Attempting to edit points without access", null);
			}

			return permissionsValid;
		}

		/// <summary>
		/// Reads the report's security level from the summary file by mnemonic and refuses with 506
		/// when the user can't access it; on success the out result is an empty result.
		/// </summary>
		private bool CheckAccessLevelPermission(string reportsFolder, string reportMnemonic, out ActionResult result)
		{
			var summaryXml = new PointsReportSummaryXml(reportsFolder, false);

			if (!UserPermissions.CanAccessSecurityLevel(summaryXml.GetReportByMnemonic(reportMnemonic).Security))
			{
				result = CreateResult(NoAccessLevelPermissionCode, NoAccessLevelPermissionMessage, null);
				return false;
			}

			result = new EmptyResult();
			return true;
		}

		/// <summary>
		/// Sends the report's mnemonics to Webview, which fills the collection by ref, and turns
		/// each filled point into a JSON row. Any exception gives 504 with null data.
		/// </summary>
		private ResponseObject GetPointDataJSON(int systemId, string mne)
		{
			var result = new ResponseObject
			{
				ResponseData = new JArray(),
			};

			try
			{
				var allPoints = new PointsReportSummaryXml(Path.Combine(this.systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory, "dat"), false).GetPoints(systemId, mne);

				var points = new PRPointCollection();

				foreach (var p in allPoints)
				{
					var prp = new PRPoint
					{
						Mne = p.Mne
					};

					points.Add(prp);
				}

				Webview webview = new Webview();
				webview.GetPointsReport(systemId, mne, ref points);

				var descriptorsAccess = new DescriptorsAccess(systemId);
				bool pointsNeedsUpdating = false;

				// The Webview collection is 1-based while allPoints is 0-based, so rows are paired
				// by position and rely on both lists holding the same points in the same order.
				for (int i = 1; i <= points.Count; i++)
				{
					var prpoint = points[i];
					var jsonPoint = new JObject();
					RCWebViewDBLibrary.Models.PRPoint pRPoint = allPoints[i - 1];

					// A stored index of 0 falls back to the 1-based position.
					jsonPoint["id"] = pRPoint.Index == 0 ? i : pRPoint.Index;
					jsonPoint["displayName"] = pRPoint.DisplayName;
					jsonPoint["mne"] = pRPoint.Mne;
					jsonPoint["name"] = pRPoint.Name;
					jsonPoint["description"] = prpoint.Description;
					jsonPoint["bacnet"] = prpoint.BACnet;
					jsonPoint["deviceName"] = descriptorsAccess.GetDeviceName(pRPoint.Mne);

					var jsonValue = new JObject
					{
						["type"] = prpoint.ObjectType
					};

					var unitsArray = new JArray();

					var values = prpoint.Values;
					for (int valueIndex = 1; valueIndex <= values.Count; valueIndex++)
					{
						PRValue value = values[valueIndex];
						unitsArray.Add(value.Name);
					}

					string realValue = prpoint.Value;

					// Binary and multi-state values become the index of the matching unit name, or
					// 0 if none matches, e.g. "On" in ["Off","On"] gives 1. Analog keeps the raw
					// text and is retyped "time" when its unit is "Time". Any other type gets no
					// "value" key.
					switch ((string)jsonValue["type"])
					{
						case "binary":
						case "multi-state":
							jsonValue["value"] = 0;

							for (int j = 0; j < unitsArray.Count; j++)
							{
								if ((string)unitsArray[j] == realValue)
								{
									jsonValue["value"] = j;
									break;
								}
							}
							break;
						case "analog":
							try
							{
								jsonValue["value"] = realValue;
								if (prpoint.Unit == "Time")
								{
									jsonValue["type"] = "time";
								}
							}
							catch (Exception exception)
							{
								jsonValue["value"] = 0;
								Torrinor.WebView.Core.Legacy.LegacyDataAccessor.InsertException(exception);
							}

							break;
					}

					jsonPoint["units"] = unitsArray;
					jsonPoint["value"] = jsonValue;

					// Starts from the Manual flag and becomes TimedOverride only when the point
					// supports it, is manual and has a positive duration.
					jsonPoint["autoManual"] = prpoint.Manual ? (int)PointManualState.Manual : (int)PointManualState.Auto;
					jsonPoint["supportsTimedOverride"] = prpoint.SupportsTimedOverride;
					if (prpoint.SupportsTimedOverride && prpoint.TimedOverride > 0 && prpoint.Manual)
					{
						jsonPoint["autoManual"] = (int)PointManualState.TimedOverride;
					}

					jsonPoint["timedOverride"] = prpoint.TimedOverride;
					jsonPoint["priority"] = prpoint.Priority;
					jsonPoint["changed"] = false;

					JObject error = new JObject
					{
						["msg"] = string.Empty
					};

					// States still starting or changing give 510 and mark the whole response as
					// needing update. Out-of-date and saved states give 200, and an error state
					// gives 508 with Webview's message; other states leave no code.
					switch (prpoint.State)
					{
						case pSetPointsState.pStarting:
						case pSetPointsState.pChanging:
							error["code"] = 510;
							jsonPoint["needsUpdate"] = true;
							pointsNeedsUpdating = true;
							break;
						case pSetPointsState.pOutOfDate:
						case pSetPointsState.pSaved:
							error["code"] = 200;
							jsonPoint["needsUpdate"] = false;
							break;
						case pSetPointsState.pError:
							error["code"] = 508;
							error["msg"] = prpoint.Error;
							jsonPoint["needsUpdate"] = false;
							break;
					}

					// These checks run after the state mapping and replace its code, even 508
					// whose message stays. A ":digits" part gives 518; otherwise "PRG" in any case
					// gives 519.
					var pointMnemonic = ((JObject)jsonPoint)["mne"].ToString();
					var hasInstanceNumberRe = new Regex(@"(:\d+)");
					var objectType = hasInstanceNumberRe.Match(pointMnemonic);
					if (objectType.Success)
					{
						error["code"] = 518;
					}
					else if (pointMnemonic.Contains("PRG", StringComparison.OrdinalIgnoreCase))
					{
						error["code"] = 519;
					}


					jsonPoint["error"] = error;
					((JArray)result.ResponseData).Add(jsonPoint);
				}

				// The overall status is 510 if any point was still starting or changing, otherwise
				// 200.
				result.ErrorStatus = pointsNeedsUpdating ? 510 : 200;
				result.ErrorMessage = "Success";
			}
			catch (Exception exception)
			{
				result.ErrorStatus = 504;
				result.ErrorMessage = exception.Message;
				result.ResponseData = null;
				RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(exception);
			}

			return result;
		}

		/// <summary>
		/// Builds a row for each report point without reading live values. Each row is a binary
		/// Off/On placeholder at value 0, autoManual 1, priority 8, marked needing update with code
		/// 510, then the mnemonics are registered through Webview.AddPointsReport.
		/// </summary>
		private ResponseObject GetPointsForPointReport(int systemId, string mne)
		{
			var result = new ResponseObject
			{
				ResponseData = new JArray(),
			};

			try
			{
				var allPoints = new PointsReportSummaryXml(Path.Combine(this.systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory, "dat"), false).GetPoints(systemId, mne);

				var points = new PRPointCollection();

				DescriptorsAccess descriptorsAccess = new DescriptorsAccess(systemId);

				int index = 0;

				foreach (var p in allPoints)
				{
					var jsonPoint = new JObject();

					var prp = new PRPoint
					{
						Mne = p.Mne
					};

					points.Add(prp);

					// The fallback counter post-increments, so unindexed points get ids from 0,
					// e.g. stored indexes [0, 5, 0] give ids 0, 5, 1, unlike the 1-based fallback
					// in GetPointDataJSON.
					jsonPoint["id"] = p.Index != 0 ? p.Index : index++;
					jsonPoint["mne"] = p.Mne;
					jsonPoint["name"] = p.Name;
					jsonPoint["displayName"] = p.DisplayName;
					jsonPoint["description"] = string.Empty;
					jsonPoint["bacnet"] = true;
					jsonPoint["deviceName"] = descriptorsAccess.GetDeviceName(p.Mne);

					JObject jsonValue = new JObject();
					jsonValue["type"] = "binary";

					JArray unitsArray = new JArray();
					unitsArray.Add("Off");
					unitsArray.Add("On");

					jsonValue["value"] = 0;
					jsonPoint["units"] = unitsArray;
					jsonPoint["value"] = jsonValue;

					jsonPoint["autoManual"] = 1;
					jsonPoint["supportsTimedOverride"] = false;
					jsonPoint["timedOverride"] = null;
					jsonPoint["priority"] = 8;
					jsonPoint["changed"] = false;
					jsonPoint["needsUpdate"] = true;
					jsonPoint["changeMask"] = 0;

					JObject error = new JObject();
					error["code"] = 510;
					error["msg"] = "Needs Update";
					jsonPoint["error"] = error;

					((JArray)result.ResponseData).Add(jsonPoint);
				}

				var webview = new Webview();
				// Runs after all rows are built; if it throws, the rows are dropped and the
				// response is 504 with null data.
				webview.AddPointsReport(systemId, mne, points);

				result.ErrorStatus = 200;
				result.ErrorMessage = "Success";
			}
			catch (Exception exception)
			{
				result.ErrorStatus = 504;
				result.ErrorMessage = exception.Message;
				result.ResponseData = null;
				RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(exception);
			}

			return result;
		}

		/// <summary>
		/// On any failure the exception is logged and a default struct returns, with Name null and
		/// PointCount and Security 0.
		/// </summary>
		private PointsReport GetPointsReportInfo(int systemId, string mne)
		{
			var result = new PointsReport();
			try
			{
				RCWebViewDBLibrary.Models.PointReports.PointReportWorksheetEntry pointReportSummary = new PointsReportSummaryXml(Path.Combine(this.systemJobConfigurationFactory.GetJobConfiguration(systemId).JobDirectory, "dat"), false).GetReportByMnemonic(mne);

				result.Name = pointReportSummary.Name;
				result.PointCount = pointReportSummary.PointCount;
				result.Security = pointReportSummary.Security;
			}
			catch (Exception exception)
			{
				RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(exception);
			}

			return result;
		}

		/// <summary>
		/// Reads the progress of one save process from Webview and builds the same per-point rows
		/// as GetPointDataJSON, plus completed and total counts.
		/// </summary>
		private ResponseObject GetStatus(int systemId, string mne, string processId)
		{
			var result = new ResponseObject();
			var statusArray = new JArray();
			var statusObject = new JObject
			{
				["processId"] = processId,
				["data"] = new JArray()
			};

			try
			{
				var webview = new Webview();

				PRPointCollection points = webview.SetPointsStatus(systemId, mne, processId);

				int totalPoints = points.Count;
				int completedPoints = 0;
				bool hadError = false;
				var descriptorsAccess = new DescriptorsAccess(systemId);

				for (int i = 1; i <= points.Count; i++)
				{
					var prpoint = points[i];
					var jsonPoint = new JObject();

					jsonPoint["mne"] = prpoint.Mne;
					jsonPoint["description"] = prpoint.Description;
					jsonPoint["bacnet"] = prpoint.BACnet;
					jsonPoint["deviceName"] = descriptorsAccess.GetDeviceName(prpoint.Mne);

					// Every state but pChanging counts as completed, pStarting included.
					if (prpoint.State != pSetPointsState.pChanging)
					{
						completedPoints++;
					}

					var jsonValue = new JObject
					{
						["type"] = prpoint.ObjectType
					};

					var unitsArray = new JArray();

					var values = prpoint.Values;
					for (int valueIndex = 1; valueIndex <= values.Count; valueIndex++)
					{
						PRValue value = values[valueIndex];
						unitsArray.Add(value.Name);
					}

					string realValue = prpoint.Value;

					switch ((string)jsonValue["type"])
					{
						case "binary":
						case "multi-state":
							jsonValue["value"] = 0;
							for (int j = 0; j < unitsArray.Count; j++)
							{
								if ((string)unitsArray[j] == realValue)
								{
									jsonValue["value"] = j;
									break;
								}
							}
							break;
						case "analog":
							try
							{
								jsonValue["value"] = realValue;

								if (prpoint.Unit == "Time")
								{
									jsonValue["type"] = "time";
								}
							}
							catch (Exception exception)
							{
								jsonValue["value"] = 0;
								Torrinor.WebView.Core.Legacy.LegacyDataAccessor.InsertException(exception);
							}
							break;
					}

					jsonPoint["units"] = unitsArray;
					jsonPoint["value"] = jsonValue;

					jsonPoint["priority"] = prpoint.Priority;
					jsonPoint["autoManual"] = prpoint.Manual ? (int)PointManualState.Manual : (int)PointManualState.Auto;
					if (prpoint.SupportsTimedOverride && prpoint.TimedOverride > 0 && prpoint.Manual)
					{
						jsonPoint["autoManual"] = (int)PointManualState.TimedOverride;
					}
					jsonPoint["timedOverride"] = prpoint.TimedOverride;

					JObject error = new JObject();

					error["msg"] = string.Empty;
					switch (prpoint.State)
					{
						case pSetPointsState.pStarting:
						case pSetPointsState.pChanging:
							error["code"] = 510;
							jsonPoint["needsUpdate"] = true;
							break;
						case pSetPointsState.pOutOfDate:
						case pSetPointsState.pSaved:
							error["code"] = 200;
							jsonPoint["needsUpdate"] = false;
							break;
						case pSetPointsState.pError:
							error["code"] = 508;
							error["msg"] = prpoint.Error;
							jsonPoint["needsUpdate"] = false;
							hadError = true;
							break;
					}

					jsonPoint["error"] = error;

					statusArray.Add(jsonPoint);
				}

				statusObject["completed"] = completedPoints;
				statusObject["total"] = totalPoints;
				statusObject["data"] = statusArray;

				// An empty collection counts as complete, since 0 equals 0.
				bool processIsComplete = totalPoints == completedPoints;

				if (processIsComplete)
				{
					// Once every point counts as complete, the stored process status is deleted
					// from Webview before the response returns.
					webview.DeleteSetPointStatus(systemId, mne, processId);
				}

				if (processIsComplete)
				{
					// A finished process reports 512 if any point ended in error and 200
					// otherwise; an unfinished one reports 510 "In Progress".
					result.ErrorStatus = hadError ? 512 : 200;
				}
				else
				{
					result.ErrorStatus = 510;
				}

				result.ErrorMessage = processIsComplete ? "Success" : "In Progress";
				result.ResponseData = statusObject;
			}
			catch (Exception exception)
			{
				result.ErrorStatus = 504;
				result.ErrorMessage = $"Unexpected Error: {exception.Message}";
				// On failure the status object still returns with its processId. Its data stays
				// empty unless the failure came after the loop.
				result.ResponseData = statusObject;
				RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(exception);
			}

			return result;
		}

		private ActionResult GetSystemNotFoundErrorResult()
		{
			return CreateResult(517, "System not found.", null);
		}

		/// <summary>
		/// Registers the report mnemonic with its name as a descriptor, then writes a
		/// report-updated audit entry with the caller's address. Both use one database accessor
		/// that is disposed at the end.
		/// </summary>
		private void LogReportUpdated(int userId, int systemId, string reportMnemonic, string reportDescriptor)
		{
			var descAccess = new DescriptorsAccess(systemId);

			using (var dbAccessor = new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
			{
				var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccessor);

				descAccess.AddDescriptor(reportMnemonic, reportDescriptor, false);

				var logBuilder = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().Get().GetPointReportsLogBuilder(dbAccessor);
				logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
				logBuilder.ReportUpdated(systemId, reportMnemonic, reportDescriptor);
				logger.Log(logBuilder.LogEntry);
			}
		}

		/// <summary>
		/// Turns each JSON point into a PRPoint and hands all of them to Webview.SetPoints under
		/// processId. It replies 510 "Save in progress" with completed 0, the same shape GetStatus
		/// returns. Any failure, such as a missing autoManual, gives 504 with null data.
		/// </summary>
		private ResponseObject UpdatePointValues(int systemId, string mne, JArray pointsToUpdate, string processId)
		{
			var result = new ResponseObject();

			try 
			{
				var points = new PRPointCollection();

				foreach (JObject point in pointsToUpdate)
				{
					var prpoint = new PRPoint
					{
						Mne = (string)point["mne"]
					};

					var value = (JObject)point["value"];
					prpoint.Value = (string)value["value"];
					prpoint.Description = (string)point["description"];

					// -1 stays for Auto and for unknown autoManual values.
					prpoint.TimedOverride = -1;
					switch ((int)point["autoManual"])
					{
						case (int)PointManualState.Auto:
							prpoint.Manual = false;
							break;
						case (int)PointManualState.Manual:
							prpoint.Manual = true;
							prpoint.TimedOverride = 0;
							// Manual sends an override of 0 and forces the TimedOverride change
							// bit on, writing it back into the input object so the bit is included
							// in ChangeBits.
							point["changeMask"] = (int)point["changeMask"] | (int)PRChangesBitFlags.TimedOverride;
							break;
						case (int)PointManualState.TimedOverride:
							prpoint.Manual = true;
							// A null or empty duration sends 0 minutes.
							prpoint.TimedOverride = !point["timedOverride"].IsNullOrEmpty() ? (int)point["timedOverride"] : 0;
							break;
					}

					prpoint.ChangeBits = point["changeMask"] != null ? (int)point["changeMask"] : PRChangesAllFields;
					points.Add(prpoint);
				}

				var webview = new Webview();
				webview.SetPoints(systemId, mne, points, processId);

				var resultData = new JObject
				{
					["completed"] = 0,
					["total"] = pointsToUpdate.Count,
					["processId"] = processId,
					["data"] = new JArray()
				};

				result.ResponseData = resultData;
				result.ErrorStatus = 510;
				result.ErrorMessage = "Save in progress";
			}
			catch (Exception exception)
			{
				result.ErrorStatus = 504;
				result.ErrorMessage = exception.Message;
				result.ResponseData = null;
				RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.InsertException(exception);
			}

			return result;
		}

		private void UpdateReportLastModified(string jobDirectoryPath, string reportMnemonic)
		{
			var summaryXml = new PointsReportSummaryXml(Path.Combine(jobDirectoryPath, "dat"), false);
			summaryXml.UpdateLastModified(reportMnemonic);
		}

		/// <summary>
		/// Opens a database accessor per call, so each parallel call from AddAuditEntries writes
		/// through its own connection.
		/// </summary>
		private void WriteAuditEntry(int systemId, int userId, string details, string pointMnemonic, string reason)
		{
			using (var dbAccessor = new RCWebViewDBLibrary.Database_Accessors.DatabaseAccessProvider().Get())
			{
				var logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(dbAccessor);
				var logBuilder = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().Get().GetPointsReportLogBuilder(dbAccessor);
				logBuilder.SetRequestInfo(Request.UserHostAddress, userId);
				logBuilder.PointModified(systemId, details, pointMnemonic, reason);
				logger.Log(logBuilder.LogEntry);
			}
		}

		#endregion

		/// <summary>
		/// Holds the summary fields GetPointsReport returns beside the point list.
		/// </summary>
		private struct PointsReport
		{
			public string Name;
			public int PointCount;
			public int Security;
		}
	}
}
