/*
 * Holds the tunable physical constants of a simulated ROV and the pose sample the simulator sends
 * out. ROVParameters keeps mass, gravity, water density, displaced volume, centres of gravity and
 * buoyancy, inertias, added mass, and linear and quadratic damping as public doubles. The same
 * object is exposed three ways: as rows of an editable property grid, as named values for
 * ESerializer, and as an independent copy through Clone. SimulatedPhysicsPose carries position,
 * attitude, rates of turn and velocities. ToByteArray packs those twelve doubles into the fixed
 * buffer that MobulaUdpSimulatorTalker.SendPose transmits. Any new parameter has to be added to
 * the grid, Serialize and Clone together.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    /// <summary>
    /// Stored values are plain fields with defaults. Weight, buoyancy and the inertia products are
    /// read-only properties recomputed from those fields on every read, so they are never stored,
    /// serialized or cloned.
    /// </summary>
    public class ROVParameters : Alvetro.Common.ESerializer.ESerializable, ICloneable
    {
        /// <summary>
        /// Mass (kg) of the ROV
        /// </summary>
        public double Mass = 10.0;

        /// <summary>
        /// Acceleration (m/s^2) of gravity (up on the surface of earth)
        /// </summary>
        public double GravitationalAcceleration = 9.82;

        /// <summary>
        /// Water density (kg/m^3)
        /// </summary>
        public double WaterDensity = 997;

        /// <summary>
        /// Volume of fluid displaced by the ROV, e.g. m^3
        /// </summary>
        public double FluidDisplaced = 0.02;

        /// <summary>
        /// Point at ROV where gravitational force is applied.
        /// </summary>
        public double CentreOfGravityX = 0;
        public double CentreOfGravityY = 0;
        public double CentreOfGravityZ = 0;

        /// <summary>
        /// Gravitational force calculated as: (mass * gravitational acceleration)
        /// </summary>
        public double GravitationalForce => Mass * GravitationalAcceleration;

        /// <summary>
        /// Point at ROV where buoyancy force is encountered.
        /// </summary>
        public double CentreOfBuoyancyX = 0;
        public double CentreOfBuoyancyY = 0;
        public double CentreOfBuoyancyZ = 0;

        /// <summary>
        /// Buoyancy is calculated as: (gravitational acceleration * water density * fluid displaced)
        /// </summary>
        public double BuoyancyForce => WaterDensity * GravitationalAcceleration * FluidDisplaced;

        /// <summary>
        /// Buoyancy is calculated as: (gravitational acceleration * water density * fluid displaced)
        /// </summary>
        public double NeutrallyStableInZ => WaterDensity * GravitationalAcceleration * FluidDisplaced;

        /// <summary>
        /// Inertia tensors along each axis.
        /// </summary>
        public double InertiaX = 0;
        public double InertiaY = 0;
        public double InertiaZ = 0;
        /// <summary>
        /// Each product is the two diagonal inertias multiplied together; for example, InertiaX 2
        /// and InertiaY 3 give 6. With the default zeros, every product is 0.
        /// </summary>
        public double InertiaProductBetweenXY => InertiaX * InertiaY;
        public double InertiaProductBetweenXZ => InertiaX * InertiaZ;
        public double InertiaProductBetweenYZ => InertiaY * InertiaZ;

        /// <summary>
        /// Added mass
        /// </summary>
        public double AddedMassSurge = 0;
        /// <summary>
        /// Translational added masses are entered in kg and rotational ones in kg*m^2/rad, as
        /// labelled in the grid.
        /// </summary>
        public double AddedMassSway = 0;
        public double AddedMassHeave = 0;
        public double AddedMassRoll = 0;
        public double AddedMassPitch = 0;
        public double AddedMassYaw = 0;

        /// <summary>
        /// Linear damping
        /// </summary>
        public double LinearDampingSurge = 0;
        public double LinearDampingSway = 0;
        public double LinearDampingHeave = 0;
        public double LinearDampingRoll = 0;
        public double LinearDampingPitch = 0;
        public double LinearDampingYaw = 0;

        // non-linear damping;
        // ------------------

        /// <summary>
        /// Non-linear damping
        /// </summary>
        public double NonLinearDampingSurge = 0;
        /// <summary>
        /// These are the quadratic damping coefficients, one per degree of freedom, listed in the
        /// same surge-to-yaw order as the linear ones.
        /// </summary>
        public double NonLinearDampingSway = 0;
        public double NonLinearDampingHeave = 0;
        public double NonLinearDampingRoll = 0;
        public double NonLinearDampingPitch = 0;
        public double NonLinearDampingYaw = 0;

        // VAR END.
        // ------------------

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            // This is assigned before any entry is added, so the entries that name fields below
            // refer to this instance.
            dgc.currentClientObject = this;
            
            // -------------------------------------
            dgc.addCategory("ROV Parameters");
            // The second argument repeats the field's exact name as a string, so a field rename
            // must also update it here and in Serialize.
            dgc.addDouble("Mass", "Mass", "kg", 1.0, "Mass of ROV");
            dgc.addDouble("Gravitational Acceleration", "GravitationalAcceleration", "m/s^2", 1.0, "Gravitational acceleration");
            dgc.addDouble("Water Density", "WaterDensity", "kg/m^3", 1.0, "Water density");
            dgc.addDouble("Fluid Displaced", "FluidDisplaced", "m^3", 1.0, "Volume of fluid displaced by ROV");
            // Read-only rows receive the value computed at the moment GetDynamicGrid runs, not a
            // field name. With the defaults, weight is 10 × 9.82 = 98.2 N and buoyancy is 997 ×
            // 9.82 × 0.02 = 195.8108 N, a net upward force of 97.6108 N.
            dgc.addDoubleReadOnly("Gravitational Force", GravitationalForce, "N", 1.0, "Gravitational force on ROV. Calculated as [Mass * GravitationalAcceleration]").setReadOnly(true);
            dgc.addDoubleReadOnly("Buoyancy Force", BuoyancyForce, "N", 1.0, "Buoyancy force on ROV. Calculated as [WaterDensity * GravitationalAcceleration * FluidDisplacedByROV]").setReadOnly(true);

            // ------------------------------------
            dgc.addDouble("Centre of Gravity X", "CentreOfGravityX", "", 1.0, "ROV centre of gravity on the x-axis");
            dgc.addDouble("Centre of Gravity Y", "CentreOfGravityY", "", 1.0, "ROV centre of gravity on the y-axis");
            dgc.addDouble("Centre of Gravity Z", "CentreOfGravityZ", "", 1.0, "ROV centre of gravity on the z-axis");

            // ------------------------------------
            dgc.addDouble("Centre of Buoyancy X", "CentreOfBuoyancyX", "", 1.0, "ROV centre of buoyancy on the x-axis");
            dgc.addDouble("Centre of Buoyancy Y", "CentreOfBuoyancyY", "", 1.0, "ROV centre of buoyancy on the y-axis");
            dgc.addDouble("Centre of Buoyancy Z", "CentreOfBuoyancyZ", "", 1.0, "ROV centre of buoyancy on the z-axis");

            // -------------------------------------
            dgc.addCategory("Inertia Parameters");
            dgc.addDouble("Inertia X", "InertiaX", "kg*m^2", 1.0, "Inertia tensor about x-axis");
            dgc.addDouble("Inertia Y", "InertiaY", "kg*m^2", 1.0, "Inertia tensor about y-axis");
            dgc.addDouble("Inertia Z", "InertiaZ", "kg*m^2", 1.0, "Inertia tensor about z-axis");
            dgc.addDoubleReadOnly("Inertia Product XY", InertiaProductBetweenXY, "", 1.0, "Inertia product between XY. Calculated as [InertiaX * InertiaY]").setReadOnly(true);
            dgc.addDoubleReadOnly("Inertia Product XZ", InertiaProductBetweenXZ, "", 1.0, "Inertia product between XZ. Calculated as [InertiaX * InertiaZ]").setReadOnly(true);
            dgc.addDoubleReadOnly("Inertia Product YZ", InertiaProductBetweenYZ, "", 1.0, "Inertia product between YZ. Calculated as [InertiaY * InertiaZ]").setReadOnly(true);

            // -------------------------------------
            dgc.addCategory("Added Mass Parameters");
            dgc.addDouble("Surge", "AddedMassSurge", "kg", 1.0, "Added mass for surge movement");
            dgc.addDouble("Sway", "AddedMassSway", "kg", 1.0, "Added mass for sway movement");
            dgc.addDouble("Heave", "AddedMassHeave", "kg", 1.0, "Added mass for heave movement");
            dgc.addDouble("Roll", "AddedMassRoll", "kg*m^2/rad", 1.0, "Added mass for roll rotation");
            dgc.addDouble("Pitch", "AddedMassPitch", "kg*m^2/rad", 1.0, "Added mass for pitch rotation");
            dgc.addDouble("Yaw", "AddedMassYaw", "kg*m^2/rad", 1.0, "Added mass for yaw rotation");

            // ------------------------------------            
            dgc.addCategory("Linear Damping Parameters");
            dgc.addDouble("Surge", "LinearDampingSurge", "", 1.0, "Linear damping for surge movement");
            dgc.addDouble("Sway", "LinearDampingSway", "", 1.0, "Linear damping for sway movement");
            dgc.addDouble("Heave", "LinearDampingHeave", "", 1.0, "Linear damping for heave movement");
            dgc.addDouble("Roll", "LinearDampingRoll", "", 1.0, "Linear damping for roll rotation");
            dgc.addDouble("Pitch", "LinearDampingPitch", "", 1.0, "Linear damping for pitch rotation");
            dgc.addDouble("Yaw", "LinearDampingYaw", "", 1.0, "Linear damping for yaw rotation");

            // ------------------------------------            
            dgc.addCategory("Nonlinear (quadratic) Damping Parameters");
            dgc.addDouble("Surge", "NonLinearDampingSurge", "", 1.0, "Non-linear damping for surge movement");
            dgc.addDouble("Sway", "NonLinearDampingSway", "", 1.0, "Non-linear damping for sway movement");
            dgc.addDouble("Heave", "NonLinearDampingHeave", "", 1.0, "Non-linear damping for heave movement");
            dgc.addDouble("Roll", "NonLinearDampingRoll", "", 1.0, "Non-linear damping for roll rotation");
            dgc.addDouble("Pitch", "NonLinearDampingPitch", "", 1.0, "Non-linear damping for pitch rotation");
            dgc.addDouble("Yaw", "NonLinearDampingYaw", "", 1.0, "Non-linear damping for yaw rotation");
        }

        /// <summary>
        /// Every editable field is passed by reference with a key equal to its field name and a
        /// default value. The derived properties are left out because they are recomputed from the
        /// stored fields.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeDouble(ref Mass, "Mass", 0.0);
            ser.SerializeDouble(ref GravitationalAcceleration, "GravitationalAcceleration", 9.82);
            ser.SerializeDouble(ref WaterDensity, "WaterDensity", 997);
            ser.SerializeDouble(ref FluidDisplaced, "FluidDisplaced", 0.02);

            ser.SerializeDouble(ref CentreOfGravityX, "CentreOfGravityX", 0);
            ser.SerializeDouble(ref CentreOfGravityY, "CentreOfGravityY", 0);
            ser.SerializeDouble(ref CentreOfGravityZ, "CentreOfGravityZ", 0);

            ser.SerializeDouble(ref CentreOfBuoyancyX, "CentreOfBuoyancyX", 0);
            ser.SerializeDouble(ref CentreOfBuoyancyY, "CentreOfBuoyancyY", 0);
            ser.SerializeDouble(ref CentreOfBuoyancyZ, "CentreOfBuoyancyZ", 0);

            ser.SerializeDouble(ref InertiaX, "InertiaX", 0.0);
            ser.SerializeDouble(ref InertiaY, "InertiaY", 0.0);
            ser.SerializeDouble(ref InertiaZ, "InertiaZ", 0.0);

            ser.SerializeDouble(ref AddedMassSurge, "AddedMassSurge", 0);
            ser.SerializeDouble(ref AddedMassSway, "AddedMassSway", 0);
            ser.SerializeDouble(ref AddedMassHeave, "AddedMassHeave", 0);
            ser.SerializeDouble(ref AddedMassRoll, "AddedMassRoll", 0);
            ser.SerializeDouble(ref AddedMassPitch, "AddedMassPitch", 0);
            ser.SerializeDouble(ref AddedMassYaw, "AddedMassYaw", 0);

            ser.SerializeDouble(ref LinearDampingSurge, "LinearDampingSurge", 0);
            ser.SerializeDouble(ref LinearDampingSway, "LinearDampingSway", 0);
            ser.SerializeDouble(ref LinearDampingHeave, "LinearDampingHeave", 0);
            ser.SerializeDouble(ref LinearDampingRoll, "LinearDampingRoll", 0);
            ser.SerializeDouble(ref LinearDampingPitch, "LinearDampingPitch", 0);
            ser.SerializeDouble(ref LinearDampingYaw, "LinearDampingYaw", 0);

            ser.SerializeDouble(ref NonLinearDampingSurge, "NonLinearDampingSurge", 0);
            ser.SerializeDouble(ref NonLinearDampingSway, "NonLinearDampingSway", 0);
            ser.SerializeDouble(ref NonLinearDampingHeave, "NonLinearDampingHeave", 0);
            ser.SerializeDouble(ref NonLinearDampingRoll, "NonLinearDampingRoll", 0);
            ser.SerializeDouble(ref NonLinearDampingPitch, "NonLinearDampingPitch", 0);
            ser.SerializeDouble(ref NonLinearDampingYaw, "NonLinearDampingYaw", 0);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "ROVParameters";
        }

        /// <summary>
        /// Builds an independent copy by assigning all 31 stored fields. Every field is a double,
        /// so the copy shares no state with the original. A field added to the class but not listed
        /// here keeps its initializer default in clones.
        /// </summary>
        public object Clone()
        {
            var rovParams = new ROVParameters()
            {
                Mass = this.Mass,
                GravitationalAcceleration = this.GravitationalAcceleration,
                WaterDensity = this.WaterDensity,
                FluidDisplaced = this.FluidDisplaced,
                CentreOfGravityX = this.CentreOfGravityX,
                CentreOfGravityY = this.CentreOfGravityY,
                CentreOfGravityZ = this.CentreOfGravityZ,
                CentreOfBuoyancyX = this.CentreOfBuoyancyX,
                CentreOfBuoyancyY = this.CentreOfBuoyancyY,
                CentreOfBuoyancyZ = this.CentreOfBuoyancyZ,
                InertiaX = this.InertiaX,
                InertiaY = this.InertiaY,
                InertiaZ = this.InertiaZ,
                AddedMassSurge = this.AddedMassSurge,
                AddedMassSway = this.AddedMassSway,
                AddedMassHeave = this.AddedMassHeave,
                AddedMassRoll = this.AddedMassRoll,
                AddedMassPitch = this.AddedMassPitch,
                AddedMassYaw = this.AddedMassYaw,
                LinearDampingSurge = this.LinearDampingSurge,
                LinearDampingSway = this.LinearDampingSway,
                LinearDampingHeave = this.LinearDampingHeave,
                LinearDampingRoll = this.LinearDampingRoll,
                LinearDampingPitch = this.LinearDampingPitch,
                LinearDampingYaw = this.LinearDampingYaw,
                NonLinearDampingSurge = this.NonLinearDampingSurge,
                NonLinearDampingSway = this.NonLinearDampingSway,
                NonLinearDampingHeave = this.NonLinearDampingHeave,
                NonLinearDampingRoll = this.NonLinearDampingRoll,
                NonLinearDampingPitch = this.NonLinearDampingPitch,
                NonLinearDampingYaw = this.NonLinearDampingYaw
            };

            return rovParams;
        }
    }
    
    /// <summary>
    /// One simulated state sample: NED position, attitude, rates of turn and velocities, twelve
    /// doubles in all. ToByteArray packs it for the UDP talker, and the talker's debug writer logs
    /// it as text.
    /// </summary>
    public class SimulatedPhysicsPose
    {
        /// <summary>
        /// Position (meters) in north, east, down
        /// </summary>
        public double Northing;
        public double Easting;
        public double Down;

        /// <summary>
        /// Attitude (degrees) in roll, pitch, yaw/heading
        /// </summary>
        public double Roll_deg;
        public double Pitch_deg;
        public double Heading_deg;

        /// <summary>
        /// Rate of turn (deg/sec) in x, y, and z
        /// </summary>
        public double RateOfTurnX;
        public double RateOfTurnY;
        public double RateOfTurnZ;

        /// <summary>
        /// Velocity (m / sec) in x, y, and z
        /// </summary>
        public double XVelocity;
        public double YVelocity;
        public double ZVelocity;

        /// <summary>
        /// Every field is set to zero, so a new pose sits at the origin, level, with heading 0 and
        /// at rest.
        /// </summary>
        public SimulatedPhysicsPose()
        {
            Northing = 0;
            Easting = 0;
            Down = 0;

            Roll_deg = 0;
            Pitch_deg = 0;
            Heading_deg = 0;

            RateOfTurnX = 0;
            RateOfTurnY = 0;
            RateOfTurnZ = 0;

            XVelocity = 0;
            YVelocity = 0;
            ZVelocity = 0;
        }

        /// <summary>
        /// Lays the twelve values out back to back, 8 bytes each, in field order. Position goes at
        /// offsets 0, 8 and 16, attitude at 24, 32 and 40, rates of turn at 48, 56 and 64, and
        /// velocities at 72, 80 and 88. Each value keeps the byte order BitConverter uses on the
        /// running machine, so the receiver must assume the same byte order and the same field
        /// sequence.
        /// </summary>
        public byte[] ToByteArray()
        {
            // 12 × 8 = 96 bytes. Changing the number of fields means changing this total and the
            // offsets below together.
            const int bytesTotal = 12 * sizeof(double);
            var poseBytes = new byte[bytesTotal];

            var northingBytes = BitConverter.GetBytes(Northing);
            var eastingBytes = BitConverter.GetBytes(Easting);
            var downBytes = BitConverter.GetBytes(Down);
            var rollBytes = BitConverter.GetBytes(Roll_deg);
            var pitchBytes = BitConverter.GetBytes(Pitch_deg);
            var headingBytes = BitConverter.GetBytes(Heading_deg);
            var xRotationBytes = BitConverter.GetBytes(RateOfTurnX);
            var yRotationBytes = BitConverter.GetBytes(RateOfTurnY);
            var zRotationBytes = BitConverter.GetBytes(RateOfTurnZ);
            var xVelocityBytes = BitConverter.GetBytes(XVelocity);
            var yVelocityBytes = BitConverter.GetBytes(YVelocity);
            var zVelocityBytes = BitConverter.GetBytes(ZVelocity);

            // Each destination offset is a multiple of sizeof(double); for example, Heading_deg
            // goes to 8 × 5 = 40 and occupies bytes 40 to 47.
            Buffer.BlockCopy(northingBytes, 0, poseBytes, 0, northingBytes.Length);
            Buffer.BlockCopy(eastingBytes, 0, poseBytes,  0 + sizeof(double), eastingBytes.Length);
            Buffer.BlockCopy(downBytes, 0, poseBytes,     0 + sizeof(double) * 2, downBytes.Length);
            Buffer.BlockCopy(rollBytes, 0, poseBytes,     0 + sizeof(double) * 3, rollBytes.Length);
            Buffer.BlockCopy(pitchBytes, 0, poseBytes,    0 + sizeof(double) * 4, pitchBytes.Length);
            Buffer.BlockCopy(headingBytes, 0, poseBytes,  0 + sizeof(double) * 5, headingBytes.Length);
            Buffer.BlockCopy(xRotationBytes, 0, poseBytes,0 + sizeof(double) * 6, xRotationBytes.Length);
            Buffer.BlockCopy(yRotationBytes, 0, poseBytes,0 + sizeof(double) * 7, yRotationBytes.Length);
            Buffer.BlockCopy(zRotationBytes, 0, poseBytes,0 + sizeof(double) * 8, zRotationBytes.Length);
            Buffer.BlockCopy(xVelocityBytes, 0, poseBytes,0 + sizeof(double) * 9, xVelocityBytes.Length);
            Buffer.BlockCopy(yVelocityBytes, 0, poseBytes,0 + sizeof(double) * 10, yVelocityBytes.Length);
            Buffer.BlockCopy(zVelocityBytes, 0, poseBytes,0 + sizeof(double) * 11, zVelocityBytes.Length);

            return poseBytes;
        }
    }
}
