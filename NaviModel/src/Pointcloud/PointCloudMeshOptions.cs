/*
 * Collects cleanup, resampling, normal and meshing settings for one MemoryPointCloud and hands
 * them to a background command. The CheckedChanged and SelectedIndexChanged handlers keep each
 * group box enabled only while its option and method are chosen. The hover handlers show tooltips
 * that are looked up by control name. Apply validates the combination, takes the cloud's points
 * and selection, snapshots the controls into an InfoStructure and queues GenerateMesh.
 * GenerateMesh passes the points through cloud.getUniguePoints and Geometry.Scale, shifts them so
 * each axis starts at zero, calls the PCD writer and the argument writer, and then starts
 * cloud.DoEditing under a progress window.
 */
namespace NaviModel.Pointcloud
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Alvetro.Common.MGeometry;
    using Alvetro.Utils;
    using NaviModel.Pointcloud.Memory;

    /// <summary>
    /// Settings dialog for editing a point cloud. Apply checks the option combination, copies every
    /// control into an InfoStructure, queues the processing job and closes. The job runs without
    /// this form.
    /// </summary>
    public class PointCloudMeshOptions : Form
    {
        /// <summary>
        /// The pointcloud that will be edited
        /// </summary>
        private MemoryPointCloud cloud;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointCloudMeshOptions"/> class.
        /// This is the parameters component which handles the meshing of the pointcloud
        /// </summary>
        /// <param name="cloud">Cloud: the pointcloud that will be edited</param>
        public PointCloudMeshOptions(MemoryPointCloud cloud)
        {
            // Kept for the dialog's lifetime. Apply sets is3Dmodel on it, reads its points and
            // selection, and passes it to the queued job, which keeps using it after the form has
            // closed.
            this.cloud = cloud;
            // The designer sets Checked and SelectedIndex before it attaches the change handlers,
            // so none of the handlers run here. The starting Enabled states come only from the
            // designer.
            this.InitializeComponent();
        }

        /// <summary>
        /// Describes an object to parse the different mesh parameters
        /// </summary>
        public class InfoStructure
        {
            /// <summary>
            /// If outliers should be removed
            /// </summary>
            public bool outliars;

            /// <summary>
            /// If downsample should be performed
            /// </summary>
            public bool downsampling;

            /// <summary>
            /// If upsample should be performed
            /// </summary>
            public bool upsampling;

            /// <summary>
            /// If polynomical fit should be used
            /// </summary>
            public bool polynomialFit;

            /// <summary>
            /// If normals should be estimated or not
            /// </summary>
            public bool estNormals;

            /// <summary>
            /// If normal radius is used or not
            /// </summary>
            public bool normalsRadius;

            /// <summary>
            /// If nearest neighbors should be used or not
            /// </summary>
            public bool normalsNeigh;

            /// <summary>
            /// If the viewpoint, where the cloud was scanned, is set
            /// </summary>
            public bool viewpoint;

            /// <summary>
            /// Use triplets during RHT
            /// </summary>
            public bool triplets;

            /// <summary>
            /// If the normals are going to be reoriented
            /// </summary>
            public bool reorientNormals;

            /// <summary>
            /// Reorient normals based on radius of the cloud
            /// </summary>
            public bool reorientNormalsRadius;

            /// <summary>
            /// Reorient normals based on the nearest neighbors
            /// </summary>
            public bool reorientNormalsNeigh;

            /// <summary>
            /// If the pointcloud should be meshed
            /// </summary>
            public bool generateMesh;

            /// <summary>
            /// If poisson reconstruction is in advanced case
            /// </summary>
            public bool advanced;

            /// <summary>
            /// If the size of the normals is used as confidence information
            /// </summary>
            public bool confidence;

            /// <summary>
            /// Output a polygon mesh rather than triangles
            /// </summary>
            public bool outputPolygons;

            /// <summary>
            /// Manifold triangulation or not
            /// </summary>
            public bool manifold;

            /// <summary>
            /// Normals consistency, if true assume normals are consistent
            /// </summary>
            public bool normalsConsistency;

            /// <summary>
            /// Numeric settings keep the NumericUpDown decimal values unchanged. Method fields hold
            /// combo indices.
            /// </summary>
            public decimal outliarsMethod;
            /// <summary>
            /// From MeanKvalue, which the designer limits to 3 through 1000, starting at 10.
            /// </summary>
            public decimal meanKvalue;
            /// <summary>
            /// From StdDevMultValue, which has a minimum and start value of 1. The designer sets no
            /// maximum, so the NumericUpDown default applies.
            /// </summary>
            public decimal stdDevMult;
            /// <summary>
            /// DownsamplingcomboBox has a single item that is preselected, so this holds 0.
            /// </summary>
            public decimal downsamplingMethod;
            public decimal minPtsPerVoxel;
            /// <summary>
            /// This is 0, 1 or 2 in the MLSMethods order, the same indices the upsampling handlers
            /// switch on to pick SLP, RUD or VGD.
            /// </summary>
            public decimal mlsMethod;
            /// <summary>
            /// From PolynomialOrderValue, limited to 2 through 10 and starting at 2. It is copied
            /// even when polynomialFit is false.
            /// </summary>
            public decimal polynomialOrder;
            /// <summary>
            /// From PointDensityValue in the RUD box, limited to 1 through 100000 and starting at
            /// 1.
            /// </summary>
            public decimal pointDensity;
            /// <summary>
            /// From IterationsValue in the VGD box, limited to 1 through 1000 and starting at 1.
            /// </summary>
            public decimal iterations;
            /// <summary>
            /// This is 0 for Least Square Plane and 1 for Randomized Hough Transform, following the
            /// EstNormalsMethodComboBox items.
            /// </summary>
            public decimal normalsMethod;
            /// <summary>
            /// From NearNeighborsValue, limited to 3 through 1000 and starting at 10. It only
            /// matters when normalsNeigh is true.
            /// </summary>
            public decimal normalsNeighSize;
            /// <summary>
            /// From PlanesRHTvalue, which allows up to 10000 and starts at 1000.
            /// </summary>
            public decimal planes;
            /// <summary>
            /// From RotationRHTvalue, which allows up to 1000 and starts at 5.
            /// </summary>
            public decimal rotation;
            /// <summary>
            /// From NeighSizeRHTvalue, which allows up to 1000 and starts at 100.
            /// </summary>
            public decimal neighSize;
            /// <summary>
            /// From AccumulatorRHTvalue, which allows up to 1000 and starts at 15.
            /// </summary>
            public decimal accumulator;
            /// <summary>
            /// From NeighDenseRHTvalue, which allows up to 1000 and starts at 5.
            /// </summary>
            public decimal neighDensity;
            /// <summary>
            /// From ReorientationNeighValue, limited to 3 through 1000 and starting at 10. It only
            /// matters when reorientNormalsNeigh is true.
            /// </summary>
            public decimal reorientNeigh;
            /// <summary>
            /// This is 0 for Poisson Reconstruction Surface and 1 for Greedy Projection, in the
            /// MeshMethods item order.
            /// </summary>
            public decimal meshMethod;
            /// <summary>
            /// From DepthValue, limited to 4 through 20 and starting at 8.
            /// </summary>
            public decimal depth;
            /// <summary>
            /// SolverDivideValue, IsoDivideValue and DegreeValue get no start value from the
            /// designer, so they begin at the NumericUpDown default.
            /// </summary>
            public decimal solverDivide;
            public decimal isoDivide;
            public decimal degree;
            /// <summary>
            /// From MaxNearNeighGDvalue, limited to 1 through 1000 and starting at 50.
            /// </summary>
            public decimal maxNearNeigh;
            /// <summary>
            /// From MaxSurfaceAngleGDvalue, which allows up to 360 and starts at 45.
            /// </summary>
            public decimal maxSurfaceAngle;
            /// <summary>
            /// From MultiplierGDvalue, limited to 1 through 10 and starting at 3.
            /// </summary>
            public decimal multiplier;
            /// <summary>
            /// From MaxAngleGDvalue, which allows up to 360 and starts at 120.
            /// </summary>
            public decimal maxAngle;
            /// <summary>
            /// From MinAngleGDvalue, which allows up to 360 and starts at 10.
            /// </summary>
            public decimal minAngle;
            /// <summary>
            /// The three viewpoint coordinates come from the viewpoint value boxes. They are copied
            /// always but only mean something when viewpoint is true.
            /// </summary>
            public decimal viewpointX;
            public decimal viewpointY;
            public decimal viewpointZ;
            /// <summary>
            /// One leaf size per axis, from LeafSizeValueX, Y and Z in the Downsampling box.
            /// </summary>
            public decimal leafSizeX;
            public decimal leafSizeY;
            public decimal leafSizeZ;
            /// <summary>
            /// From SearchRadiusValue in the Common box, which is shared by all three upsampling
            /// methods.
            /// </summary>
            public decimal upsampleSearchRadius;
            /// <summary>
            /// This and upsamplingStepSize come from the SLP box, which is enabled only when method
            /// index 0 is chosen.
            /// </summary>
            public decimal upsamplingRadius;
            public decimal upsamplingStepSize;
            /// <summary>
            /// From VoxelSizeValue in the VGD box, which goes with iterations.
            /// </summary>
            public decimal voxelSize;
            /// <summary>
            /// From NormalRadiusValue. It is used when normalsRadius is true.
            /// </summary>
            public decimal normalsRadiusValue;
            /// <summary>
            /// Despite its name, this is copied from AngleRHTvalue in the RHT box.
            /// </summary>
            public decimal normalsAngle;
            /// <summary>
            /// From ReorientationRadiusValue. It only matters when reorientNormalsRadius is true.
            /// </summary>
            public decimal reorientRadius;
            /// <summary>
            /// This and the next two fields come from the Poisson Advanced Options box:
            /// PointWeightValue, ScaleValue and NodeSamplesValue.
            /// </summary>
            public decimal pointWeight;
            public decimal scale;
            public decimal nodeSamples;
            /// <summary>
            /// From SearchRadiusGDvalue in the Greedy Projection box.
            /// </summary>
            public decimal searchRadiusGD;

            /// <summary>
            /// Set in GenerateMesh, not when the controls are copied.
            /// </summary>
            public EVector3D minValues;

            /// <summary>
            /// These three paths are filled in GenerateMesh. They are empty while info only holds
            /// control values.
            /// </summary>
            public string filename;
            public string filepath;
            public string pcdpath;
        }

        /// <summary>
        /// Event to handle the mouse over the input and output text boxes for the pointcloud settings
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void label_MouseHover(object sender, EventArgs e)
        {
            // ToolTip.Show with this form as the window takes coordinates relative to the form.
            // The label's screen origin is therefore made relative to the form's origin, so the
            // tip appears at the label's top-left corner.
            Label label = sender as Label;
            // Example: a label at screen point (500, 300) on a form whose origin is at screen
            // point (200, 100) gives the form-relative point (300, 200), which both Show arguments
            // then use.
            Point laborigin = label.PointToScreen(new Point(0, 0));
            Point thisorigin = this.PointToScreen(new Point(0, 0));
            laborigin.X = laborigin.X - thisorigin.X;
            laborigin.Y = laborigin.Y - thisorigin.Y;
            // Keyed on the control Name set in the designer. Renaming a label silently drops its
            // tooltip, and names are case-sensitive, as with "viewpoint".
            switch (label.Name)
            {
                // Each case string is compared with the label's designer Name, for example MeanK
                // or SamplesPrNode. The visible text, such as "Node Samples", plays no part.
                case "MeanK":
                    this.toolTip.Show("The number of neighbors to analyze for each point.", this, laborigin.X, laborigin.Y);
                    break;
                case "StdDevMult":
                    this.toolTip.Show("Standard deviation multiplier. All points which have a distance larger than X standard deviation of the mean distance to the query point will be marked as outliers and will be removed", this, laborigin.X, laborigin.Y);
                    break;
                case "SearchRadius":
                    this.toolTip.Show("Set the sphere radius that is to be used for determining the k-nearest neighbors used for fitting.", this, laborigin.X, laborigin.Y);
                    break;
                case "PolynomialOrder":
                    this.toolTip.Show("Set the order of the polynomial to be fit.", this, laborigin.X, laborigin.Y);
                    break;
                case "UpsamplingRadius":
                    this.toolTip.Show("Set the radius of the circle in the local point plane that will be sampled.", this, laborigin.X, laborigin.Y);
                    break;
                case "UpsamplingStepSize":
                    this.toolTip.Show("Set the step size for the local plane sampling.", this, laborigin.X, laborigin.Y);
                    break;
                case "PointDensity":
                    this.toolTip.Show("Set the parameter that specifies the desired number of points within the search radius.", this, laborigin.X, laborigin.Y);
                    break;
                case "DilationVoxelSize":
                    this.toolTip.Show("Set the voxel size for the voxel grid.", this, laborigin.X, laborigin.Y);
                    break;
                case "DilationIterations":
                    this.toolTip.Show("Set the number of dilation steps of the voxel grid.", this, laborigin.X, laborigin.Y);
                    break;
                case "MLS":
                    this.toolTip.Show("Moving Least Squares.", this, laborigin.X, laborigin.Y);
                    break;
                case "Depth":
                    this.toolTip.Show("Set the maximum depth of the tree that will be used for surface reconstruction. Common values are 8, 10 and 12.", this, laborigin.X, laborigin.Y);
                    break;
                case "PointWeight":
                    this.toolTip.Show("Set point weight.", this, laborigin.X, laborigin.Y);
                    break;
                case "ScalePoisson":
                    this.toolTip.Show("Set the ratio between the diameter of the cube used for reconstruction and the diameter of the samples' bounding cube.", this, laborigin.X, laborigin.Y);
                    break;
                case "SolverDivide":
                    this.toolTip.Show("Set the the depth at which a block Gauss-Seidel solver is used to solve the Laplacian equation.\nNOTE: Using this parameter helps reduce the memory overhead at the cost of a small increase in reconstruction time. Usually, if depth used is 9 or higher a subdivide depth of 7 or 8 can greatly reduce the memory usage.", this, laborigin.X, laborigin.Y);
                    break;
                case "Degree":
                    this.toolTip.Show("Set the degree parameter.", this, laborigin.X, laborigin.Y);
                    break;
                case "SamplesPrNode":
                    this.toolTip.Show("Set the minimum number of sample points that should fall within an octree node as the octree construction is adapted to sampling density.\nNOTE: For noise-free samples, small values in the range [1.0 - 5.0] can be used. For more noisy samples, larger values in the range [15.0 - 20.0] may be needed to provide a smoother, noise-reduced, reconstruction.", this, laborigin.X, laborigin.Y);
                    break;
                case "IsoDivide":
                    this.toolTip.Show("Set the depth at which a block iso-surface extractor should be used to extract the iso-surface.\nNOTE: Using this parameter helps reduce the memory overhead at the cost of a small increase in extraction time.Usually, if depth used is 9 or higher a subdivide depth of 7 or 8 can greatly reduce the memory usage.", this, laborigin.X, laborigin.Y);
                    break;
                case "MinAngleGD":
                    this.toolTip.Show("Set the minimum angle in each triangle. Typical value is 10.", this, laborigin.X, laborigin.Y);
                    break;
                case "MaxAngle":
                    this.toolTip.Show("Set the maximum angle in each triangle. Typical value is 120.", this, laborigin.X, laborigin.Y);
                    break;
                case "MaxSurfaceAngleGD":
                    this.toolTip.Show("Meant to deal with the cases where there are sharp edges or corners and where two sides of a surface run very close to each other. To achieve this, points are not connected to the current point if their normals deviate more than the specified angle.", this, laborigin.X, laborigin.Y);
                    break;
                case "SearchRadiusGD":
                    this.toolTip.Show("Set the maximum edge length for every triangle. This has to be set by the user such that to allow for the biggest triangles that should be possible.", this, laborigin.X, laborigin.Y);
                    break;
                case "MaxNearNeighGD":
                    this.toolTip.Show("Set the size of the neighborhood. Typical value is 50-100", this, laborigin.X, laborigin.Y);
                    break;
                case "MultiplierGD":
                    this.toolTip.Show("Set the maximum acceptable distance for a point to be considered, relative to the distance of the nearest point (in order to adjust to changing densities). Typical value is 2.5-3 (or 1.5 for grids).", this, laborigin.X, laborigin.Y);
                    break;
                case "AngleRHT":
                    this.toolTip.Show("Angle parameter for cluster normal selection. If not sure, leave it on default.", this, laborigin.X, laborigin.Y);
                    break;
                case "NeighDensityRHT":
                    this.toolTip.Show("Set the size of the neighborhood for density estimation. If not sure, leave it on default.", this, laborigin.X, laborigin.Y);
                    break;
                case "NeighSizeRHT":
                    this.toolTip.Show("Set the size of the neighborhood. If not sure, leave it on default.", this, laborigin.X, laborigin.Y);
                    break;
                case "RotationRHT":
                    this.toolTip.Show("Set the rotation value. If not sure, leave it on default.", this, laborigin.X, laborigin.Y);
                    break;
                case "AccumulatorRHT":
                    this.toolTip.Show("Set the accumulator discretization parameter. If not sure, leave it on default.", this, laborigin.X, laborigin.Y);
                    break;
                case "PlanesRHT":
                    this.toolTip.Show("Set the number of planes to draw. If not sure, leave it on default.", this, laborigin.X, laborigin.Y);
                    break;
                case "MinimumPointsPerVoxel":
                    this.toolTip.Show("Set the minimum number of points required for a voxel to be used.", this, laborigin.X, laborigin.Y);
                    break;
                case "LeafSize":
                    this.toolTip.Show("Set the voxel grid leaf size. Selected values are in meters", this, laborigin.X, laborigin.Y);
                    break;
                case "viewpoint":
                    this.toolTip.Show("Set the viewpoint from where the points where scanned. Unclick advanced if you do not know.", this, laborigin.X, laborigin.Y);
                    break;
                // Reached by any hover-wired label whose Name has no case above. No tooltip is
                // shown for it.
                default:
                    break;
            }
        }

        /// <summary>
        /// Event to handle the mouse leave over the input and output text boxes for the pointcloud settings
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void label_MouseLeave(object sender, EventArgs e)
        {
            // Hides whatever tip is shown on this form, whichever label showed it.
            this.toolTip.Hide(this);
        }

        /// <summary>
        /// Event to handle the outliars parameter settings of the pointcloud
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void OutliarsBox_CheckedChanged(object sender, EventArgs e)
        {
            // Wired only to OutliarsCheck. Unchecking disables every control in the section, but
            // their values remain and AssignValuesToTheParameters still copies them.
            if ((sender as CheckBox).Checked)
            {
                this.Methods.Enabled = true;
                this.OutliarsMethods.Enabled = true;
                // The designer preselects index 0, so the parameter fields unlock as soon as the
                // box is checked.
                if (this.OutliarsMethods.SelectedItem != null)
                {
                    this.MeanK.Enabled = true;
                    this.StdDevMult.Enabled = true;
                    this.MeanKvalue.Enabled = true;
                    this.StdDevMultValue.Enabled = true;
                }
            }
            else
            {
                this.Methods.Enabled = false;
                this.OutliarsMethods.Enabled = false;
                this.MeanK.Enabled = false;
                this.StdDevMult.Enabled = false;
                this.MeanKvalue.Enabled = false;
                this.StdDevMultValue.Enabled = false;
            }
        }

        /// <summary>
        /// Event to handle the estimation of point cloud upsampling
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void UpsamplingCheck_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as CheckBox).Checked)
            {
                // Upsampling and downsampling exclude each other by disabling the other's
                // checkbox. Unchecking this box enables it again.
                if (this.DownsamplingcheckBox.Enabled == true)
                {
                    // Upsampling can only be checked while downsampling is unchecked, because a
                    // checked downsampling box keeps this one disabled. So info.upsampling and
                    // info.downsampling are never both true.
                    this.DownsamplingcheckBox.Enabled = false;
                }

                // The MLS label and MLSMethods form the method row. CommonUpsample holds the
                // search radius and polynomial settings that all three methods share.
                this.MLS.Enabled = true;
                this.MLSMethods.Enabled = true;
                // The designer sets SelectedIndex 0, so SelectedItem is never null here and the
                // common box unlocks together with the method combo.
                if (this.MLSMethods.SelectedItem != null)
                {
                    this.CommonUpsample.Enabled = true;
                    if (!this.PolynomialFitCheck.Enabled)
                    {
                        this.PolynomialOrder.Enabled = false;
                        this.PolynomialOrderValue.Enabled = false;
                    }

                    // Indices follow the MLSMethods item order: 0 Sample Local Plane (SLP), 1
                    // Random Uniform Density (RUD), 2 Voxel Grid Dilation (VGD). Only the matching
                    // box is enabled here. Unchecking upsampling disables all three.
                    switch (this.MLSMethods.SelectedIndex)
                    {
                        // Only one box is enabled here; the other two are already disabled. They
                        // start disabled, unchecking clears all three, and
                        // MLSMethods_SelectedIndexChanged disables the two it does not pick, so at
                        // most one method box is ever enabled.
                        case 0:
                            this.SLP.Enabled = true;
                            break;
                        case 1:
                            this.RUD.Enabled = true;
                            break;
                        case 2:
                            this.VGD.Enabled = true;
                            break;
                    }
                }
            }
            else
            {
                this.MLS.Enabled = false;
                this.MLSMethods.Enabled = false;
                this.CommonUpsample.Enabled = false;
                this.SLP.Enabled = false;
                this.RUD.Enabled = false;
                this.VGD.Enabled = false;
                // This is the only place that gives downsampling back once upsampling had been
                // checked.
                this.DownsamplingcheckBox.Enabled = true;
            }
        }

        /// <summary>
        /// Event to handle the upsampling method index chosen
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void MLSMethods_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MLSMethods is a DropDownList that is enabled only while upsampling is checked, and
            // the shown code never sets its index after the designer wires this handler. So this
            // runs only on a user choice with upsampling on.
            ComboBox cbox = sender as ComboBox;
            this.CommonUpsample.Enabled = true;
            if (!this.PolynomialFitCheck.Enabled)
            {
                this.PolynomialOrder.Enabled = false;
                this.PolynomialOrderValue.Enabled = false;
            }

            // Same index-to-box mapping as in UpsamplingCheck_CheckedChanged. Reordering the combo
            // items means changing both switches and whatever reads info.mlsMethod.
            switch (cbox.SelectedIndex)
            {
                // Example: changing from Sample Local Plane to Voxel Grid Dilation gives index 2,
                // which disables SLP and RUD and enables VGD.
                case 0:
                    this.SLP.Enabled = true;
                    this.RUD.Enabled = false;
                    this.VGD.Enabled = false;
                    break;
                case 1:
                    this.SLP.Enabled = false;
                    this.RUD.Enabled = true;
                    this.VGD.Enabled = false;
                    break;
                case 2:
                    this.SLP.Enabled = false;
                    this.RUD.Enabled = false;
                    this.VGD.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Event to handle the mouse over the checkbox
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void Check_MouseHover(object sender, EventArgs e)
        {
            // Same offset calculation as label_MouseHover. A checkbox at screen point (220, 340)
            // on a form whose origin is at (20, 40) puts the tip at (200, 300).
            CheckBox check = sender as CheckBox;
            Point laborigin = check.PointToScreen(new Point(0, 0));
            Point thisorigin = this.PointToScreen(new Point(0, 0));
            laborigin.X = laborigin.X - thisorigin.X;
            laborigin.Y = laborigin.Y - thisorigin.Y;
            // Same placement and same name-keyed lookup as label_MouseHover, for checkboxes.
            switch (check.Name)
            {
                case "PolynomialFitCheck":
                    this.toolTip.Show("Sets whether the surface and normal are approximated using a polynomial, or only via tangent estimation.", this, laborigin.X, laborigin.Y);
                    break;
                case "ReorientNormals":
                    this.toolTip.Show("Pass from every point checking if its normal is correct orientated according to its neighbors. This feature might result to long computational time.", this, laborigin.X, laborigin.Y);
                    break;
                case "ConfidenceCheck":
                    this.toolTip.Show("Enabling this flag tells the reconstructor to use the size of the normals as confidence information.When the flag is not enabled, all normals are normalized to have unit-length prior to reconstruction.", this, laborigin.X, laborigin.Y);
                    break;
                case "OutputPolygonsCheck":
                    this.toolTip.Show("Enabling this flag tells the reconstructor to output a polygon mesh (rather than triangulating the results of Marching Cubes).", this, laborigin.X, laborigin.Y);
                    break;
                case "ManifoldCheck":
                    this.toolTip.Show("Enabling this flag tells the reconstructor to add the polygon barycenter when triangulating polygons with more than three vertices.", this, laborigin.X, laborigin.Y);
                    break;
                case "NormalNeighborsCheck":
                    this.toolTip.Show("Set the number of k nearest neighbors to use for the feature estimation.", this, laborigin.X, laborigin.Y);
                    break;
                case "NormalsRadiusCheck":
                    this.toolTip.Show("Set the sphere radius that is to be used for determining the k-nearest neighbors used for the feature estimation.", this, laborigin.X, laborigin.Y);
                    break;
                case "AdvancedCheck":
                    this.toolTip.Show("Enables the configuration of the advanced settings for Poisson reconstruction.\nNOTE: Better to leave it with default settings if not sure what options to modify.", this, laborigin.X, laborigin.Y);
                    break;
                case "NormalsConsistencyCheck":
                    this.toolTip.Show("Set it to true only if you know that all normals are oriented correctly.", this, laborigin.X, laborigin.Y);
                    break;
                case "TripletscheckBox":
                    this.toolTip.Show("Use a density estimation of triplets generation. If not sure, leave it on default.", this, laborigin.X, laborigin.Y);
                    break;
                // Any hover-wired checkbox whose Name is not listed above shows no tooltip.
                default:
                    break;
            }
        }

        /// <summary>
        /// Event to handle the mouse leaving the checkbox
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void Check_MouseLeave(object sender, EventArgs e)
        {
            this.toolTip.Hide(this);
        }

        /// <summary>
        /// Event to handle the PoligonalFit checkbox event
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void PolynomialFitCheck_CheckedChanged(object sender, EventArgs e)
        {
            // PolynomialFitCheck starts checked in the designer, so both order controls start with
            // Enabled true. They only become usable once CommonUpsample, their group box, is
            // enabled.
            if ((sender as CheckBox).Checked)
            {
                this.PolynomialOrder.Enabled = true;
                this.PolynomialOrderValue.Enabled = true;
            }
            else
            {
                this.PolynomialOrder.Enabled = false;
                this.PolynomialOrderValue.Enabled = false;
            }
        }

        /// <summary>
        /// Event to handle the mesh checkbox event
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void GenerateMeshCheck_CheckedChanged(object sender, EventArgs e)
        {
            // MeshMethods starts at index 0, so checking Generate Mesh always enables exactly one
            // of the Poisson and Greedy Projection boxes.
            if ((sender as CheckBox).Checked)
            {
                this.MeshMethods.Enabled = true;
                this.MethodMesh.Enabled = true;
                // Index 0 is Poisson and 1 is Greedy Projection, in the designer's item order. The
                // same mapping is used in MeshMethods_SelectedIndexChanged.
                switch (this.MeshMethods.SelectedIndex)
                {
                    case 0:
                        this.PoissonBox.Enabled = true;
                        this.GreedyProjectionBox.Enabled = false;
                        break;
                    case 1:
                        this.PoissonBox.Enabled = false;
                        this.GreedyProjectionBox.Enabled = true;
                        break;
                }
            }
            else
            {
                // Disabling PoissonBox also greys out AdvancedBox inside it, while AdvancedCheck
                // and AdvancedBox's own Enabled flag keep their values for when meshing is checked
                // again.
                this.MeshMethods.Enabled = false;
                this.MethodMesh.Enabled = false;
                this.PoissonBox.Enabled = false;
                this.GreedyProjectionBox.Enabled = false;
            }
        }

        /// <summary>
        /// Event to handle the estimation of normals of the pointcloud
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void NormalCheck_CheckedChanged(object sender, EventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (checkbox.Checked)
            {
                this.EstNormalsMethod.Enabled = true;
                this.EstNormalsMethodComboBox.Enabled = true;
                // Index 0 is the least-squares method and 1 is the randomized Hough method. For
                // index 0, only the value box of the checked search mode is enabled.
                if (this.EstNormalsMethodComboBox.SelectedIndex == 0)
                {
                    this.LeastSquareBox.Enabled = true;
                    this.RHTBox.Enabled = false;
                    // Only the value box of the checked mode is enabled here, and the other one is
                    // not touched because the pair handlers have already left it disabled. With
                    // the designer defaults, where neighbors is checked, this enables
                    // LeastSquareBox and NearNeighborsValue while NormalRadiusValue stays
                    // disabled.
                    if (this.NormalNeighborsCheck.Checked)
                    {
                        this.NearNeighborsValue.Enabled = true;
                    }
                    else
                    {
                        this.NormalRadiusValue.Enabled = true;
                    }
                }
                else if (this.EstNormalsMethodComboBox.SelectedIndex == 1)
                {
                    this.LeastSquareBox.Enabled = false;
                    this.RHTBox.Enabled = true;
                }
            }
            else
            {
                // NearNeighborsValue and NormalRadiusValue keep their own Enabled flags here. They
                // only look disabled because LeastSquareBox is disabled.
                this.EstNormalsMethod.Enabled = false;
                this.EstNormalsMethodComboBox.Enabled = false;
                this.LeastSquareBox.Enabled = false;
                this.RHTBox.Enabled = false;
            }
        }

        /// <summary>
        /// Event to handle the use normals radius search checkbox
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void NormalsRadiusCheck_CheckedChanged(object sender, EventArgs e)
        {
            // This box and NormalNeighborsCheck are kept opposite. Setting the other box fires its
            // handler, which sets this one to the state it already has. CheckBox raises
            // CheckedChanged only on a real change, so the pair settles after one round.
            if (this.NormalsRadiusCheck.Checked)
            {
                // Example: the user checks radius. This branch unchecks neighbors, and the
                // neighbors handler then enables NormalRadiusValue. Back here, NearNeighborsValue
                // is disabled, which leaves only the radius value editable.
                this.NormalNeighborsCheck.Checked = false;
                this.NearNeighborsValue.Enabled = false;
            }
            else
            {
                // Unchecking radius directly checks neighbors again, so the user can never clear
                // both modes.
                this.NormalNeighborsCheck.Checked = true;
                this.NearNeighborsValue.Enabled = true;
            }
        }

        /// <summary>
        /// Event to handle the use normals neighbors checkbox
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void NormalNeighborsCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Mirror of NormalsRadiusCheck_CheckedChanged: exactly one of the two search modes
            // stays checked.
            if (this.NormalNeighborsCheck.Checked)
            {
                // This handler has not run for the designer start state, with neighbors checked
                // and radius clear, which is why both value boxes start disabled.
                this.NormalsRadiusCheck.Checked = false;
                this.NormalRadiusValue.Enabled = false;
            }
            else
            {
                this.NormalsRadiusCheck.Checked = true;
                this.NormalRadiusValue.Enabled = true;
            }
        }

        /// <summary>
        /// Event to handle the meshing method
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void MeshMethods_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MeshMethods is enabled only while Generate Mesh is checked, so this switch only runs
            // with meshing on. It leaves AdvancedBox and its checkbox untouched.
            switch ((sender as ComboBox).SelectedIndex)
            {
                case 0:
                    this.PoissonBox.Enabled = true;
                    this.GreedyProjectionBox.Enabled = false;
                    break;
                case 1:
                    this.PoissonBox.Enabled = false;
                    this.GreedyProjectionBox.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Event to handle the advanced poisson reconstruction parameters
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void AdvancedCheck_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as CheckBox).Checked)
            {
                // AdvancedBox sits inside PoissonBox, so its fields are usable only when meshing
                // is checked, Poisson is chosen and this box is checked. info.advanced is copied
                // in every case.
                this.AdvancedBox.Enabled = true;
            }
            else
            {
                this.AdvancedBox.Enabled = false;
            }
        }

        /// <summary>
        /// Event to handle the Cancel button event
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void Cancel_Click(object sender, EventArgs e)
        {
            // Nothing is queued and the cloud is not touched. The values entered are lost with the
            // form.
            this.Close();
        }

        /// <summary>
        /// Handles the editing of the pointcloud with the specified parameters
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void Apply_Click(object sender, EventArgs e)
        {
            // Set to true further down, and only for a mesh request with a non-empty selection.
            bool onlySelected = false;
            // At least one of the six top-level options must be checked, otherwise nothing is
            // queued and the dialog stays open.
            if (!this.OutliarsCheck.Checked && !this.UpsamplingCheck.Checked && !this.GenerateMeshCheck.Checked && !this.NormalCheck.Checked && !this.DownsamplingcheckBox.Checked && !this.ReorientatioCheckBox.Checked)
            {
                // Example: with nothing checked this message appears. Checking only Remove
                // Outliers passes all three checks and queues a job with is3Dmodel false.
                EMessageBox.Show("You have to select at least one option before you continue");
                return;
            }

            // Meshing depends on estimated normals, so a mesh request without "Estimate Normals"
            // is refused before anything is queued.
            if (this.GenerateMeshCheck.Checked && !this.NormalCheck.Checked)
            {
                EMessageBox.Show("Click estimate normals to proceed with the mesh generation");
                return;
            }

            // With the rule above, any request that involves normals or reorientation must also
            // mesh, and meshing needs normals. Reorientation therefore always comes with both
            // normals and a mesh.
            if (this.ReorientatioCheckBox.Checked || this.NormalCheck.Checked)
            {
                // Example: Estimate Normals together with Generate Mesh passes, while Estimate
                // Normals or Ensure Normals Orientation without a mesh stops here.
                if (!this.GenerateMeshCheck.Checked)
                {
                    EMessageBox.Show("No need to estimate only normals since NaviModel does not support normals yet. Please select also to generate the mesh");
                    return;
                }
            }

            // Set on the shared cloud before the job is queued, so it reflects this request even
            // if the job has not started yet.
            if (this.GenerateMeshCheck.Checked)
            {
                // Every rejecting return is above, so a refused request never changes is3Dmodel.
                this.cloud.is3Dmodel = true;
            }
            else
            {
                this.cloud.is3Dmodel = false;
            }

            // Points and selection are read at Apply time, on the dialog's call, not inside the
            // job.
            var points = this.cloud.GetAllxyzPoints();
            // ToList runs the enumeration now, so the job receives a fixed list of the points
            // selected at the moment Apply was pressed.
            var selectedPoints = this.cloud.getSelectedPoints("Collect Selected").ToList();
            // The selection is used on its own only when a mesh is requested and at least one
            // point is selected. Otherwise the whole cloud is written.
            if (selectedPoints != null && selectedPoints.Count > 0 && this.GenerateMeshCheck.Checked)
            {
                // Example: with 40 points selected and mesh checked, only those points are meshed.
                // With 40 selected but no mesh, the whole cloud is written.
                onlySelected = true;
            }

            // All control values are copied into info here, before the form closes, so the queued
            // job never touches a control.
            InfoStructure info = new InfoStructure();
            // Must run before Close, because it reads every control and the form is closed right
            // after the job is queued.
            this.AssignValuesToTheParameters(info);
            // The command is queued, not run, so Apply returns right away. The delegate captures
            // the lists and flags taken above, so later changes to the cloud's selection do not
            // reach this job.
            GlobalSingleton.CmdManager.Add("Prepare PointCloud", new simpleCommand(delegate (object o, progressCallback cb)
            {
                // The command's object argument is ignored. cb is passed on for progress messages,
                // and GenerateMesh calls it with ?.Invoke, so a null callback is allowed.
                this.GenerateMesh(cb, points, selectedPoints, this.cloud, onlySelected, info);
            }));
            // Closes without waiting for the queued job.
            this.Close();
        }

        /// <summary>
        /// Works only from its parameters and never reads this dialog's controls, so it can run
        /// after the form has closed. It fills info.filepath, filename, pcdpath and minValues, and
        /// replaces the local points list.
        /// </summary>
        private void GenerateMesh(progressCallback cb, List<EVector3D> points, List<EVector3D> selected, MemoryPointCloud cloud, bool onlySelected, InfoStructure info)
        {
            // Set up the inputs and outputs
            cb?.Invoke(-1, "Preparing point cloud");
            // Becomes true only for a stored path ending in .pc. It is then passed to whichever
            // PCD writer runs below.
            bool container = false;
            // selFileInfo is read inside the queued job, so it reflects the cloud when the job
            // runs, not when Apply was pressed.
            string oldpath = cloud.selFileInfo.filepath;
            // With no stored path, output goes to the documents folder. The path itself is read
            // through cloud.selFileInfo, which must not be null.
            if (oldpath != null)
            {
                // The extension test is an exact, case-sensitive string match that includes the
                // dot. Only a path ending in ".pc" marks the cloud as a container.
                if (Path.GetExtension(oldpath) == ".pc")
                {
                    container = true;
                }

                // Example: a stored path of scans/site.pc gives filepath scans and container true,
                // while scans/site.PC gives the same filepath with container false.
                info.filepath = Path.GetDirectoryName(oldpath);
            }
            else
            {
                info.filepath = EUtil.GetDocumentsFolder();
            }

            // Base name for the written files. It is suffixed further down when only the
            // selection is meshed.
            info.filename = cloud.Label;
            info.pcdpath = EUtil.getTempFolder(null);

            // Reassigning the parameter replaces only this method's local list. The list captured
            // in Apply's delegate keeps referring to the original.
            points = cloud.getUniguePoints(points);
            // Runs before the minimum search, so info.minValues and the shift below use the
            // coordinates this call leaves in the list, not the cloud's original ones. Moving this
            // line after the loop would change every offset handed on.
            Geometry.Scale(points, 0.01);
            //// Get the minimum X, Y and Z values
            var minvalues = new EVector3D(double.MaxValue, double.MaxValue, double.MaxValue);

            // With an empty list the loop never runs, so minvalues stays at double.MaxValue on all
            // three axes and that value is what goes into info.minValues.
            foreach (EVector3D entry in points)
            {
                // The three axes are tracked separately, so the minimum need not be any actual
                // point. For example, (3, 7, 2) and (1, 9, 4) give minvalues (1, 7, 2).
                if (entry.x < minvalues.X)
                {
                    minvalues.X = entry.x;
                }

                if (entry.y < minvalues.Y)
                {
                    minvalues.Y = entry.y;
                }

                if (entry.z < minvalues.Z)
                {
                    minvalues.Z = entry.z;
                }
            }

            // The offset is kept on info so it travels with the arguments written for the external
            // step. It must be set before WriteExternalProcessArguments runs.
            info.minValues = new EVector3D(minvalues);
            // Moves every point by the same per-axis minimum, so the smallest value on each axis
            // becomes zero. For example, x values 5.2, 6.0 and 7.0 become 0, 0.8 and 1.8.
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = points[i] - minvalues;
            }

            // When only the selection is meshed, the full cloud file is never written. Only the
            // selected-points file below is produced.
            if (!onlySelected)
            {
                // Create the PCD file from the input points
                MemoryPointCloud.CreatePCDFile(cloud, points, info.filename, container);
            }
            // Otherwise only the selection taken at Apply time is meshed
            else
            {
                // Create the PCD file from the selected points
                info.filename = info.filename + "(Selected)";
                // The selected list was neither scaled nor shifted in this method. minvalues is
                // passed so this file gets the same offset as the full cloud. The list goes by
                // ref, so the call may replace it.
                MemoryPointCloud.CreatePCDOnSelected(cloud, info.filename, ref selected, minvalues, container);
            }

            // Must follow every change to info: filepath, filename with its suffix, pcdpath and
            // minValues. Anything set after this line is not in the written arguments.
            cloud.WriteExternalProcessArguments(info);
            // Start the editing
            GlobalSingleton.MF_Invoke(delegate
            {
                // cloud.DoEditing is passed to ProgressForm.Start as the work to run, with
                // GlobalSingleton.MF as owner. It is started only after the arguments above have
                // been written.
                ProgressForm.Start("Editing", "Editing the point cloud", cloud.DoEditing, true, null, GlobalSingleton.MF);
            });
        }

        /// <summary>
        /// Copies every control whether or not its section is enabled. The consumer must check the
        /// matching bool flag before it uses a value.
        /// </summary>
        private void AssignValuesToTheParameters(InfoStructure info)
        {
            // Each assignment reads one control and writes one field, so their order does not
            // matter. Reading a control raises none of the handlers above.
            info.outliars = this.OutliarsCheck.Checked;
            // Combo positions are stored as decimal indices, and -1 if nothing is selected. They
            // follow the item order set in the designer.
            info.outliarsMethod = this.OutliarsMethods.SelectedIndex;
            info.meanKvalue = this.MeanKvalue.Value;
            info.stdDevMult = this.StdDevMultValue.Value;
            info.downsampling = this.DownsamplingcheckBox.Checked;
            info.downsamplingMethod = this.DownsamplingcomboBox.SelectedIndex;
            info.leafSizeX = this.LeafSizeValueX.Value;
            info.leafSizeY = this.LeafSizeValueY.Value;
            info.leafSizeZ = this.LeafSizeValueZ.Value;
            info.minPtsPerVoxel = this.MinimumPtsPerVoxValue.Value;
            info.upsampling = this.UpsamplingCheck.Checked;
            info.mlsMethod = this.MLSMethods.SelectedIndex;
            info.upsampleSearchRadius = this.SearchRadiusValue.Value;
            info.polynomialFit = this.PolynomialFitCheck.Checked;
            info.polynomialOrder = this.PolynomialOrderValue.Value;
            info.upsamplingRadius = this.UpsampleRadiusValue.Value;
            info.upsamplingStepSize = this.UpsampleStepSize.Value;
            info.pointDensity = this.PointDensityValue.Value;
            info.voxelSize = this.VoxelSizeValue.Value;
            info.iterations = this.IterationsValue.Value;
            info.estNormals = this.NormalCheck.Checked;
            info.normalsMethod = this.EstNormalsMethodComboBox.SelectedIndex;
            // The radius and neighbors handlers keep exactly one of these two flags true. With the
            // designer defaults, normalsNeigh is true and normalsRadius is false.
            info.normalsRadius = this.NormalsRadiusCheck.Checked;
            info.normalsRadiusValue = this.NormalRadiusValue.Value;
            info.normalsNeigh = this.NormalNeighborsCheck.Checked;
            info.normalsNeighSize = this.NearNeighborsValue.Value;
            // The viewpoint flag comes from the "Advanced" checkbox in the least-squares box, not
            // from a control named for the viewpoint.
            info.viewpoint = this.advancedLSPCheckBox.Checked;
            info.viewpointX = this.viewpointXvalue.Value;
            info.viewpointY = this.viewpointYvalue.Value;
            info.viewpointZ = this.viewpointZvalue.Value;
            info.planes = this.PlanesRHTvalue.Value;
            info.normalsAngle = this.AngleRHTvalue.Value;
            info.rotation = this.RotationRHTvalue.Value;
            info.neighSize = this.NeighSizeRHTvalue.Value;
            info.accumulator = this.AccumulatorRHTvalue.Value;
            info.neighDensity = this.NeighDenseRHTvalue.Value;
            info.triplets = this.TripletscheckBox.Checked;
            info.reorientNormals = this.ReorientatioCheckBox.Checked;
            // Same pairing for reorientation. With the designer defaults, reorientNormalsNeigh is
            // true and reorientNormalsRadius is false.
            info.reorientNormalsRadius = this.ReorientationRadiusCheckBox.Checked;
            info.reorientRadius = this.ReorientationRadiusValue.Value;
            info.reorientNormalsNeigh = this.ReorientationNeighCheckBox.Checked;
            info.reorientNeigh = this.ReorientationNeighValue.Value;
            info.generateMesh = this.GenerateMeshCheck.Checked;
            // Both the Poisson values below and the greedy projection values further down are
            // copied, whichever method is chosen.
            info.meshMethod = this.MeshMethods.SelectedIndex;
            info.depth = this.DepthValue.Value;
            info.advanced = this.AdvancedCheck.Checked;
            info.pointWeight = this.PointWeightValue.Value;
            info.scale = this.ScaleValue.Value;
            info.solverDivide = this.SolverDivideValue.Value;
            info.isoDivide = this.IsoDivideValue.Value;
            info.nodeSamples = this.NodeSamplesValue.Value;
            info.degree = this.DegreeValue.Value;
            info.confidence = this.ConfidenceCheck.Checked;
            info.outputPolygons = this.OutputPolygonsCheck.Checked;
            info.manifold = this.ManifoldCheck.Checked;
            info.searchRadiusGD = this.SearchRadiusGDvalue.Value;
            info.maxNearNeigh = this.MaxNearNeighGDvalue.Value;
            info.maxSurfaceAngle = this.MaxSurfaceAngleGDvalue.Value;
            info.multiplier = this.MultiplierGDvalue.Value;
            info.maxAngle = this.MaxAngleGDvalue.Value;
            info.minAngle = this.MinAngleGDvalue.Value;
            info.normalsConsistency = this.NormalsConsistencyCheck.Checked;
        }

        /// <summary>
        /// Event to handle the downsampling method for the pointcloud
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void DownsamplingcheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Wired only to DownsamplingcheckBox. Unchecking disables every control in the section
            // but keeps their values.
            if ((sender as CheckBox).Checked)
            {
                // Mirror of the upsampling handler. While downsampling is checked, upsampling
                // cannot be selected.
                if (this.UpsamplingCheck.Enabled == true)
                {
                    // While this box is checked, UpsamplingCheck stays disabled and cannot be
                    // checked, which is the other half of the mutual exclusion.
                    this.UpsamplingCheck.Enabled = false;
                }

                this.DownSampleMethod.Enabled = true;
                this.DownsamplingcomboBox.Enabled = true;
                // DownsamplingcomboBox has a single item preselected by the designer, so this test
                // passes and the leaf size and minimum points controls unlock at once.
                if (this.DownsamplingcomboBox.SelectedItem != null)
                {
                    this.LeafSize.Enabled = true;
                    this.LeafSizeX.Enabled = true;
                    this.LeafSizeY.Enabled = true;
                    this.LeafSizeZ.Enabled = true;
                    this.LeafSizeValueX.Enabled = true;
                    this.LeafSizeValueY.Enabled = true;
                    this.LeafSizeValueZ.Enabled = true;
                    this.MinimumPointsPerVoxel.Enabled = true;
                    this.MinimumPtsPerVoxValue.Enabled = true;
                }
            }
            else
            {
                this.DownSampleMethod.Enabled = false;
                this.DownsamplingcomboBox.Enabled = false;
                this.LeafSize.Enabled = false;
                this.LeafSizeX.Enabled = false;
                this.LeafSizeY.Enabled = false;
                this.LeafSizeZ.Enabled = false;
                this.LeafSizeValueX.Enabled = false;
                this.LeafSizeValueY.Enabled = false;
                this.LeafSizeValueZ.Enabled = false;
                this.MinimumPointsPerVoxel.Enabled = false;
                this.MinimumPtsPerVoxValue.Enabled = false;
                // This is the only place that gives upsampling back after downsampling had been
                // checked.
                this.UpsamplingCheck.Enabled = true;
            }
        }

        /// <summary>
        /// Event to handle the estimation of point cloud normals method
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void EstNormalsMethodComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Runs only while Estimate Normals is checked, because the combo is disabled
            // otherwise. Switching back to index 0 enables LeastSquareBox but leaves its value
            // boxes as the pair handlers last set them.
            switch ((sender as ComboBox).SelectedIndex)
            {
                case 0:
                    this.LeastSquareBox.Enabled = true;
                    this.RHTBox.Enabled = false;
                    break;
                case 1:
                    this.LeastSquareBox.Enabled = false;
                    this.RHTBox.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Event to handle reorient normals of the point cloud checkbox
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void ReorientatioCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The value box that gets enabled follows the radius checkbox. When radius is
            // unchecked, the neighbor count is used.
            if ((sender as CheckBox).Checked)
            {
                // The two mode checkboxes start disabled in the designer, and this handler is the
                // only place that enables them.
                this.ReorientationRadiusCheckBox.Enabled = true;
                this.ReorientationNeighCheckBox.Enabled = true;
                // With the designer defaults, where neighbors is checked, checking reorientation
                // enables ReorientationNeighValue and keeps the radius value disabled.
                if (this.ReorientationRadiusCheckBox.Checked)
                {
                    this.ReorientationRadiusValue.Enabled = true;
                    this.ReorientationNeighValue.Enabled = false;
                }
                else
                {
                    this.ReorientationRadiusValue.Enabled = false;
                    this.ReorientationNeighValue.Enabled = true;
                }
            }
            else
            {
                this.ReorientationRadiusCheckBox.Enabled = false;
                this.ReorientationNeighCheckBox.Enabled = false;
                this.ReorientationRadiusValue.Enabled = false;
                this.ReorientationNeighValue.Enabled = false;
            }
        }

        /// <summary>
        /// Event to handle reorient normals using radius value
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void ReorientationRadiusCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Writing this box's own Checked with its current value raises no event. Writing the
            // neighbor box fires its handler once, and that handler then finds this box already in
            // the state it wants.
            if (this.ReorientationRadiusCheckBox.Checked)
            {
                this.ReorientationRadiusCheckBox.Checked = true;
                this.ReorientationRadiusValue.Enabled = true;
                // Example: the user checks radius. This line unchecks neighbors, and the neighbors
                // handler disables ReorientationNeighValue and re-asserts radius, which raises no
                // event. The result is radius checked with only its value editable.
                this.ReorientationNeighCheckBox.Checked = false;
                this.ReorientationNeighValue.Enabled = false;
            }
            else
            {
                this.ReorientationRadiusCheckBox.Checked = false;
                this.ReorientationRadiusValue.Enabled = false;
                this.ReorientationNeighCheckBox.Checked = true;
                this.ReorientationNeighValue.Enabled = true;
            }
        }

        /// <summary>
        /// Event to handle reorient normals using neighbords checkbox
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void ReorientationNeighCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Keeps exactly one of radius and nearest neighbors checked. The designer starts with
            // nearest neighbors checked and radius unchecked.
            if (this.ReorientationNeighCheckBox.Checked)
            {
                // Unchecking neighbors directly checks radius again, so both modes can never be
                // clear at once.
                this.ReorientationRadiusCheckBox.Checked = false;
                this.ReorientationRadiusValue.Enabled = false;
                this.ReorientationNeighCheckBox.Checked = true;
                this.ReorientationNeighValue.Enabled = true;
            }
            else
            {
                this.ReorientationNeighCheckBox.Checked = false;
                this.ReorientationNeighValue.Enabled = false;
                this.ReorientationRadiusCheckBox.Checked = true;
                this.ReorientationRadiusValue.Enabled = true;
            }
        }

        /// <summary>
        /// Event to handle the advanced viewpoint values for the point cloud
        /// </summary>
        /// <param name="sender">Sender: the widget that established the event</param>
        /// <param name="e">Event arguments</param>
        private void advancedLSPCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The Checked state of this box is what AssignValuesToTheParameters stores as
            // info.viewpoint. The viewpoint controls start disabled in the designer and are usable
            // only while LeastSquareBox is also enabled.
            if (this.advancedLSPCheckBox.Checked)
            {
                this.viewpoint.Enabled = true;
                this.viewpointX.Enabled = true;
                this.viewpointY.Enabled = true;
                this.viewpointZ.Enabled = true;
                this.viewpointXvalue.Enabled = true;
                this.viewpointYvalue.Enabled = true;
                this.viewpointZvalue.Enabled = true;
            }
            else
            {
                this.viewpoint.Enabled = false;
                this.viewpointX.Enabled = false;
                this.viewpointY.Enabled = false;
                this.viewpointZ.Enabled = false;
                this.viewpointXvalue.Enabled = false;
                this.viewpointYvalue.Enabled = false;
                this.viewpointZvalue.Enabled = false;
            }
        }

        /// <summary>
        /// Event to handle the dispose of the pointcloud mesh window options
        /// </summary>
        /// <param name="disposing">Disposing: if the widget is being disposed or not</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip, which is released here together with the form.
            if (disposing && (this.components != null))
            {
                // Only called with disposing true, so the tooltip is left alone when the form is
                // finalized.
                this.components.Dispose();
            }

            // Runs whether or not components exists, so the form's own resources are always
            // released.
            base.Dispose(disposing);
        }

        // NOTE: UI stuff here!!
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PointCloudMeshOptions));
            this.OutliarsBox = new System.Windows.Forms.GroupBox();
            this.StdDevMultValue = new System.Windows.Forms.NumericUpDown();
            this.StdDevMult = new System.Windows.Forms.Label();
            this.MeanKvalue = new System.Windows.Forms.NumericUpDown();
            this.MeanK = new System.Windows.Forms.Label();
            this.OutliarsCheck = new System.Windows.Forms.CheckBox();
            this.OutliarsMethods = new System.Windows.Forms.ComboBox();
            this.Methods = new System.Windows.Forms.Label();
            this.UpsamplingBox = new System.Windows.Forms.GroupBox();
            this.VGD = new System.Windows.Forms.GroupBox();
            this.IterationsValue = new System.Windows.Forms.NumericUpDown();
            this.VoxelSizeValue = new System.Windows.Forms.NumericUpDown();
            this.DilationIterations = new System.Windows.Forms.Label();
            this.DilationVoxelSize = new System.Windows.Forms.Label();
            this.RUD = new System.Windows.Forms.GroupBox();
            this.PointDensityValue = new System.Windows.Forms.NumericUpDown();
            this.PointDensity = new System.Windows.Forms.Label();
            this.SLP = new System.Windows.Forms.GroupBox();
            this.UpsampleStepSize = new System.Windows.Forms.NumericUpDown();
            this.UpsamplingRadius = new System.Windows.Forms.Label();
            this.UpsampleRadiusValue = new System.Windows.Forms.NumericUpDown();
            this.UpsamplingStepSize = new System.Windows.Forms.Label();
            this.CommonUpsample = new System.Windows.Forms.GroupBox();
            this.SearchRadius = new System.Windows.Forms.Label();
            this.SearchRadiusValue = new System.Windows.Forms.NumericUpDown();
            this.PolynomialFitCheck = new System.Windows.Forms.CheckBox();
            this.PolynomialOrder = new System.Windows.Forms.Label();
            this.PolynomialOrderValue = new System.Windows.Forms.NumericUpDown();
            this.MLSMethods = new System.Windows.Forms.ComboBox();
            this.MLS = new System.Windows.Forms.Label();
            this.UpsamplingCheck = new System.Windows.Forms.CheckBox();
            this.MeshBox = new System.Windows.Forms.GroupBox();
            this.GreedyProjectionBox = new System.Windows.Forms.GroupBox();
            this.NormalsConsistencyCheck = new System.Windows.Forms.CheckBox();
            this.MinAngleGDvalue = new System.Windows.Forms.NumericUpDown();
            this.MinAngleGD = new System.Windows.Forms.Label();
            this.MaxAngleGDvalue = new System.Windows.Forms.NumericUpDown();
            this.MaxAngle = new System.Windows.Forms.Label();
            this.MaxSurfaceAngleGDvalue = new System.Windows.Forms.NumericUpDown();
            this.MaxSurfaceAngleGD = new System.Windows.Forms.Label();
            this.SearchRadiusGDvalue = new System.Windows.Forms.NumericUpDown();
            this.SearchRadiusGD = new System.Windows.Forms.Label();
            this.MaxNearNeighGDvalue = new System.Windows.Forms.NumericUpDown();
            this.MaxNearNeighGD = new System.Windows.Forms.Label();
            this.MultiplierGDvalue = new System.Windows.Forms.NumericUpDown();
            this.MultiplierGD = new System.Windows.Forms.Label();
            this.PoissonBox = new System.Windows.Forms.GroupBox();
            this.AdvancedBox = new System.Windows.Forms.GroupBox();
            this.ManifoldCheck = new System.Windows.Forms.CheckBox();
            this.OutputPolygonsCheck = new System.Windows.Forms.CheckBox();
            this.ConfidenceCheck = new System.Windows.Forms.CheckBox();
            this.DegreeValue = new System.Windows.Forms.NumericUpDown();
            this.NodeSamplesValue = new System.Windows.Forms.NumericUpDown();
            this.IsoDivideValue = new System.Windows.Forms.NumericUpDown();
            this.Degree = new System.Windows.Forms.Label();
            this.SamplesPrNode = new System.Windows.Forms.Label();
            this.IsoDivide = new System.Windows.Forms.Label();
            this.SolverDivideValue = new System.Windows.Forms.NumericUpDown();
            this.ScaleValue = new System.Windows.Forms.NumericUpDown();
            this.PointWeightValue = new System.Windows.Forms.NumericUpDown();
            this.SolverDivide = new System.Windows.Forms.Label();
            this.ScalePoisson = new System.Windows.Forms.Label();
            this.PointWeight = new System.Windows.Forms.Label();
            this.AdvancedCheck = new System.Windows.Forms.CheckBox();
            this.DepthValue = new System.Windows.Forms.NumericUpDown();
            this.Depth = new System.Windows.Forms.Label();
            this.MeshMethods = new System.Windows.Forms.ComboBox();
            this.MethodMesh = new System.Windows.Forms.Label();
            this.GenerateMeshCheck = new System.Windows.Forms.CheckBox();
            this.NearNeighborsValue = new System.Windows.Forms.NumericUpDown();
            this.NormalNeighborsCheck = new System.Windows.Forms.CheckBox();
            this.NormalRadiusValue = new System.Windows.Forms.NumericUpDown();
            this.NormalsRadiusCheck = new System.Windows.Forms.CheckBox();
            this.NormalCheck = new System.Windows.Forms.CheckBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.Apply = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.NormalsBox = new System.Windows.Forms.GroupBox();
            this.RHTBox = new System.Windows.Forms.GroupBox();
            this.TripletscheckBox = new System.Windows.Forms.CheckBox();
            this.AngleRHTvalue = new System.Windows.Forms.NumericUpDown();
            this.AngleRHT = new System.Windows.Forms.Label();
            this.NeighDenseRHTvalue = new System.Windows.Forms.NumericUpDown();
            this.NeighDensityRHT = new System.Windows.Forms.Label();
            this.NeighSizeRHTvalue = new System.Windows.Forms.NumericUpDown();
            this.NeighSizeRHT = new System.Windows.Forms.Label();
            this.RotationRHTvalue = new System.Windows.Forms.NumericUpDown();
            this.RotationRHT = new System.Windows.Forms.Label();
            this.AccumulatorRHTvalue = new System.Windows.Forms.NumericUpDown();
            this.AccumulatorRHT = new System.Windows.Forms.Label();
            this.PlanesRHTvalue = new System.Windows.Forms.NumericUpDown();
            this.PlanesRHT = new System.Windows.Forms.Label();
            this.LeastSquareBox = new System.Windows.Forms.GroupBox();
            this.advancedLSPCheckBox = new System.Windows.Forms.CheckBox();
            this.viewpointZvalue = new System.Windows.Forms.NumericUpDown();
            this.viewpointZ = new System.Windows.Forms.Label();
            this.viewpointYvalue = new System.Windows.Forms.NumericUpDown();
            this.viewpointY = new System.Windows.Forms.Label();
            this.viewpointXvalue = new System.Windows.Forms.NumericUpDown();
            this.viewpointX = new System.Windows.Forms.Label();
            this.viewpoint = new System.Windows.Forms.Label();
            this.EstNormalsMethodComboBox = new System.Windows.Forms.ComboBox();
            this.EstNormalsMethod = new System.Windows.Forms.Label();
            this.DownsamplingBox = new System.Windows.Forms.GroupBox();
            this.MinimumPtsPerVoxValue = new System.Windows.Forms.NumericUpDown();
            this.MinimumPointsPerVoxel = new System.Windows.Forms.Label();
            this.LeafSizeValueZ = new System.Windows.Forms.NumericUpDown();
            this.LeafSizeZ = new System.Windows.Forms.Label();
            this.LeafSizeY = new System.Windows.Forms.Label();
            this.LeafSizeX = new System.Windows.Forms.Label();
            this.LeafSizeValueY = new System.Windows.Forms.NumericUpDown();
            this.LeafSizeValueX = new System.Windows.Forms.NumericUpDown();
            this.LeafSize = new System.Windows.Forms.Label();
            this.DownsamplingcomboBox = new System.Windows.Forms.ComboBox();
            this.DownSampleMethod = new System.Windows.Forms.Label();
            this.DownsamplingcheckBox = new System.Windows.Forms.CheckBox();
            this.ReorientationBox = new System.Windows.Forms.GroupBox();
            this.ReorientationNeighValue = new System.Windows.Forms.NumericUpDown();
            this.ReorientationNeighCheckBox = new System.Windows.Forms.CheckBox();
            this.ReorientationRadiusValue = new System.Windows.Forms.NumericUpDown();
            this.ReorientationRadiusCheckBox = new System.Windows.Forms.CheckBox();
            this.ReorientatioCheckBox = new System.Windows.Forms.CheckBox();
            this.OutliarsBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StdDevMultValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MeanKvalue)).BeginInit();
            this.UpsamplingBox.SuspendLayout();
            this.VGD.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.IterationsValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.VoxelSizeValue)).BeginInit();
            this.RUD.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PointDensityValue)).BeginInit();
            this.SLP.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UpsampleStepSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UpsampleRadiusValue)).BeginInit();
            this.CommonUpsample.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SearchRadiusValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PolynomialOrderValue)).BeginInit();
            this.MeshBox.SuspendLayout();
            this.GreedyProjectionBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MinAngleGDvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxAngleGDvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxSurfaceAngleGDvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SearchRadiusGDvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxNearNeighGDvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MultiplierGDvalue)).BeginInit();
            this.PoissonBox.SuspendLayout();
            this.AdvancedBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DegreeValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NodeSamplesValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.IsoDivideValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SolverDivideValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScaleValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PointWeightValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DepthValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NearNeighborsValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NormalRadiusValue)).BeginInit();
            this.NormalsBox.SuspendLayout();
            this.RHTBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AngleRHTvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NeighDenseRHTvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NeighSizeRHTvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RotationRHTvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.AccumulatorRHTvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PlanesRHTvalue)).BeginInit();
            this.LeastSquareBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewpointZvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewpointYvalue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewpointXvalue)).BeginInit();
            this.DownsamplingBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MinimumPtsPerVoxValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeafSizeValueZ)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeafSizeValueY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeafSizeValueX)).BeginInit();
            this.ReorientationBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ReorientationNeighValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReorientationRadiusValue)).BeginInit();
            this.SuspendLayout();
            // 
            // OutliarsBox
            // 
            this.OutliarsBox.Controls.Add(this.StdDevMultValue);
            this.OutliarsBox.Controls.Add(this.StdDevMult);
            this.OutliarsBox.Controls.Add(this.MeanKvalue);
            this.OutliarsBox.Controls.Add(this.MeanK);
            this.OutliarsBox.Controls.Add(this.OutliarsCheck);
            this.OutliarsBox.Controls.Add(this.OutliarsMethods);
            this.OutliarsBox.Controls.Add(this.Methods);
            this.OutliarsBox.Location = new System.Drawing.Point(12, 12);
            this.OutliarsBox.Name = "OutliarsBox";
            this.OutliarsBox.Size = new System.Drawing.Size(328, 183);
            this.OutliarsBox.TabIndex = 0;
            this.OutliarsBox.TabStop = false;
            this.OutliarsBox.Text = "Outliers";
            // 
            // StdDevMultValue
            // 
            this.StdDevMultValue.Enabled = false;
            this.StdDevMultValue.Location = new System.Drawing.Point(106, 139);
            this.StdDevMultValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.StdDevMultValue.Name = "StdDevMultValue";
            this.StdDevMultValue.Size = new System.Drawing.Size(73, 22);
            this.StdDevMultValue.TabIndex = 6;
            this.StdDevMultValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // StdDevMult
            // 
            this.StdDevMult.AutoSize = true;
            this.StdDevMult.Enabled = false;
            this.StdDevMult.Location = new System.Drawing.Point(6, 141);
            this.StdDevMult.Name = "StdDevMult";
            this.StdDevMult.Size = new System.Drawing.Size(88, 17);
            this.StdDevMult.TabIndex = 5;
            this.StdDevMult.Text = "Std Dev Mult";
            this.StdDevMult.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.StdDevMult.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // MeanKvalue
            // 
            this.MeanKvalue.Enabled = false;
            this.MeanKvalue.Location = new System.Drawing.Point(106, 105);
            this.MeanKvalue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.MeanKvalue.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.MeanKvalue.Name = "MeanKvalue";
            this.MeanKvalue.Size = new System.Drawing.Size(73, 22);
            this.MeanKvalue.TabIndex = 4;
            this.MeanKvalue.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // MeanK
            // 
            this.MeanK.AutoSize = true;
            this.MeanK.Enabled = false;
            this.MeanK.Location = new System.Drawing.Point(6, 107);
            this.MeanK.Name = "MeanK";
            this.MeanK.Size = new System.Drawing.Size(56, 17);
            this.MeanK.TabIndex = 3;
            this.MeanK.Text = "Mean K";
            this.MeanK.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MeanK.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // OutliarsCheck
            // 
            this.OutliarsCheck.AutoSize = true;
            this.OutliarsCheck.Location = new System.Drawing.Point(9, 22);
            this.OutliarsCheck.Name = "OutliarsCheck";
            this.OutliarsCheck.Size = new System.Drawing.Size(135, 21);
            this.OutliarsCheck.TabIndex = 2;
            this.OutliarsCheck.Text = "Remove Outliers";
            this.OutliarsCheck.UseVisualStyleBackColor = true;
            this.OutliarsCheck.CheckedChanged += new System.EventHandler(this.OutliarsBox_CheckedChanged);
            // 
            // OutliarsMethods
            // 
            this.OutliarsMethods.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.OutliarsMethods.Enabled = false;
            this.OutliarsMethods.FormattingEnabled = true;
            this.OutliarsMethods.Items.AddRange(new object[] {
            "Statistical Outlier Removal"});
            this.OutliarsMethods.Location = new System.Drawing.Point(71, 68);
            this.OutliarsMethods.Name = "OutliarsMethods";
            this.OutliarsMethods.Size = new System.Drawing.Size(243, 24);
            this.OutliarsMethods.TabIndex = 1;
            this.OutliarsMethods.SelectedIndex = 0;
            // 
            // Methods
            // 
            this.Methods.AutoSize = true;
            this.Methods.Enabled = false;
            this.Methods.Location = new System.Drawing.Point(6, 71);
            this.Methods.Name = "Methods";
            this.Methods.Size = new System.Drawing.Size(59, 17);
            this.Methods.TabIndex = 0;
            this.Methods.Text = "Method:";
            // 
            // UpsamplingBox
            // 
            this.UpsamplingBox.Controls.Add(this.VGD);
            this.UpsamplingBox.Controls.Add(this.RUD);
            this.UpsamplingBox.Controls.Add(this.SLP);
            this.UpsamplingBox.Controls.Add(this.CommonUpsample);
            this.UpsamplingBox.Controls.Add(this.MLSMethods);
            this.UpsamplingBox.Controls.Add(this.MLS);
            this.UpsamplingBox.Controls.Add(this.UpsamplingCheck);
            this.UpsamplingBox.Location = new System.Drawing.Point(854, 12);
            this.UpsamplingBox.Name = "UpsamplingBox";
            this.UpsamplingBox.Size = new System.Drawing.Size(836, 183);
            this.UpsamplingBox.TabIndex = 1;
            this.UpsamplingBox.TabStop = false;
            this.UpsamplingBox.Text = "Upsampling";
            // 
            // VGD
            // 
            this.VGD.Controls.Add(this.IterationsValue);
            this.VGD.Controls.Add(this.VoxelSizeValue);
            this.VGD.Controls.Add(this.DilationIterations);
            this.VGD.Controls.Add(this.DilationVoxelSize);
            this.VGD.Enabled = false;
            this.VGD.Location = new System.Drawing.Point(651, 79);
            this.VGD.Name = "VGD";
            this.VGD.Size = new System.Drawing.Size(172, 96);
            this.VGD.TabIndex = 15;
            this.VGD.TabStop = false;
            this.VGD.Text = "VGD";
            // 
            // IterationsValue
            // 
            this.IterationsValue.Location = new System.Drawing.Point(85, 68);
            this.IterationsValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.IterationsValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.IterationsValue.Name = "IterationsValue";
            this.IterationsValue.Size = new System.Drawing.Size(73, 22);
            this.IterationsValue.TabIndex = 18;
            this.IterationsValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // VoxelSizeValue
            // 
            this.VoxelSizeValue.DecimalPlaces = 3;
            this.VoxelSizeValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.VoxelSizeValue.Location = new System.Drawing.Point(85, 26);
            this.VoxelSizeValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.VoxelSizeValue.Name = "VoxelSizeValue";
            this.VoxelSizeValue.Size = new System.Drawing.Size(73, 22);
            this.VoxelSizeValue.TabIndex = 16;
            this.VoxelSizeValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            // 
            // DilationIterations
            // 
            this.DilationIterations.AutoSize = true;
            this.DilationIterations.Location = new System.Drawing.Point(6, 70);
            this.DilationIterations.Name = "DilationIterations";
            this.DilationIterations.Size = new System.Drawing.Size(66, 17);
            this.DilationIterations.TabIndex = 17;
            this.DilationIterations.Text = "Iterations";
            this.DilationIterations.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.DilationIterations.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // DilationVoxelSize
            // 
            this.DilationVoxelSize.AutoSize = true;
            this.DilationVoxelSize.Location = new System.Drawing.Point(6, 28);
            this.DilationVoxelSize.Name = "DilationVoxelSize";
            this.DilationVoxelSize.Size = new System.Drawing.Size(73, 17);
            this.DilationVoxelSize.TabIndex = 16;
            this.DilationVoxelSize.Text = "Voxel Size";
            this.DilationVoxelSize.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.DilationVoxelSize.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // RUD
            // 
            this.RUD.Controls.Add(this.PointDensityValue);
            this.RUD.Controls.Add(this.PointDensity);
            this.RUD.Enabled = false;
            this.RUD.Location = new System.Drawing.Point(494, 79);
            this.RUD.Name = "RUD";
            this.RUD.Size = new System.Drawing.Size(151, 96);
            this.RUD.TabIndex = 14;
            this.RUD.TabStop = false;
            this.RUD.Text = "RUD";
            // 
            // PointDensityValue
            // 
            this.PointDensityValue.Location = new System.Drawing.Point(34, 57);
            this.PointDensityValue.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.PointDensityValue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.PointDensityValue.Name = "PointDensityValue";
            this.PointDensityValue.Size = new System.Drawing.Size(88, 22);
            this.PointDensityValue.TabIndex = 15;
            this.PointDensityValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // PointDensity
            // 
            this.PointDensity.AutoSize = true;
            this.PointDensity.Location = new System.Drawing.Point(31, 28);
            this.PointDensity.Name = "PointDensity";
            this.PointDensity.Size = new System.Drawing.Size(91, 17);
            this.PointDensity.TabIndex = 15;
            this.PointDensity.Text = "Point Density";
            this.PointDensity.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.PointDensity.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // SLP
            // 
            this.SLP.Controls.Add(this.UpsampleStepSize);
            this.SLP.Controls.Add(this.UpsamplingRadius);
            this.SLP.Controls.Add(this.UpsampleRadiusValue);
            this.SLP.Controls.Add(this.UpsamplingStepSize);
            this.SLP.Enabled = false;
            this.SLP.Location = new System.Drawing.Point(244, 79);
            this.SLP.Name = "SLP";
            this.SLP.Size = new System.Drawing.Size(244, 96);
            this.SLP.TabIndex = 13;
            this.SLP.TabStop = false;
            this.SLP.Text = "SLP";
            // 
            // UpsampleStepSize
            // 
            this.UpsampleStepSize.DecimalPlaces = 3;
            this.UpsampleStepSize.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.UpsampleStepSize.Location = new System.Drawing.Point(156, 68);
            this.UpsampleStepSize.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.UpsampleStepSize.Name = "UpsampleStepSize";
            this.UpsampleStepSize.Size = new System.Drawing.Size(73, 22);
            this.UpsampleStepSize.TabIndex = 14;
            this.UpsampleStepSize.Value = new decimal(new int[] {
            3,
            0,
            0,
            196608});
            // 
            // UpsamplingRadius
            // 
            this.UpsamplingRadius.AutoSize = true;
            this.UpsamplingRadius.Location = new System.Drawing.Point(6, 26);
            this.UpsamplingRadius.Name = "UpsamplingRadius";
            this.UpsamplingRadius.Size = new System.Drawing.Size(130, 17);
            this.UpsamplingRadius.TabIndex = 9;
            this.UpsamplingRadius.Text = "Upsampling Radius";
            this.UpsamplingRadius.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.UpsamplingRadius.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // UpsampleRadiusValue
            // 
            this.UpsampleRadiusValue.DecimalPlaces = 3;
            this.UpsampleRadiusValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.UpsampleRadiusValue.Location = new System.Drawing.Point(156, 26);
            this.UpsampleRadiusValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.UpsampleRadiusValue.Name = "UpsampleRadiusValue";
            this.UpsampleRadiusValue.Size = new System.Drawing.Size(73, 22);
            this.UpsampleRadiusValue.TabIndex = 10;
            this.UpsampleRadiusValue.Value = new decimal(new int[] {
            5,
            0,
            0,
            196608});
            // 
            // UpsamplingStepSize
            // 
            this.UpsamplingStepSize.AutoSize = true;
            this.UpsamplingStepSize.Location = new System.Drawing.Point(6, 70);
            this.UpsamplingStepSize.Name = "UpsamplingStepSize";
            this.UpsamplingStepSize.Size = new System.Drawing.Size(146, 17);
            this.UpsamplingStepSize.TabIndex = 11;
            this.UpsamplingStepSize.Text = "Upsampling Step Size";
            this.UpsamplingStepSize.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.UpsamplingStepSize.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // CommonUpsample
            // 
            this.CommonUpsample.Controls.Add(this.SearchRadius);
            this.CommonUpsample.Controls.Add(this.SearchRadiusValue);
            this.CommonUpsample.Controls.Add(this.PolynomialFitCheck);
            this.CommonUpsample.Controls.Add(this.PolynomialOrder);
            this.CommonUpsample.Controls.Add(this.PolynomialOrderValue);
            this.CommonUpsample.Enabled = false;
            this.CommonUpsample.Location = new System.Drawing.Point(12, 79);
            this.CommonUpsample.Name = "CommonUpsample";
            this.CommonUpsample.Size = new System.Drawing.Size(226, 96);
            this.CommonUpsample.TabIndex = 12;
            this.CommonUpsample.TabStop = false;
            this.CommonUpsample.Text = "Common";
            // 
            // SearchRadius
            // 
            this.SearchRadius.AutoSize = true;
            this.SearchRadius.Location = new System.Drawing.Point(6, 26);
            this.SearchRadius.Name = "SearchRadius";
            this.SearchRadius.Size = new System.Drawing.Size(101, 17);
            this.SearchRadius.TabIndex = 4;
            this.SearchRadius.Text = "Search Radius";
            this.SearchRadius.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.SearchRadius.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // SearchRadiusValue
            // 
            this.SearchRadiusValue.DecimalPlaces = 3;
            this.SearchRadiusValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.SearchRadiusValue.Location = new System.Drawing.Point(137, 24);
            this.SearchRadiusValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.SearchRadiusValue.Name = "SearchRadiusValue";
            this.SearchRadiusValue.Size = new System.Drawing.Size(73, 22);
            this.SearchRadiusValue.TabIndex = 5;
            this.SearchRadiusValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            // 
            // PolynomialFitCheck
            // 
            this.PolynomialFitCheck.AutoSize = true;
            this.PolynomialFitCheck.Checked = true;
            this.PolynomialFitCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.PolynomialFitCheck.Location = new System.Drawing.Point(9, 46);
            this.PolynomialFitCheck.Name = "PolynomialFitCheck";
            this.PolynomialFitCheck.Size = new System.Drawing.Size(113, 21);
            this.PolynomialFitCheck.TabIndex = 6;
            this.PolynomialFitCheck.Text = "PolynomialFit";
            this.PolynomialFitCheck.UseVisualStyleBackColor = true;
            this.PolynomialFitCheck.CheckedChanged += new System.EventHandler(this.PolynomialFitCheck_CheckedChanged);
            this.PolynomialFitCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.PolynomialFitCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // PolynomialOrder
            // 
            this.PolynomialOrder.AutoSize = true;
            this.PolynomialOrder.Location = new System.Drawing.Point(6, 70);
            this.PolynomialOrder.Name = "PolynomialOrder";
            this.PolynomialOrder.Size = new System.Drawing.Size(117, 17);
            this.PolynomialOrder.TabIndex = 7;
            this.PolynomialOrder.Text = "Polynomial Order";
            this.PolynomialOrder.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.PolynomialOrder.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // PolynomialOrderValue
            // 
            this.PolynomialOrderValue.Location = new System.Drawing.Point(137, 68);
            this.PolynomialOrderValue.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.PolynomialOrderValue.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.PolynomialOrderValue.Name = "PolynomialOrderValue";
            this.PolynomialOrderValue.Size = new System.Drawing.Size(73, 22);
            this.PolynomialOrderValue.TabIndex = 8;
            this.PolynomialOrderValue.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // MLSMethods
            // 
            this.MLSMethods.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.MLSMethods.Enabled = false;
            this.MLSMethods.FormattingEnabled = true;
            this.MLSMethods.Items.AddRange(new object[] {
            "Sample Local Plane",
            "Random Uniform Density",
            "Voxel Grid Dilation"});
            this.MLSMethods.Location = new System.Drawing.Point(106, 46);
            this.MLSMethods.Name = "MLSMethods";
            this.MLSMethods.Size = new System.Drawing.Size(208, 24);
            this.MLSMethods.TabIndex = 2;
            this.MLSMethods.SelectedIndex = 0;
            this.MLSMethods.SelectedIndexChanged += new System.EventHandler(this.MLSMethods_SelectedIndexChanged);
            // 
            // MLS
            // 
            this.MLS.AutoSize = true;
            this.MLS.Enabled = false;
            this.MLS.Location = new System.Drawing.Point(9, 46);
            this.MLS.Name = "MLS";
            this.MLS.Size = new System.Drawing.Size(91, 17);
            this.MLS.TabIndex = 1;
            this.MLS.Text = "MLS Method:";
            this.MLS.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MLS.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // UpsamplingCheck
            // 
            this.UpsamplingCheck.AutoSize = true;
            this.UpsamplingCheck.Location = new System.Drawing.Point(9, 22);
            this.UpsamplingCheck.Name = "UpsamplingCheck";
            this.UpsamplingCheck.Size = new System.Drawing.Size(180, 21);
            this.UpsamplingCheck.TabIndex = 0;
            this.UpsamplingCheck.Text = "Upsampling Point Cloud";
            this.UpsamplingCheck.UseVisualStyleBackColor = true;
            this.UpsamplingCheck.CheckedChanged += new System.EventHandler(this.UpsamplingCheck_CheckedChanged);
            // 
            // MeshBox
            // 
            this.MeshBox.Controls.Add(this.GreedyProjectionBox);
            this.MeshBox.Controls.Add(this.PoissonBox);
            this.MeshBox.Controls.Add(this.MeshMethods);
            this.MeshBox.Controls.Add(this.MethodMesh);
            this.MeshBox.Controls.Add(this.GenerateMeshCheck);
            this.MeshBox.Location = new System.Drawing.Point(854, 201);
            this.MeshBox.Name = "MeshBox";
            this.MeshBox.Size = new System.Drawing.Size(836, 423);
            this.MeshBox.TabIndex = 3;
            this.MeshBox.TabStop = false;
            this.MeshBox.Text = "Mesh";
            // 
            // GreedyProjectionBox
            // 
            this.GreedyProjectionBox.Controls.Add(this.NormalsConsistencyCheck);
            this.GreedyProjectionBox.Controls.Add(this.MinAngleGDvalue);
            this.GreedyProjectionBox.Controls.Add(this.MinAngleGD);
            this.GreedyProjectionBox.Controls.Add(this.MaxAngleGDvalue);
            this.GreedyProjectionBox.Controls.Add(this.MaxAngle);
            this.GreedyProjectionBox.Controls.Add(this.MaxSurfaceAngleGDvalue);
            this.GreedyProjectionBox.Controls.Add(this.MaxSurfaceAngleGD);
            this.GreedyProjectionBox.Controls.Add(this.SearchRadiusGDvalue);
            this.GreedyProjectionBox.Controls.Add(this.SearchRadiusGD);
            this.GreedyProjectionBox.Controls.Add(this.MaxNearNeighGDvalue);
            this.GreedyProjectionBox.Controls.Add(this.MaxNearNeighGD);
            this.GreedyProjectionBox.Controls.Add(this.MultiplierGDvalue);
            this.GreedyProjectionBox.Controls.Add(this.MultiplierGD);
            this.GreedyProjectionBox.Enabled = false;
            this.GreedyProjectionBox.Location = new System.Drawing.Point(9, 264);
            this.GreedyProjectionBox.Name = "GreedyProjectionBox";
            this.GreedyProjectionBox.Size = new System.Drawing.Size(814, 147);
            this.GreedyProjectionBox.TabIndex = 6;
            this.GreedyProjectionBox.TabStop = false;
            this.GreedyProjectionBox.Text = "Greedy Projection";
            // 
            // NormalsConsistencyCheck
            // 
            this.NormalsConsistencyCheck.AutoSize = true;
            this.NormalsConsistencyCheck.Location = new System.Drawing.Point(549, 71);
            this.NormalsConsistencyCheck.Name = "NormalsConsistencyCheck";
            this.NormalsConsistencyCheck.Size = new System.Drawing.Size(162, 21);
            this.NormalsConsistencyCheck.TabIndex = 22;
            this.NormalsConsistencyCheck.Text = "Normals Consistency";
            this.NormalsConsistencyCheck.UseVisualStyleBackColor = true;
            this.NormalsConsistencyCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.NormalsConsistencyCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // MinAngleGDvalue
            // 
            this.MinAngleGDvalue.Location = new System.Drawing.Point(401, 108);
            this.MinAngleGDvalue.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.MinAngleGDvalue.Name = "MinAngleGDvalue";
            this.MinAngleGDvalue.Size = new System.Drawing.Size(58, 22);
            this.MinAngleGDvalue.TabIndex = 21;
            this.MinAngleGDvalue.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // MinAngleGD
            // 
            this.MinAngleGD.AutoSize = true;
            this.MinAngleGD.Location = new System.Drawing.Point(307, 110);
            this.MinAngleGD.Name = "MinAngleGD";
            this.MinAngleGD.Size = new System.Drawing.Size(70, 17);
            this.MinAngleGD.TabIndex = 20;
            this.MinAngleGD.Text = "Min Angle";
            this.MinAngleGD.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MinAngleGD.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // MaxAngleGDvalue
            // 
            this.MaxAngleGDvalue.Location = new System.Drawing.Point(401, 70);
            this.MaxAngleGDvalue.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.MaxAngleGDvalue.Name = "MaxAngleGDvalue";
            this.MaxAngleGDvalue.Size = new System.Drawing.Size(58, 22);
            this.MaxAngleGDvalue.TabIndex = 19;
            this.MaxAngleGDvalue.Value = new decimal(new int[] {
            120,
            0,
            0,
            0});
            // 
            // MaxAngle
            // 
            this.MaxAngle.AutoSize = true;
            this.MaxAngle.Location = new System.Drawing.Point(307, 72);
            this.MaxAngle.Name = "MaxAngle";
            this.MaxAngle.Size = new System.Drawing.Size(73, 17);
            this.MaxAngle.TabIndex = 18;
            this.MaxAngle.Text = "Max Angle";
            this.MaxAngle.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MaxAngle.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // MaxSurfaceAngleGDvalue
            // 
            this.MaxSurfaceAngleGDvalue.Location = new System.Drawing.Point(189, 108);
            this.MaxSurfaceAngleGDvalue.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.MaxSurfaceAngleGDvalue.Name = "MaxSurfaceAngleGDvalue";
            this.MaxSurfaceAngleGDvalue.Size = new System.Drawing.Size(58, 22);
            this.MaxSurfaceAngleGDvalue.TabIndex = 17;
            this.MaxSurfaceAngleGDvalue.Value = new decimal(new int[] {
            45,
            0,
            0,
            0});
            // 
            // MaxSurfaceAngleGD
            // 
            this.MaxSurfaceAngleGD.AutoSize = true;
            this.MaxSurfaceAngleGD.Location = new System.Drawing.Point(26, 110);
            this.MaxSurfaceAngleGD.Name = "MaxSurfaceAngleGD";
            this.MaxSurfaceAngleGD.Size = new System.Drawing.Size(126, 17);
            this.MaxSurfaceAngleGD.TabIndex = 16;
            this.MaxSurfaceAngleGD.Text = "Max Surface Angle";
            this.MaxSurfaceAngleGD.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MaxSurfaceAngleGD.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // SearchRadiusGDvalue
            // 
            this.SearchRadiusGDvalue.DecimalPlaces = 3;
            this.SearchRadiusGDvalue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.SearchRadiusGDvalue.Location = new System.Drawing.Point(189, 35);
            this.SearchRadiusGDvalue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.SearchRadiusGDvalue.Name = "SearchRadiusGDvalue";
            this.SearchRadiusGDvalue.Size = new System.Drawing.Size(58, 22);
            this.SearchRadiusGDvalue.TabIndex = 15;
            this.SearchRadiusGDvalue.Value = new decimal(new int[] {
            25,
            0,
            0,
            196608});
            // 
            // SearchRadiusGD
            // 
            this.SearchRadiusGD.AutoSize = true;
            this.SearchRadiusGD.Location = new System.Drawing.Point(26, 37);
            this.SearchRadiusGD.Name = "SearchRadiusGD";
            this.SearchRadiusGD.Size = new System.Drawing.Size(101, 17);
            this.SearchRadiusGD.TabIndex = 14;
            this.SearchRadiusGD.Text = "Search Radius";
            this.SearchRadiusGD.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.SearchRadiusGD.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // MaxNearNeighGDvalue
            // 
            this.MaxNearNeighGDvalue.Location = new System.Drawing.Point(189, 70);
            this.MaxNearNeighGDvalue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.MaxNearNeighGDvalue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.MaxNearNeighGDvalue.Name = "MaxNearNeighGDvalue";
            this.MaxNearNeighGDvalue.Size = new System.Drawing.Size(58, 22);
            this.MaxNearNeighGDvalue.TabIndex = 13;
            this.MaxNearNeighGDvalue.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // MaxNearNeighGD
            // 
            this.MaxNearNeighGD.AutoSize = true;
            this.MaxNearNeighGD.Location = new System.Drawing.Point(26, 72);
            this.MaxNearNeighGD.Name = "MaxNearNeighGD";
            this.MaxNearNeighGD.Size = new System.Drawing.Size(137, 17);
            this.MaxNearNeighGD.TabIndex = 12;
            this.MaxNearNeighGD.Text = "Max Near Neighbors";
            this.MaxNearNeighGD.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MaxNearNeighGD.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // MultiplierGDvalue
            // 
            this.MultiplierGDvalue.Location = new System.Drawing.Point(401, 35);
            this.MultiplierGDvalue.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.MultiplierGDvalue.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.MultiplierGDvalue.Name = "MultiplierGDvalue";
            this.MultiplierGDvalue.Size = new System.Drawing.Size(58, 22);
            this.MultiplierGDvalue.TabIndex = 11;
            this.MultiplierGDvalue.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // MultiplierGD
            // 
            this.MultiplierGD.AutoSize = true;
            this.MultiplierGD.Location = new System.Drawing.Point(307, 37);
            this.MultiplierGD.Name = "MultiplierGD";
            this.MultiplierGD.Size = new System.Drawing.Size(64, 17);
            this.MultiplierGD.TabIndex = 0;
            this.MultiplierGD.Text = "Multiplier";
            this.MultiplierGD.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MultiplierGD.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // PoissonBox
            // 
            this.PoissonBox.Controls.Add(this.AdvancedBox);
            this.PoissonBox.Controls.Add(this.AdvancedCheck);
            this.PoissonBox.Controls.Add(this.DepthValue);
            this.PoissonBox.Controls.Add(this.Depth);
            this.PoissonBox.Enabled = false;
            this.PoissonBox.Location = new System.Drawing.Point(9, 97);
            this.PoissonBox.Name = "PoissonBox";
            this.PoissonBox.Size = new System.Drawing.Size(814, 161);
            this.PoissonBox.TabIndex = 5;
            this.PoissonBox.TabStop = false;
            this.PoissonBox.Text = "Poisson";
            // 
            // AdvancedBox
            // 
            this.AdvancedBox.Controls.Add(this.ManifoldCheck);
            this.AdvancedBox.Controls.Add(this.OutputPolygonsCheck);
            this.AdvancedBox.Controls.Add(this.ConfidenceCheck);
            this.AdvancedBox.Controls.Add(this.DegreeValue);
            this.AdvancedBox.Controls.Add(this.NodeSamplesValue);
            this.AdvancedBox.Controls.Add(this.IsoDivideValue);
            this.AdvancedBox.Controls.Add(this.Degree);
            this.AdvancedBox.Controls.Add(this.SamplesPrNode);
            this.AdvancedBox.Controls.Add(this.IsoDivide);
            this.AdvancedBox.Controls.Add(this.SolverDivideValue);
            this.AdvancedBox.Controls.Add(this.ScaleValue);
            this.AdvancedBox.Controls.Add(this.PointWeightValue);
            this.AdvancedBox.Controls.Add(this.SolverDivide);
            this.AdvancedBox.Controls.Add(this.ScalePoisson);
            this.AdvancedBox.Controls.Add(this.PointWeight);
            this.AdvancedBox.Enabled = false;
            this.AdvancedBox.Location = new System.Drawing.Point(222, 20);
            this.AdvancedBox.Name = "AdvancedBox";
            this.AdvancedBox.Size = new System.Drawing.Size(578, 128);
            this.AdvancedBox.TabIndex = 11;
            this.AdvancedBox.TabStop = false;
            this.AdvancedBox.Text = "Advanced Options";
            // 
            // ManifoldCheck
            // 
            this.ManifoldCheck.AutoSize = true;
            this.ManifoldCheck.Location = new System.Drawing.Point(429, 94);
            this.ManifoldCheck.Name = "ManifoldCheck";
            this.ManifoldCheck.Size = new System.Drawing.Size(83, 21);
            this.ManifoldCheck.TabIndex = 19;
            this.ManifoldCheck.Text = "Manifold";
            this.ManifoldCheck.UseVisualStyleBackColor = true;
            this.ManifoldCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.ManifoldCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // OutputPolygonsCheck
            // 
            this.OutputPolygonsCheck.AutoSize = true;
            this.OutputPolygonsCheck.Location = new System.Drawing.Point(429, 63);
            this.OutputPolygonsCheck.Name = "OutputPolygonsCheck";
            this.OutputPolygonsCheck.Size = new System.Drawing.Size(135, 21);
            this.OutputPolygonsCheck.TabIndex = 18;
            this.OutputPolygonsCheck.Text = "Output Polygons";
            this.OutputPolygonsCheck.UseVisualStyleBackColor = true;
            this.OutputPolygonsCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.OutputPolygonsCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // ConfidenceCheck
            // 
            this.ConfidenceCheck.AutoSize = true;
            this.ConfidenceCheck.Location = new System.Drawing.Point(429, 33);
            this.ConfidenceCheck.Name = "ConfidenceCheck";
            this.ConfidenceCheck.Size = new System.Drawing.Size(101, 21);
            this.ConfidenceCheck.TabIndex = 17;
            this.ConfidenceCheck.Text = "Confidence";
            this.ConfidenceCheck.UseVisualStyleBackColor = true;
            this.ConfidenceCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.ConfidenceCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // DegreeValue
            // 
            this.DegreeValue.Location = new System.Drawing.Point(327, 93);
            this.DegreeValue.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.DegreeValue.Name = "DegreeValue";
            this.DegreeValue.Size = new System.Drawing.Size(58, 22);
            this.DegreeValue.TabIndex = 16;
            // 
            // NodeSamplesValue
            // 
            this.NodeSamplesValue.DecimalPlaces = 1;
            this.NodeSamplesValue.Location = new System.Drawing.Point(327, 61);
            this.NodeSamplesValue.Name = "NodeSamplesValue";
            this.NodeSamplesValue.Size = new System.Drawing.Size(58, 22);
            this.NodeSamplesValue.TabIndex = 15;
            // 
            // IsoDivideValue
            // 
            this.IsoDivideValue.Location = new System.Drawing.Point(327, 32);
            this.IsoDivideValue.Name = "IsoDivideValue";
            this.IsoDivideValue.Size = new System.Drawing.Size(58, 22);
            this.IsoDivideValue.TabIndex = 14;
            // 
            // Degree
            // 
            this.Degree.AutoSize = true;
            this.Degree.Location = new System.Drawing.Point(207, 95);
            this.Degree.Name = "Degree";
            this.Degree.Size = new System.Drawing.Size(55, 17);
            this.Degree.TabIndex = 13;
            this.Degree.Text = "Degree";
            this.Degree.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.Degree.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // SamplesPrNode
            // 
            this.SamplesPrNode.AutoSize = true;
            this.SamplesPrNode.Location = new System.Drawing.Point(207, 63);
            this.SamplesPrNode.Name = "SamplesPrNode";
            this.SamplesPrNode.Size = new System.Drawing.Size(100, 17);
            this.SamplesPrNode.TabIndex = 12;
            this.SamplesPrNode.Text = "Node Samples";
            this.SamplesPrNode.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.SamplesPrNode.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // IsoDivide
            // 
            this.IsoDivide.AutoSize = true;
            this.IsoDivide.Location = new System.Drawing.Point(207, 34);
            this.IsoDivide.Name = "IsoDivide";
            this.IsoDivide.Size = new System.Drawing.Size(69, 17);
            this.IsoDivide.TabIndex = 11;
            this.IsoDivide.Text = "Iso Divide";
            this.IsoDivide.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.IsoDivide.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // SolverDivideValue
            // 
            this.SolverDivideValue.Location = new System.Drawing.Point(118, 93);
            this.SolverDivideValue.Name = "SolverDivideValue";
            this.SolverDivideValue.Size = new System.Drawing.Size(58, 22);
            this.SolverDivideValue.TabIndex = 10;
            // 
            // ScaleValue
            // 
            this.ScaleValue.DecimalPlaces = 2;
            this.ScaleValue.Location = new System.Drawing.Point(118, 62);
            this.ScaleValue.Name = "ScaleValue";
            this.ScaleValue.Size = new System.Drawing.Size(58, 22);
            this.ScaleValue.TabIndex = 9;
            // 
            // PointWeightValue
            // 
            this.PointWeightValue.DecimalPlaces = 2;
            this.PointWeightValue.Location = new System.Drawing.Point(118, 32);
            this.PointWeightValue.Name = "PointWeightValue";
            this.PointWeightValue.Size = new System.Drawing.Size(58, 22);
            this.PointWeightValue.TabIndex = 8;
            // 
            // SolverDivide
            // 
            this.SolverDivide.AutoSize = true;
            this.SolverDivide.Location = new System.Drawing.Point(6, 95);
            this.SolverDivide.Name = "SolverDivide";
            this.SolverDivide.Size = new System.Drawing.Size(91, 17);
            this.SolverDivide.TabIndex = 7;
            this.SolverDivide.Text = "Solver Divide";
            this.SolverDivide.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.SolverDivide.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // ScalePoisson
            // 
            this.ScalePoisson.AutoSize = true;
            this.ScalePoisson.Location = new System.Drawing.Point(6, 63);
            this.ScalePoisson.Name = "ScalePoisson";
            this.ScalePoisson.Size = new System.Drawing.Size(43, 17);
            this.ScalePoisson.TabIndex = 6;
            this.ScalePoisson.Text = "Scale";
            this.ScalePoisson.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.ScalePoisson.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // PointWeight
            // 
            this.PointWeight.AutoSize = true;
            this.PointWeight.Location = new System.Drawing.Point(6, 34);
            this.PointWeight.Name = "PointWeight";
            this.PointWeight.Size = new System.Drawing.Size(88, 17);
            this.PointWeight.TabIndex = 5;
            this.PointWeight.Text = "Point Weight";
            this.PointWeight.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.PointWeight.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // AdvancedCheck
            // 
            this.AdvancedCheck.AutoSize = true;
            this.AdvancedCheck.Location = new System.Drawing.Point(62, 98);
            this.AdvancedCheck.Name = "AdvancedCheck";
            this.AdvancedCheck.Size = new System.Drawing.Size(93, 21);
            this.AdvancedCheck.TabIndex = 10;
            this.AdvancedCheck.Text = "Advanced";
            this.AdvancedCheck.UseVisualStyleBackColor = true;
            this.AdvancedCheck.CheckedChanged += new System.EventHandler(this.AdvancedCheck_CheckedChanged);
            this.AdvancedCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.AdvancedCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // DepthValue
            // 
            this.DepthValue.Location = new System.Drawing.Point(109, 47);
            this.DepthValue.Maximum = new decimal(new int[] {
            20,
            0,
            0,
            0});
            this.DepthValue.Minimum = new decimal(new int[] {
            4,
            0,
            0,
            0});
            this.DepthValue.Name = "DepthValue";
            this.DepthValue.Size = new System.Drawing.Size(46, 22);
            this.DepthValue.TabIndex = 9;
            this.DepthValue.Value = new decimal(new int[] {
            8,
            0,
            0,
            0});
            // 
            // Depth
            // 
            this.Depth.AutoSize = true;
            this.Depth.Location = new System.Drawing.Point(57, 49);
            this.Depth.Name = "Depth";
            this.Depth.Size = new System.Drawing.Size(46, 17);
            this.Depth.TabIndex = 0;
            this.Depth.Text = "Depth";
            this.Depth.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.Depth.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // MeshMethods
            // 
            this.MeshMethods.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.MeshMethods.Enabled = false;
            this.MeshMethods.FormattingEnabled = true;
            this.MeshMethods.Items.AddRange(new object[] {
            "Poisson Reconstruction Surface",
            "Greedy Projection"});
            this.MeshMethods.Location = new System.Drawing.Point(73, 59);
            this.MeshMethods.Name = "MeshMethods";
            this.MeshMethods.Size = new System.Drawing.Size(243, 24);
            this.MeshMethods.TabIndex = 2;
            this.MeshMethods.SelectedIndex = 0;
            this.MeshMethods.SelectedIndexChanged += new System.EventHandler(this.MeshMethods_SelectedIndexChanged);
            // 
            // MethodMesh
            // 
            this.MethodMesh.AutoSize = true;
            this.MethodMesh.Enabled = false;
            this.MethodMesh.Location = new System.Drawing.Point(8, 62);
            this.MethodMesh.Name = "MethodMesh";
            this.MethodMesh.Size = new System.Drawing.Size(59, 17);
            this.MethodMesh.TabIndex = 1;
            this.MethodMesh.Text = "Method:";
            // 
            // GenerateMeshCheck
            // 
            this.GenerateMeshCheck.AutoSize = true;
            this.GenerateMeshCheck.Location = new System.Drawing.Point(8, 22);
            this.GenerateMeshCheck.Name = "GenerateMeshCheck";
            this.GenerateMeshCheck.Size = new System.Drawing.Size(128, 21);
            this.GenerateMeshCheck.TabIndex = 0;
            this.GenerateMeshCheck.Text = "Generate Mesh";
            this.GenerateMeshCheck.UseVisualStyleBackColor = true;
            this.GenerateMeshCheck.CheckedChanged += new System.EventHandler(this.GenerateMeshCheck_CheckedChanged);
            // 
            // NearNeighborsValue
            // 
            this.NearNeighborsValue.Enabled = false;
            this.NearNeighborsValue.Location = new System.Drawing.Point(189, 44);
            this.NearNeighborsValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.NearNeighborsValue.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.NearNeighborsValue.Name = "NearNeighborsValue";
            this.NearNeighborsValue.Size = new System.Drawing.Size(73, 22);
            this.NearNeighborsValue.TabIndex = 8;
            this.NearNeighborsValue.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // NormalNeighborsCheck
            // 
            this.NormalNeighborsCheck.AutoSize = true;
            this.NormalNeighborsCheck.Checked = true;
            this.NormalNeighborsCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.NormalNeighborsCheck.Location = new System.Drawing.Point(21, 44);
            this.NormalNeighborsCheck.Name = "NormalNeighborsCheck";
            this.NormalNeighborsCheck.Size = new System.Drawing.Size(149, 21);
            this.NormalNeighborsCheck.TabIndex = 7;
            this.NormalNeighborsCheck.Text = "Nearest Neighbors";
            this.NormalNeighborsCheck.UseVisualStyleBackColor = true;
            this.NormalNeighborsCheck.CheckedChanged += new System.EventHandler(this.NormalNeighborsCheck_CheckedChanged);
            this.NormalNeighborsCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.NormalNeighborsCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // NormalRadiusValue
            // 
            this.NormalRadiusValue.DecimalPlaces = 3;
            this.NormalRadiusValue.Enabled = false;
            this.NormalRadiusValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.NormalRadiusValue.Location = new System.Drawing.Point(189, 16);
            this.NormalRadiusValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.NormalRadiusValue.Name = "NormalRadiusValue";
            this.NormalRadiusValue.Size = new System.Drawing.Size(73, 22);
            this.NormalRadiusValue.TabIndex = 6;
            this.NormalRadiusValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            // 
            // NormalsRadiusCheck
            // 
            this.NormalsRadiusCheck.AutoSize = true;
            this.NormalsRadiusCheck.Location = new System.Drawing.Point(21, 17);
            this.NormalsRadiusCheck.Name = "NormalsRadiusCheck";
            this.NormalsRadiusCheck.Size = new System.Drawing.Size(123, 21);
            this.NormalsRadiusCheck.TabIndex = 0;
            this.NormalsRadiusCheck.Text = "Radius Search";
            this.NormalsRadiusCheck.UseVisualStyleBackColor = true;
            this.NormalsRadiusCheck.CheckedChanged += new System.EventHandler(this.NormalsRadiusCheck_CheckedChanged);
            this.NormalsRadiusCheck.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.NormalsRadiusCheck.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // NormalCheck
            // 
            this.NormalCheck.AutoSize = true;
            this.NormalCheck.Location = new System.Drawing.Point(9, 21);
            this.NormalCheck.Name = "NormalCheck";
            this.NormalCheck.Size = new System.Drawing.Size(140, 21);
            this.NormalCheck.TabIndex = 3;
            this.NormalCheck.Text = "Estimate Normals";
            this.NormalCheck.UseVisualStyleBackColor = true;
            this.NormalCheck.CheckedChanged += new System.EventHandler(this.NormalCheck_CheckedChanged);
            // 
            // Apply
            // 
            this.Apply.Location = new System.Drawing.Point(1432, 630);
            this.Apply.Name = "Apply";
            this.Apply.Size = new System.Drawing.Size(126, 42);
            this.Apply.TabIndex = 4;
            this.Apply.Text = "Apply";
            this.Apply.UseVisualStyleBackColor = true;
            this.Apply.Click += new System.EventHandler(this.Apply_Click);
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(1564, 630);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(126, 42);
            this.Cancel.TabIndex = 5;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // NormalsBox
            // 
            this.NormalsBox.Controls.Add(this.RHTBox);
            this.NormalsBox.Controls.Add(this.LeastSquareBox);
            this.NormalsBox.Controls.Add(this.EstNormalsMethodComboBox);
            this.NormalsBox.Controls.Add(this.EstNormalsMethod);
            this.NormalsBox.Controls.Add(this.NormalCheck);
            this.NormalsBox.Location = new System.Drawing.Point(12, 201);
            this.NormalsBox.Name = "NormalsBox";
            this.NormalsBox.Size = new System.Drawing.Size(836, 258);
            this.NormalsBox.TabIndex = 6;
            this.NormalsBox.TabStop = false;
            this.NormalsBox.Text = "Normals";
            // 
            // RHTBox
            // 
            this.RHTBox.Controls.Add(this.TripletscheckBox);
            this.RHTBox.Controls.Add(this.AngleRHTvalue);
            this.RHTBox.Controls.Add(this.AngleRHT);
            this.RHTBox.Controls.Add(this.NeighDenseRHTvalue);
            this.RHTBox.Controls.Add(this.NeighDensityRHT);
            this.RHTBox.Controls.Add(this.NeighSizeRHTvalue);
            this.RHTBox.Controls.Add(this.NeighSizeRHT);
            this.RHTBox.Controls.Add(this.RotationRHTvalue);
            this.RHTBox.Controls.Add(this.RotationRHT);
            this.RHTBox.Controls.Add(this.AccumulatorRHTvalue);
            this.RHTBox.Controls.Add(this.AccumulatorRHT);
            this.RHTBox.Controls.Add(this.PlanesRHTvalue);
            this.RHTBox.Controls.Add(this.PlanesRHT);
            this.RHTBox.Enabled = false;
            this.RHTBox.Location = new System.Drawing.Point(308, 107);
            this.RHTBox.Name = "RHTBox";
            this.RHTBox.Size = new System.Drawing.Size(522, 131);
            this.RHTBox.TabIndex = 14;
            this.RHTBox.TabStop = false;
            this.RHTBox.Text = "RHT";
            // 
            // TripletscheckBox
            // 
            this.TripletscheckBox.AutoSize = true;
            this.TripletscheckBox.Location = new System.Drawing.Point(363, 64);
            this.TripletscheckBox.Name = "TripletscheckBox";
            this.TripletscheckBox.Size = new System.Drawing.Size(152, 21);
            this.TripletscheckBox.TabIndex = 15;
            this.TripletscheckBox.Text = "Triplets Generation";
            this.TripletscheckBox.UseVisualStyleBackColor = true;
            this.TripletscheckBox.MouseLeave += new System.EventHandler(this.Check_MouseLeave);
            this.TripletscheckBox.MouseHover += new System.EventHandler(this.Check_MouseHover);
            // 
            // AngleRHTvalue
            // 
            this.AngleRHTvalue.DecimalPlaces = 2;
            this.AngleRHTvalue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.AngleRHTvalue.Location = new System.Drawing.Point(78, 62);
            this.AngleRHTvalue.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.AngleRHTvalue.Name = "AngleRHTvalue";
            this.AngleRHTvalue.Size = new System.Drawing.Size(62, 22);
            this.AngleRHTvalue.TabIndex = 24;
            this.AngleRHTvalue.Value = new decimal(new int[] {
            79,
            0,
            0,
            131072});
            // 
            // AngleRHT
            // 
            this.AngleRHT.AutoSize = true;
            this.AngleRHT.Location = new System.Drawing.Point(11, 64);
            this.AngleRHT.Name = "AngleRHT";
            this.AngleRHT.Size = new System.Drawing.Size(44, 17);
            this.AngleRHT.TabIndex = 23;
            this.AngleRHT.Text = "Angle";
            this.AngleRHT.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.AngleRHT.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // NeighDenseRHTvalue
            // 
            this.NeighDenseRHTvalue.Location = new System.Drawing.Point(286, 97);
            this.NeighDenseRHTvalue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.NeighDenseRHTvalue.Name = "NeighDenseRHTvalue";
            this.NeighDenseRHTvalue.Size = new System.Drawing.Size(62, 22);
            this.NeighDenseRHTvalue.TabIndex = 22;
            this.NeighDenseRHTvalue.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // NeighDensityRHT
            // 
            this.NeighDensityRHT.AutoSize = true;
            this.NeighDensityRHT.Location = new System.Drawing.Point(162, 99);
            this.NeighDensityRHT.Name = "NeighDensityRHT";
            this.NeighDensityRHT.Size = new System.Drawing.Size(117, 17);
            this.NeighDensityRHT.TabIndex = 21;
            this.NeighDensityRHT.Text = "Neighbor Density";
            this.NeighDensityRHT.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.NeighDensityRHT.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // NeighSizeRHTvalue
            // 
            this.NeighSizeRHTvalue.Location = new System.Drawing.Point(286, 29);
            this.NeighSizeRHTvalue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.NeighSizeRHTvalue.Name = "NeighSizeRHTvalue";
            this.NeighSizeRHTvalue.Size = new System.Drawing.Size(62, 22);
            this.NeighSizeRHTvalue.TabIndex = 20;
            this.NeighSizeRHTvalue.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // NeighSizeRHT
            // 
            this.NeighSizeRHT.AutoSize = true;
            this.NeighSizeRHT.Location = new System.Drawing.Point(162, 31);
            this.NeighSizeRHT.Name = "NeighSizeRHT";
            this.NeighSizeRHT.Size = new System.Drawing.Size(97, 17);
            this.NeighSizeRHT.TabIndex = 19;
            this.NeighSizeRHT.Text = "Neighbor Size";
            this.NeighSizeRHT.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.NeighSizeRHT.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // RotationRHTvalue
            // 
            this.RotationRHTvalue.Location = new System.Drawing.Point(78, 97);
            this.RotationRHTvalue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.RotationRHTvalue.Name = "RotationRHTvalue";
            this.RotationRHTvalue.Size = new System.Drawing.Size(62, 22);
            this.RotationRHTvalue.TabIndex = 18;
            this.RotationRHTvalue.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // RotationRHT
            // 
            this.RotationRHT.AutoSize = true;
            this.RotationRHT.Location = new System.Drawing.Point(11, 99);
            this.RotationRHT.Name = "RotationRHT";
            this.RotationRHT.Size = new System.Drawing.Size(61, 17);
            this.RotationRHT.TabIndex = 17;
            this.RotationRHT.Text = "Rotation";
            this.RotationRHT.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.RotationRHT.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // AccumulatorRHTvalue
            // 
            this.AccumulatorRHTvalue.Location = new System.Drawing.Point(286, 62);
            this.AccumulatorRHTvalue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.AccumulatorRHTvalue.Name = "AccumulatorRHTvalue";
            this.AccumulatorRHTvalue.Size = new System.Drawing.Size(62, 22);
            this.AccumulatorRHTvalue.TabIndex = 16;
            this.AccumulatorRHTvalue.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // AccumulatorRHT
            // 
            this.AccumulatorRHT.AutoSize = true;
            this.AccumulatorRHT.Location = new System.Drawing.Point(164, 64);
            this.AccumulatorRHT.Name = "AccumulatorRHT";
            this.AccumulatorRHT.Size = new System.Drawing.Size(86, 17);
            this.AccumulatorRHT.TabIndex = 15;
            this.AccumulatorRHT.Text = "Accumulator";
            this.AccumulatorRHT.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.AccumulatorRHT.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // PlanesRHTvalue
            // 
            this.PlanesRHTvalue.Location = new System.Drawing.Point(78, 29);
            this.PlanesRHTvalue.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.PlanesRHTvalue.Name = "PlanesRHTvalue";
            this.PlanesRHTvalue.Size = new System.Drawing.Size(62, 22);
            this.PlanesRHTvalue.TabIndex = 14;
            this.PlanesRHTvalue.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // PlanesRHT
            // 
            this.PlanesRHT.AutoSize = true;
            this.PlanesRHT.Location = new System.Drawing.Point(11, 29);
            this.PlanesRHT.Name = "PlanesRHT";
            this.PlanesRHT.Size = new System.Drawing.Size(51, 17);
            this.PlanesRHT.TabIndex = 10;
            this.PlanesRHT.Text = "Planes";
            this.PlanesRHT.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.PlanesRHT.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // LeastSquareBox
            // 
            this.LeastSquareBox.Controls.Add(this.advancedLSPCheckBox);
            this.LeastSquareBox.Controls.Add(this.viewpointZvalue);
            this.LeastSquareBox.Controls.Add(this.viewpointZ);
            this.LeastSquareBox.Controls.Add(this.viewpointYvalue);
            this.LeastSquareBox.Controls.Add(this.viewpointY);
            this.LeastSquareBox.Controls.Add(this.viewpointXvalue);
            this.LeastSquareBox.Controls.Add(this.viewpointX);
            this.LeastSquareBox.Controls.Add(this.viewpoint);
            this.LeastSquareBox.Controls.Add(this.NormalsRadiusCheck);
            this.LeastSquareBox.Controls.Add(this.NormalRadiusValue);
            this.LeastSquareBox.Controls.Add(this.NormalNeighborsCheck);
            this.LeastSquareBox.Controls.Add(this.NearNeighborsValue);
            this.LeastSquareBox.Enabled = false;
            this.LeastSquareBox.Location = new System.Drawing.Point(9, 107);
            this.LeastSquareBox.Name = "LeastSquareBox";
            this.LeastSquareBox.Size = new System.Drawing.Size(293, 131);
            this.LeastSquareBox.TabIndex = 13;
            this.LeastSquareBox.TabStop = false;
            this.LeastSquareBox.Text = "LSP";
            // 
            // advancedLSPCheckBox
            // 
            this.advancedLSPCheckBox.AutoSize = true;
            this.advancedLSPCheckBox.Location = new System.Drawing.Point(47, 69);
            this.advancedLSPCheckBox.Name = "advancedLSPCheckBox";
            this.advancedLSPCheckBox.Size = new System.Drawing.Size(93, 21);
            this.advancedLSPCheckBox.TabIndex = 16;
            this.advancedLSPCheckBox.Text = "Advanced";
            this.advancedLSPCheckBox.UseVisualStyleBackColor = true;
            this.advancedLSPCheckBox.CheckedChanged += new System.EventHandler(this.advancedLSPCheckBox_CheckedChanged);
            // 
            // viewpointZvalue
            // 
            this.viewpointZvalue.DecimalPlaces = 3;
            this.viewpointZvalue.Enabled = false;
            this.viewpointZvalue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.viewpointZvalue.Location = new System.Drawing.Point(203, 100);
            this.viewpointZvalue.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.viewpointZvalue.Name = "viewpointZvalue";
            this.viewpointZvalue.Size = new System.Drawing.Size(73, 22);
            this.viewpointZvalue.TabIndex = 15;
            // 
            // viewpointZ
            // 
            this.viewpointZ.AutoSize = true;
            this.viewpointZ.Enabled = false;
            this.viewpointZ.Location = new System.Drawing.Point(191, 102);
            this.viewpointZ.Name = "viewpointZ";
            this.viewpointZ.Size = new System.Drawing.Size(15, 17);
            this.viewpointZ.TabIndex = 14;
            this.viewpointZ.Text = "z";
            // 
            // viewpointYvalue
            // 
            this.viewpointYvalue.DecimalPlaces = 3;
            this.viewpointYvalue.Enabled = false;
            this.viewpointYvalue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.viewpointYvalue.Location = new System.Drawing.Point(112, 100);
            this.viewpointYvalue.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.viewpointYvalue.Name = "viewpointYvalue";
            this.viewpointYvalue.Size = new System.Drawing.Size(73, 22);
            this.viewpointYvalue.TabIndex = 13;
            // 
            // viewpointY
            // 
            this.viewpointY.AutoSize = true;
            this.viewpointY.Enabled = false;
            this.viewpointY.Location = new System.Drawing.Point(100, 102);
            this.viewpointY.Name = "viewpointY";
            this.viewpointY.Size = new System.Drawing.Size(15, 17);
            this.viewpointY.TabIndex = 12;
            this.viewpointY.Text = "y";
            // 
            // viewpointXvalue
            // 
            this.viewpointXvalue.DecimalPlaces = 3;
            this.viewpointXvalue.Enabled = false;
            this.viewpointXvalue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.viewpointXvalue.Location = new System.Drawing.Point(21, 100);
            this.viewpointXvalue.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.viewpointXvalue.Name = "viewpointXvalue";
            this.viewpointXvalue.Size = new System.Drawing.Size(73, 22);
            this.viewpointXvalue.TabIndex = 11;
            // 
            // viewpointX
            // 
            this.viewpointX.AutoSize = true;
            this.viewpointX.Enabled = false;
            this.viewpointX.Location = new System.Drawing.Point(6, 102);
            this.viewpointX.Name = "viewpointX";
            this.viewpointX.Size = new System.Drawing.Size(14, 17);
            this.viewpointX.TabIndex = 10;
            this.viewpointX.Text = "x";
            // 
            // viewpoint
            // 
            this.viewpoint.AutoSize = true;
            this.viewpoint.Enabled = false;
            this.viewpoint.Location = new System.Drawing.Point(157, 70);
            this.viewpoint.Name = "viewpoint";
            this.viewpoint.Size = new System.Drawing.Size(68, 17);
            this.viewpoint.TabIndex = 9;
            this.viewpoint.Text = "Viewpoint";
            this.viewpoint.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.viewpoint.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // EstNormalsMethodComboBox
            // 
            this.EstNormalsMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.EstNormalsMethodComboBox.Enabled = false;
            this.EstNormalsMethodComboBox.FormattingEnabled = true;
            this.EstNormalsMethodComboBox.Items.AddRange(new object[] {
            "Least Square Plane",
            "Randomized Hough Transform"});
            this.EstNormalsMethodComboBox.Location = new System.Drawing.Point(69, 64);
            this.EstNormalsMethodComboBox.Name = "EstNormalsMethodComboBox";
            this.EstNormalsMethodComboBox.Size = new System.Drawing.Size(243, 24);
            this.EstNormalsMethodComboBox.TabIndex = 11;
            this.EstNormalsMethodComboBox.SelectedIndex = 0;
            this.EstNormalsMethodComboBox.SelectedIndexChanged += new System.EventHandler(this.EstNormalsMethodComboBox_SelectedIndexChanged);
            // 
            // EstNormalsMethod
            // 
            this.EstNormalsMethod.AutoSize = true;
            this.EstNormalsMethod.Enabled = false;
            this.EstNormalsMethod.Location = new System.Drawing.Point(6, 67);
            this.EstNormalsMethod.Name = "EstNormalsMethod";
            this.EstNormalsMethod.Size = new System.Drawing.Size(59, 17);
            this.EstNormalsMethod.TabIndex = 10;
            this.EstNormalsMethod.Text = "Method:";
            // 
            // DownsamplingBox
            // 
            this.DownsamplingBox.Controls.Add(this.MinimumPtsPerVoxValue);
            this.DownsamplingBox.Controls.Add(this.MinimumPointsPerVoxel);
            this.DownsamplingBox.Controls.Add(this.LeafSizeValueZ);
            this.DownsamplingBox.Controls.Add(this.LeafSizeZ);
            this.DownsamplingBox.Controls.Add(this.LeafSizeY);
            this.DownsamplingBox.Controls.Add(this.LeafSizeX);
            this.DownsamplingBox.Controls.Add(this.LeafSizeValueY);
            this.DownsamplingBox.Controls.Add(this.LeafSizeValueX);
            this.DownsamplingBox.Controls.Add(this.LeafSize);
            this.DownsamplingBox.Controls.Add(this.DownsamplingcomboBox);
            this.DownsamplingBox.Controls.Add(this.DownSampleMethod);
            this.DownsamplingBox.Controls.Add(this.DownsamplingcheckBox);
            this.DownsamplingBox.Location = new System.Drawing.Point(346, 12);
            this.DownsamplingBox.Name = "DownsamplingBox";
            this.DownsamplingBox.Size = new System.Drawing.Size(502, 183);
            this.DownsamplingBox.TabIndex = 7;
            this.DownsamplingBox.TabStop = false;
            this.DownsamplingBox.Text = "Downsampling";
            // 
            // MinimumPtsPerVoxValue
            // 
            this.MinimumPtsPerVoxValue.Enabled = false;
            this.MinimumPtsPerVoxValue.Location = new System.Drawing.Point(354, 139);
            this.MinimumPtsPerVoxValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.MinimumPtsPerVoxValue.Name = "MinimumPtsPerVoxValue";
            this.MinimumPtsPerVoxValue.Size = new System.Drawing.Size(73, 22);
            this.MinimumPtsPerVoxValue.TabIndex = 13;
            // 
            // MinimumPointsPerVoxel
            // 
            this.MinimumPointsPerVoxel.AutoSize = true;
            this.MinimumPointsPerVoxel.Enabled = false;
            this.MinimumPointsPerVoxel.Location = new System.Drawing.Point(323, 105);
            this.MinimumPointsPerVoxel.Name = "MinimumPointsPerVoxel";
            this.MinimumPointsPerVoxel.Size = new System.Drawing.Size(151, 17);
            this.MinimumPointsPerVoxel.TabIndex = 12;
            this.MinimumPointsPerVoxel.Text = "Minimum Pts Per Voxel";
            this.MinimumPointsPerVoxel.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.MinimumPointsPerVoxel.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // LeafSizeValueZ
            // 
            this.LeafSizeValueZ.DecimalPlaces = 2;
            this.LeafSizeValueZ.Enabled = false;
            this.LeafSizeValueZ.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.LeafSizeValueZ.Location = new System.Drawing.Point(230, 139);
            this.LeafSizeValueZ.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.LeafSizeValueZ.Name = "LeafSizeValueZ";
            this.LeafSizeValueZ.Size = new System.Drawing.Size(73, 22);
            this.LeafSizeValueZ.TabIndex = 11;
            this.LeafSizeValueZ.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            // 
            // LeafSizeZ
            // 
            this.LeafSizeZ.AutoSize = true;
            this.LeafSizeZ.Enabled = false;
            this.LeafSizeZ.Location = new System.Drawing.Point(209, 141);
            this.LeafSizeZ.Name = "LeafSizeZ";
            this.LeafSizeZ.Size = new System.Drawing.Size(15, 17);
            this.LeafSizeZ.TabIndex = 10;
            this.LeafSizeZ.Text = "z";
            // 
            // LeafSizeY
            // 
            this.LeafSizeY.AutoSize = true;
            this.LeafSizeY.Enabled = false;
            this.LeafSizeY.Location = new System.Drawing.Point(108, 141);
            this.LeafSizeY.Name = "LeafSizeY";
            this.LeafSizeY.Size = new System.Drawing.Size(15, 17);
            this.LeafSizeY.TabIndex = 9;
            this.LeafSizeY.Text = "y";
            // 
            // LeafSizeX
            // 
            this.LeafSizeX.AutoSize = true;
            this.LeafSizeX.Enabled = false;
            this.LeafSizeX.Location = new System.Drawing.Point(9, 141);
            this.LeafSizeX.Name = "LeafSizeX";
            this.LeafSizeX.Size = new System.Drawing.Size(14, 17);
            this.LeafSizeX.TabIndex = 8;
            this.LeafSizeX.Text = "x";
            // 
            // LeafSizeValueY
            // 
            this.LeafSizeValueY.DecimalPlaces = 2;
            this.LeafSizeValueY.Enabled = false;
            this.LeafSizeValueY.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.LeafSizeValueY.Location = new System.Drawing.Point(129, 139);
            this.LeafSizeValueY.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.LeafSizeValueY.Name = "LeafSizeValueY";
            this.LeafSizeValueY.Size = new System.Drawing.Size(73, 22);
            this.LeafSizeValueY.TabIndex = 7;
            this.LeafSizeValueY.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            // 
            // LeafSizeValueX
            // 
            this.LeafSizeValueX.DecimalPlaces = 2;
            this.LeafSizeValueX.Enabled = false;
            this.LeafSizeValueX.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.LeafSizeValueX.Location = new System.Drawing.Point(29, 139);
            this.LeafSizeValueX.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.LeafSizeValueX.Name = "LeafSizeValueX";
            this.LeafSizeValueX.Size = new System.Drawing.Size(73, 22);
            this.LeafSizeValueX.TabIndex = 6;
            this.LeafSizeValueX.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            // 
            // LeafSize
            // 
            this.LeafSize.AutoSize = true;
            this.LeafSize.Enabled = false;
            this.LeafSize.Location = new System.Drawing.Point(92, 105);
            this.LeafSize.Name = "LeafSize";
            this.LeafSize.Size = new System.Drawing.Size(67, 17);
            this.LeafSize.TabIndex = 5;
            this.LeafSize.Text = "Leaf Size";
            this.LeafSize.MouseLeave += new System.EventHandler(this.label_MouseLeave);
            this.LeafSize.MouseHover += new System.EventHandler(this.label_MouseHover);
            // 
            // DownsamplingcomboBox
            // 
            this.DownsamplingcomboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DownsamplingcomboBox.Enabled = false;
            this.DownsamplingcomboBox.FormattingEnabled = true;
            this.DownsamplingcomboBox.Items.AddRange(new object[] {
            "Voxel Grid"});
            this.DownsamplingcomboBox.Location = new System.Drawing.Point(71, 66);
            this.DownsamplingcomboBox.Name = "DownsamplingcomboBox";
            this.DownsamplingcomboBox.Size = new System.Drawing.Size(243, 24);
            this.DownsamplingcomboBox.TabIndex = 2;
            this.DownsamplingcomboBox.SelectedIndex = 0;
            // 
            // DownSampleMethod
            // 
            this.DownSampleMethod.AutoSize = true;
            this.DownSampleMethod.Enabled = false;
            this.DownSampleMethod.Location = new System.Drawing.Point(9, 69);
            this.DownSampleMethod.Name = "DownSampleMethod";
            this.DownSampleMethod.Size = new System.Drawing.Size(59, 17);
            this.DownSampleMethod.TabIndex = 1;
            this.DownSampleMethod.Text = "Method:";
            // 
            // DownsamplingcheckBox
            // 
            this.DownsamplingcheckBox.AutoSize = true;
            this.DownsamplingcheckBox.Location = new System.Drawing.Point(9, 22);
            this.DownsamplingcheckBox.Name = "DownsamplingcheckBox";
            this.DownsamplingcheckBox.Size = new System.Drawing.Size(197, 21);
            this.DownsamplingcheckBox.TabIndex = 0;
            this.DownsamplingcheckBox.Text = "Downsampling Point Cloud";
            this.DownsamplingcheckBox.UseVisualStyleBackColor = true;
            this.DownsamplingcheckBox.CheckedChanged += new System.EventHandler(this.DownsamplingcheckBox_CheckedChanged);
            // 
            // ReorientationBox
            // 
            this.ReorientationBox.Controls.Add(this.ReorientationNeighValue);
            this.ReorientationBox.Controls.Add(this.ReorientationNeighCheckBox);
            this.ReorientationBox.Controls.Add(this.ReorientationRadiusValue);
            this.ReorientationBox.Controls.Add(this.ReorientationRadiusCheckBox);
            this.ReorientationBox.Controls.Add(this.ReorientatioCheckBox);
            this.ReorientationBox.Location = new System.Drawing.Point(12, 465);
            this.ReorientationBox.Name = "ReorientationBox";
            this.ReorientationBox.Size = new System.Drawing.Size(836, 159);
            this.ReorientationBox.TabIndex = 1;
            this.ReorientationBox.TabStop = false;
            this.ReorientationBox.Text = "Reorientation";
            // 
            // ReorientationNeighValue
            // 
            this.ReorientationNeighValue.Enabled = false;
            this.ReorientationNeighValue.Location = new System.Drawing.Point(584, 72);
            this.ReorientationNeighValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.ReorientationNeighValue.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.ReorientationNeighValue.Name = "ReorientationNeighValue";
            this.ReorientationNeighValue.Size = new System.Drawing.Size(73, 22);
            this.ReorientationNeighValue.TabIndex = 8;
            this.ReorientationNeighValue.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // ReorientationNeighCheckBox
            // 
            this.ReorientationNeighCheckBox.AutoSize = true;
            this.ReorientationNeighCheckBox.Checked = true;
            this.ReorientationNeighCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ReorientationNeighCheckBox.Enabled = false;
            this.ReorientationNeighCheckBox.Location = new System.Drawing.Point(429, 73);
            this.ReorientationNeighCheckBox.Name = "ReorientationNeighCheckBox";
            this.ReorientationNeighCheckBox.Size = new System.Drawing.Size(149, 21);
            this.ReorientationNeighCheckBox.TabIndex = 7;
            this.ReorientationNeighCheckBox.Text = "Nearest Neighbors";
            this.ReorientationNeighCheckBox.UseVisualStyleBackColor = true;
            this.ReorientationNeighCheckBox.CheckedChanged += new System.EventHandler(this.ReorientationNeighCheckBox_CheckedChanged);
            // 
            // ReorientationRadiusValue
            // 
            this.ReorientationRadiusValue.DecimalPlaces = 3;
            this.ReorientationRadiusValue.Enabled = false;
            this.ReorientationRadiusValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.ReorientationRadiusValue.Location = new System.Drawing.Point(277, 72);
            this.ReorientationRadiusValue.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.ReorientationRadiusValue.Name = "ReorientationRadiusValue";
            this.ReorientationRadiusValue.Size = new System.Drawing.Size(73, 22);
            this.ReorientationRadiusValue.TabIndex = 6;
            this.ReorientationRadiusValue.Value = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            // 
            // ReorientationRadiusCheckBox
            // 
            this.ReorientationRadiusCheckBox.AutoSize = true;
            this.ReorientationRadiusCheckBox.Enabled = false;
            this.ReorientationRadiusCheckBox.Location = new System.Drawing.Point(148, 73);
            this.ReorientationRadiusCheckBox.Name = "ReorientationRadiusCheckBox";
            this.ReorientationRadiusCheckBox.Size = new System.Drawing.Size(123, 21);
            this.ReorientationRadiusCheckBox.TabIndex = 0;
            this.ReorientationRadiusCheckBox.Text = "Radius Search";
            this.ReorientationRadiusCheckBox.UseVisualStyleBackColor = true;
            this.ReorientationRadiusCheckBox.CheckedChanged += new System.EventHandler(this.ReorientationRadiusCheckBox_CheckedChanged);
            // 
            // ReorientatioCheckBox
            // 
            this.ReorientatioCheckBox.AutoSize = true;
            this.ReorientatioCheckBox.Location = new System.Drawing.Point(9, 21);
            this.ReorientatioCheckBox.Name = "ReorientatioCheckBox";
            this.ReorientatioCheckBox.Size = new System.Drawing.Size(205, 21);
            this.ReorientatioCheckBox.TabIndex = 9;
            this.ReorientatioCheckBox.Text = "Ensure Normals Orientation";
            this.ReorientatioCheckBox.UseVisualStyleBackColor = true;
            this.ReorientatioCheckBox.CheckedChanged += new System.EventHandler(this.ReorientatioCheckBox_CheckedChanged);
            // 
            // PointCloudMeshOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1700, 680);
            this.Controls.Add(this.ReorientationBox);
            this.Controls.Add(this.DownsamplingBox);
            this.Controls.Add(this.NormalsBox);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.Apply);
            this.Controls.Add(this.MeshBox);
            this.Controls.Add(this.UpsamplingBox);
            this.Controls.Add(this.OutliarsBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PointCloudMeshOptions";
            this.Text = "PointCloudMeshOptions";
            this.OutliarsBox.ResumeLayout(false);
            this.OutliarsBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StdDevMultValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MeanKvalue)).EndInit();
            this.UpsamplingBox.ResumeLayout(false);
            this.UpsamplingBox.PerformLayout();
            this.VGD.ResumeLayout(false);
            this.VGD.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.IterationsValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.VoxelSizeValue)).EndInit();
            this.RUD.ResumeLayout(false);
            this.RUD.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PointDensityValue)).EndInit();
            this.SLP.ResumeLayout(false);
            this.SLP.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UpsampleStepSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UpsampleRadiusValue)).EndInit();
            this.CommonUpsample.ResumeLayout(false);
            this.CommonUpsample.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SearchRadiusValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PolynomialOrderValue)).EndInit();
            this.MeshBox.ResumeLayout(false);
            this.MeshBox.PerformLayout();
            this.GreedyProjectionBox.ResumeLayout(false);
            this.GreedyProjectionBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MinAngleGDvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxAngleGDvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxSurfaceAngleGDvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SearchRadiusGDvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MaxNearNeighGDvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MultiplierGDvalue)).EndInit();
            this.PoissonBox.ResumeLayout(false);
            this.PoissonBox.PerformLayout();
            this.AdvancedBox.ResumeLayout(false);
            this.AdvancedBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DegreeValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NodeSamplesValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.IsoDivideValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SolverDivideValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ScaleValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PointWeightValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DepthValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NearNeighborsValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NormalRadiusValue)).EndInit();
            this.NormalsBox.ResumeLayout(false);
            this.NormalsBox.PerformLayout();
            this.RHTBox.ResumeLayout(false);
            this.RHTBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AngleRHTvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NeighDenseRHTvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NeighSizeRHTvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RotationRHTvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.AccumulatorRHTvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PlanesRHTvalue)).EndInit();
            this.LeastSquareBox.ResumeLayout(false);
            this.LeastSquareBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.viewpointZvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewpointYvalue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewpointXvalue)).EndInit();
            this.DownsamplingBox.ResumeLayout(false);
            this.DownsamplingBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MinimumPtsPerVoxValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeafSizeValueZ)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeafSizeValueY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.LeafSizeValueX)).EndInit();
            this.ReorientationBox.ResumeLayout(false);
            this.ReorientationBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ReorientationNeighValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReorientationRadiusValue)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Created first in InitializeComponent and given to the ToolTip constructor, which is how
        /// Dispose reaches the tooltip.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox OutliarsBox;
        private System.Windows.Forms.GroupBox UpsamplingBox;
        private System.Windows.Forms.GroupBox MeshBox;
        /// <summary>
        /// One of the six top-level boxes, at least one of which Apply requires before it queues
        /// anything.
        /// </summary>
        private System.Windows.Forms.CheckBox OutliarsCheck;
        /// <summary>
        /// Has a single item preselected, and its index becomes info.outliarsMethod.
        /// </summary>
        private System.Windows.Forms.ComboBox OutliarsMethods;
        private System.Windows.Forms.Label Methods;
        /// <summary>
        /// Its Name MeanK is the key that label_MouseHover matches. It starts disabled together
        /// with MeanKvalue until outlier removal is checked.
        /// </summary>
        private System.Windows.Forms.Label MeanK;
        private System.Windows.Forms.NumericUpDown MeanKvalue;
        /// <summary>
        /// The dialog's only tooltip. All four hover and leave handlers show and hide it with this
        /// form as the window.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.NumericUpDown StdDevMultValue;
        private System.Windows.Forms.Label StdDevMult;
        private System.Windows.Forms.Label MLS;
        /// <summary>
        /// Top-level upsampling switch. It is disabled, and so cannot be checked, while
        /// downsampling is checked.
        /// </summary>
        private System.Windows.Forms.CheckBox UpsamplingCheck;
        /// <summary>
        /// Its three items map to the SLP, RUD and VGD boxes by index.
        /// </summary>
        private System.Windows.Forms.ComboBox MLSMethods;
        private System.Windows.Forms.NumericUpDown SearchRadiusValue;
        private System.Windows.Forms.Label SearchRadius;
        private System.Windows.Forms.GroupBox SLP;
        private System.Windows.Forms.NumericUpDown UpsampleStepSize;
        private System.Windows.Forms.Label UpsamplingRadius;
        private System.Windows.Forms.NumericUpDown UpsampleRadiusValue;
        private System.Windows.Forms.Label UpsamplingStepSize;
        private System.Windows.Forms.GroupBox CommonUpsample;
        /// <summary>
        /// Starts checked, so the polynomial order controls start with Enabled true.
        /// </summary>
        private System.Windows.Forms.CheckBox PolynomialFitCheck;
        private System.Windows.Forms.Label PolynomialOrder;
        private System.Windows.Forms.NumericUpDown PolynomialOrderValue;
        private System.Windows.Forms.GroupBox VGD;
        private System.Windows.Forms.NumericUpDown IterationsValue;
        private System.Windows.Forms.NumericUpDown VoxelSizeValue;
        private System.Windows.Forms.Label DilationIterations;
        private System.Windows.Forms.Label DilationVoxelSize;
        private System.Windows.Forms.GroupBox RUD;
        private System.Windows.Forms.NumericUpDown PointDensityValue;
        private System.Windows.Forms.Label PointDensity;
        /// <summary>
        /// Index 0 enables PoissonBox and index 1 enables GreedyProjectionBox.
        /// </summary>
        private System.Windows.Forms.ComboBox MeshMethods;
        private System.Windows.Forms.Label MethodMesh;
        /// <summary>
        /// Apply requires this box whenever normals or reorientation are requested, and it decides
        /// cloud.is3Dmodel.
        /// </summary>
        private System.Windows.Forms.CheckBox GenerateMeshCheck;
        private System.Windows.Forms.NumericUpDown NearNeighborsValue;
        /// <summary>
        /// Starts checked and is kept opposite to NormalsRadiusCheck by the two handlers.
        /// </summary>
        private System.Windows.Forms.CheckBox NormalNeighborsCheck;
        private System.Windows.Forms.NumericUpDown NormalRadiusValue;
        /// <summary>
        /// Starts unchecked. Checking it unchecks NormalNeighborsCheck.
        /// </summary>
        private System.Windows.Forms.CheckBox NormalsRadiusCheck;
        /// <summary>
        /// Apply refuses a mesh request unless this box is checked.
        /// </summary>
        private System.Windows.Forms.CheckBox NormalCheck;
        private System.Windows.Forms.GroupBox PoissonBox;
        private System.Windows.Forms.GroupBox AdvancedBox;
        private System.Windows.Forms.CheckBox AdvancedCheck;
        private System.Windows.Forms.NumericUpDown DepthValue;
        private System.Windows.Forms.Label Depth;
        private System.Windows.Forms.CheckBox ManifoldCheck;
        private System.Windows.Forms.CheckBox OutputPolygonsCheck;
        private System.Windows.Forms.CheckBox ConfidenceCheck;
        private System.Windows.Forms.NumericUpDown DegreeValue;
        private System.Windows.Forms.NumericUpDown NodeSamplesValue;
        private System.Windows.Forms.NumericUpDown IsoDivideValue;
        private System.Windows.Forms.Label Degree;
        private System.Windows.Forms.Label SamplesPrNode;
        private System.Windows.Forms.Label IsoDivide;
        private System.Windows.Forms.NumericUpDown SolverDivideValue;
        private System.Windows.Forms.NumericUpDown ScaleValue;
        private System.Windows.Forms.NumericUpDown PointWeightValue;
        private System.Windows.Forms.Label SolverDivide;
        private System.Windows.Forms.Label ScalePoisson;
        private System.Windows.Forms.Label PointWeight;
        /// <summary>
        /// Its Click runs Apply_Click, which validates, queues the job and closes the form.
        /// </summary>
        private System.Windows.Forms.Button Apply;
        /// <summary>
        /// Its Click only closes the form.
        /// </summary>
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.GroupBox NormalsBox;
        private System.Windows.Forms.CheckBox TripletscheckBox;
        private System.Windows.Forms.GroupBox RHTBox;
        private System.Windows.Forms.NumericUpDown AngleRHTvalue;
        private System.Windows.Forms.Label AngleRHT;
        private System.Windows.Forms.NumericUpDown NeighDenseRHTvalue;
        private System.Windows.Forms.Label NeighDensityRHT;
        private System.Windows.Forms.NumericUpDown NeighSizeRHTvalue;
        private System.Windows.Forms.Label NeighSizeRHT;
        private System.Windows.Forms.NumericUpDown RotationRHTvalue;
        private System.Windows.Forms.Label RotationRHT;
        private System.Windows.Forms.NumericUpDown AccumulatorRHTvalue;
        private System.Windows.Forms.Label AccumulatorRHT;
        private System.Windows.Forms.NumericUpDown PlanesRHTvalue;
        private System.Windows.Forms.Label PlanesRHT;
        private System.Windows.Forms.GroupBox LeastSquareBox;
        private System.Windows.Forms.ComboBox EstNormalsMethodComboBox;
        private System.Windows.Forms.Label EstNormalsMethod;
        private System.Windows.Forms.GroupBox DownsamplingBox;
        private System.Windows.Forms.NumericUpDown MinimumPtsPerVoxValue;
        private System.Windows.Forms.Label MinimumPointsPerVoxel;
        private System.Windows.Forms.NumericUpDown LeafSizeValueZ;
        private System.Windows.Forms.Label LeafSizeZ;
        private System.Windows.Forms.Label LeafSizeY;
        private System.Windows.Forms.Label LeafSizeX;
        private System.Windows.Forms.NumericUpDown LeafSizeValueY;
        private System.Windows.Forms.NumericUpDown LeafSizeValueX;
        private System.Windows.Forms.Label LeafSize;
        private System.Windows.Forms.ComboBox DownsamplingcomboBox;
        private System.Windows.Forms.Label DownSampleMethod;
        /// <summary>
        /// Top-level downsampling switch. It is disabled while upsampling is checked.
        /// </summary>
        private System.Windows.Forms.CheckBox DownsamplingcheckBox;
        private System.Windows.Forms.GroupBox GreedyProjectionBox;
        private System.Windows.Forms.CheckBox NormalsConsistencyCheck;
        private System.Windows.Forms.NumericUpDown MinAngleGDvalue;
        private System.Windows.Forms.Label MinAngleGD;
        private System.Windows.Forms.NumericUpDown MaxAngleGDvalue;
        private System.Windows.Forms.Label MaxAngle;
        private System.Windows.Forms.NumericUpDown MaxSurfaceAngleGDvalue;
        private System.Windows.Forms.Label MaxSurfaceAngleGD;
        private System.Windows.Forms.NumericUpDown SearchRadiusGDvalue;
        private System.Windows.Forms.Label SearchRadiusGD;
        private System.Windows.Forms.NumericUpDown MaxNearNeighGDvalue;
        private System.Windows.Forms.Label MaxNearNeighGD;
        private System.Windows.Forms.NumericUpDown MultiplierGDvalue;
        private System.Windows.Forms.Label MultiplierGD;
        private System.Windows.Forms.GroupBox ReorientationBox;
        private System.Windows.Forms.NumericUpDown ReorientationNeighValue;
        /// <summary>
        /// Starts checked and disabled. It is enabled only while ReorientatioCheckBox is checked.
        /// </summary>
        private System.Windows.Forms.CheckBox ReorientationNeighCheckBox;
        private System.Windows.Forms.NumericUpDown ReorientationRadiusValue;
        /// <summary>
        /// Starts unchecked and disabled, and is kept opposite to ReorientationNeighCheckBox.
        /// </summary>
        private System.Windows.Forms.CheckBox ReorientationRadiusCheckBox;
        /// <summary>
        /// Top-level reorientation switch. Apply also requires a mesh, and therefore normals,
        /// whenever it is checked.
        /// </summary>
        private System.Windows.Forms.CheckBox ReorientatioCheckBox;
        /// <summary>
        /// Labelled Advanced in the LSP box. Its state becomes info.viewpoint and enables the
        /// viewpoint controls.
        /// </summary>
        private System.Windows.Forms.CheckBox advancedLSPCheckBox;
        private System.Windows.Forms.NumericUpDown viewpointZvalue;
        private System.Windows.Forms.Label viewpointZ;
        private System.Windows.Forms.NumericUpDown viewpointYvalue;
        private System.Windows.Forms.Label viewpointY;
        private System.Windows.Forms.NumericUpDown viewpointXvalue;
        private System.Windows.Forms.Label viewpointX;
        /// <summary>
        /// Its lowercase Name viewpoint is the exact key that the viewpoint tooltip case matches.
        /// </summary>
        private System.Windows.Forms.Label viewpoint;
    }
}
