/*
 * Models a thruster driven by PWM between 1100 and 1900 with neutral 1500, and converts a
 * requested force into that PWM. ThrusterCurve takes the third-order path. It loads forward and
 * reverse cubic coefficients chosen by a voltage band and returns 1500 inside a ±0.6 deadzone.
 * Otherwise it evaluates the forward or reverse cubic, clamps to the PWM range and mirrors about
 * 1500 for incorrect wiring. The coefficients live in instance fields that are rewritten on each
 * call before they are read.
 */
using System;
using System.Linq;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Instrument_Information.Instrument_Geometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using static Alvetro.Common.MGeometry.SE3;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information
{
    /// <summary>
    /// The base constructor takes the software limits and Trim from the overrides below (1100, 1900
    /// and 1500), so a new T200 allows the full PWM range.
    /// </summary>
    class T200 : BaseThruster
    {
        /// <summary>
        /// This constructor instantiates the T200 object which inherits all of the abstract
        /// methods from BaseThruster
        /// </summary>
        /// <param name="position">Thruster position expressed in vehicle's coordinate frame.</param>
        /// <param name="attitude">Thruster attitude expressed in vehicle's coordinate frame.</param>
        /// <param name="spinDirection">Spin direction of specific thruster.</param>
        /// <param name="incorrectWiring"> This parameter is used when thruster operates in 
        /// oposite way than required.
        /// </param>
        /// <returns>Object that specifies a thruster of type T200.</returns>
        public T200(int channel, SpinDirection spinDirection,
          InstrumentPosition position,
          InstrumentAttitude attitude,
            bool incorrectWiring = false) : base("Thruster " + channel, channel, spinDirection, position, attitude, incorrectWiring)
        {

        }

        /// <summary>
        /// This constructor instantiates the T200 object with spin direction
        /// set to invalid state and thruster magnitute value to 0N.
        /// </summary>
        public T200()
            : base()
        {

        }


        /// <summary>
        /// This method expects force as input and converts it to a PWM.
        /// </summary>
        /// <param name="force">Force that we want to produce with the thruster (N) [-3.8, 4.7].</param>
        /// <returns> PWM value (integer) [1100-1900] with neutral value 1500.
        /// </returns>
        private double LinearThrusterCurve(double force)
        {
            //SNAME paper on T200
            //forward: 49.38 N
            //rev    : 50.7652009090909 N

            //https://bluerobotics.com/store/thrusters/t100-t200-thrusters/t200-thruster-r2-rp/
            //forward: 51.5Kgf*9.81N/Kgf = 505.215 N
            //rev    : 40.8Kgf*9.81N/Kgf = 400.248 N

            //Test bollard 2021-28-05
            //forward: 52.857195945945946806535947712418 N
            //rev    : 50.952470642201836782608695652174 N

            //Test bollard 2022-01-12
            //Forward units: 3267.1655419, 3380.0515707, 3803.3637297, 3931.0028634, 3416.1547388, 3459.3397985, 3401.8580993, 3502.6643414, 3685.4909128, 3689.5221969, 3638.0710534, 3707.3679967, 3533.8294286, 3583.7431338, 3625.9396411, 3584.8962531, 3751.3305373, 3634.8952621, 3630.4440968, 3683.4902538
            //Reverse units: 3629.3183092, 3695.0520987, 3528.114522, 3723.2894629, 3748.4122709, 3638.6152122, 3636.6401289, 3452.8541206, 3358.078605, 3311.6130299, 3490.3284574, 3378.6707382, 3248.4176312, 3344.8934814, 3448.3307055, 3429.1123094, 3243.1355116, 3508.1272767, 3426.13422, 3249.9733518
            double gain = 14.8;
            CalculatePowerCurveParameters(gain); //Sets the coefficents used to calculate the power curve

            //Gets the deadzone
            if (force > -0.600 && force < 0.6000)
                return GetZeroValue();

            double resultingPWM = GetZeroValue();
            if (force > 0)
                resultingPWM = ForwardLinear_K * force + ForwardLinear_Off;
            else
                resultingPWM = ReverseLinear_K * force + ReverseLinear_Off;
            resultingPWM = Utility.Clamp(resultingPWM, GetMinValue(), GetMaxValue());

            if (this.IncorrectWiring)
            {
                resultingPWM = MirrorPWM(resultingPWM);
            }

            return resultingPWM;
        }
        /// <summary>
        /// The fixed 14.8 selects the 13-to-15 band of Calculate3rdOrderCurveParameters. The result
        /// always lies in 1100..1900 because clamping happens before mirroring, and mirroring about
        /// 1500 maps that range onto itself.
        /// </summary>
        private double ThirdOrderThrusterCurve(double force)
        {
            //SNAME paper on T200
            //forward: 49.38 N
            //rev    : 50.7652009090909 N

            //https://bluerobotics.com/store/thrusters/t100-t200-thrusters/t200-thruster-r2-rp/
            //forward: 51.5Kgf*9.81N/Kgf = 505.215 N
            //rev    : 40.8Kgf*9.81N/Kgf = 400.248 N

            //Test bollard 2021-28-05
            //forward: 52.857195945945946806535947712418 N
            //rev    : 50.952470642201836782608695652174 N

            //Test bollard 2022-01-12
            //Forward units: 3267.1655419, 3380.0515707, 3803.3637297, 3931.0028634, 3416.1547388, 3459.3397985, 3401.8580993, 3502.6643414, 3685.4909128, 3689.5221969, 3638.0710534, 3707.3679967, 3533.8294286, 3583.7431338, 3625.9396411, 3584.8962531, 3751.3305373, 3634.8952621, 3630.4440968, 3683.4902538
            //Reverse units: 3629.3183092, 3695.0520987, 3528.114522, 3723.2894629, 3748.4122709, 3638.6152122, 3636.6401289, 3452.8541206, 3358.078605, 3311.6130299, 3490.3284574, 3378.6707382, 3248.4176312, 3344.8934814, 3448.3307055, 3429.1123094, 3243.1355116, 3508.1272767, 3426.13422, 3249.9733518
            double gain = 14.8;
            // The value named gain is passed as the voltage argument. This call must come before
            // the polynomial: the coefficient fields start at zero, and with zeros a forward force
            // would evaluate to 0 and be clamped to 1100.
            Calculate3rdOrderCurveParameters(gain); //Sets the coefficents used to calculate the power curve

            //Gets the deadzone
            if (force > -0.600 && force < 0.6000)
                return GetZeroValue();

            // Forces strictly between -0.6 and 0.6 have already returned 1500. At exactly 0.6 the
            // forward cubic gives 1536.29 + 8.24 − 0.08 ≈ 1544.4 in the 14.8 band, so the output
            // steps from 1500 to about 1544 at the deadzone edge.
            double resultingPWM = GetZeroValue();
            // Positive force uses the forward set and negative force the reverse set; zero never
            // gets this far. In the 14.8 band, 10 gives 2.31 − 22.93 + 137.32 + 1536.29 ≈ 1652.99,
            // and −10 gives −4.77 + 36.17 − 172.45 + 1464.17 ≈ 1323.11.
            if (force > 0)
                resultingPWM = Forward_a * force * force * force + Forward_b * force * force + Forward_c * force + Forward_deadzone;
            else
                resultingPWM = Reverse_a * force * force * force + Reverse_b * force * force + Reverse_c * force + Reverse_deadzone;
            // Large forces saturate at 1100 or 1900 here. Because the value is already in range,
            // the mirrored value stays in range too: 1652.99 mirrors to 1347.01.
            resultingPWM = Utility.Clamp(resultingPWM, GetMinValue(), GetMaxValue());

            if (this.IncorrectWiring)
            {
                // MirrorPWM returns 2·1500 − PWM, which reverses the command direction. The
                // deadzone return above needs no mirroring because 1500 maps to itself.
                resultingPWM = MirrorPWM(resultingPWM);
            }

            return resultingPWM;
        }

        //Linear curve coefficients:
        private double ReverseLinear_K;
        private double ReverseLinear_Off;
        private double ForwardLinear_K;
        private double ForwardLinear_Off;
        private const double ForceDeadzone = 0.6;
        //3. order curve coefficients:
        double Forward_a, Forward_b, Forward_c, Forward_deadzone;
        /// <summary>
        /// For each direction, a, b and c multiply force cubed, squared and to the first power. The
        /// deadzone field is the constant term, the PWM the curve approaches as force nears zero
        /// from that side.
        /// </summary>
        double Reverse_a, Reverse_b, Reverse_c, Reverse_deadzone;
        private void CalculatePowerCurveParameters(double voltage = 14.8)
        {
            //Bollard test did 2022-01-12
            //Used to calculate PWM <-> force 
            //Forward units: 3267.1655419, 3380.0515707, 3803.3637297, 3931.0028634, 3416.1547388, 3459.3397985, 3401.8580993, 3502.6643414, 3685.4909128, 3689.5221969, 3638.0710534, 3707.3679967, 3533.8294286, 3583.7431338, 3625.9396411, 3584.8962531, 3751.3305373, 3634.8952621, 3630.4440968, 3683.4902538
            //Reverse units: 3629.3183092, 3695.0520987, 3528.114522, 3723.2894629, 3748.4122709, 3638.6152122, 3636.6401289, 3452.8541206, 3358.078605, 3311.6130299, 3490.3284574, 3378.6707382, 3248.4176312, 3344.8934814, 3448.3307055, 3429.1123094, 3243.1355116, 3508.1272767, 3426.13422, 3249.9733518

            if (voltage < 11)
            {
                ReverseLinear_K = 15.162769;
                ReverseLinear_Off = 1431.4038;
                ForwardLinear_K = 11.946664;
                ForwardLinear_Off = 1569.5874;

                return;
            }
            else if (voltage >= 11 && voltage < 13)
            {
                ReverseLinear_K = 12.267462;
                ReverseLinear_Off = 1435.7135;
                ForwardLinear_K = 9.5836657;
                ForwardLinear_Off = 1565.6216;

                return;
            }
            else if (voltage >= 13 && voltage < 15)
            {
                ReverseLinear_K = 10.153642;
                ReverseLinear_Off = 1437.1525;
                ForwardLinear_K = 7.8983482;
                ForwardLinear_Off = 1564.8011;

                return;
            }
            else if (voltage >= 15 && voltage < 17)
            {
                ReverseLinear_K = 8.868948;
                ReverseLinear_Off = 1440.2583;
                ForwardLinear_K = 6.9002393;
                ForwardLinear_Off = 1561.1549;

                return;
            }
            else if (voltage >= 17 && voltage < 19)
            {
                ReverseLinear_K = 7.9159846;
                ReverseLinear_Off = 1438.4493;
                ForwardLinear_K = 6.1287505;
                ForwardLinear_Off = 1565.8588;

                return;
            }
            else if (voltage >= 19)
            {
                ReverseLinear_K = 7.3657882;
                ReverseLinear_Off = 1434.1846;
                ForwardLinear_K = 5.5640332;
                ForwardLinear_Off = 1571.3576;
                return;
            }
        }
        /// <summary>
        /// Selects one of six coefficient sets by voltage: below 11, then half-open bands of width
        /// 2 up to 19, then 19 and above. Each branch sets all eight fields, so no value from an
        /// earlier band survives. A NaN voltage matches no branch and leaves the fields as they
        /// were.
        /// </summary>
        private void Calculate3rdOrderCurveParameters(double voltage = 14.8)
        {
            //Bollard test did 2022-01-12 All units from bollard test been divided with 9.81
            //Used to calculate PWM <-> force 
            //Forward units: 3267.1655419, 3380.0515707, 3803.3637297, 3931.0028634, 3416.1547388, 3459.3397985, 3401.8580993, 3502.6643414, 3685.4909128, 3689.5221969, 3638.0710534, 3707.3679967, 3533.8294286, 3583.7431338, 3625.9396411, 3584.8962531, 3751.3305373, 3634.8952621, 3630.4440968, 3683.4902538
            //Reverse units: 3629.3183092, 3695.0520987, 3528.114522, 3723.2894629, 3748.4122709, 3638.6152122, 3636.6401289, 3452.8541206, 3358.078605, 3311.6130299, 3490.3284574, 3378.6707382, 3248.4176312, 3344.8934814, 3448.3307055, 3429.1123094, 3243.1355116, 3508.1272767, 3426.13422, 3249.9733518

            if (voltage < 11)
            {
                // Lower bands have larger first-order terms (19.91 below 11 versus 13.73 for 13 to
                // 15), so the same force moves the PWM further from the constant term.
                Forward_a = 0.00764536772776288;
                Forward_b = -0.485388679207247;
                Forward_c = 19.9085637051743;
                Forward_deadzone = 1544.12668422626;

                Reverse_a = 0.0149401440305386;
                Reverse_b = 0.756282107937618;
                Reverse_c = 25.0495159047633;
                Reverse_deadzone = 1456.58680310578;

                return;
            }
            else if (voltage >= 11 && voltage < 13)
            {
                Forward_a = 0.00399396122904591;
                Forward_b = -0.324127500559491;
                Forward_c = 16.3046196530907;
                Forward_deadzone = 1539.56629049883;

                Reverse_a = 0.00779508658894997;
                Reverse_b = 0.494510495599225;
                Reverse_c = 20.3041171762055;
                Reverse_deadzone = 1460.57482609972;

                return;
            }
            else if (voltage >= 13 && voltage < 15)
            {
                // This is the band ThirdOrderThrusterCurve always uses, since it passes 14.8.
                Forward_a = 0.00231205044011798;
                Forward_b = -0.229311546520987;
                Forward_c = 13.7316034679181;
                Forward_deadzone = 1536.28798282568;

                // The reverse constant term 1464.17 sits below 1500 and the forward one, 1536.29,
                // above it, so the two cubics start on opposite sides of neutral.
                Reverse_a = 0.00477340057563995;
                Reverse_b = 0.361657393895769;
                Reverse_c = 17.2453498190799;
                Reverse_deadzone = 1464.16946202073;

                return;
            }
            else if (voltage >= 15 && voltage < 17)
            {
                Forward_a = 0.00149284322098667;
                Forward_b = -0.172098421777347;
                Forward_c = 11.9303888508959;
                Forward_deadzone = 1534.15703234247;

                Reverse_a = 0.00350774656121057;
                Reverse_b = 0.300399476843992;
                Reverse_c = 15.508837928434;
                Reverse_deadzone = 1467.70347803862;

                return;
            }
            else if (voltage >= 17 && voltage < 19)
            {
                Forward_a = 0.00127573513178339;
                Forward_b = -0.17027905754672;
                Forward_c = 11.7985490217804;
                Forward_deadzone = 1531.94525729113;

                Reverse_a = 0.00264827084583416;
                Reverse_b = 0.26167212941356;
                Reverse_c = 14.5423358258527;
                Reverse_deadzone = 1469.65129947552;

                return;
            }
            else if (voltage >= 19)
            {
                Forward_a = 0.0014092064145563;
                Forward_b = -0.194406940166035;
                Forward_c = 12.3504811429554;
                Forward_deadzone = 1529.1021628986;

                Reverse_a = 0.00270943764717049;
                Reverse_b = 0.285877940790547;
                Reverse_c = 15.0530079771697;
                Reverse_deadzone = 1472.23068602113;
                return;
            }
        }
        /// <summary>
        /// BaseThruster.ComputeActuation calls this and then clamps the returned PWM again to
        /// SoftwareMinValue and SoftwareMaxValue.
        /// </summary>
        public override double ThrusterCurve(double force)
        {
            return ThirdOrderThrusterCurve(force);
        }

        /// <summary>
        /// The neutral command, which is also the centre used by MirrorPWM and the value
        /// BaseThruster.Stop writes.
        /// </summary>
        public override double GetZeroValue()
        {
            return 1500;
        }

        /// <summary>
        /// The lower bound for the curve's clamp, and through the base setters the floor for
        /// SoftwareMinValue and Trim.
        /// </summary>
        public override double GetMinValue()
        {
            return 1100;
        }

        /// <summary>
        /// The upper bound for the curve's clamp, and through the base setters the ceiling for
        /// SoftwareMaxValue and Trim.
        /// </summary>
        public override double GetMaxValue()
        {
            return 1900;
        }

        public override string GetTypeName()
        {
            return "T200";
        }
    }
}
