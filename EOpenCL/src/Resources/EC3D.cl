// EC-3D noise cleaning and density clustering kernels (EOpenCLEC3DEngine).
//
// Points come as float triples in centimetres, relative to the centre of their node (cell).
// nodeInfo holds six ints per node: float offset of its first point, float count, node size,
// and the node's offset from the batch centre (batch centre minus node centre, centimetres).
// A point's position in the batch frame is therefore its triple minus that offset. The first
// nodes of a batch are its own; the rest are neighbouring nodes that only give context.
// The noise kernels write one score per own point. A radius parameter is in metres; distances
// in scores are in metres. With isSurface set, neighbours are searched by horizontal distance.
// A point flagged in rejected (by index over the whole batch, when useRejected is set) is not
// used as a neighbour.

#define NODE_FIELDS 6
#define MAX_K 64
#define MEDIAN_STEPS 24
#define NO_NEIGHBOUR 10000.0f

float3 batchPoint(__global const int* nodeInfo, __global const float* pts, int node, int floatIndex)
{
	return (float3)(pts[floatIndex] - nodeInfo[node * NODE_FIELDS + 3],
	                pts[floatIndex + 1] - nodeInfo[node * NODE_FIELDS + 4],
	                pts[floatIndex + 2] - nodeInfo[node * NODE_FIELDS + 5]);
}

int nodeOf(__global const int* nodeInfo, int nodeCount, int floatIndex)
{
	for (int n = 0; n < nodeCount; n++)
	{
		int start = nodeInfo[n * NODE_FIELDS];
		if (floatIndex >= start && floatIndex < start + nodeInfo[n * NODE_FIELDS + 1])
			return n;
	}
	return 0;
}

float dist(float3 a, float3 b, int isSurface)
{
	float3 d = a - b;
	if (isSurface)
		d.z = 0.0f;
	return length(d);
}

bool usable(__global const uchar* rejected, int useRejected, int rejectedLength, int pointIndex)
{
	return !(useRejected && pointIndex < rejectedLength && rejected[pointIndex]);
}

// True when no point of node m can lie within r of p (node half diagonal plus r).
bool nodeOutOfReach(__global const int* nodeInfo, int m, float3 p, float r)
{
	float3 c = (float3)(-nodeInfo[m * NODE_FIELDS + 3], -nodeInfo[m * NODE_FIELDS + 4], -nodeInfo[m * NODE_FIELDS + 5]);
	return length(p - c) > r + nodeInfo[m * NODE_FIELDS + 2] * 0.8660254f;
}

#define FOR_NEIGHBOURS(r) \
	for (int m = 0; m < nodeCount; m++) \
	{ \
		if ((r) >= 0.0f && nodeOutOfReach(nodeInfo, m, p, (r))) continue; \
		int start = nodeInfo[m * NODE_FIELDS]; \
		int end = start + nodeInfo[m * NODE_FIELDS + 1]; \
		for (int k = start; k + 2 < end; k += 3) \
		{ \
			if (k == self || !usable(rejected, useRejected, rejectedLength, k / 3)) continue; \
			float3 q = batchPoint(nodeInfo, pts, m, k);

#define END_NEIGHBOURS } }

#define NOISE_ARGS __global const int* nodeInfo, __global const float* pts, const int nodeCount, const float param, \
	const int isSurface, const int useRejected, __global const uchar* rejected, const int rejectedLength, __global float* result

#define POINT_SETUP \
	int i = get_global_id(0); \
	int self = i * 3; \
	int node = nodeOf(nodeInfo, nodeCount, self); \
	float3 p = batchPoint(nodeInfo, pts, node, self);

// Distance to the nearest other point.
__kernel void ClosestNeighbourDistance(NOISE_ARGS)
{
	POINT_SETUP
	float best = NO_NEIGHBOUR * 100.0f;
	FOR_NEIGHBOURS(-1.0f)
		best = min(best, dist(p, q, isSurface));
	END_NEIGHBOURS
	result[i] = best / 100.0f;
}

// Number of other points within the radius.
__kernel void PointCloudNoiseCleanSimple(NOISE_ARGS)
{
	POINT_SETUP
	float r = param * 100.0f;
	int count = 0;
	FOR_NEIGHBOURS(r)
		if (dist(p, q, isSurface) <= r) count++;
	END_NEIGHBOURS
	result[i] = count;
}

// Height above the mean height of the other points within the radius (0 without any).
__kernel void DistanceToAverageValue(NOISE_ARGS)
{
	POINT_SETUP
	float r = param * 100.0f;
	float sum = 0.0f;
	int count = 0;
	FOR_NEIGHBOURS(r)
		if (dist(p, q, isSurface) <= r) { sum += q.z; count++; }
	END_NEIGHBOURS
	result[i] = count > 0 ? (p.z - sum / count) / 100.0f : 0.0f;
}

// Median height of the points within r of p (3D, or horizontal with cylinder set), found by
// bisection over their height range; p itself is left out. Returns p.z without any.
float medianHeight(__global const int* nodeInfo, __global const float* pts, int nodeCount, int self, float3 p, float r,
	int cylinder, int useRejected, __global const uchar* rejected, int rejectedLength)
{
	float lo = FLT_MAX, hi = -FLT_MAX;
	int n = 0;
	FOR_NEIGHBOURS(cylinder ? -1.0f : r)
		if (dist(p, q, cylinder) <= r) { lo = min(lo, q.z); hi = max(hi, q.z); n++; }
	END_NEIGHBOURS
	if (n == 0)
		return p.z;
	for (int s = 0; s < MEDIAN_STEPS; s++)
	{
		float mid = 0.5f * (lo + hi);
		int below = 0;
		FOR_NEIGHBOURS(cylinder ? -1.0f : r)
			if (dist(p, q, cylinder) <= r && q.z <= mid) below++;
		END_NEIGHBOURS
		if (2 * below >= n) hi = mid; else lo = mid;
	}
	return hi;
}

// Height above the median height of the other points within the radius.
__kernel void DistanceToMedian(NOISE_ARGS)
{
	POINT_SETUP
	float r = param * 100.0f;
	result[i] = (p.z - medianHeight(nodeInfo, pts, nodeCount, self, p, r, isSurface, useRejected, rejected, rejectedLength)) / 100.0f;
}

// Vertical distance to the median height of the points in the vertical cylinder of the radius.
__kernel void SpikeCleaning(NOISE_ARGS)
{
	POINT_SETUP
	float r = param * 100.0f;
	result[i] = fabs(p.z - medianHeight(nodeInfo, pts, nodeCount, self, p, r, 1, useRejected, rejected, rejectedLength)) / 100.0f;
}

// Share of the points in the vertical cylinder of the radius that also lie in its sphere
// (the point itself counts in both), 0..1.
__kernel void PointsInCylinder(NOISE_ARGS)
{
	POINT_SETUP
	float r = param * 100.0f;
	int inCylinder = 1, inSphere = 1;
	FOR_NEIGHBOURS(-1.0f)
		if (dist(p, q, 1) <= r) { inCylinder++; if (dist(p, q, 0) <= r) inSphere++; }
	END_NEIGHBOURS
	result[i] = (float)inSphere / inCylinder;
}

// The K nearest other points (K = param, at most MAX_K): their distances, ascending, and heights.
int nearest(__global const int* nodeInfo, __global const float* pts, int nodeCount, int self, float3 p, int K, int isSurface,
	int useRejected, __global const uchar* rejected, int rejectedLength, float* d, float* z)
{
	int n = 0;
	FOR_NEIGHBOURS(-1.0f)
		float dq = dist(p, q, isSurface);
		if (n < K || dq < d[n - 1])
		{
			int j = n < K ? n++ : K - 1;
			while (j > 0 && d[j - 1] > dq) { d[j] = d[j - 1]; z[j] = z[j - 1]; j--; }
			d[j] = dq;
			z[j] = q.z;
		}
	END_NEIGHBOURS
	return n;
}

// Mean distance to the K nearest points.
__kernel void KMeanNoiseCleaning(NOISE_ARGS)
{
	POINT_SETUP
	float d[MAX_K], z[MAX_K];
	int n = nearest(nodeInfo, pts, nodeCount, self, p, clamp((int)param, 1, MAX_K), isSurface, useRejected, rejected, rejectedLength, d, z);
	float sum = 0.0f;
	for (int j = 0; j < n; j++) sum += d[j];
	result[i] = n > 0 ? sum / n / 100.0f : NO_NEIGHBOUR;
}

// Height above the median height of the K nearest points.
__kernel void KMeanZNoiseCleaning(NOISE_ARGS)
{
	POINT_SETUP
	float d[MAX_K], z[MAX_K];
	int n = nearest(nodeInfo, pts, nodeCount, self, p, clamp((int)param, 1, MAX_K), isSurface, useRejected, rejected, rejectedLength, d, z);
	for (int a = 1; a < n; a++)
	{
		float v = z[a];
		int b = a;
		while (b > 0 && z[b - 1] > v) { z[b] = z[b - 1]; b--; }
		z[b] = v;
	}
	result[i] = n > 0 ? (p.z - z[n / 2]) / 100.0f : 0.0f;
}

// Density clustering: the number of points of the batch within eps (centimetres) of each point.
__kernel void DBScanVerticesDegreeCalc(__global const int* nodeInfo, __global const float* pts, const int nodeCount, const float eps, __global int* degree)
{
	int i = get_global_id(0);
	int self = i * 3;
	int node = nodeOf(nodeInfo, nodeCount, self);
	float3 p = batchPoint(nodeInfo, pts, node, self);
	int useRejected = 0, rejectedLength = 0;
	__global const uchar* rejected = 0;
	int count = 0;
	FOR_NEIGHBOURS(eps)
		if (dist(p, q, 0) <= eps) count++;
	END_NEIGHBOURS
	degree[i] = count;
}

// Density clustering: each point's neighbours within eps, written from its offset on.
__kernel void DBScanAssembleAdjacencyLists(__global const int* nodeInfo, __global const float* pts, const int nodeCount, const float eps,
	__global const int* offsets, __global int* edges, const int edgeCount)
{
	int i = get_global_id(0);
	int self = i * 3;
	int node = nodeOf(nodeInfo, nodeCount, self);
	float3 p = batchPoint(nodeInfo, pts, node, self);
	int useRejected = 0, rejectedLength = 0;
	__global const uchar* rejected = 0;
	int e = offsets[i];
	FOR_NEIGHBOURS(eps)
		if (dist(p, q, 0) <= eps && e < edgeCount) edges[e++] = k / 3;
	END_NEIGHBOURS
}

// Exclusive prefix sum of each block of blockSize values (one work item per block); the block's
// total goes to sums.
__kernel void BlellochScan(__global const int* input, __global int* output, __global int* sums, const int n, const int blockSize)
{
	int g = get_global_id(0);
	int total = 0;
	for (int j = g * blockSize; j < min(n, (g + 1) * blockSize); j++)
	{
		output[j] = total;
		total += input[j];
	}
	sums[g] = total;
}

// Adds to each value the offset of its block of blockSize values.
__kernel void AddKernel(__global const int* values, __global const int* offsets, __global int* output, const int blockSize)
{
	int i = get_global_id(0);
	output[i] = values[i] + offsets[i / blockSize];
}

// One level of a breadth-first search: each vertex of the frontier is visited and its unvisited
// neighbours form the next frontier. degree and offsets give each vertex's slice of edges.
__kernel void BreadthFirstSearch(__global const uchar* frontier, __global uchar* visited, __global const int* edges,
	__global const int* degree, __global const int* offsets, __global uchar* next)
{
	int v = get_global_id(0);
	if (!frontier[v])
		return;
	visited[v] = 1;
	for (int e = offsets[v]; e < offsets[v] + degree[v]; e++)
	{
		int u = edges[e];
		if (!visited[u] && !frontier[u])
			next[u] = 1;
	}
}
