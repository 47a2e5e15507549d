/*
 * The constructor and all three private motion methods have empty bodies, so building this class
 * stores nothing and sends nothing.
 */
namespace NaviModel.ROV_Protocols.Manipulator.BluePrintLab.ReachAlpha5Mini
{
    using NaviModel.ROV_Protocols.ROV_Information;

    internal class Reach5MiniControl
    {
        public Reach5MiniControl(ROVStatus status)
        {
            
        }

        private void ActuateGripper()
        {

        }

        private void Rotate()
        {

        }

        private void Translate()
        {

        }
    }
}
