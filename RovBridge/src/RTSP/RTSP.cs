/*
 * Plays a stream from the given url through LibVLC and turns each decoded RV24 frame into a
 * byte[x, y, channel] array stored under "colour" in the shared image dictionary. LibVLC calls the
 * static Lock before decoding a frame, which supplies a fresh memory-mapped buffer, and then
 * Display, which queues that buffer. Main dequeues buffers in its own loop, copies their pixels
 * out and disposes them. The static Current fields carry each buffer from Lock to Display, and the
 * loop runs while dict["run"] stays true.
 */
using System;
using System.Collections.Concurrent;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;


using LibVLCSharp.Shared;



namespace RTSP
{
    class RTSP
    {  
        private uint BytePerPixel;
        private static uint Width = 480;
        private static uint Height = 270;
        private static uint Pitch;
        private static uint Lines;
        private string videoFormat;
        private static readonly ConcurrentQueue<(MemoryMappedFile, MemoryMappedViewAccessor)> FilesToProcess = new ConcurrentQueue<(MemoryMappedFile, MemoryMappedViewAccessor)>();
        private string url;
        private static MemoryMappedFile CurrentMappedFile;
        private static MemoryMappedViewAccessor CurrentMappedViewAccessor;

        private ConcurrentDictionary<string, bool> dict;
        private ConcurrentDictionary<string, byte[,,]> image_dict;

        public RTSP(ConcurrentDictionary<string, bool> dict, ConcurrentDictionary<string, byte[,,]> image_dict, string url)
        {
            this.dict = dict;
            this.image_dict = image_dict;
            this.url = url;

            videoFormat = "RV24"; // 24bit packet (3 * 8) RGB 1byte
            switch (videoFormat)
            {
                case "RV24":
                    BytePerPixel = 3;
                    break;
                case "RV32":
                    BytePerPixel = 4;
                    break;
                default:
                    throw new NotSupportedException("Unknown video format: " + videoFormat);
            }

            // Lock sizes each frame buffer from these values; with RV24, Pitch = Align(1440) =
            // 1440 and Lines = Align(270) = 288.
            Pitch = Align(Width * BytePerPixel);
            Lines = Align(Height);
        }
        public void Main()
        {

            Core.Initialize();


            var libvlc = new LibVLC();
            var mediaPlayer = new MediaPlayer(libvlc);

            mediaPlayer.SetVideoFormat(videoFormat, Width, Height, Pitch);

            // No unlock callback is passed, so each buffer stays alive in the queue until Main
            // disposes it.
            mediaPlayer.SetVideoCallbacks(Lock, null, Display);

            var media = new Media(libvlc, url, FromType.FromLocation);
            media.AddOption(":network-caching=127");
            media.AddOption(":no-audio");



            mediaPlayer.Play(media);


            // The loop polls the queue without waiting, and shutdown begins once "run" becomes
            // false.
            while (this.dict["run"])
            {
                if(FilesToProcess.TryDequeue(out (MemoryMappedFile, MemoryMappedViewAccessor) pair))
                {
                    using (var stream = pair.Item1?.CreateViewStream())
                    {
                        // Only the first Width*Height*3 bytes are read. For 480 pixels the row
                        // stride 3*Width equals Pitch, so rows line up, and the padding lines
                        // beyond Height are ignored.
                        int ucount = (int)(Width * Height * BytePerPixel);
                        byte[] texData = new byte[ucount];
                        stream.Read(texData, 0, ucount);
                        byte[,,] im = new byte[Width,Height,3];
                        for (int i = 0; i < Width; i++)
                        {
                            for (int j = 0; j < Height; j++)
                            {
                                for (int k = 0; k < 3; k++)
                                {
                                    // Pixel (i, j) starts at j*1440 + 3*i, so (2, 1) reads bytes
                                    // 1446 to 1448.
                                    im[i, j, k] = texData[j * 3 * Width + 3 * i + k];
                                }
                            }
                        }
                        this.image_dict["colour"] = im;
                    }
                    pair.Item2.Dispose();
                    pair.Item1.Dispose();
                }
            }

            // Playback is stopped before draining so the remaining queued and current buffers can
            // then be disposed.
            mediaPlayer.Stop();
            while (FilesToProcess.TryDequeue(out (MemoryMappedFile, MemoryMappedViewAccessor) rest))
            {
                rest.Item2?.Dispose();
                rest.Item1?.Dispose();
            }
            CurrentMappedViewAccessor?.Dispose();
            CurrentMappedFile?.Dispose();
            CurrentMappedViewAccessor = null;
            CurrentMappedFile = null;
            media.Dispose();
            mediaPlayer.Dispose();
            libvlc.Dispose();
        }
        static IntPtr Lock(IntPtr opaque, IntPtr planes)
        {
            // Each frame gets a new buffer of Pitch * Lines bytes, 1440*288 for RV24. Its view
            // address is written as the single plane pointer that LibVLC decodes into.
            CurrentMappedFile = MemoryMappedFile.CreateNew(null, Pitch * Lines);
            CurrentMappedViewAccessor = CurrentMappedFile.CreateViewAccessor();
            Marshal.WriteIntPtr(planes, CurrentMappedViewAccessor.SafeMemoryMappedViewHandle.DangerousGetHandle());
            return IntPtr.Zero;
        }
        static void Display(IntPtr opaque, IntPtr picture)
        {
            // Clearing the fields hands the pair to the queue, so the next Lock starts a fresh
            // buffer.
            FilesToProcess.Enqueue((CurrentMappedFile, CurrentMappedViewAccessor));
            CurrentMappedFile = null;
            CurrentMappedViewAccessor = null;
        }
        uint Align(uint size)
        {
            // Sizes are rounded up to a multiple of 8*BytePerPixel, which is 24 for RV24, so 270
            // gives (11+1)*24 = 288.
            uint alignSize = 8 * BytePerPixel;

            if ((size % alignSize) == 0)
            {
                return size;
            }

            return ((size / alignSize) + 1) * alignSize;
        }
    }
}
