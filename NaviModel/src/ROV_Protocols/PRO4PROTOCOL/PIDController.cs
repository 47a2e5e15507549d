/*
 * Implements a PID loop that pulls its process variable and setpoint through delegates and pushes
 * its result through an output delegate. Compute does nothing until TurnPIDControllerOn has been
 * called. After that, each call clamps both inputs, forms the error, and adds proportional,
 * time-weighted integral and derivative terms. It then clamps the sum and applies a ±3 output dead
 * band. Heading mode wraps the error into ±180 degrees and sends 0 for errors smaller than 2;
 * depth mode shifts the output by a fixed offset.
 */
namespace NaviModel.ROV_Protocols.PRO4PROTOCOL
{
    public class PIDController
    {
        public enum PID_TYPE
        {
            HEADING_HOLDER,
            DEPTH_HOLDER
        }
        // Segéd erőforrások a kiszámításokhoz

        private double proportionalGain;     // PID erősítések
        private double integralGain;
        private double derivativeGain;

        /// <summary>
        /// lastUpdate starts at construction and advances only when Compute runs to the end, so an
        /// interval after an early return or an off period reaches back to the last full
        /// computation.
        /// </summary>
        private System.DateTime lastUpdate;  // Utolsó kiszámítás timestampje
        private double lastProcessVariable;  // PID utolsó iterációjakor meglévő olvasás
        private double errorSum;

        public delegate double GetInput();
        public delegate void SetOutput(double value);

        private GetInput getProcessVariable;

        private GetInput getSetpoint;

        private SetOutput setOutputVariable;

        private double processVariableMax;      // Folyamatváltozók határai
        private double processVariableMin;
        private double outputMax;
        private double outputMin;
        private double deadBandCompensation;
        private double outputOffset;

        private bool isPIDControllerOn;

        private PID_TYPE pidType;

        private double lastError;

        public double ProcessVariable;
        public double Setpoint;

        public double ProportionalTerm;
        public double IntegralTerm;
        public double DerivativeTerm;
        public double RealOutput;

        public PIDController(double proportionalGain, double integralGain, double derivativeGain, double processVariableMax, double processVariableMin,
            double outputMax, double outputMin, double deadBandCompensation, double outputOffset, GetInput getProcessVariableMethod, GetInput getSetpointMethod, SetOutput setOutputVariableMethod,
            PID_TYPE pidType)
        {
            this.proportionalGain = proportionalGain;
            this.integralGain = integralGain;
            this.derivativeGain = derivativeGain;
            this.processVariableMax = processVariableMax;
            this.processVariableMin = processVariableMin;
            this.outputMax = outputMax;
            this.outputMin = outputMin;
            this.deadBandCompensation = deadBandCompensation;
            this.outputOffset = outputOffset;

            this.getProcessVariable = getProcessVariableMethod;
            this.getSetpoint = getSetpointMethod;
            this.setOutputVariable = setOutputVariableMethod;
            this.pidType = pidType;

            errorSum = 0.0d;
            lastUpdate = System.DateTime.Now;
            isPIDControllerOn = false;
        }

        public void Compute()
        {
            if (!isPIDControllerOn)
                return;

            if (setOutputVariable == null)  // Ha nincs a kimenetnek setter, értelmetlen a kiszámolás
                return;

            ProcessVariable = getProcessVariable();     // Getterek meghívása
            Setpoint = getSetpoint();

            ProcessVariable = Utility.Clamp(ProcessVariable, processVariableMin, processVariableMax);   // Limit a folyamatváltozókra
            Setpoint = Utility.Clamp(Setpoint, processVariableMin, processVariableMax);

            double error = Setpoint - ProcessVariable;    // Általános eltérés kiszámítása


            if (pidType == PID_TYPE.HEADING_HOLDER)   // Fok alapú korrekció: 2 fokon belüli hibánál nincs kimenet, különben a hiba átfordulásának kezelése
            {
                // An error strictly between -2 and 2 sends 0 and returns before lastError,
                // errorSum and lastUpdate are updated.
                if ((error > -2 && error < 2))
                {
                    setOutputVariable(0);
                    return;
                }
                else
                {
                    // Example: setpoint 10 and process variable 350 give -340, which becomes +20,
                    // so the controller turns the short way; the wrapped error lies between -180
                    // and 180.
                    if (error < -180)
                        error = error + 360;

                    if (error > 180)
                        error = error - 360;
                }
            }


            ProportionalTerm = error * proportionalGain;        // Arányos tag számítása

            IntegralTerm = 0;
            DerivativeTerm = 0;

            double tempErrorSum = 0.0d;
            System.DateTime now = System.DateTime.Now;
            System.DateTime lastTimeStamp = lastUpdate;
            double timeDifference = (now - lastTimeStamp).TotalSeconds;     // Időkülönbség az előző számítás és a mostani között

            if (ProcessVariable >= processVariableMin && ProcessVariable <= processVariableMax)   // Ha a folyamatváltozó a határokon belül van, el lehet olvasni
            {
                // errorSum itself is not bounded; only its product with integralGain is clamped to
                // ±0.5, so the stored sum keeps growing while the error keeps its sign.
                tempErrorSum = errorSum + timeDifference * error;       // Integráltag
                IntegralTerm = integralGain * tempErrorSum;             // Integráltag számítása
                IntegralTerm = Utility.Clamp(IntegralTerm, -0.5, 0.5);   // Clamp a számítására
            }

            // The derivative is the change in error since the last full computation divided by the
            // elapsed seconds; a zero interval leaves it at 0 instead of dividing by zero.
            if (timeDifference != 0)            // Deriválttag
                DerivativeTerm = derivativeGain * (error - lastError) / timeDifference;

            lastUpdate = now;           // Erőforrások
            errorSum = tempErrorSum;
            lastProcessVariable = ProcessVariable;

            RealOutput = ProportionalTerm + IntegralTerm + DerivativeTerm;      // Valós kimenet
            RealOutput = Utility.Clamp(RealOutput, outputMin, outputMax);       // Kimenetre is megvannak a szélsőértékek

            // Outputs strictly between -3 and 3 are sent as zero, or as minus outputOffset in
            // depth mode. Outside that band, the negative side always subtracts both outputOffset
            // and deadBandCompensation. The positive side subtracts outputOffset in depth mode and
            // adds deadBandCompensation in heading mode. With offset 1 and compensation 2: depth 5
            // gives 4, depth -5 gives -8, heading 5 gives 7, heading -5 gives -8. These sent
            // values are not clamped again.
            if ((RealOutput < 3 && RealOutput > -3))    // Holtsáv számítása
            {
                if (pidType == PID_TYPE.DEPTH_HOLDER)
                    setOutputVariable(0 - outputOffset);
                else
                    setOutputVariable(0);
            }
            else if (RealOutput < 0)
                setOutputVariable(RealOutput - outputOffset - deadBandCompensation);
            else
            {
                if (pidType == PID_TYPE.DEPTH_HOLDER)
                    setOutputVariable(RealOutput - outputOffset);
                else
                    setOutputVariable(RealOutput + deadBandCompensation);
            }

            lastError = error;  // Beállított erőforrás a hibára
        }

        public bool IsOn()
        {
            return isPIDControllerOn;
        }

        /// <summary>
        /// Besides clearing the flag that Compute checks, this sends 0 through the output delegate
        /// once; errorSum and lastError are kept.
        /// </summary>
        public void TurnPIDControllerOff()
        {
            isPIDControllerOn = false;
            setOutputVariable(0);
        }

        /// <summary>
        /// Switching on resets nothing, so the next Compute uses the stored errorSum and lastError
        /// and an interval measured from the last full computation.
        /// </summary>
        public void TurnPIDControllerOn()
        {
            isPIDControllerOn = true;
        }
    }
}
