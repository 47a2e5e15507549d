// Blob detection in scale space, run by EOpenCLImageProcessingEngine.BlobDetector as passes of one
// kernel over (x, y, scale) work items. The per-scale 1D filters (Gaussian and its second
// derivative) sit end to end in gauss/laplace; center[s] is the half length and start[s] the
// offset of scale s. Boundaries are reflected, as in ImageProcessing.Utils.Convolution.
//  pass 1: grey value filtered down the columns: value1 = Gaussian, value2 = second derivative
//  pass 2: output = scale * (value1 filtered along the rows by the second derivative + value2 by
//          the Gaussian), the scale-normalised Laplacian of Gaussian
//  pass 3: localMem = each pixel's lowest response over the scales, localMem2 = that scale index
//  pass 4: peakPos = 1 where a pixel's lowest response is below absThresh and the lowest within
//          minDistance pixels (first pixel wins a tie), at its scale; listIdx = the peak's pixel
//          index (else -1), listSize = pixels of the window below absThresh
// A bright blob gives a negative response.
int reflectIndex(int u, int n)
{
    while (u < 0 || u >= n)
    {
        if (u < 0) u = -u - 1;
        if (u >= n) u = n + (n - u) - 1;
    }
    return u;
}

float grey(__global const uchar* image, int pixel, int channels, int channel)
{
    int p = pixel * channels;
    if (channel >= 0)
        return (float)image[p + channel];
    if (channels == 1)
        return (float)image[p];
    return 0.2125f * image[p] + 0.7154f * image[p + 1] + 0.0721f * image[p + 2];
}

__kernel void BlobDetector(__global const uchar* image, __global float* output,
    __global const float* gauss, __global const float* laplace, int width, int height,
    __global const float* scales, __global const int* center, __global const int* start,
    __global float* value1, __global float* value2, int pass, int minDistance, float absThresh,
    __global int* peakPos, __global int* listSize, __global int* listIdx,
    __global float* localMem, __global float* localMem2, __global float* localMem3,
    int channels, int channel)
{
    int x = get_global_id(0);
    int y = get_global_id(1);
    int s = get_global_id(2);
    int nScales = get_global_size(2);
    int plane = width * height;
    int i = y * width + x;
    int r = center[s];
    __global const float* g = gauss + start[s];
    __global const float* l = laplace + start[s];

    if (pass == 1)
    {
        float a = 0.0f, b = 0.0f;
        for (int k = -r; k <= r; k++)
        {
            float v = grey(image, reflectIndex(y + k, height) * width + x, channels, channel);
            a += v * g[r - k];
            b += v * l[r - k];
        }
        value1[s * plane + i] = a;
        value2[s * plane + i] = b;
    }
    else if (pass == 2)
    {
        float a = 0.0f, b = 0.0f;
        for (int k = -r; k <= r; k++)
        {
            int j = s * plane + y * width + reflectIndex(x + k, width);
            a += value1[j] * l[r - k];
            b += value2[j] * g[r - k];
        }
        output[s * plane + i] = (a + b) * scales[s];
    }
    else if (pass == 3)
    {
        if (s != 0)
            return;
        float best = output[i];
        int bestScale = 0;
        for (int t = 1; t < nScales; t++)
        {
            if (output[t * plane + i] < best)
            {
                best = output[t * plane + i];
                bestScale = t;
            }
        }
        localMem[i] = best;
        localMem2[i] = (float)bestScale;
    }
    else if (pass == 4)
    {
        float best = localMem[i];
        int isPeak = (int)localMem2[i] == s && best < absThresh;
        int below = 0;
        for (int row = max(0, y - minDistance); row <= min(height - 1, y + minDistance); row++)
        {
            for (int col = max(0, x - minDistance); col <= min(width - 1, x + minDistance); col++)
            {
                int j = row * width + col;
                if (localMem[j] < best || (localMem[j] == best && j < i))
                    isPeak = 0;
                if (localMem[j] < absThresh)
                    below++;
            }
        }
        peakPos[s * plane + i] = isPeak;
        listIdx[s * plane + i] = isPeak ? i : -1;
        listSize[s * plane + i] = below;
    }
}
