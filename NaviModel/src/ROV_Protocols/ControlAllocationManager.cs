/*
 * Turns the actuator layout of an ROV frame into pseudo-inverse allocation matrices and hands them
 * to an IUpdateable allocator. Each actuator contributes its unit wrench as one column of a 6-row
 * matrix, which is left-multiplied by SE3.FADjoint of the frame's H_com_co and then
 * pseudo-inverted with tolerance 0.000001; this is done for all actuators, for thrusters only and
 * for flaps only. Updates are pushed as object arrays whose first element is one of the static key
 * strings. Event handlers rebuild and push everything when the center of mass, an actuator's
 * broken state or a thruster's spin direction changes, and move the subscriptions over when the
 * actuator frame is replaced.
 */
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;
using System.Linq;

namespace NaviModel.ROV_Protocols {
  internal class ControlAllocationManager : System.IDisposable {
    /// <summary>
    /// Thruster-only 6×T matrix after the adjoint is applied but before pseudo-inversion, set by
    /// CreateThrusterAllocationMatrix.
    /// </summary>
    public EMatrix ConfigurationMatrix {
      get { return configurationMatrix; }
    }

    private IUpdateable allocator;

    private EMatrix actuatorAllocationMatrix;
    private EMatrix thrusterAllocationMatrix;
    private EMatrix flapsAllocationMatrix;
    private EMatrix configurationMatrix;

    private BaseROVFrame rovFrame;

    /// <summary>
    /// Keys placed first in each update array so the allocator can tell which matrix or value
    /// follows.
    /// </summary>
    public static readonly string AllocationMatrixUpdate = "allocationmatrix";
    public static readonly string ThrusterMatrixUpdate = "thrustermatrix";
    public static readonly string FlapsMatrixUpdate = "flapsmatrix";
    public static readonly string COMUpdate = "comupdate";



    /// <summary>
    /// Order matters: the matrices are built before they are pushed, and only the three matrices
    /// are pushed here; the COM transform and actuator frame reach the allocator on the next
    /// UpdateAllocator call.
    /// </summary>
    public ControlAllocationManager(BaseROVFrame rovFrame, IUpdateable allocator) {
      this.allocator = allocator;
      UpdateROVFrame(rovFrame);
      UpdateAllocationMatrix();
      SubscribeROVFrameEvents(this.rovFrame);
    }

    /// <summary>
    /// Pushes the current matrices, COM transform and actuator frame to the new allocator at once,
    /// without rebuilding the matrices.
    /// </summary>
    public void UpdateAllocator(IUpdateable allocator) {
      this.allocator = allocator;
      UpdateAllocator();
    }

    private void UpdateROVFrame(BaseROVFrame rovFrame) {

      var numOfThrusters = rovFrame.ActuatorFrame.Actuators.Count;
      this.rovFrame = rovFrame;
      CreateAllAllocationMatrices();
    }

    private void SubscribeROVFrameEvents(BaseROVFrame rovFrame) {
      if (rovFrame == null) {
        return;
      }

      // Removing first keeps a single subscription across frame changes
      rovFrame.OnChangingActuatorFrame -= RovFrame_OnChangingThrusterFrame;
      rovFrame.OnActuatorFrameChanged -= RovFrame_OnThrusterFrameChanged;
      rovFrame.OnChangingActuatorFrame += RovFrame_OnChangingThrusterFrame;
      rovFrame.OnActuatorFrameChanged += RovFrame_OnThrusterFrameChanged;

      // Added without a prior removal; it is balanced by the removal in UnsubscribeROVFrameEvents,
      // which runs from the OnChangingActuatorFrame handler.
      rovFrame.CenterOfMass.OnChanged += RovFrame_OnChanged;

      SubscribeThrusterFrameEvents(rovFrame.ActuatorFrame);

    }

    /// <summary>
    /// Runs while the old actuator frame is still attached, so its actuator handlers can be
    /// detached before it is replaced.
    /// </summary>
    private void RovFrame_OnChangingThrusterFrame(object sender, System.EventArgs e) {
      UnsubscribeROVFrameEvents(rovFrame);
    }

    private void SubscribeThrusterFrameEvents(BaseActuatorFrame thrusterFrame) {
      if (thrusterFrame == null) {
        return;
      }

      foreach (var actuator in thrusterFrame.Actuators) {
        // A change in any actuator's broken flag changes the matrices, so it triggers a full
        // rebuild and push.
        actuator.OnIsBrokenChanged += RovFrame_OnChanged;

        // If thruster, add counter-clock-wise subscription
        if (actuator.GetActuatorType() == ActuatorType.Thruster) {
          ((BaseThruster)actuator).OnSpinDirectionChanged += RovFrame_OnChanged;
        }
      }

    }

    private void UnsubscribeROVFrameEvents(BaseROVFrame rovFrame) {
      if (rovFrame == null) {
        return;
      }

      // The frame-changed handlers stay attached so the new frame is picked up; subscribing
      // removes them before adding them again.
      rovFrame.CenterOfMass.OnChanged -= RovFrame_OnChanged;
      UnsubscribeThrusterFrameEvents(rovFrame.ActuatorFrame);

    }

    private void UnsubscribeThrusterFrameEvents(BaseActuatorFrame thrusterFrame) {
      if (thrusterFrame == null) {
        return;
      }

      foreach (var actuator in thrusterFrame.Actuators) {
        actuator.OnIsBrokenChanged -= RovFrame_OnChanged;

        // If thruster, unsubscribe counter-clock-wise events
        if (actuator.GetActuatorType() == ActuatorType.Thruster) {
          ((BaseThruster)actuator).OnSpinDirectionChanged -= RovFrame_OnChanged;
        }
      }
    }


    /// <summary>
    /// Attaches handlers to the new actuator frame, then rebuilds and pushes as if a tracked value
    /// had changed.
    /// </summary>
    private void RovFrame_OnThrusterFrameChanged(object sender, System.EventArgs e) {
      SubscribeROVFrameEvents(rovFrame);
      RovFrame_OnChanged(null, null);
    }

    private void RovFrame_OnChanged(object sender, System.EventArgs e) {
      CreateAllAllocationMatrices();
      UpdateAllocator();
    }

    /// <summary>
    /// Pushes in a fixed order: the three matrices, then the COM transform, then the actuator frame
    /// itself.
    /// </summary>
    private void UpdateAllocator() {
      UpdateAllocationMatrix();
      UpdateAllocatorWithCOM();
      allocator.Update(rovFrame.ActuatorFrame);
    }

    private void UpdateAllocationMatrix() {
      allocator.Update(new object[] { AllocationMatrixUpdate, actuatorAllocationMatrix });
      allocator.Update(new object[] { ThrusterMatrixUpdate, thrusterAllocationMatrix });
      allocator.Update(new object[] { FlapsMatrixUpdate, flapsAllocationMatrix });
    }

    private void UpdateAllocatorWithCOM() {
      allocator.Update(new object[] { COMUpdate, rovFrame.H_com_co });
    }


    private void CreateAllAllocationMatrices() {
      CreateFullAllocationMatrix();
      CreateThrusterAllocationMatrix();
      CreateFlapsAllocationMatrix();
    }

    /// <summary>
    /// Example: with 8 actuators the matrix is 6×8 and its pseudo-inverse is 8×6, mapping a
    /// 6-element wrench to one value per actuator.
    /// </summary>
    private EMatrix CreateFullAllocationMatrix() {
      int numOfActuators = rovFrame.ActuatorFrame.Actuators.Count;
      EMatrix Allocation_matrix = new EMatrix(6, numOfActuators);

      for (int i = 0; i < numOfActuators; i++) {
        // Column i is the unit wrench of actuator i, so the column order follows the actuator
        // list.
        Allocation_matrix.block(6, 1)[0, i] = (EMatrix)(rovFrame.ActuatorFrame.Actuators[i].GetUnitWrench_co());
      }

      Allocation_matrix = SE3.FADjoint((EMatrix)rovFrame.H_com_co) * Allocation_matrix;
      actuatorAllocationMatrix = EMatrix.pinv(Allocation_matrix, 0.000001);

      return actuatorAllocationMatrix;
    }


    private EMatrix CreateThrusterAllocationMatrix() {
      // Thruster columns are packed in list order with other actuator types skipped; actuators
      // [thruster, flap, thruster] give a 6×2 matrix whose columns come from actuators 0 and 2.
      int thrusterCount = rovFrame.ActuatorFrame.Actuators.Count(actuator => actuator.GetActuatorType() == ActuatorType.Thruster);
      configurationMatrix = new EMatrix(6, thrusterCount);

      int i = 0;
      foreach (var actuator in rovFrame.ActuatorFrame.Actuators.Where(actuator => actuator.GetActuatorType() == ActuatorType.Thruster)) {
        configurationMatrix.block(6, 1)[0, i] = (EMatrix)actuator.GetUnitWrench_co();
        i++;
      }

      SE3.TF H_com_co = rovFrame.H_com_co;
      configurationMatrix = SE3.FADjoint((EMatrix)H_com_co) * configurationMatrix;

      EMatrix U, V, S;
      configurationMatrix.SVD(out U, out S, out V);

      EMatrix pinv = EMatrix.pinv(configurationMatrix, 0.000001);

      var rank = EMatrix.rank(configurationMatrix);
      var rank1 = EMatrix.rank(pinv);

      var Iproj = EMatrix.Eye(6) - configurationMatrix * pinv;

      var xTask = EMatrix.pinv(new EMatrix(1, 6) { 1, 0, 0, 0, 0, 0 }); // Surge
      var YTask = EMatrix.pinv(new EMatrix(1, 6) { 0, 1, 0, 0, 0, 0 }); // Sway
      var ZTask = EMatrix.pinv(new EMatrix(1, 6) { 0, 0, 1, 0, 0, 0 }); // Heave

      var RollTask = EMatrix.pinv(new EMatrix(1, 6) { 0, 0, 0, 1, 0, 0 }); // Roll
      var PitchTask = EMatrix.pinv(new EMatrix(1, 6) { 0, 0, 0, 0, 1, 0 }); // Pitch
      var YawTask = EMatrix.pinv(new EMatrix(1, 6) { 0, 0, 0, 0, 0, 1 }); // Yaw

      var soleigen = (Iproj * xTask).l2norm();
      var soleigen1 = (Iproj * YTask).l2norm();
      var soleigen2 = (Iproj * ZTask).l2norm();

      var soleigen3 = (Iproj * RollTask).l2norm();
      var soleigen4 = (Iproj * PitchTask).l2norm();
      var soleigen5 = (Iproj * YawTask).l2norm();

      // Only the pseudo-inverse goes to the allocator; the field configurationMatrix keeps the
      // un-inverted form for the public property.
      thrusterAllocationMatrix = pinv;
      return pinv;
    }


    private EMatrix CreateFlapsAllocationMatrix() {
      int flapCount = rovFrame.ActuatorFrame.Actuators.Count(actuator => actuator.GetActuatorType() == ActuatorType.Flap);
      // This local shadows the field, so building the flap matrix leaves ConfigurationMatrix
      // holding the thruster matrix.
      EMatrix configurationMatrix = new EMatrix(6, flapCount);

      int i = 0;
      foreach (var actuator in rovFrame.ActuatorFrame.Actuators.Where(actuator => actuator.GetActuatorType() == ActuatorType.Flap)) {
        configurationMatrix.block(6, 1)[0, i] = (EMatrix)actuator.GetUnitWrench_co();
        i++;
      }

      configurationMatrix = SE3.FADjoint((EMatrix)rovFrame.H_com_co) * configurationMatrix;

      flapsAllocationMatrix = EMatrix.pinv(configurationMatrix, 0.000001);

      return flapsAllocationMatrix;
    }

    /// <summary>
    /// Removes the actuator and COM handlers and both frame-change handlers, so the frame no longer
    /// calls into this instance.
    /// </summary>
    public void Dispose() {
      UnsubscribeROVFrameEvents(rovFrame);
      rovFrame.OnChangingActuatorFrame -= RovFrame_OnChangingThrusterFrame;
      rovFrame.OnActuatorFrameChanged -= RovFrame_OnThrusterFrameChanged;
    }
  }
}
