/*
 * Serves uploaded HTML animations over GET. One action returns a JSON list of an animation's
 * files, narrowed by the given file type. Two actions stream the bytes of a single file. Both file
 * actions ask IAnimationLoader for the contents, answer 404 when nothing comes back, and mark the
 * response as publicly cacheable.
 */
namespace Torrinor.WebApp.Animations
{
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Web;
	using System.Web.Mvc;
	using Torrinor.BusinessDomains.Animations.FileAccess;
	using Torrinor.MvcInfrastructure;

	/// <summary>
	/// Read-only session state lets several requests from one session run at once instead of
	/// queuing on the exclusive session lock.
	/// </summary>
	[SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class HTMLAnimationController : Controller
	{
		private readonly IAnimationLoader animationLoader;

		private readonly IJsonContentResultBuilder resultBuilder;

		public HTMLAnimationController(
			IAnimationLoader animationLoader,
			IJsonContentResultBuilder resultBuilder)
		{
			this.animationLoader = animationLoader;
			this.resultBuilder = resultBuilder;
		}

		[HttpGet]
		public async Task<ActionResult> AnimationFiles(string animationName, string fileType, CancellationToken token)
		{
			var animationFiles = await this.animationLoader.GetUploadedFilesForAnimation(animationName, fileType, token);

			return this.resultBuilder.ObjectAsCompactJsonResponse(animationFiles);
		}
		
		[HttpGet]
		public async Task<ActionResult> GetAnimationFileAsync(string animationName, string fileName, CancellationToken token)
		{
			var fileData = await this.animationLoader.GetFileContentsAsync(animationName, fileName, token);
			// A null result and a result that reports no file both become a 404, so the stream
			// below is only built from real contents.
			if (fileData == null || !fileData.HasFile)
			{
				return this.HttpNotFound();
			}

			// Max cache for 1 year.
			this.Response.AddHeader("Cache-Control", $"public,max-age={31536000}");

			// The MIME type comes from the file name's extension, so index.html is served as
			// text/html, and unknown extensions fall back to a generic binary type.
			return new FileStreamResult(new MemoryStream(fileData.FileContents.ToArray()), MimeMapping.GetMimeMapping(fileName));
		}

		[HttpGet]
		public async Task<ActionResult> GetAnimationFileWithCacheBustAsync(string cacheBuster, string animationName, string fileName, CancellationToken token)
		{
			var fileData = await this.animationLoader.GetFileContentsAsync(animationName, fileName, token);
			if (fileData == null || !fileData.HasFile)
			{
				return this.HttpNotFound();
			}

			// Max cache for 1 year.
			this.Response.AddHeader("Cache-Control", $"public,max-age={31536000}");

			return new FileStreamResult(new MemoryStream(fileData.FileContents.ToArray()), MimeMapping.GetMimeMapping(fileName));
		}
	}
}
