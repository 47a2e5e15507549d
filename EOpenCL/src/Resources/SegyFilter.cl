// SEG-Y parabula (diffraction) filter (EOpenCLEC3DEngine.Segy2). The image holds height samples
// per trace, trace after trace. For each cell the amplitudes along the diffraction curve of an
// object of radius objectSize at that depth are stacked over the traces within halfWindow on
// either side: at a horizontal offset h the echo comes at depth sqrt((z + R)^2 + h^2) - R, and
// searchHeight samples from there on are summed. The cell gets the mean of the stacked values.
__kernel void SegyFilter(__global const float* img, const int width, const int height, const int halfWindow, const int searchHeight,
	const float sampleDepth, const float traceSeparation, const float objectSize, __global float* result)
{
	int x = get_global_id(0);
	int y = get_global_id(1);
	float z = y * sampleDepth;
	float sum = 0.0f;
	int n = 0;
	for (int dx = -halfWindow; dx <= halfWindow; dx++)
	{
		int xx = x + dx;
		if (xx < 0 || xx >= width)
			continue;
		float h = dx * traceSeparation;
		float zz = sqrt((z + objectSize) * (z + objectSize) + h * h) - objectSize;
		int yy = (int)round(zz / sampleDepth);
		for (int k = 0; k < max(1, searchHeight) && yy + k < height; k++)
		{
			sum += img[xx * height + yy + k];
			n++;
		}
	}
	result[x * height + y] = n > 0 ? sum / n : 0.0f;
}
