/*
 * Accepts multipart uploads of HTML animations: one action uploads a whole animation, and the
 * other adds a file to a named animation. Each copies the first posted file into memory, passes
 * that buffer and the file's name to IAnimationUploader, and returns the uploader's result as
 * compact JSON.
 */
namespace Torrinor.WebApp.Animations
{
	using System.IO;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Web.Mvc;
	using Torrinor.BusinessDomains.Animations.Upload;
	using Torrinor.MvcInfrastructure;

	[SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class HTMLAnimationUploadController : Controller
	{
		private readonly IAnimationUploader animationUploader;

		private readonly IJsonContentResultBuilder resultBuilder;

		public HTMLAnimationUploadController(
			IAnimationUploader animationUploader,
			IJsonContentResultBuilder resultBuilder)
		{
			this.animationUploader = animationUploader;
			this.resultBuilder = resultBuilder;
		}

		[HttpPost]
		public async Task<ActionResult> UploadAnimation(CancellationToken token)
		{
			// Only the first posted file is read, and any others in the request are ignored.
			var httpFile = this.Request.Files[0];
			// The buffer is disposed when the action returns, so the uploader must be finished
			// with the stream by the time its task completes.
			using (var stream = new MemoryStream())
			{
				await httpFile.InputStream.CopyToAsync(stream);

				var result = await this.animationUploader.UploadAnimation(httpFile.FileName, stream, token);

				return this.resultBuilder.ObjectAsCompactJsonResponse(result);
			}
		}
		
		[HttpPost]
		public async Task<ActionResult> UploadFileForAnimation(string animationName, CancellationToken token)
		{
			var httpFile = this.Request.Files[0];
			using (var stream = new MemoryStream())
			{
				await httpFile.InputStream.CopyToAsync(stream);

				var result = await this.animationUploader.UploadFileForAnimation(animationName, httpFile.FileName, stream, token);

				return this.resultBuilder.ObjectAsCompactJsonResponse(result);
			}
		}
	}
}
