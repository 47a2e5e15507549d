// Square-filter convolution of an interleaved float image, one work item per pixel (x, y).
// halfSize is the filter's half width (filter side 2*halfSize+1); mode follows
// EOpenCLImageProcessingEngine.ConvolutionMode: 1 Reflect, 2 Nearest, 3 Constant (0 outside), 4 Valid
// (pixels whose window leaves the image are 0).
int edgeIndex(int i, int n, int mode)
{
    if (mode == 2)
        return clamp(i, 0, n - 1);
    while (i < 0 || i >= n)
    {
        if (i < 0) i = -i - 1;
        if (i >= n) i = 2 * n - i - 1;
    }
    return i;
}

__kernel void Convolute(__global const float* image, __global float* output, __global const float* filter,
    int width, int height, int halfSize, int channels, int mode)
{
    int x = get_global_id(0);
    int y = get_global_id(1);
    int side = 2 * halfSize + 1;
    bool border = x < halfSize || y < halfSize || x >= width - halfSize || y >= height - halfSize;
    for (int c = 0; c < channels; c++)
    {
        float sum = 0.0f;
        if (!(mode == 4 && border))
        {
            for (int fy = -halfSize; fy <= halfSize; fy++)
            {
                for (int fx = -halfSize; fx <= halfSize; fx++)
                {
                    int u = x + fx;
                    int v = y + fy;
                    float value;
                    if (mode == 3 && (u < 0 || v < 0 || u >= width || v >= height))
                        value = 0.0f;
                    else
                        value = image[(edgeIndex(v, height, mode) * width + edgeIndex(u, width, mode)) * channels + c];
                    // The filter is flipped, so this is a convolution, not a correlation.
                    sum += value * filter[(halfSize - fy) * side + (halfSize - fx)];
                }
            }
        }
        output[(y * width + x) * channels + c] = sum;
    }
}
