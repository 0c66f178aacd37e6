/*
 * Returns, as compact JSON, the list of uploaded HTML animations reported by IUploadedAnimations.
 * The request's cancellation token is passed through so an aborted request can stop the lookup.
 * Session state is read-only, as in the other animation controllers, so this listing does not wait
 * on other requests from the same session.
 */
namespace Torrinor.WebApp.Animations
{
	using System.Threading;
	using System.Threading.Tasks;
	using System.Web.Mvc;
	using Torrinor.BusinessDomains.Animations.Upload;
	using Torrinor.MvcInfrastructure;

	[SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class UploadedHTMLAnimationsController : Controller
	{
		private readonly IJsonContentResultBuilder resultBuilder;

		private readonly IUploadedAnimations uploadedAnimations;

		public UploadedHTMLAnimationsController(
			IUploadedAnimations uploadedAnimations,
			IJsonContentResultBuilder resultBuilder)
		{
			this.uploadedAnimations = uploadedAnimations;
			this.resultBuilder = resultBuilder;
		}

		[HttpGet]
		public async Task<ActionResult> Animations(CancellationToken token)
		{
			var animations = await this.uploadedAnimations.GetUploadedAnimations(token);

			return this.resultBuilder.ObjectAsCompactJsonResponse(animations);
		}
	}
}
