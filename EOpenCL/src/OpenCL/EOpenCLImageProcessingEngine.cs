/*
 * Runs image filters on an OpenCL device by staging host arrays in unmanaged memory, copying them
 * into device buffers, binding them as arguments of one kernel and reading the results back into
 * managed arrays. Each public method follows the same sequence: allocate host memory and device
 * buffers, set every kernel argument by index, write the inputs with blocking writes, enqueue the
 * kernel, wait with Finish, read back, then free host memory and release the buffers. The two
 * multi-scale methods run the same kernel several times and change only the pass-number argument
 * between runs. Device buffers keep their contents between those runs, so later passes build on
 * what earlier passes wrote. The context, command queue, kernel and error check are inherited from
 * the base class and shared by all calls.
 */
using OpenCL.Net;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace EOpenCL.OpenCL
{
    /// <summary>
    /// Wraps one prepared kernel from the base class. Every method binds arguments to that single
    /// kernel object, so the kernel must take arguments in the order each method sets them, and two
    /// calls must not run on the same instance at the same time.
    /// </summary>
    public class EOpenCLImageProcessingEngine : EOpenCLEngineBase
    {
        /// <summary>
        /// Edge-handling choice for Convolve. Only its integer value reaches the device, through
        /// kernel argument 7.
        /// </summary>
        public enum ConvolutionMode
        {
            /// <summary>
            /// Numbering starts at 1, so Nearest is 2, Constant is 3 and Valid is 4, which are the
            /// values the kernel receives.
            /// </summary>
            Reflect = 1,
            Nearest,
            Constant,
            Valid,
        }
        #region NoSoicalAT


        /// <summary>
        /// Convolves a float image with a square filter in a single kernel run and returns a new
        /// array the same length as the image. The image is expected to hold imageWidth *
        /// imageHeight * channels values, and filterSize is the full side length of the filter.
        /// Every argument slot from 0 to 7 is set on each call, so arguments from another method's
        /// earlier call never carry over into this one.
        /// </summary>
        public float[] Convolve(float[] image, float[] filter, int imageWidth, int imageHeight, int filterSize, int channels,
            ConvolutionMode mode = ConvolutionMode.Reflect)
        {
            StreamWriter kernelWriter = null;
            ErrorCode err;

            /*
             * Set memory location for multi-threading, the buffer
             * location needs to be created as "global"
             */
            var imgPtr = Marshal.AllocHGlobal(image.Length * sizeof(float));
            // The host copy has to exist before the blocking write further down, which reads from
            // imgPtr.
            Marshal.Copy(image, 0, imgPtr, image.Length);
            // Buffer sizes are given in bytes. For example, a 640 by 480 RGB image has 921600
            // floats, so this buffer takes 3686400 bytes.
            var imPointerInBuffer =
                Cl.CreateBuffer(_context, MemFlags.ReadOnly, image.Length * sizeof(float), out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);

            // The output buffer is exactly the size of the input, so the result keeps the same
            // layout and channel count as the image.
            var imPointerOutBuffer = Cl.CreateBuffer(_context, MemFlags.WriteOnly,
                image.Length * sizeof(float), out err);
            CheckErr(err, "Create output buffer size " + image.Length, kernelWriter);

            var filterPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                filter.Length * sizeof(float), out err);
            CheckErr(err, "Create filter buffer size " + filter.Length + " bytes", kernelWriter);


            // outPtr receives the device result before it is copied into the managed output array.
            // filterPtr is filled here so that the filter write below has data to send.
            var outPtr = Marshal.AllocHGlobal(image.Length * sizeof(float));
            var filterPtr = Marshal.AllocHGlobal(filter.Length * sizeof(float));
            Marshal.Copy(filter, 0, filterPtr, filter.Length);

            // The kernel receives the half width of the filter, not its full size. A filterSize of
            // 5 gives floor(2.5) = 2, and a filterSize of 4 also gives 2.
            var filtersize = (int)Math.Floor(filterSize / 2.0);
            // Arguments 0 to 2 are the image, output and filter buffers. Arguments 3 to 7 are
            // scalars. This order must match the kernel's parameter list.
            err = Cl.SetKernelArg(kernel, 0, imPointerInBuffer);
            CheckErr(err, "Set kernel image data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, 1, imPointerOutBuffer);
            CheckErr(err, "Set kernel output data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, 2, filterPointerInBuffer);
            CheckErr(err, "Set kernel filter buffer", kernelWriter);
            // Scalar arguments are passed with an explicit size of sizeof(int), so the kernel must
            // declare these parameters as 32-bit ints.
            err = Cl.SetKernelArg(kernel, 3, (IntPtr)(sizeof(int)), imageWidth);
            CheckErr(err, "Set kernel imagewidth buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, 4, (IntPtr)(sizeof(int)), imageHeight);
            CheckErr(err, "Set kernel imageheight buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, 5, (IntPtr)(sizeof(int)), filtersize);
            CheckErr(err, "Set kernel halfsizefilter buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, 6, (IntPtr)(sizeof(int)), channels);
            CheckErr(err, "Set kernel halfsizefilter buffer", kernelWriter);
            // The enum is cast to int. Reflect is therefore sent as 1, and Valid as 4.
            err = Cl.SetKernelArg(kernel, 7, (IntPtr)(sizeof(int)), (int)mode);
            CheckErr(err, "Set kernel mode buffer", kernelWriter);


            Event clevent;
            // Bool.True makes the write blocking, so imgPtr is no longer needed once the call
            // returns. The event is never waited on and is released straight away.
            err = Cl.EnqueueWriteBuffer(_cmdQueue, imPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(image.Length * sizeof(float)), imgPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer image size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(filter.Length * sizeof(float)), filterPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (filter.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            var output = new float[image.Length];
            // Only the first two entries are used because the kernel is launched with two
            // dimensions. That gives imageWidth * imageHeight work items, one per pixel position
            // rather than one per channel value.
            var work = new IntPtr[] { (IntPtr)imageWidth, (IntPtr)imageHeight, (IntPtr)1 };

            // No local work size is passed, so the OpenCL runtime chooses the work-group size.
            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 2, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            // Finish blocks until the kernel has completed. This ensures the read below sees the
            // finished output.
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            // The read is blocking, so outPtr holds the full result before Marshal.Copy runs.
            err = Cl.EnqueueReadBuffer(_cmdQueue, imPointerOutBuffer, Bool.True, (IntPtr)0, (IntPtr)(image.Length * sizeof(float)), outPtr, 0, null, out clevent);
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            // The result is copied into managed memory before outPtr is freed. After that, all
            // three unmanaged blocks are released.
            Marshal.Copy(outPtr, output, 0, output.Length);
            Marshal.FreeHGlobal(imgPtr);
            Marshal.FreeHGlobal(filterPtr);
            Marshal.FreeHGlobal(outPtr);
            // All three device buffers are created on each call and released before it returns, so
            // no device memory is kept between calls.
            err = Cl.ReleaseMemObject(filterPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(imPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(imPointerOutBuffer);
            CheckErr(err, "Release");
            return output;
        }

        /// <summary>
        /// Runs a four-pass multi-scale detection kernel on a byte image and returns six arrays. It
        /// uses one Gaussian and one Laplace 1D filter set and one scale value per layer. Passes 1
        /// to 3 fill the per-scale output and a single-plane buffer, which are read after pass 3.
        /// Pass 4 fills three per-scale int buffers and a second single-plane buffer, which are
        /// read after it. channels must be nonzero, because every size divides image.Length by it.
        /// </summary>
        public (float[], float[], int[], int[], int[], float[]) BlobDetector(byte[] image, float[] filter1dGauss, float[] filter1dLaplace,
            int[] kernelLengths, float[] scales, int minDistance, float absThresh, int imageWidth, int imageHeight, int channels,
            int channel = -1)
        {
            // These are per-channel pixel counts times the number of scales. For example, a 100 by
            // 80 image with 3 channels has image.Length 24000, giving 8000 pixels. With 4 scales
            // that is 32000 values, or 128000 bytes for both float and int buffers.
            var valueByteSize = image.Length/channels * scales.Length;
            var valueSize = image.Length/channels * scales.Length *sizeof(float);
            var annotationSize = image.Length/channels * scales.Length *sizeof(int);
            StreamWriter kernelWriter = null;
            ErrorCode err;

            /*
             * Set memory location for multi-threading, the buffer
             * location needs to be created as "global"
             */
            var imgPtr = Marshal.AllocHGlobal(image.Length);
            // The image is copied as raw bytes, one byte per value, so the device buffer below is
            // image.Length bytes long with no sizeof factor.
            Marshal.Copy(image, 0, imgPtr, image.Length);
            var imPointerInBuffer =
                Cl.CreateBuffer(_context, MemFlags.ReadOnly, image.Length, out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);

            // The output holds one float per pixel per scale, not per channel, so its size does
            // not depend on the channel count.
            var imPointerOutBuffer = Cl.CreateBuffer(_context, MemFlags.WriteOnly,
                valueSize, out err);
            CheckErr(err, "Create output buffer size " + image.Length, kernelWriter);

            var filterPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                filter1dGauss.Length * sizeof(float), out err);
            CheckErr(err, "Create filter buffer size " + filter1dGauss.Length + " bytes", kernelWriter);
            var filterPointerInBuffer2 = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                filter1dLaplace.Length * sizeof(float), out err);
            CheckErr(err, "Create filter buffer size " + filter1dLaplace.Length + " bytes", kernelWriter);
            
            // The scale, kernel-size and start-index buffers each hold one entry per scale. scales
            // and kernelLengths are expected to have the same length.
            var scalePointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                scales.Length * sizeof(float), out err);
            CheckErr(err, "Create filter buffer size " + scales.Length + " bytes", kernelWriter);
            
            var filterSizePointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                kernelLengths.Length * sizeof(int), out err);
            CheckErr(err, "Create filter buffer size " + scales.Length + " bytes", kernelWriter);
            
            var filterStartIdcPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                kernelLengths.Length * sizeof(int), out err);
            CheckErr(err, "Create filter buffer size " + scales.Length + " bytes", kernelWriter);
            
            // These two read-write buffers match the output size. They are never written from or
            // read back to the host, so they keep whatever the kernel stores in them from one pass
            // to the next.
            var localValue1 = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                valueSize, out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);
            var localValue2 = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                valueSize, out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);
            
            // These three buffers are each one float plane of width * height values, with no scale
            // or channel dimension.
            var localMemPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                image.Length /channels * sizeof(float), out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);
            
            var localMemPointerInBuffer2 = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                image.Length / channels * sizeof(float), out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);
            
            var localMemPointerInBuffer3 = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                image.Length / channels * sizeof(float), out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);
            

            // Each kernel length is turned into its center index. A length of 7 gives 3 and a
            // length of 9 gives 4. For an even length of 8, integer division gives 3.
            var centers = kernelLengths.Select(x => (x - 1) / 2).ToArray();
            
            // startIdcs[i] is the sum of all lengths before i. For example, lengths [7, 11, 15]
            // give [0, 7, 18], which are the first-tap offsets when the kernels are stored back to
            // back. An empty kernelLengths array throws IndexOutOfRangeException at startIdcs[0].
            var startIdcs = new int[kernelLengths.Length];
            startIdcs[0] = 0;
            for (int i = 1; i < kernelLengths.Length; i++)
                for (int j = 0; j < i; j++)
                    startIdcs[i] += kernelLengths[j];


            // Host staging blocks for every buffer that is read back, each sized to match its
            // device buffer.
            var outPtr = Marshal.AllocHGlobal(valueSize);
            var outPtrLocalMem = Marshal.AllocHGlobal(image.Length / channels * sizeof(float));
            var outPtrIdcs = Marshal.AllocHGlobal(annotationSize);
            var outPtrListSize = Marshal.AllocHGlobal(annotationSize);
            var listIdxPtr = Marshal.AllocHGlobal(annotationSize);
            var outPtrLocalMem2 = Marshal.AllocHGlobal(image.Length / channels * sizeof(float));
            var outPtrLocalMem3 = Marshal.AllocHGlobal(image.Length / channels * sizeof(float));
            var filterPtr = Marshal.AllocHGlobal(filter1dGauss.Length * sizeof(float));
            

            Marshal.Copy(filter1dGauss, 0, filterPtr, filter1dGauss.Length);

            var filterPtr2 = Marshal.AllocHGlobal(filter1dLaplace.Length * sizeof(float));
            Marshal.Copy(filter1dLaplace, 0, filterPtr2, filter1dLaplace.Length);

            var scalePtr = Marshal.AllocHGlobal(scales.Length * sizeof(float));
            Marshal.Copy(scales, 0, scalePtr, scales.Length);

            var kernelLengthsPtr = Marshal.AllocHGlobal(kernelLengths.Length * sizeof(int));
            // The block named for kernel lengths is filled with the centers computed above, so the
            // kernel receives half sizes rather than full lengths.
            Marshal.Copy(centers, 0, kernelLengthsPtr, centers.Length);

            var startIdcsPtr = Marshal.AllocHGlobal(kernelLengths.Length * sizeof(int));
            Marshal.Copy(startIdcs, 0, startIdcsPtr, startIdcs.Length);
            
            // arg is increased after each binding, so the position of each statement decides its
            // kernel argument index. Arguments 0 to 10 are the image, output, two filters, width,
            // height, scales, centers, start indices and the two scratch buffers.
            uint arg = 0;
            // passIdx is sent as 1 here and then becomes 2. Each later pass sets the stored index
            // again with the next value.
            var passIdx = 1;
            err = Cl.SetKernelArg(kernel, arg++, imPointerInBuffer);
            CheckErr(err, "Set kernel image data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, imPointerOutBuffer);
            CheckErr(err, "Set kernel output data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterPointerInBuffer);
            CheckErr(err, "Set kernel filter buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterPointerInBuffer2);
            CheckErr(err, "Set kernel filter buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), imageWidth);
            CheckErr(err, "Set kernel imagewidth buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), imageHeight);
            CheckErr(err, "Set kernel imageheight buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, scalePointerInBuffer);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterSizePointerInBuffer);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterStartIdcPointerInBuffer);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, localValue1);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, localValue2);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            // Records slot 11 so that the pass number can be reset later without binding all the
            // other arguments again.
            var passIdxArgument = arg;
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), passIdx++);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            // Slots 12 and 13 take minDistance as an int and absThresh as a 4-byte float.
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), minDistance);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(float)), absThresh);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);

            // The three int output buffers are created at this point, between the argument
            // bindings, and take slots 14, 15 and 16.
            var peakPosMemInBuffer = Cl.CreateBuffer(_context, MemFlags.WriteOnly,
                annotationSize, out err);
            CheckErr(err, "Create output buffer size " + image.Length, kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, peakPosMemInBuffer);
            CheckErr(err, "Set kernel output data buffer", kernelWriter);

            var listSizeinPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.WriteOnly,
                annotationSize, out err);
            CheckErr(err, "Create output buffer size " + image.Length, kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, listSizeinPointerInBuffer);
            CheckErr(err, "Set kernel output data buffer", kernelWriter);
            var listIdxPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.WriteOnly,
                annotationSize, out err);
            CheckErr(err, "Set kernel output data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, listIdxPointerInBuffer);
            CheckErr(err, "Create output buffer size " + image.Length, kernelWriter);
            // Slots 17, 18 and 19 are the three single-plane float buffers.
            err = Cl.SetKernelArg(kernel, arg++, localMemPointerInBuffer);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, localMemPointerInBuffer2);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, localMemPointerInBuffer3);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            
            // channels goes to slot 20. The last call uses arg without increasing it, so channel
            // lands in slot 21, which is the final argument.
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)),channels );
            CheckErr(err, "Set kernel scale buffer", kernelWriter);

            err = Cl.SetKernelArg(kernel, arg, (IntPtr)(sizeof(int)), channel);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);

            Event clevent;
            // Only image.Length bytes are written, matching the byte-sized image buffer.
            err = Cl.EnqueueWriteBuffer(_cmdQueue, imPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(image.Length), imgPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer image size " + (image.Length)+ " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(filter1dGauss.Length * sizeof(float)), filterPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (filter1dGauss.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterPointerInBuffer2, Bool.True, (IntPtr)0, (IntPtr)(filter1dLaplace.Length * sizeof(float)), filterPtr2, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (filter1dLaplace.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueWriteBuffer(_cmdQueue, scalePointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(scales.Length * sizeof(float)), scalePtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (scales.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            // This write sends the centers, not the raw lengths, into the filter-size buffer.
            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterSizePointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(kernelLengths.Length * sizeof(int)), kernelLengthsPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (kernelLengths.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterStartIdcPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(kernelLengths.Length * sizeof(int)), startIdcsPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (kernelLengths.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            // These host arrays match the device buffers. Per-scale arrays have valueByteSize
            // elements and plane arrays have pixel-count elements.
            var output = new float[valueByteSize];
            var outputLocalMem = new float[image.Length / channels];
            var outputListPeaks = new int[valueByteSize];
            var outputListSize = new int[valueByteSize];
            var outputListIdx = new int[valueByteSize];
            var outputLocalMem2 = new float[image.Length / channels];
            var localMem3 = new float[image.Length / channels];
            // The launch has three dimensions, width by height by number of scales, so there is
            // one work item per pixel per scale.
            var work = new IntPtr[] { (IntPtr)imageWidth, (IntPtr)imageHeight, (IntPtr)scales.Length };
            
            // Pass 1. Finish after each run forces the passes to execute strictly in order,
            // because each pass reads what the previous one wrote to the shared buffers.
            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            // Pass 2. passIdx is 2 here and becomes 3 after the call.
            err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), passIdx++);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            
            // Pass 3. passIdx is 3 here and becomes 4 after the call.
            err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), passIdx++);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            
            // Write back Filtered maxima
            err = Cl.EnqueueReadBuffer(_cmdQueue, imPointerOutBuffer, Bool.True, (IntPtr)0, (IntPtr)(valueSize), outPtr, 0, null, out clevent);
            // These values are read after pass 3 and before pass 4, so output and outputLocalMem
            // show the state at the end of pass 3.
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            
            err = Cl.EnqueueReadBuffer(_cmdQueue, localMemPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(image.Length/channels * sizeof(float)), outPtrLocalMem, 0, null, out clevent);
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            // Both results are copied into managed arrays now, while the host blocks still hold
            // the pass 3 data.
            Marshal.Copy(outPtrLocalMem, outputLocalMem, 0, outputLocalMem.Length);
            
            Marshal.Copy(outPtr, output, 0, output.Length);

            // passIdx is already 4 and is not increased here, so the fourth run is pass 4.
            err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), passIdx);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            
            // Write values in Peaks
            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            // The read uses valueSize for an int buffer of annotationSize bytes. The two sizes are
            // equal because float and int are both 4 bytes.
            err = Cl.EnqueueReadBuffer(_cmdQueue, peakPosMemInBuffer, Bool.True, (IntPtr)0, (IntPtr)valueSize, outPtrIdcs, 0, null, out clevent);
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueReadBuffer(_cmdQueue, listSizeinPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)valueSize, outPtrListSize, 0, null, out clevent);
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueReadBuffer(_cmdQueue, listIdxPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)valueSize, listIdxPtr, 0, null, out clevent);
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueReadBuffer(_cmdQueue, localMemPointerInBuffer2, Bool.True, (IntPtr)0, (IntPtr)(image.Length / channels * sizeof(float)), outPtrLocalMem2, 0, null, out clevent);
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            // Each int array receives valueByteSize entries, one per pixel per scale, in the order
            // the device buffer stores them.
            Marshal.Copy(outPtrIdcs, outputListPeaks, 0, outputListPeaks.Length);
            Marshal.Copy(outPtrListSize, outputListSize, 0, outputListSize.Length);
            Marshal.Copy(listIdxPtr, outputListIdx, 0, outputListIdx.Length);
            Marshal.Copy(outPtrLocalMem2, outputLocalMem2, 0, outputLocalMem2.Length);
            // Every host block allocated above is freed here, including those whose contents are
            // not returned. This happens only after all blocking reads have finished.
            Marshal.FreeHGlobal(imgPtr);
            Marshal.FreeHGlobal(filterPtr);
            Marshal.FreeHGlobal(filterPtr2);
            Marshal.FreeHGlobal(outPtr);
            Marshal.FreeHGlobal(outPtrLocalMem);
            Marshal.FreeHGlobal(outPtrIdcs);
            Marshal.FreeHGlobal(outPtrListSize);
            Marshal.FreeHGlobal(listIdxPtr);
            Marshal.FreeHGlobal(outPtrLocalMem2);
            Marshal.FreeHGlobal(outPtrLocalMem3);
            Marshal.FreeHGlobal(scalePtr);
            Marshal.FreeHGlobal(kernelLengthsPtr);
            Marshal.FreeHGlobal(startIdcsPtr);
            
            // All fifteen device buffers created in this method are released before it returns, so
            // nothing stays allocated on the device between calls.
            err = Cl.ReleaseMemObject(filterPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(filterPointerInBuffer2);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(imPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(imPointerOutBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(peakPosMemInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(listSizeinPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(listIdxPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localMemPointerInBuffer2);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localMemPointerInBuffer3);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localValue1);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localValue2);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localMemPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(scalePointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(filterSizePointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(filterStartIdcPointerInBuffer);
            CheckErr(err, "Release");
            // The tuple is returned in this order: the plane read after pass 3, the per-scale
            // floats read after pass 3, then the three per-scale int arrays from pass 4, then the
            // plane array localMem3.
            return (outputLocalMem, output, outputListPeaks, outputListSize, outputListIdx, localMem3);
        }

        
        
        /// <summary>
        /// Runs filtering passes 1 to 3, then repeats passes 4 and 5 until the annotation buffer
        /// reads the same twice in a row. It returns the single-plane buffer, the per-scale float
        /// output, the final annotations and the number of loop rounds. Arguments 0 to 13 are bound
        /// in the same order as in BlobDetector, followed by the annotation buffer, one plane
        /// buffer, channels, channel and the invert flag.
        /// </summary>
        public (float[], float[], int[], int) CoarseSegmentation(byte[] image, float[] filter1dGauss, float[] filter1dLaplace,
            int[] kernelLengths, float[] scales, int allowedPixelDistance, float threshold, int imageWidth, int imageHeight, int channels,
            int channel = -1, bool invertLaplace = false)
        {
            // These sizes follow the same per-channel, per-scale rule as BlobDetector. For
            // example, 8000 pixels with 2 scales gives 16000 values, or 64000 bytes.
            var valueByteSize = image.Length/channels * scales.Length;
            var valueSize = image.Length/channels * scales.Length *sizeof(float);
            var annotationSize = image.Length/channels * scales.Length *sizeof(int);
            StreamWriter kernelWriter = null;
            ErrorCode err;

            /*
             * Set memory location for multi-threading, the buffer
             * location needs to be created as "global"
             */
            var imgPtr = Marshal.AllocHGlobal(image.Length * sizeof(float));
            Marshal.Copy(image, 0, imgPtr, image.Length);
            var imPointerInBuffer =
                Cl.CreateBuffer(_context, MemFlags.ReadOnly, image.Length * sizeof(float), out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);

            var imPointerOutBuffer = Cl.CreateBuffer(_context, MemFlags.WriteOnly,
                valueSize, out err);
            CheckErr(err, "Create output buffer size " + image.Length, kernelWriter);

            var filterPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                filter1dGauss.Length * sizeof(float), out err);
            CheckErr(err, "Create filter buffer size " + filter1dGauss.Length + " bytes", kernelWriter);
            var filterPointerInBuffer2 = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                filter1dLaplace.Length * sizeof(float), out err);
            CheckErr(err, "Create filter buffer size " + filter1dLaplace.Length + " bytes", kernelWriter);
            
            var scalePointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                scales.Length * sizeof(float), out err);
            CheckErr(err, "Create filter buffer size " + scales.Length + " bytes", kernelWriter);

            var filterSizePointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                kernelLengths.Length * sizeof(int), out err);
            CheckErr(err, "Create filter buffer size " + scales.Length + " bytes", kernelWriter);

            var filterStartIdcPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadOnly,
                kernelLengths.Length * sizeof(int), out err);
            CheckErr(err, "Create filter buffer size " + scales.Length + " bytes", kernelWriter);
            
            var localValue1 = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                valueSize, out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);
            var localValue2 = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                valueSize, out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);
            
            // This is a single plane of floats, one per pixel, which the kernel uses as a work
            // area and which is read back at the end.
            var localMemPointerInBuffer = Cl.CreateBuffer(_context, MemFlags.ReadWrite,
                image.Length /channels * sizeof(float), out err);
            CheckErr(err, "Create image buffer size " + image.Length + " bytes", kernelWriter);

            // Same center rule as above: (length - 1) / 2, so a length of 5 gives 2.
            var centers = kernelLengths.Select(x => (x - 1) / 2).ToArray();
            
            // Same prefix sums as above. Lengths [5, 9] give offsets [0, 5]. kernelLengths must
            // not be empty.
            var startIdcs = new int[kernelLengths.Length];
            startIdcs[0] = 0;
            for (int i = 1; i < kernelLengths.Length; i++)
                for (int j = 0; j < i; j++)
                    startIdcs[i] += kernelLengths[j];

            var outPtr = Marshal.AllocHGlobal(valueSize);
            var outPtrLocalMem = Marshal.AllocHGlobal(image.Length / channels * sizeof(float));
            var outPtrIdcs = Marshal.AllocHGlobal(annotationSize);
            var filterPtr = Marshal.AllocHGlobal(filter1dGauss.Length * sizeof(float));

            Marshal.Copy(filter1dGauss, 0, filterPtr, filter1dGauss.Length);

            var filterPtr2 = Marshal.AllocHGlobal(filter1dLaplace.Length * sizeof(float));
            Marshal.Copy(filter1dLaplace, 0, filterPtr2, filter1dLaplace.Length);

            var scalePtr = Marshal.AllocHGlobal(scales.Length * sizeof(float));
            Marshal.Copy(scales, 0, scalePtr, scales.Length);

            var kernelLengthsPtr = Marshal.AllocHGlobal(kernelLengths.Length * sizeof(int));
            Marshal.Copy(centers, 0, kernelLengthsPtr, centers.Length);

            var startIdcsPtr = Marshal.AllocHGlobal(kernelLengths.Length * sizeof(int));
            Marshal.Copy(startIdcs, 0, startIdcsPtr, startIdcs.Length);
            
            // The argument order up to slot 13 is identical to BlobDetector, so the kernel is
            // expected to share that leading parameter layout.
            uint arg = 0;
            var passIdx = 1;
            err = Cl.SetKernelArg(kernel, arg++, imPointerInBuffer);
            CheckErr(err, "Set kernel image data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, imPointerOutBuffer);
            CheckErr(err, "Set kernel output data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterPointerInBuffer);
            CheckErr(err, "Set kernel filter buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterPointerInBuffer2);
            CheckErr(err, "Set kernel filter buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), imageWidth);
            CheckErr(err, "Set kernel imagewidth buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), imageHeight);
            CheckErr(err, "Set kernel imageheight buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, scalePointerInBuffer);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterSizePointerInBuffer);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, filterStartIdcPointerInBuffer);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, localValue1);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, localValue2);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            // Slot 11 holds the pass number. The passes below set it with the literals 1 to 5
            // rather than with passIdx.
            var passIdxArgument = arg;
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), passIdx++);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), allowedPixelDistance);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(float)), threshold);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);

            var annotationMemInBuffer = Cl.CreateBuffer(_context, MemFlags.WriteOnly,
                annotationSize, out err);
            CheckErr(err, "Create output buffer size " + image.Length, kernelWriter);
            // The annotation buffer is slot 14 and the plane buffer is slot 15.
            err = Cl.SetKernelArg(kernel, arg++, annotationMemInBuffer);
            CheckErr(err, "Set kernel output data buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, localMemPointerInBuffer);
            CheckErr(err, "Set kernel argument local buffer", kernelWriter);
            // channels is slot 16 and channel is slot 17. The invert flag takes the final slot,
            // 18, as an int of 1 or 0, because the kernel receives no bool.
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)),channels );
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg++, (IntPtr)(sizeof(int)), channel);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.SetKernelArg(kernel, arg, (IntPtr)(sizeof(int)), invertLaplace ? 1 : 0);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);

            
            Event clevent;
            err = Cl.EnqueueWriteBuffer(_cmdQueue, imPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(image.Length * sizeof(float)), imgPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer image size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(filter1dGauss.Length * sizeof(float)), filterPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (filter1dGauss.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterPointerInBuffer2, Bool.True, (IntPtr)0, (IntPtr)(filter1dLaplace.Length * sizeof(float)), filterPtr2, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (filter1dLaplace.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueWriteBuffer(_cmdQueue, scalePointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(scales.Length * sizeof(float)), scalePtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (scales.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterSizePointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(kernelLengths.Length * sizeof(int)), kernelLengthsPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (kernelLengths.Length * sizeof(int)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.EnqueueWriteBuffer(_cmdQueue, filterStartIdcPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(kernelLengths.Length * sizeof(int)), startIdcsPtr, 0, null, out clevent);
            CheckErr(err, "Write buffer filter size " + (kernelLengths.Length * sizeof(int)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");

            // currentAnnotations receives each fresh read. outputListPeaks keeps the read from the
            // previous loop round, so the two can be compared.
            var output = new float[valueByteSize];
            var outputLocalMem = new float[image.Length / channels];
            var outputListPeaks = new int[valueByteSize];
            var currentAnnotations = new int[valueByteSize];
            // One work item per pixel per scale, as in BlobDetector.
            var work = new IntPtr[] {(IntPtr)imageWidth, (IntPtr)imageHeight, (IntPtr)scales.Length };
            
            // Pass 1 is set explicitly because slot 11 was bound to 1 earlier through passIdx.
            err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), 1);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            // Filter

            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            // Pass 2 runs only after Finish has confirmed that pass 1 is done.
            err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), 2);
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            // Filter by Length
            err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), 3);
            // Pass 3 is the last pass that runs only once. Everything after this point repeats
            // inside the loop.
            CheckErr(err, "Set kernel scale buffer", kernelWriter);
            err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            err = Cl.Finish(_cmdQueue);
            CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
            // Coarse Segmentation
            var change = false;
            // iterations counts loop rounds. change becomes true only when two successive
            // annotation reads are equal.
            var iterations = 0;
            // The loop runs at least twice. In round 0, change stays false and iterations becomes
            // 1. From round 1 on, change compares the previous and current reads, and the loop
            // stops once they match. There is no upper limit on the number of rounds.
            while(!change || iterations<1)
            {
                // Each round runs pass 4 and then pass 5, waiting with Finish after each, so pass
                // 5 sees everything pass 4 wrote.
                err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), 4);
                CheckErr(err, "Set kernel scale buffer", kernelWriter);
                err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
                CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
                err = Cl.ReleaseEvent(clevent);
                CheckErr(err, "Release event");
                err = Cl.Finish(_cmdQueue);
                CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
                err = Cl.SetKernelArg(kernel, passIdxArgument, (IntPtr)(sizeof(int)), 5);
                CheckErr(err, "Set kernel scale buffer", kernelWriter);
                err = Cl.EnqueueNDRangeKernel(_cmdQueue, kernel, 3, null, work, null, 0, null, out clevent);
                CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
                err = Cl.ReleaseEvent(clevent);
                CheckErr(err, "Release event");
                err = Cl.Finish(_cmdQueue);
                CheckErr(err, "Run " + image.Length + " kernels ", kernelWriter);
                // The whole annotation buffer, annotationSize bytes, is read back after every
                // round so that it can be compared on the host.
                err = Cl.EnqueueReadBuffer(_cmdQueue, annotationMemInBuffer, Bool.True, (IntPtr)0, (IntPtr)(annotationSize), outPtrIdcs, 0, null, out clevent);
                CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
                err = Cl.ReleaseEvent(clevent);
                CheckErr(err, "Release event");
                
                Marshal.Copy(outPtrIdcs, currentAnnotations, 0, currentAnnotations.Length);
                // In round 0 there is no earlier read yet, so the comparison is skipped.
                if (iterations > 0)
                {
                    // SequenceEqual checks every element in order, so even one changed annotation
                    // keeps the loop going.
                    change = outputListPeaks.SequenceEqual(currentAnnotations);
                }

                // The current read is copied into outputListPeaks. After the loop exits, it
                // therefore holds the last read, which equals the one before it.
                Array.Copy(currentAnnotations, outputListPeaks, currentAnnotations.Length);
                iterations++;
            }
            
            // Write back Filtered maxima
            err = Cl.EnqueueReadBuffer(_cmdQueue, imPointerOutBuffer, Bool.True, (IntPtr)0, (IntPtr)(valueSize), outPtr, 0, null, out clevent);
            // Output and the plane buffer are read only once, after the loop, so they reflect the
            // final pass 5.
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            
            err = Cl.EnqueueReadBuffer(_cmdQueue, localMemPointerInBuffer, Bool.True, (IntPtr)0, (IntPtr)(image.Length/channels * sizeof(float)), outPtrLocalMem, 0, null, out clevent);
            CheckErr(err, "Write output buffer size " + (image.Length * sizeof(float)) + " bytes", kernelWriter);
            err = Cl.ReleaseEvent(clevent);
            CheckErr(err, "Release event");
            // The plane is copied into managed memory before outPtrLocalMem is freed below.
            Marshal.Copy(outPtrLocalMem, outputLocalMem, 0, outputLocalMem.Length);
            
            Marshal.Copy(outPtr, output, 0, output.Length);
            
            
            // Every host block allocated in this method is freed here, after all blocking reads
            // have completed.
            Marshal.FreeHGlobal(imgPtr);
            Marshal.FreeHGlobal(filterPtr);
            Marshal.FreeHGlobal(filterPtr2);
            Marshal.FreeHGlobal(outPtr);
            Marshal.FreeHGlobal(outPtrLocalMem);
            Marshal.FreeHGlobal(outPtrIdcs);
            Marshal.FreeHGlobal(scalePtr);
            Marshal.FreeHGlobal(kernelLengthsPtr);
            Marshal.FreeHGlobal(startIdcsPtr);
            
            // All eleven device buffers created in this method are released, leaving only the
            // inherited context, queue and kernel.
            err = Cl.ReleaseMemObject(filterPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(filterPointerInBuffer2);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(imPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(imPointerOutBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(annotationMemInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localValue1);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localValue2);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(localMemPointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(scalePointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(filterSizePointerInBuffer);
            CheckErr(err, "Release");
            err = Cl.ReleaseMemObject(filterStartIdcPointerInBuffer);
            CheckErr(err, "Release");
            // The final element is the number of rounds the loop ran, which is always at least 2.
            return (outputLocalMem, output, outputListPeaks, iterations);
        }

        #endregion
    }
}
