/*
 * BasePipeline whose filesink location is set per recording. SetAbsolutePath finds the element of
 * native type GstFileSink, names the file path plus extension (/rec/clip and mkv give
 * /rec/clip.mkv) and starts playing.
 */
using System.Threading.Tasks;
using Gst;

namespace EGstreamer.Pipelines
{
  public class RecordPipeline : BasePipeline
  {
    private string fileExtension;

    internal RecordPipeline(Pipeline pipeline,string fileExtension) : base()
    {
      SetPipeline(pipeline);
      this.fileExtension = fileExtension;
    }

    public override void Stop()
    {
      Task.Run(() => StopRecording());
    }

    public void SetAbsolutePath(string absolutePath)
    {
      if (pipeline == null) { return; }
      Element fileSink = GetFileSink();
      if (fileSink == null) { return; }

      fileSink["location"] = absolutePath + "." + fileExtension;
      Start();
    }

    private Element GetFileSink()
    {
      foreach (Element element in pipeline.IterateElements())
      {
        if (element.NativeType.ToString() == "GstFileSink")
        {
          return element;
        }
      }
      return null;
    }

    /// <summary>
    /// Stopping ends with Dispose, so a pipeline must be set again before another recording.
    /// </summary>
    private void StopRecording()
    {
      pipeline?.SendEvent(Event.NewEos());
      System.Threading.Thread.Sleep(2000);
      pipeline?.SetState(State.Null);
      Dispose();
    }
  }
}
