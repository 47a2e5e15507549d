using System.Collections.Generic;

namespace SelroNor
{
    /// <summary>The AutoControls made so far, for the program's diagnostics: each one's number, whether it still lives and how often its rows were run.</summary>
    public static class AutoControlInstance
    {
        public class instance
        {
            public int id;
            public bool alive = true;
            public int cnt;
        }

        public static readonly List<instance> ids = new List<instance>();

        internal static instance register()
        {
            lock (ids)
            {
                var i = new instance { id = ids.Count + 1 };
                ids.Add(i);
                return i;
            }
        }
    }

    /// <summary>The radio buttons of an AutoControl row: their texts and where they are (in the row's coordinates).</summary>
    public class AutoControlRadio : System.Windows.Forms.FlowLayoutPanel
    {
        public IEnumerable<string> choices
        {
            get
            {
                foreach (System.Windows.Forms.Control c in Controls)
                    yield return c.Text;
            }
        }

        public List<Alvetro.Utils.ERectangle> rectangles
        {
            get
            {
                var r = new List<Alvetro.Utils.ERectangle>();
                foreach (System.Windows.Forms.Control c in Controls)
                    r.Add(new Alvetro.Utils.ERectangle(c.Left, c.Top, c.Width, c.Height));
                return r;
            }
        }
    }
}
