/*
 * Static helpers for 3D models and their geometry. They find a model's ".met" side file, place a
 * model by averaging every mesh point in its node trees, and build centimetre bounding boxes by
 * scaling a node's local box and transforming it up through each ancestor's coordinate system.
 * They also turn an ITransformation into an ECoordSystem3D using a fixed order: scale, then
 * negated X, Y and Z rotations, then translation. WaypointManipulation is an ITransformation with
 * unit scale that stores its translation in centimetres.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.MGeometry;
using CaltaTec.Model3DStructure;


namespace NaviModel.Models3D
{
    public static class E3DModelUtilities
    {
        /// <summary>
        /// A model at dir/hull.obj yields dir/hull.met. The out path is set even when the method
        /// returns false.
        /// </summary>
        public static bool MetaFileExists(string filepath, out string initialMetaFilepath)
        {
            var path = Path.GetDirectoryName(filepath);
            var name = Path.GetFileNameWithoutExtension(filepath);
            initialMetaFilepath = Path.Combine(path, name + ".met");
            if (File.Exists(initialMetaFilepath)) return true;

            return false;
        }


        /// <summary>
        /// The position is the mean of all mesh points, not the centre of their bounding box.
        /// </summary>
        public static double[] FindAbsolutePositionFor3DModel(List<ENode> allNodes)
        {
            return GetAveragePoint(allNodes);
        }

        /// <summary>
        /// Despite its name, this returns the centre of the combined min/max box of all meshes.
        /// </summary>
        private static double[] GetMeanPoint(List<ENode> allNodes)
        {
            // The starting extremes let the first point overwrite them. With no meshes at all,
            // each axis gives (MaxValue + MinValue) / 2 = 0.
            var min = new double[] { double.MaxValue, double.MaxValue, double.MaxValue };
            var max = new double[] { double.MinValue, double.MinValue, double.MinValue };
            foreach (var node in allNodes)
            {
                FindMinMax(min, max, node);
            }
            // For example, x ranging from 2 to 10 gives a centre x of 6.
            return new double[] {(min[0] + max[0]) / 2,
                                 (min[1] + max[1]) / 2,
                                 (min[2] + max[2]) / 2};
        }

        private static void FindMinMax(double[] min, double[] max, ENode node)
        {
            if (node.HasMesh)
                node.mesh.FindMinMax(min, max);
            foreach (ENode n in node.ChildrenNodes)
                FindMinMax(min, max, n);
        }

        private static double[] GetAveragePoint(List<ENode> allNodes)
        {
            // Coordinates are summed here and pointsAmount counts the points, both shared by
            // reference through the whole recursion.
            var average = new double[] { 0, 0, 0 };
            int pointsAmount = 0;
            foreach (var node in allNodes)
            {
                SumAllPoints(average, ref pointsAmount, node);
            }
            // Points (0,0,0) and (4,2,0) give sums (4,2,0) and a count of 2, so the result is
            // (2,1,0). A count of zero gives 0/0 = NaN on each axis.
            average[0] /= pointsAmount;
            average[1] /= pointsAmount;
            average[2] /= pointsAmount;
            return average;
        }

        private static void SumAllPoints(double[] average, ref int pointsAmount, ENode rootNode)
        {
            if (rootNode.HasMesh)
                rootNode.mesh.SumPoints(average, ref pointsAmount);
            foreach (ENode node in rootNode.ChildrenNodes)
                SumAllPoints(average, ref pointsAmount, node);
        }

        /// <summary>
        /// Subtracts center from each node's pivot when modifyPivot is set, hands center to each
        /// mesh's TranslatePoints, and recurses into every child with the same flag.
        /// </summary>
        private static void TranslateAllPoints(double[] center, ENode rootNode, bool modifyPivot)
        {
            if (modifyPivot)
            {
                rootNode.Pivot[0] -= (float)center[0];
                rootNode.Pivot[1] -= (float)center[1];
                rootNode.Pivot[2] -= (float)center[2];
            }
            if (rootNode.HasMesh)
                rootNode.mesh.TranslatePoints(center);
            foreach (ENode node in rootNode.ChildrenNodes)
                TranslateAllPoints(center, node, modifyPivot);
        }

        public struct Model3DInput
        {
            public string modelName;
            public string databaseDir;
            public NM3DObject.ImportOptions importOption;
            public Action<string> logError;
            public Alvetro.Common.Utils.SourceTransform srcTransform;

            /// <summary>
            /// logError and srcTransform are optional and default to null.
            /// </summary>
            public Model3DInput(string modelName, string databaseDir, NM3DObject.ImportOptions importOption, Action<string> logError = null, Alvetro.Common.Utils.SourceTransform srcTransform = null)
            {
                this.modelName = modelName;
                this.databaseDir = databaseDir;
                this.importOption = importOption;
                this.logError = logError;
                this.srcTransform = srcTransform;
            }
        }

        /// <summary>
        /// The local box is scaled from metres to centimetres, transformed by the node's own
        /// coordinate system, and then by each ancestor's coordinate system from the nearest parent
        /// upward. An invalid local box returns null.
        /// </summary>
        public static EBoundingBox GetBBoxOfNode_cm(INode3D node)
        {
            EBoundingBox localBB = node.LocalBoundingBox;
            if (localBB.IsValid)
            {
                localBB.Scale(100);//*100 meter to centimeter
                var localMod = node.GetNodeLocalUserDefinedCoordinateSystem();
                UpdateBBoxWithTransformation(localBB, localMod);
                if (node.Parent != null)
                    ApplyParentsTransformation(node.Parent, localBB);
            }
            else
                return null;
            return localBB;
        }

        private static void UpdateBBoxWithTransformation(EBoundingBox bbox, ECoordSystem3D cs)
        {
            // Corners are read before Reset clears the box. The box is then rebuilt as the
            // smallest axis-aligned box holding the transformed corners, which can be larger than
            // the original after a rotation.
            var p = bbox.GetCorners();
            bbox.Reset();
            foreach (var c in p)
                bbox.Add(cs.TransformC2P(c));
        }

        /// <summary>
        /// Recurses upward one parent at a time and stops at a node with no parent.
        /// </summary>
        private static void ApplyParentsTransformation(INode3D parentNode, EBoundingBox bbox)
        {
            var t = parentNode.GetNodeLocalUserDefinedCoordinateSystem();
            UpdateBBoxWithTransformation(bbox, t);
            if (parentNode.Parent != null)
                ApplyParentsTransformation(parentNode.Parent, bbox);
        }

        public static void ApplyTransformation_cm(EBoundingBox bbox, ITransformation transformation)
        {
            ECoordSystem3D cs = GetECoordSystem3D_cm(transformation);
            UpdateBBoxWithTransformation(bbox, cs);
        }

        /// <summary>
        /// Changes the given cs in place and moves it by the metre translations. Each rotation axis
        /// is read from cs after the step before it.
        /// </summary>
        public static void ApplyTransformationToCoordinateSystem(CaltaTec.Model3DStructure.ITransformation transformation, ECoordSystem3D cs)
        {
            cs.Scale(transformation.ScaleX, transformation.ScaleY, transformation.ScaleZ);
            cs.Rotate(-transformation.RotX_deg, cs.X);
            cs.Rotate(-transformation.RotY_deg, cs.Y);
            cs.Rotate(-transformation.RotZ_deg, cs.Z);
            cs.Move(transformation.TransX_m, transformation.TransY_m, transformation.TransZ_m);
        }

        /// <summary>
        /// Same steps as ApplyTransformationToCoordinateSystem, but on a fresh system and with
        /// centimetre translations.
        /// </summary>
        public static ECoordSystem3D GetECoordSystem3D_cm(ITransformation transformation)
        {
            ECoordSystem3D cs = new ECoordSystem3D();
            cs.Scale(transformation.ScaleX, transformation.ScaleY, transformation.ScaleZ);
            cs.Rotate(-transformation.RotX_deg, cs.X);
            cs.Rotate(-transformation.RotY_deg, cs.Y);
            cs.Rotate(-transformation.RotZ_deg, cs.Z);
            cs.Move(transformation.TransX_cm, transformation.TransY_cm, transformation.TransZ_cm);
            return cs;
        }

        public class WaypointManipulation : ITransformation
        {
            /// <summary>
            /// Translations come in as metres and are stored as centimetres: 1.5 m becomes 150.
            /// TransX_m turns that back into 150 × 0.01 = 1.5.
            /// </summary>
            public WaypointManipulation(double transX_m, double transY_m, double transZ_m, double rotXdeg, double rotYdeg, double rotZdeg)
            {
                transX_cm = transX_m * 100;
                transY_cm = transY_m * 100;
                transZ_cm = transZ_m * 100;
                this.rotXdeg = rotXdeg;
                this.rotYdeg = rotYdeg;
                this.rotZdeg = rotZdeg;
            }
            double transX_cm = 0;
            double transY_cm = 0;
            double transZ_cm = 0;
            double rotXdeg = 0;
            double rotYdeg = 0;
            double rotZdeg = 0;
            public double TransX_cm { get { return transX_cm; } }
            public double TransY_cm { get { return transY_cm; } }
            public double TransZ_cm { get { return transZ_cm; } }

            public double TransX_m => transX_cm * 0.01;
            public double TransY_m => transY_cm * 0.01;
            public double TransZ_m => transZ_cm * 0.01;
            public double RotX_deg { get { return rotXdeg; } }
            public double RotY_deg { get { return rotYdeg; } }
            public double RotZ_deg { get { return rotZdeg; } }
            /// <summary>
            /// Scale is fixed at 1, so this transformation only rotates and moves.
            /// </summary>
            public double ScaleX => 1;
            public double ScaleY => 1;
            public double ScaleZ => 1;
        }

        public class Node3DChecker
        {
            public Alvetro.Common.BasicStructure.Models3D.Util.Node3D node3D { get; set; }
            public bool used { get; set; }
        }

        /// <summary>
        /// Returns one box holding the centimetre boxes of the node and all of its descendants.
        /// </summary>
        public static EBoundingBox GetHierachyBBoxOfNode(INode3D node)
        {
            EBoundingBox childBBox = new EBoundingBox();
            AddNodesBoxesRecursively(node, childBBox);
            return childBBox;
        }

        /// <summary>
        /// Adds the node's own box before visiting its children.
        /// </summary>
        private static void AddNodesBoxesRecursively(INode3D node, EBoundingBox bbox)
        {
            bbox.Add(GetBBoxOfNode_cm(node));
            foreach (var child in node.ChildrenNodes)
            {
                AddNodesBoxesRecursively(child, bbox);
            }
        }
    }
}
