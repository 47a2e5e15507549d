/*
 * Runs cleaning methods in sequence through one NoiseCalcOpenCLEngine and stores each method's
 * scores, previews and thresholds on the method. In an absolute chain, each method after the first
 * takes its filter mask from the method before it. In a relative pass, every method takes its mask
 * from the given last absolute method. The ref counter carries progress across both passes, so
 * callers share one count.
 */
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud.Memory;
using Alvetro.Utils;
using NaviModel.EC3D;

namespace NaviModel.EC3D
{
    public class EC3DEngine
    {
        /// <summary>
        /// Passed as CLI to every setupNoiseCalculation call.
        /// </summary>
        private bool _useCli;
        readonly NoiseCalcOpenCLEngine _engine = new NoiseCalcOpenCLEngine();
        public EC3DEngine(bool cli=false)
        {
            _useCli = cli;
        }

        /// <summary>
        /// The counter is read before it is incremented. With allCount 4 and counter 0, progress
        /// reports 0, 0.25, 0.5 and 0.75.
        /// </summary>
        public void ComputeAbsolute(ref OpenClDto dto, ref List<CleaningMethod> methods, ref double counter,
            MemoryPointCloud pc, int allCount, bool resetFiltered = true, ProgressForm.ThreadInfo ti = null)
        {
            CleaningMethod lastAbs = null;
            foreach (var m in methods)
            {
                if (lastAbs == null)
                {
                    EC3DCalculation(m, dto);
                    if (resetFiltered)
                    {
                        // The first method gets an all-false mask sized to its scores, which is
                        // empty when it has none.
                        m.IsFilteredPrevMethod = new bool[m.NeighborScores?.Length ?? 0];
                    }
                    UpdatePreview(dto, pc, m);
                    lastAbs = m;
                    ti?.onProgress(counter++ / allCount, m.ToString());
                }
                else
                {
                    // The previous method's mask is computed before this method's calculation, so
                    // each method sees the one before it.
                    m.IsFilteredPrevMethod = lastAbs.ComputeFiltered();
                    lastAbs = m;
                    EC3DCalculation(m, dto);
                    UpdatePreview(dto, pc, m);
                    ti?.onProgress(counter++ / allCount, m.ToString());
                }
            }
        }

        public void ComputeRelative(ref OpenClDto dto, ref List<CleaningMethod> methods, ref double counter,
            CleaningMethod lastAbs, MemoryPointCloud pc, int allCount, ProgressForm.ThreadInfo ti = null)
        {
            foreach (var m in methods)
            {
                // Without lastAbs, a method keeps whatever mask it already had.
                if (!(lastAbs is null))
                {
                    m.IsFilteredPrevMethod = lastAbs.ComputeFiltered();
                }
                EC3DCalculation(m, dto);

                UpdatePreview(dto, pc, m);

                ti?.onProgress(counter++ / allCount, m.ToString());
            }
        }

        static void UpdatePreview(OpenClDto dto, MemoryPointCloud pc, CleaningMethod cleaningMethod)
        {
            // A method left without scores has no preview, so it casts no votes.
            if (cleaningMethod.NeighborScores == null)
            {
                cleaningMethod.PreviewValues = null;
                return;
            }
            cleaningMethod.PreviewValues = pc.GetPointsForDialogPreview(
                dto,
                cleaningMethod.NeighborScores,
                cleaningMethod.NeighborScores.Length,
                new EVector3D(),
                cleaningMethod.IsFilteredPrevMethod
            );
            // Thresholds are recomputed after every preview, so they follow the new scores.
            cleaningMethod.MinThresshold = cleaningMethod.GetThreshold(true);
            cleaningMethod.MaxThresshold = cleaningMethod.GetThreshold(false);
        }
        private void EC3DCalculation(CleaningMethod m, OpenClDto dto)
        {
            if (dto == null)
            {
                m.NeighborScores = null;
            }
            else
            {
                var mpt = new EVector3D();
                var r = _engine.setupNoiseCalculation(dto, m, ref mpt, applyChange: false, CLI: _useCli, cb: null, progress: 0.0);
                // A failed calculation gives null here, which leaves the method without scores.
                m.NeighborScores = r?.Item1;
            }
        }
    }
}
