using System.Collections.Generic;
using System.Linq;

namespace Alvetro.Common.MGeometry
{
    public class EAnimationManager
    {
        private static EAnimationManager s_Instance;
        public static EAnimationManager Instance()
        {
            if (s_Instance == null)
            {
                s_Instance = new EAnimationManager();
            }

            return s_Instance;
        }

		private List<Animation> m_vAnimations = new List<Animation>();
	    private Dictionary<IAnimatable, List<Animation>> _animations = new Dictionary<IAnimatable, List<Animation>>();

		public EAnimationManager()
		{
		}
		public bool OnTimer()
		{
			// Counted before ticking, so the tick that finishes the last animation still returns
			// true.
			bool bAnimating = m_vAnimations.Count > 0;
			for (int i = 0; i < m_vAnimations.Count; i++)
			{
				Animation ani = m_vAnimations[i];
				ani.OnTimer();
				if (ani.Done)
				{
					// Owner callbacks during OnTimer may call Stop, Animate or SetTarget and change
					// the list, so the finished animation is looked up by reference before removing.
					int nIndex = m_vAnimations.IndexOf(ani);
					if (nIndex >= 0)
					{
						m_vAnimations.RemoveAt(nIndex);
						i = nIndex;
					}
					// Stepping back re-examines the item that shifted into slot i.
					i--;
				}
			}
			return bAnimating;
		}

		// setup a target - will hook a current setting into an animation to a given target
		public void SetTarget(IAnimatable owner, string sName, double dCurrentValue, double dTargetValue, int nNumFrames)
		{
			// A value already at its target starts nothing and leaves any running animation for
			// this name as it is.
			if (dCurrentValue == dTargetValue)
			{
				return;
			}
			// At most one animation exists per owner and name pair.
			var ani = m_vAnimations.FirstOrDefault((x) => x.m_Owner == owner && x.m_sName == sName);
			if(ani == null)
			{
				ani = new Animation(owner, sName);
				m_vAnimations.Add(ani);
				ani.Begin(dCurrentValue, dTargetValue, nNumFrames);
			}
			else
			{
                // Same target again keeps the running curve, so repeated calls each frame do not
                // restart it.
                if (ani.m_dValueEnd != dTargetValue)
                {
                    ani.Begin(dCurrentValue, dTargetValue, nNumFrames);
                }
			}
		}

		// setup an animation from beg to end values
		public void Animate(IAnimatable owner, string sName, double dValueBeg, double dValueEnd, int nNumFrames)
		{
			var ani = m_vAnimations.FirstOrDefault((x) => x.m_Owner == owner && x.m_sName == sName);
			if (ani == null)
			{
				ani = new Animation(owner, sName);
				m_vAnimations.Add(ani);
			}
			ani.Begin(dValueBeg, dValueEnd, nNumFrames);
		}

		// stop all animations on an owner IAnimatable - if name specified, then only that one
		public void Stop(IAnimatable owner, string name = null)
		{
			for (int i = 0; i < m_vAnimations.Count; i++)
			{
				if (m_vAnimations[i].m_Owner == owner)
				{
					if (name == null || !(m_vAnimations[i].m_sName != name))
					{
						// Decrementing keeps i on the element that moved into the removed slot.
						m_vAnimations.RemoveAt(i--);
					}
				}
			}
		}

		public bool IsAnimating()
		{
            return m_vAnimations.Count > 0;
        }

		private class Animation
		{
			public IAnimatable m_Owner; // target for animation
			public string m_sName; // each animatable can have more than one animation going - this can specify multiple

			// when advancing through animation, need to keep track of speed
			private int m_nCurFrame;
			private int m_nEndFrame;
			public double m_dValueCur;
			private double m_dSpeedCur;

			public double m_dValueEnd;
			private double m_dSpeedEnd;

			// calculations for animation
			private double m_da;
			private double m_db;
			private double m_dc;
			private double m_dd;

			// when this animation has reached its end - this is true
			public bool Done;

			public Animation(IAnimatable owner, string sName)
			{
				m_Owner = owner;
				m_sName = sName;

			    m_dSpeedCur = 0;
			    m_dSpeedEnd = 0;
                Done = false;
            }
			// setup a new transition of an animation
			public void Begin(double dValueBeg, double dValueEnd, int nNumFrames)
            {
                m_dValueCur = dValueBeg;
                m_dValueEnd = dValueEnd;

			    m_dd = m_dValueCur;
			    // Slope carries over from the previous transition on this object, so a retarget
			    // continues without a jump in speed.
			    m_dc = m_dSpeedCur;
			    // Cubic with value d and slope c at x=0, value end and slope m_dSpeedEnd at x=1.
			    // For 0 to 10 with both slopes 0: a=-20 and b=30, so x=0.5 gives 5.
			    m_da = m_dSpeedEnd + m_dc + 2 * (m_dd - m_dValueEnd);
			    m_db = (m_dSpeedEnd - 3 * m_da - m_dc) / 2;

                m_nCurFrame = 0;
                m_nEndFrame = nNumFrames;
                // Zero or negative frame counts become one tick that jumps straight to the end
                // value.
                if (m_nEndFrame < 1)
                    m_nEndFrame = 1;

                Done = false;
            }
			// when animation is done, return true - caller will know that we're done
			public bool OnTimer()
            {
                m_nCurFrame++;
                if (m_nCurFrame == m_nEndFrame)
                {
                    // The final frame assigns the end value exactly instead of evaluating the
                    // curve, so rounding never leaves it short.
                    m_dValueCur = m_dValueEnd;
                }
                else
                {
                    var x = ((double)m_nCurFrame) / ((double)m_nEndFrame);
                    m_dValueCur = m_da * x * x * x + m_db * x * x + m_dc * x + m_dd;
				    m_dSpeedCur = 3 * m_da * x * x + 2 * m_db * x + m_dc;
                }

                // handle updating IAnimatable
                m_Owner.SetAnimatingVariable(m_sName, m_dValueCur);
                if (m_nCurFrame == m_nEndFrame)
                {
					Done = true;
					m_Owner.AnimationDone(m_sName);
					return true;
                }
                return false;
            }
		}
    }
}
