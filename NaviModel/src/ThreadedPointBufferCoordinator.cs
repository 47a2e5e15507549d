/*
 * Merges lidar points decoded by several SmpLidarDataTransform workers into one ring buffer of
 * coordinates, intensities and angles, with an intensity histogram kept in step. Producers call
 * AddData with their concurrency id. A long-running task started by Start repeatedly takes the
 * queued segment with the oldest timestamp across all workers and copies it in at data_head under
 * the mutex. Readers of the public arrays bracket access with LockBuffers and ReleaseBuffers, and
 * PastRevolution gives the ring offsets spanning the last full revolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using VelodyneLidar;

namespace NaviModel
{
  internal class ThreadedPointBufferCoordinator : IDisposable
  {
    public double[] debug_angles;
    public double[] points_zyx;
    public byte[] intensities;
    public int[] intensity_histogram;

    public bool track_last_revolution = true;

    public int data_head;
    private List<SmpLidarDataTransform> thread_buffers;
    private AutoResetEvent are;
    private EBoundingBox bb;
    /// <summary>
    /// Sixteen angle sectors of 22.5 degrees; only sector 0 is written, holding where the current
    /// revolution started.
    /// </summary>
    int[] angle_to_bufferoffset_map;
    int angle_to_bufferoffset_last_insert_angle;
    int angle_to_bufferoffset_last_removed_offset;
    int angle_to_bufferoffset_last_insert_offset;

    private Mutex mutex;
    private bool keep_running;

    public ThreadedPointBufferCoordinator (EVector3D center, int max_concurrency)
    {
      thread_buffers = Enumerable.Range(0, max_concurrency).Select(x => new SmpLidarDataTransform(center)).ToList();
      bb = new EBoundingBox();
      // Created signalled, so the first wait returns at once; Stop sets it to wake the loop.
      are = new AutoResetEvent(true);
      mutex = new Mutex();
      data_head = 0;
      angle_to_bufferoffset_map = Enumerable.Repeat(0, 16 * 1).ToArray();
      angle_to_bufferoffset_last_insert_angle = 0;
      angle_to_bufferoffset_last_removed_offset = 0;
      angle_to_bufferoffset_last_insert_offset = 0;

      BufferSize = 70000;
    }
    private void MutexLock()
    {
      mutex.WaitOne();
    }

    private void MutexUnlock()
    {
      mutex.ReleaseMutex();
    }
    /// <summary>
    /// Setting resizes all arrays, keeping existing values up to the new length, and resets the
    /// head and revolution offsets. It then recounts the histogram over every slot, so its total
    /// equals BufferSize; a fresh 70000 buffer gives 70000 at intensity 0.
    /// </summary>
    public int BufferSize
    {
      get
      {
        return intensities.Length;
      }
      set
      {
        try
        {
          MutexLock();
          data_head = 0;
          angle_to_bufferoffset_last_removed_offset = 0;
          angle_to_bufferoffset_last_insert_offset = 0;
          Array.Resize(ref intensities, value);
          Array.Resize(ref points_zyx, value * 3);
          Array.Resize(ref debug_angles, value);
          intensity_histogram = Enumerable.Repeat(0, 256).ToArray();
          foreach (byte intensity in intensities)
          {
            intensity_histogram[intensity]++;
          }
        }
        finally
        {
          MutexUnlock();
        }
      }
    }

    /// <summary>
    /// Read without the mutex. start_offset exceeds stop_offset when the revolution wraps past the
    /// ring's end.
    /// </summary>
    public void PastRevolution(out int start_offset, out int stop_offset)
    {
      start_offset = angle_to_bufferoffset_last_removed_offset;
      stop_offset = angle_to_bufferoffset_last_insert_offset;
    }

    public void AddData(int concurrency_id, LidarPacket lidar_packet)
    {
      thread_buffers[concurrency_id].PopulateBuffers(lidar_packet);
    }

    /// <summary>
    /// A worker with a queued segment orders before an empty one. Two non-empty ones order by the
    /// timestamp of their head segments.
    /// </summary>
    public static int GetOldestSmpLidarDataTransform(SmpLidarDataTransform a, SmpLidarDataTransform b) {
      bool ad = a.QueuedPoints.TryPeek(out SmpLidarDataTransform.BufferSegment sa);
      bool bd = b.QueuedPoints.TryPeek(out SmpLidarDataTransform.BufferSegment sb);

        
      if (ad && !bd) return -1;
      if (bd && !ad) return 1;
      if (ad && bd)
        return sa.ts.CompareTo(sb.ts);
      
      return 0;
    }

    private bool GetOldest(out SmpLidarDataTransform.BufferSegment buffer_segment) {
      var oldestDataBuffer = thread_buffers[0];
      foreach (var e in thread_buffers) {
        if (GetOldestSmpLidarDataTransform(e, oldestDataBuffer) < 0) {
          oldestDataBuffer = e;
        }
      }
      return oldestDataBuffer.QueuedPoints.TryDequeue(out buffer_segment);
    }
    private void CoordinationThread()
    {
      while (keep_running)
      {
        are.WaitOne(10);
        if (!keep_running) break;

        while(keep_running && GetOldest(out var buffer_segment))
        {
          try
          { 
            MutexLock();

            int bt = data_head * 3;
            int i = 0;
            int inx = i * 3;
            while (i < buffer_segment.valid_points)
            {
              byte intn = buffer_segment.intensities[i++];
              double z = buffer_segment.points_zyx[inx++];
              double y = buffer_segment.points_zyx[inx++];
              double x = buffer_segment.points_zyx[inx++];

              // The overwritten slot's intensity is taken out of the histogram before the new one
              // is counted, so the counts keep matching the buffer.
              byte c_intn = intensities[data_head];

              debug_angles[data_head] = buffer_segment.last_angle * 180 / Math.PI;
              intensities[data_head++] = intn;

              points_zyx[bt++] = z;
              points_zyx[bt++] = y;
              points_zyx[bt++] = x;

              intensity_histogram[c_intn] -= 1;
              intensity_histogram[intn] += 1;

              bb.Add(z, y, x);

              // Wraps the ring: with BufferSize 70000, writing slot 69999 moves the head to 0 and
              // the coordinate index with it.
              if (data_head >= BufferSize)
              { 
                data_head = 0;
                bt = 0;
              }
            }

            if (track_last_revolution)
            {
              // Sector = angle * 16 / 2π, so 0.3 rad gives 0 and 6.2 rad gives 15. Entering sector
              // 0 from another sector starts a revolution: the previous start becomes the removed
              // offset and the current head becomes the insert offset.
              short ab = (short)(buffer_segment.last_angle * angle_to_bufferoffset_map.Length / (2 * Math.PI));
              int tb = 0;
              if (ab == tb && angle_to_bufferoffset_last_insert_angle != ab)
              {
                angle_to_bufferoffset_last_removed_offset = angle_to_bufferoffset_map[tb];
                angle_to_bufferoffset_last_insert_offset = data_head;
                angle_to_bufferoffset_map[tb] = angle_to_bufferoffset_last_insert_offset;
              }
              angle_to_bufferoffset_last_insert_angle = ab;
            }
          }
          finally
          {
            MutexUnlock();
          }
        }
      }
    }

    /// <summary>
    /// Length of the last revolution in points, allowing for wrap: with BufferSize 70000, removed
    /// 69000 and inserted 1000 gives 2000.
    /// </summary>
    private int debug_buffer_length()
    {
      int a = 0;
      if (angle_to_bufferoffset_last_removed_offset > angle_to_bufferoffset_last_insert_offset)
      {
        a = BufferSize - angle_to_bufferoffset_last_removed_offset;
        a += angle_to_bufferoffset_last_insert_offset;
      }
      else
      {
        a = angle_to_bufferoffset_last_insert_offset - angle_to_bufferoffset_last_removed_offset;
      }
      return a;
    }

    /// <summary>
    /// A Mutex is owned by the thread that took it, so ReleaseBuffers must run on the same thread.
    /// </summary>
    public bool LockBuffers()
    {
      return mutex.WaitOne();

    }

    public void ReleaseBuffers()
    {
      mutex.ReleaseMutex();
    }

    public void Start()
    {
      if (keep_running)
        return;

      keep_running = true;
      System.Threading.Tasks.Task.Factory.StartNew(CoordinationThread, TaskCreationOptions.LongRunning);
    }

    public void Stop()
    {
      keep_running = false;
      are.Set();
    }

    public void Dispose()
    {
      Stop();
    }
  }
}
