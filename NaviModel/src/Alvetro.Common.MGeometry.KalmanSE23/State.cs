namespace Alvetro.Common.MGeometry.KalmanSE23
{
    /// <summary>
    /// The filter state on SE2(3): attitude, velocity and position of the body in the world
    /// (SE23.TF, 5x5). pose is its SE(3) part (attitude and position, 4x4).
    /// </summary>
    public class State
    {
        public SE23.TF tf;

        public State()
        {
            tf = new SE23.TF();
        }

        public State(SE23.TF tf)
        {
            this.tf = tf;
        }

        public EMatrix pose
        {
            get { return tf.se3; }
        }

        public static implicit operator State(SE23.TF tf)
        {
            return new State(tf);
        }
    }
}
