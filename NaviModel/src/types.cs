/*
 * Provides progress reporting and the project property index. ProgressCounter passes a tick count
 * to a callback at most every 200 ms. ProgressHandler combines weighted phases into one overall
 * fraction. The ProjectPropertyInfo subclasses build id and category strings for commands, object
 * properties and live data, and ProjectPropertyIndex collects them, filters them by type and sorts
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    internal class ProgressCounter
    {
        public ProgressCounter(int nTotalTicks, Alvetro.Common.MGeometry.progressCallback callBack, string sMessage)
        {
            m_nTotalTicks = nTotalTicks;
            m_sMessage = sMessage;
            pcb = callBack;
            m_nLastTime = System.Environment.TickCount;
        }

        /// <summary>
        /// Ticks are counted only when a callback exists. The reported fraction is ticks divided by
        /// the total: 50 of 200 gives 0.25. A total of zero or less always reports 1.0.
        /// </summary>
        public void Tick()
        {
            if (pcb != null)
            {
                ++m_nTicks;

                int nNow = System.Environment.TickCount;
                // The tick count is subtracted as an int, so the interval still works when the
                // counter wraps. The first report comes once 200 ms have passed since construction.
                if (nNow - m_nLastTime > 200)
                {
                    m_nLastTime = nNow;

                    double dFrac = 1.0;
                    if (m_nTotalTicks > 0)
                        dFrac = (double)m_nTicks / (double)m_nTotalTicks;

                    pcb(dFrac, m_sMessage);
                }
            }
        }

        private Alvetro.Common.MGeometry.progressCallback pcb;
        private int m_nTicks;
        private int m_nTotalTicks;
        private int m_nLastTime;
        private string m_sMessage;
    };

    /// <summary>
    /// Overall progress is the sum of each phase's fraction times its weight. With weights {0.3,
    /// 0.7}, phase 0 finished and phase 1 halfway, the callback receives 0.3 + 0.35 = 0.65.
    /// nextPhase must be called before tick or progress, because currentPhase starts at -1.
    /// </summary>
    public class ProgressHandler
    {
        public delegate void callBack(double frac);

        callBack cb;
        public int currentPhase = -1;
        public int tickCount = 0;
        double totalTicks;
        public double[] phaseWeights;
        double[] phaseProgress = new double[2];//frac

        public ProgressHandler(callBack del, double[] phaseWeights)
        {
            this.cb = del;
            this.phaseWeights = phaseWeights;
            phaseProgress = new double[phaseWeights.Length];
        }
        /// <summary>
        /// The fraction for the current phase is tickCount divided by the totalTicks set by
        /// nextPhase. For example, 25 ticks of 100 gives 0.25.
        /// </summary>
        public void tick()
        {
            tickCount++;
            phaseProgress[currentPhase] = tickCount / totalTicks;
            send();
        }
        public void progress(double frac)
        {
            phaseProgress[currentPhase] = frac;
            send();
        }
        private void send()
        {
            double n = 0;
            for (int i = 0; i < phaseWeights.Length; i++)
            {
                n += phaseProgress[i] * phaseWeights[i];
            }
            cb(n);
        }
        public void nextPhase()
        {
            nextPhase(-1);
        }
        /// <summary>
        /// Marks the phase being left as complete (1) and resets the tick count for the next phase.
        /// Each phase's progress is kept, so earlier phases still add their full weight.
        /// </summary>
        public void nextPhase(int totalTicks)
        {
            if (0 <= currentPhase && currentPhase < phaseWeights.Length)
            {
                phaseProgress[currentPhase] = 1;
            }
            currentPhase++;
            this.tickCount = 0;
            this.totalTicks = totalTicks;
        }
    }




    #region project property index



    public class ProjectPropertyInfo
    {
        public string name, category, id, type;

        public virtual string getOwnerName()
        {
            return "";
        }
    }
    /// <summary>
    /// Commands have no owner object. Their category is prefixed "Command/", their id is prefixed
    /// "Command;", and they sort under the owner name "&lt;GLOBAL&gt;".
    /// </summary>
    public class PPCommand : ProjectPropertyInfo
    {
        public PPCommand(string name, string category, string id, string type)
        {
            this.name = name;
            this.category = "Command/" + category; ;
            this.id = "Command;" + id;
            this.type = type;
        }
        public override string getOwnerName()
        {
            return "<GLOBAL>";
        }
    }
    public class PPObjectProperty : ProjectPropertyInfo
    {
        public ENMSelectable owner;
        /// <summary>
        /// The id has the form "ObjectProperty;&lt;type&gt;;&lt;GUID&gt;;&lt;id&gt;", where only
        /// the part of the type name before the first '|' is used. For example, a type name "A|B"
        /// contributes "A".
        /// </summary>
        public PPObjectProperty(ENMSelectable owner, string name, string category, string id, string type)
        {
            this.owner = owner;
            this.name = name;
            this.category = category;
            this.id = "ObjectProperty;" + owner.GetTypeName().Split('|')[0] + ";" + owner.GUID.ToString() + ";" + id;
            this.type = type;
        }
        public override string getOwnerName()
        {
            return owner.GetLabel();
        }
    }
    public class PPLiveData : ProjectPropertyInfo
    {
        public ENMSelectable owner;
        /// <summary>
        /// Unlike object properties, the property name itself ends the id:
        /// "LiveData;&lt;type&gt;;&lt;GUID&gt;;&lt;name&gt;".
        /// </summary>
        public PPLiveData(ENMSelectable owner, string name, string category, string type)
        {
            this.owner = owner;
            this.name = name;
            this.category = "LiveData/" + category;
            this.id = "LiveData;" + owner.GetTypeName().Split('|')[0] + ";" + owner.GUID.ToString() + ";" + name;
            this.type = type;
        }
        public override string getOwnerName()
        {
            return owner.GetLabel();
        }
    }
    /// <summary>
    /// A null types array lists every property. Otherwise only properties whose type string is in
    /// the array are kept. The filter applies to all add paths, including commands and live data
    /// passed to add directly.
    /// </summary>
    public class ProjectPropertyIndex
    {
        private string[] types;
        public List<ProjectPropertyInfo> v = new List<ProjectPropertyInfo>(); //value

        public ProjectPropertyIndex(string[] types)
        {
            this.types = types;
        }
        public void addBool(ENMSelectable owner, string name, string category, string id)
        {
            add(owner, name, category, id, "Bool");
        }
        public void addButton(ENMSelectable owner, string name, string category, string id)
        {
            add(owner, name, category, id, "Button");
        }
        public void addEnum(ENMSelectable owner, string name, string category, string id)
        {
            add(owner, name, category, id, "Enum");
        }
        public void addState(ENMSelectable owner, string name, string category, string id)
        {
            add(owner, name, category, id, "State");
        }
        public void addString(ENMSelectable owner, string name, string category, string id)
        {
            add(owner, name, category, id, "String");
        }
        public void addNumeric(ENMSelectable owner, string name, string category, string id)
        {
            add(owner, name, category, id, "Numeric");
        }
        public void addTextCommand(ENMSelectable owner, string name, string category, string id)
        {
            add(owner, name, category, id, "TextCommand");
        }
        private void add(ENMSelectable owner, string name, string category, string id, string type)
        {
            add(new PPObjectProperty(owner, name, category, id, type));
        }

        public void add(ProjectPropertyInfo pp)
        {
            if (!shouldListProperty(pp.type))
            {
                return;
            }
            v.Add(pp);
        }

        private bool shouldListProperty(string type)
        {
            if (types == null)
            {
                return true;
            }
            return types.Contains(type);
        }

        internal void sort()
        {
            v.Sort(qq);
        }

        /// <summary>
        /// Sorts first by owner name, then by category, then by property name. Each step uses
        /// culture-sensitive string.CompareTo.
        /// </summary>
        int qq(ProjectPropertyInfo x, ProjectPropertyInfo y)
        {
            string a = x.getOwnerName();
            string b = y.getOwnerName();
            string c = x.category;
            string d = y.category;
            string e = x.name;
            string f = y.name;
            int r = a.CompareTo(b);
            if (r != 0)
            {
                return r;
            }

            r = c.CompareTo(d);
            if (r != 0)
            {
                return r;
            }

            r = e.CompareTo(f);
            if (r != 0)
            {
                return r;
            }

            return 0;
        }
    }
    #endregion
}
