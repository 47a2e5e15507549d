/*
 * Shows a dialog with two linked integers. Changing A sets B to twice A, and changing B sets A to
 * half of B using integer division, so B=5 gives A=2.
 */
using SelroNor;
using static SelroNor.AutoControl;

namespace NaviModel
{
    class EEE : AutoForm.Host
    {
        int a = 1;
        int b = 2;

        public void ExposeGui(Handler v)
        {
            v.Int("A", ref a);
            v.setChangeHandler(on_a_changed);
            v.Int("B", ref b);
            v.setChangeHandler(on_b_changed);

        }

        private void on_a_changed()
        {
            b = a * 2;
        }

        private void on_b_changed()
        {
            a = b / 2;
        }

        public static void s_oneee()
        {
            AutoForm.getFromUser<EEE>("EEE");
        }
    }
}
