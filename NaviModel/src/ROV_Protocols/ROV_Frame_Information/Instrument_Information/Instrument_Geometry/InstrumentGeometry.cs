/*
 * Holds an instrument's mounting position and attitude together with the transform H_co_instrument
 * built from them. The position/attitude constructor and loading through Serialize rebuild the
 * transform. The TF-only constructor stores the given transform and leaves Position and Attitude
 * null, and Serialize needs both of them.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using System;
using System.Collections.Generic;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry
{
    public class InstrumentGeometry : ESerializable
    {
        public TF H_co_instrument { get; private set; }
        public InstrumentPosition Position { get; private set; }
        public InstrumentAttitude Attitude { get; private set; }

        public InstrumentGeometry(TF H_co_instrument)
        {
            this.H_co_instrument = H_co_instrument;
        }

        public InstrumentGeometry(InstrumentPosition position, InstrumentAttitude attitude)
        {
            // A null position or attitude becomes an all-zero one, so passing two nulls gives zero
            // rotation and zero offset.
            if (position == null)
                this.Position = new InstrumentPosition();
            else
                this.Position = position;

            if (attitude == null)
                this.Attitude = new InstrumentAttitude();
            else
                this.Attitude = attitude;

            this.H_co_instrument = CreateSE3Geometry();
        }

        public InstrumentGeometry()
        {
            this.Position = new InstrumentPosition();
            this.Attitude = new InstrumentAttitude();
            this.H_co_instrument = new TF();
        }

        private TF CreateSE3Geometry()
        {
            TF newSe3 = new TF();

            // Rotate along z-axis, Yaw
            TF yaw = newSe3;
            // The rotation is composed as yaw about z, then pitch about y, then roll about x, with
            // each angle converted from degrees to radians. For example, yaw 90 with zero pitch
            // and roll turns the frame a quarter turn about z.
            TF yaw_Matrix = SE3.exp(new Twist { 0, 0, Utility.Convert.DegToRad(Attitude.Yaw_deg), 0, 0, 0 });

            // Rotate takes place on the yaw matrix, Roll + Pitch
            EMatrix roll_Pitch = (EMatrix)yaw_Matrix * (EMatrix)SE3.exp(new Twist { 0, Utility.Convert.DegToRad(Attitude.Pitch_deg), 0, 0, 0, 0 });
            yaw.rot = new TF(roll_Pitch * (EMatrix)SE3.exp(new Twist { Utility.Convert.DegToRad(Attitude.Roll_deg), 0, 0, 0, 0, 0 })).rot;

            // The offset comes from a pure-translation twist, so Fore, Starboard and Heave_NED
            // become the x, y and z components. For example, Fore 1 gives (1, 0, 0).
            newSe3.pos = new TF((EMatrix)SE3.exp(new Twist { 0, 0, 0, Position.Fore, Position.Starboard, Position.Heave_NED })).pos;

            return newSe3;
        }

        public void Serialize(ESerializer ser)
        {
            this.Position.Serialize(ser);
            this.Attitude.Serialize(ser);

            // The transform is rebuilt only when loading. Editing the public Position or Attitude
            // fields afterwards leaves H_co_instrument unchanged until the geometry is
            // reconstructed.
            if (ser.IsLoading())
            {
                H_co_instrument = CreateSE3Geometry();
            }
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            return "InstrumentGeometry";
        }
    }
}
