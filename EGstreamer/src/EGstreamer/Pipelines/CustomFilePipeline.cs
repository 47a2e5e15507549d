/*
 * Records raw video from the inter channel named after serialNumber plus encoded (A1 gives
 * A1encoded) into an MP4 file. The element chain is created once in the constructor. Each Record
 * call discards the previous pipeline, adds those same elements to a new one, links them in list
 * order and plays it. Stop sends end of stream on a background task so the muxer can finish the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gst;

namespace EGstreamer.Pipelines
{
  public class CustomFilePipeline
  {
    private Pipeline pipeline;
    private Element fileSink;
    private string serialNumber;
    private List<Element> elements = new List<Element>();

    public CustomFilePipeline(string serialNumber)
    {
      this.serialNumber = serialNumber;
      CreatePipeline();
    }

    private void CreatePipeline()
    {
      elements.Clear();

      Element interVideoSink = ElementFactory.Make("intervideosrc");
      interVideoSink["channel"] = serialNumber + "encoded";

      // The channel carries raw video, so the chain is intervideosrc, videoconvert, x264enc,
      // h264parse, mp4mux, filesink.
      Element videoConvert = ElementFactory.Make("videoconvert");
      Element x264enc = ElementFactory.Make("x264enc");
      Element h264parse =ElementFactory.Make("h264parse");

      Element mp4mux = ElementFactory.Make("mp4mux");

      fileSink = ElementFactory.Make("filesink");


      elements.Add(interVideoSink);
      elements.Add(videoConvert);
      elements.Add(x264enc);
      elements.Add(h264parse);
      elements.Add(mp4mux);
      elements.Add(fileSink);
    }
    public void Record(string absolutePath)
    {
      this.fileSink["location"] = absolutePath + ".mp4";

      pipeline?.SetState(State.Null);
      pipeline?.Dispose();
      
      pipeline = new Pipeline();

      Element previousElement = null;

      bool isLinked = true;
      foreach (var element in elements)
      {
        pipeline.Add(element);
        if (previousElement != null)
        {
          isLinked = previousElement.Link(element);
        }

        // A failed link is only logged; the remaining elements are still added and the pipeline is
        // still set to Playing.
        if (!isLinked)
        {
          Console.WriteLine(element.ToString() + " Didn't link");
        }

        previousElement = element;
      }
      pipeline.SetState(State.Playing);
    }

    public void Stop()
    {
      Task.Run(() => StartStopping());
    }
    private void StartStopping()
    {
      Pipeline current = pipeline;
      current.SendEvent(Event.NewEos());

      System.Threading.Thread.Sleep(2000);
      // After the two-second grace period, the state is forced to Null only if Record has not
      // swapped in another pipeline meanwhile.
      if (ReferenceEquals(pipeline, current))
      {
        current?.SetState(State.Null);
      }
    }
  }
}
