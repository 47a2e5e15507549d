/*
 * Error-state Kalman filter for a single pose, stored as a 6-element twist T_cage_cage_auv with a
 * 6×6 covariance. Init seeds the twist from a sensor, widens the covariance by running
 * PredictMotion for 60 time units, and then calls Update; after that, PredictMotion and Update
 * alternate. PredictMotion has identity dynamics, so it only adds process noise. Update reduces
 * the combined measurement and prior mismatch by iterated steps on the pose group, composing
 * through SE3.exp and SE3.logm via the nested State type, and then shrinks the covariance with a
 * gain from the final Jacobian.
 */
using System;

namespace Alvetro.Common.MGeometry.KalmanFilter
{
    public class KalmanFilter
    {
        /// <summary>
        /// State wraps a matrix so that + and − compose poses: a − b = logm(exp(a)·exp(b)⁻¹) and a
        /// + b = logm(exp(a)·exp(b)); only the first six rows are read, and the result is always
        /// 6×1.
        /// </summary>
        public class State
        {
            private readonly EMatrix source;

            public State(EMatrix _source)
            {
                source = _source;
            }
            public static State operator -(State a, State b)
            {
                State ret = new State(EMatrix.Zeros(6, 1));
                ret.source.block(6, 1)[0, 0] = SE3.logm(SE3.exp(a.source.block(6, 1)[0, 0])* (EMatrix)SE3.invH(SE3.exp(b.source.block(6, 1)[0, 0])));
                return ret;
            }
            public static State operator +(State a, State b)
            {
                State ret = new State(EMatrix.Zeros(6, 1));
                ret.source.block(6, 1)[0, 0] = SE3.logm(SE3.exp(a.source.block(6, 1)[0, 0]) * SE3.exp(b.source.block(6, 1)[0, 0]));
                return ret;
            }
            public static explicit operator EMatrix(State obj)
            {
                return obj.source;
            }
            public static explicit operator State(EMatrix obj)
            {
                return new State(obj);
            }
        }

        /// <summary>
        /// Time span Init uses to grow the covariance from zero, so P becomes 60·Qv.
        /// </summary>
        private static double kTimeToUnknown = 60;

        public EMatrix T_cage_cage_auv { get; private set; }
        public EMatrix P_auv_auv_hauv { get; private set; }

        private EMatrix I_;
        private EMatrix G;
        private EMatrix F;
        private EMatrix Qv_auv_auv_hauv;

        public KalmanFilter()
        {
            I_ = EMatrix.Eye(6);
            Qv_auv_auv_hauv = EMatrix.Zeros(6, 6);
            F = EMatrix.Eye(6);
            // F and G are both identity, so PredictMotion leaves the twist unchanged.
            G = F;
        }

        public void SetProcessNoise(EMatrix noise)
        {
            // Must be set before Init: with the default zero Qv, the covariance is still all zeros
            // after Init's prediction.
            Qv_auv_auv_hauv = noise;
        }

        public void Init(EMatrix measurement, Sensor sensor)
        {
            T_cage_cage_auv = sensor.InitialValues(measurement);
            P_auv_auv_hauv = EMatrix.Zeros(6, 6);
            PredictMotion(kTimeToUnknown);
            Update(measurement, sensor);
        }


        public void PredictMotion(double dt)
        {
            EMatrix Q = G * Qv_auv_auv_hauv * G.t() * dt;
            EMatrix FT = F.t();
            T_cage_cage_auv = F * T_cage_cage_auv;
            P_auv_auv_hauv = F * P_auv_auv_hauv * FT + Q;
        }

        /// <summary>
        /// One linearised update: gain K = P·Cᵀ·(C·P·Cᵀ + R)⁺, correction K·error applied on the
        /// right as logm(exp(T)·exp(K·error)), then P ← (I − K·C)·P.
        /// </summary>
        public void UpdateSingle(EMatrix measurement, Sensor sensor)
        {
            EMatrix C_auv_auv = sensor.CalculateJacobian(T_cage_cage_auv);
            EMatrix error_auv = sensor.MeasurementError(measurement, T_cage_cage_auv);

            EMatrix CTr = C_auv_auv.t();
            EMatrix pS = EMatrix.pinv(C_auv_auv * P_auv_auv_hauv * CTr + sensor.Noise(), Double.Epsilon);
            EMatrix K = P_auv_auv_hauv * CTr * pS;

            EMatrix T_c_c = SE3.exp(T_cage_cage_auv);
            EMatrix e = K * error_auv;
            EMatrix T_a = SE3.exp(e);
            SE3.invH(T_a);
            EMatrix T = T_cage_cage_auv + (EMatrix.Eye(6) - 0.5 * SE3.ADjoint(T_cage_cage_auv) + 0.08333333333333333*SE3.ADjoint(T_cage_cage_auv)*SE3.ADjoint(T_cage_cage_auv)) * SE3.ADjoint(T_c_c)*e;
            
            
            T_cage_cage_auv = SE3.logm(T_c_c * T_a);

            P_auv_auv_hauv = (I_ - K * C_auv_auv) * P_auv_auv_hauv;

        }

        /// <summary>
        /// Line-searched variant: each pass takes a gain step from the stored twist, scales it by
        /// alpha, and shrinks alpha by 0.7 when the cost does not drop enough. It stops when a step
        /// moves the twist less than 1e-5, or after 1000 passes.
        /// </summary>
        public void UpdateOld(EMatrix measurement, Sensor sensor){

            EMatrix T_cage_cage_auv_Temp = T_cage_cage_auv;
            EMatrix P_auv_auv_hauv_Temp = P_auv_auv_hauv;
            EMatrix pP = EMatrix.pinv(P_auv_auv_hauv, Double.Epsilon);
            EMatrix pN = EMatrix.pinv(sensor.Noise(), Double.Epsilon);
            double alpha = 1;
            for (int i = 0; i < 1000; i++){
                EMatrix T_cage_cage_tmp = T_cage_cage_auv_Temp;
                EMatrix C_auv_auv = sensor.CalculateJacobian(T_cage_cage_auv_Temp);
                EMatrix v = sensor.MeasurementError(measurement, T_cage_cage_auv_Temp);
                EMatrix x = SE3.logm(SE3.exp(T_cage_cage_auv) * (EMatrix)SE3.invH(SE3.exp(T_cage_cage_auv_Temp)));
                // Cost: vᵀ·R⁺·v + xᵀ·P⁺·x, the measurement mismatch plus the distance from the
                // prior twist.
                double error_cur = (v.t() * pN * v + x.t() * pP * x)[0, 0];


                EMatrix error_auv = v - C_auv_auv*x;

                EMatrix CTr = C_auv_auv.t();
                EMatrix pS = EMatrix.pinv(C_auv_auv * P_auv_auv_hauv * CTr + sensor.Noise(), Double.Epsilon);

                EMatrix K = P_auv_auv_hauv * CTr * pS;  

                EMatrix T_c_c = SE3.exp(T_cage_cage_auv);
                EMatrix e = alpha * K * error_auv;
                EMatrix T_a = SE3.exp(e);

                T_cage_cage_auv_Temp = SE3.logm(T_c_c * T_a);
                
                EMatrix v_temp = sensor.MeasurementError(measurement, T_cage_cage_auv_Temp);
                EMatrix x_temp = SE3.logm(SE3.exp(T_cage_cage_auv) * (EMatrix)SE3.invH(SE3.exp(T_cage_cage_auv_Temp)));
                double error_temp = (v_temp.t() * pN * v_temp + x_temp.t() * pP * x_temp)[0, 0];

                sensor.CalculateJacobian(T_cage_cage_auv_Temp);

                EMatrix dError_cur = C_auv_auv.t() * pN * v + pP * x;

                if (error_cur + (alpha * dError_cur.t() * e)[0,0] < error_temp){
                    T_cage_cage_auv_Temp = T_cage_cage_tmp;
                    alpha = 0.7 * alpha;
                }else{
                    alpha = 1;
                    if ((T_cage_cage_auv_Temp - T_cage_cage_tmp).l2norm() < 1e-5){
                        P_auv_auv_hauv_Temp = (I_ - K * C_auv_auv) * P_auv_auv_hauv;
                        break;
                    }
                }
                P_auv_auv_hauv_Temp = (I_ - K * C_auv_auv) * P_auv_auv_hauv;
            }
           
            T_cage_cage_auv = T_cage_cage_auv_Temp;
            P_auv_auv_hauv = P_auv_auv_hauv_Temp;
        }

        /// <summary>
        /// Iterated update: Gauss–Newton steps reduce the same cost, starting from the current
        /// twist and measuring the prior term against the twist saved on entry.
        /// </summary>
        public void Update(EMatrix measurement, Sensor sensor){
            const double kEpsilon = 1e-5;
            EMatrix T_cage_cage_auv_save = T_cage_cage_auv;
            EMatrix T_cage_cage_auv_Temp = T_cage_cage_auv;
            EMatrix pP = EMatrix.pinv(P_auv_auv_hauv, kEpsilon);
            EMatrix pN = EMatrix.pinv(sensor.Noise(), kEpsilon);
            double alpha = 1;
            for (int i = 0; i < 1000; i++){
                EMatrix T_cage_cage_tmp = T_cage_cage_auv_Temp;
                EMatrix C_auv_auv = sensor.CalculateJacobian(T_cage_cage_auv_Temp);
                EMatrix v = sensor.MeasurementError(measurement, T_cage_cage_auv_Temp);
                // x is the saved prior minus the current guess on the pose group, so the prior
                // term pulls the guess back toward the saved twist.
                EMatrix x = (EMatrix)((State)T_cage_cage_auv_save - (State)T_cage_cage_auv_Temp);
                double error_cur = (v.t() * pN * v + x.t() * pP * x)[0, 0];

                EMatrix CTri = C_auv_auv.t();
                // The step solves (Cᵀ·R⁺·C + P⁺)·δ = Cᵀ·R⁺·v + P⁺·x with pseudo-inverses and is
                // scaled by alpha.
                EMatrix pA = EMatrix.pinv(CTri* pN* C_auv_auv + pP, kEpsilon);
                EMatrix newE = alpha * pA * (CTri * pN * v + pP * x);

                T_cage_cage_auv_Temp = (EMatrix)((State)T_cage_cage_auv_Temp + (State)newE);
                EMatrix v_temp = sensor.MeasurementError(measurement, T_cage_cage_auv_Temp);
                EMatrix x_temp = (EMatrix)((State)T_cage_cage_auv_save - (State)T_cage_cage_auv_Temp);
                double error_temp = (v_temp.t() * pN * v_temp + x_temp.t() * pP * x_temp)[0, 0];

                EMatrix C_cur = sensor.CalculateJacobian(T_cage_cage_auv_Temp);
                EMatrix dError_cur = C_cur.t() * pN * v_temp + pP * x_temp;

                // A step that raises the cost is undone and retried with alpha × 0.7 (0.7, 0.49,
                // 0.343, …), unless it moved less than 1e-5, in which case it is kept and the loop
                // ends. Otherwise alpha resets to 1 and the loop ends once a step is below 1e-5,
                // or after 1000 passes.
                if (error_cur < error_temp && (T_cage_cage_auv_Temp - T_cage_cage_tmp).l2norm() > kEpsilon){
                    T_cage_cage_auv_Temp = T_cage_cage_tmp;
                    alpha = 0.7 * alpha;
                }else{
                    alpha = 1;
                    if ((T_cage_cage_auv_Temp - T_cage_cage_tmp).l2norm() < kEpsilon){
                        break;
                    }
                }
            }

            T_cage_cage_auv = T_cage_cage_auv_Temp;

            // The covariance is updated once, using the Jacobian at the final twist: K =
            // P·Cᵀ·(C·P·Cᵀ + R)⁺, then P ← (I − K·C)·P.
            EMatrix C = sensor.CalculateJacobian(T_cage_cage_auv);
            EMatrix CTr = C.t();
            EMatrix pA2 = EMatrix.pinv(C * P_auv_auv_hauv * CTr + sensor.Noise(), Double.Epsilon);

            EMatrix K = P_auv_auv_hauv * CTr * pA2;
            P_auv_auv_hauv = (I_ - K * C) * P_auv_auv_hauv;
            T_cage_cage_auv = T_cage_cage_auv_Temp;
        }

        public EMatrix H_cage_auv(){
            // Pose matrix of the current twist.
            return (EMatrix) SE3.exp(T_cage_cage_auv);
        }
        public EMatrix cov_auv_auv_hauv(){
            return P_auv_auv_hauv;
        }
    }
}
