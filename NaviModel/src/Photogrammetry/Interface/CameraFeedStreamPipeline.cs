/*
 * Keeps a GStreamer pipeline description and renders it into a native window. SetWindowHandle
 * builds the window pipeline from the stored description, and SetPipeline replaces the
 * description. Until it is replaced, the description shows a frozen still image.
 */
using System;
using EGstreamer;
using EGstreamer.Pipelines;
using Alvetro.Utils;

namespace NaviModel.Photogrammetry.Interface
{
	public class CameraFeedStreamPipeline : IWindowPipeline
	{
		private WindowPipeline windowPipeline;
		string pipelineArgs;
		public CameraFeedStreamPipeline()
		{
			this.pipelineArgs = GetDefaultPipelineArgs();
		}

		public void SetPipeline(string pipelineArgs)
		{
			this.pipelineArgs = pipelineArgs;
			// With no window bound yet, the new arguments are only stored and take effect at the
			// next SetWindowHandle.
			windowPipeline?.SetPipeline(GStreamerManager.CreatePipeline(this.pipelineArgs));
		}

		public void SetWindowHandle(IntPtr handle)
		{
			windowPipeline?.Dispose();
			windowPipeline = GStreamerManager.CreateWindowPipeline(GStreamerManager.CreatePipeline(pipelineArgs) , handle);
		}

		public void Dispose()
		{
			windowPipeline?.Dispose();
		}

		private string GetDefaultPipelineArgs()
		{
			var loadingImagePath = EUtil.GetProgramDataFolder() + "\\Photogrammetry\\BradanexLoadingImage.png";
			// Backslashes become forward slashes because GStreamer's pipeline syntax treats a
			// backslash as an escape.
			loadingImagePath = loadingImagePath.Replace("\\", "/");
			// imagefreeze repeats the single decoded PNG frame as a continuous stream.
			return $"filesrc location=\"{loadingImagePath}\" ! pngdec ! imagefreeze ! autovideosink sync=false";
		}
	}
}
