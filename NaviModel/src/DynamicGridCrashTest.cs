/*
 * Creates a selectable object whose dynamic grid shows one integer entry labelled "A", and adds it
 * to the project.
 */
using SelroNor;
namespace NaviModel {
    class DynamicGridCrashTest : ENMSelectable {
        int a = 1;
        public DynamicGridCrashTest() {
        }
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            dgc.addInt("A", "a", "", 1, "");
        }
        public static void s_ondyncrash() {
            new DynamicGridCrashTest().addToProject();
        }
    }
}
