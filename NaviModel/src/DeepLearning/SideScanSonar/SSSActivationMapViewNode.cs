/*
 * Tree node that owns the activation-map form, creating it on the first getForm and reusing it
 * afterwards. Images and messages reach the form only once it exists, so images sent earlier are
 * lost. The last message is kept and shown read-only as "Status".
 */
using SelroNor;
using System.IO;
using System.Windows.Forms;

namespace NaviModel.DeepLearning.SideScanSonar
{
    public class SSSActivationMapViewNode : ENMSelectable
    {
        private SSSActivationMapForm _form;
        private int _imageOverlap;
        private string _message;

        public SSSActivationMapViewNode()
        {
            // The overlap stays 0, so images are shown uncropped.
            _imageOverlap = 0;
        }

        public void ShowImageFromStream(Stream stream)
        {
            if (_form != null)
                _form.AddImage(stream);
        }

        public void UpdateStatusLabel(string message)
        {
            _message = message;
            if (_form != null)
                _form.UpdateStatusLabel(message);
        }

        public override EDockForm getForm()
        {
            if (_form != null)
                return _form;
            _form = new SSSActivationMapForm(this, _imageOverlap);
            return _form;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addStringReadOnly("Status", _message);
        }
    }
}
