/*
 * Checks, in DEBUG builds, that drawing code leaves OpenGL state as it found it. Each GLState
 * takes a snapshot when it is constructed: a fixed set of enable flags, integer and float queries,
 * and parameters of the bound 2D texture. PushState puts a snapshot on a static stack under a
 * scope name. The matching PopState takes a fresh snapshot under the name the caller expects, pops
 * the saved one and compares the two entry by entry. Changed entries and scope-name mismatches are
 * gathered into one message, and a message box appears only for the first such report. Pushes and
 * pops must nest like the stack, each PopState matching the most recent unmatched PushState.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    public class GLState
    {
        /// <summary>
        /// Base type for one entry of a snapshot. m_sName labels the entry in reports, and
        /// m_sAttributeBit names the glPushAttrib group suggested in the message, or is empty for
        /// no suggestion. The base Compare returns false, so a subclass that does not override it
        /// is always reported as changed.
        /// </summary>
        private class State
        {
            public string m_sName;
            public string m_sAttributeBit;
            public virtual bool Compare(State s)
            {
                return false;
            }
        }

        /// <summary>
        /// Records whether one EnableCap is enabled, read with GL.IsEnabled at construction. Its
        /// name is the enum's ToString text, such as "Blend".
        /// </summary>
        private class StateBool : State
        {
            public bool m_bValue;
            public StateBool( EnableCap nWhat, string sAttributeBit )
            {
                m_sName = nWhat.ToString();
                m_bValue = GL.IsEnabled( nWhat );
                m_sAttributeBit = sAttributeBit;
            }

            public override bool Compare(State state)
            {
                // The cast is unchecked, so Compare relies on both snapshots holding the same
                // entry type at the same index. The fixed order of the GLState constructor
                // provides this.
                StateBool state_ = (StateBool)state;
                return ( m_bValue == state_.m_bValue );
            }
        }

        /// <summary>
        /// Stores the result of one GL.GetInteger query in an array of nNumValues elements. The
        /// count must cover every value the query writes, for example 4 for CurrentColor and 2 for
        /// PolygonMode (front and back).
        /// </summary>
        private class StateInt : State
        {
            public int[] m_aValues;
            public StateInt(GetPName nName, int nNumValues, string sAttributeBit)
            {
                m_sName = nName.ToString();
                m_aValues = new int[nNumValues];
                m_sAttributeBit = sAttributeBit;
                GL.GetInteger(nName, m_aValues);
            }
            public override bool Compare(State state)
            {
                StateInt state_ = (StateInt)state;
                // Two entries match only if their lengths agree and every element is equal. The
                // loop runs to the end, but one mismatch keeps bSame false.
                bool bSame = m_aValues.Length == state_.m_aValues.Length;
                if (bSame==true)
                {
                    for (int i = 0; i<m_aValues.Length; i++)
                    {
                        bSame &= m_aValues[i] == state_.m_aValues[i];
                    }
                }
                return bSame;
            }
        }

        /// <summary>
        /// Records four parameters of the 2D texture bound at construction time, in this order: min
        /// filter, mag filter, wrap S and wrap T. If another texture with different parameters is
        /// left bound at pop time, this entry also shows as changed.
        /// </summary>
        private class StateTexture : State
        {
            public System.Collections.Generic.List<int> m_vValues = new System.Collections.Generic.List<int>();
            public StateTexture()
            {
                m_sName = "TEXTURE PARAMETERS";
                m_sAttributeBit = "GL_TEXTURE_BIT";
                Int32 Value;
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureMinFilter, out Value); // GL_TEXTURE_MIN_FILTER
                m_vValues.Add(Value);
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureMagFilter, out Value); // GL_TEXTURE_MAG_FILTER
                m_vValues.Add(Value);
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureWrapS, out Value); // GL_TEXTURE_WRAP_S
                m_vValues.Add(Value);
                GL.GetTexParameter(TextureTarget.Texture2D, GetTextureParameter.TextureWrapT, out Value); // GL_TEXTURE_WRAP_T
                m_vValues.Add(Value);
            }
            public override bool Compare(State state)
            {
                // The element-by-element check below works like the one in StateInt, using the
                // list's Count.
                StateTexture state_ = (StateTexture)state;
                bool bSame = m_vValues.Count == state_.m_vValues.Count;
                if (bSame == true)
                {
                    for (int i = 0; i < m_vValues.Count; i++)
                    {
                        bSame &= m_vValues[i] == state_.m_vValues[i];
                    }
                }
                return bSame;
            }
        }

        /// <summary>
        /// Same as StateInt, but for GL.GetFloat queries. Values are compared with exact float
        /// equality, so any change, however small, counts as a difference.
        /// </summary>
        private class StateFloat : State
        {
            public float[] m_aValues;
            public StateFloat(GetPName nName, int nNumValues, string sAttributeBit)
            {
                m_sName = nName.ToString();
                m_sAttributeBit = sAttributeBit;
                m_aValues = new float[nNumValues];
                GL.GetFloat(nName, m_aValues);
            }
            public override bool Compare(State state)
            {
                StateFloat state_ = (StateFloat)state;
                bool bSame = m_aValues.Length == state_.m_aValues.Length;
                if (bSame == true)
                {
                    for (int i = 0; i < m_aValues.Length; i++)
                    {
                        bSame &= m_aValues[i] == state_.m_aValues[i];
                    }
                }
                return bSame;
            }
        }

        /// <summary>
        /// The snapshot is taken immediately, from whatever OpenGL context is current on the
        /// calling thread. CompareTo pairs the entries of two snapshots by index, so every entry
        /// must be added unconditionally and in the same order each time.
        /// </summary>
        public GLState(string sScopeName)
        {
            m_sScopeName = sScopeName;

            // The following is not very elegant, but was fast to write, and is easy to verify

            // Test all EnableCap values with states, all of them are preserved by GL_ENABLE_BIT
            //                                       RC enum name in EnableCap  GL_*_BIT
            m_vStates.Add(new StateBool( EnableCap.AlphaTest
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.AutoNormal
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Blend
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ClipPlane0
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ClipPlane1
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ClipPlane2
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ClipPlane3
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ClipPlane4
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ClipPlane5
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ColorArray
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ColorLogicOp
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ColorMaterial
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.CullFace
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.DepthTest
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Dither
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.EdgeFlagArray
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Fog
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.IndexArray
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.IndexLogicOp
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light0
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light1
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light2
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light3
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light4
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light5
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light6
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Light7
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Lighting
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.LineSmooth
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.LineStipple
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Map1Color4
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Map2TextureCoord2
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Map2TextureCoord3
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Map2TextureCoord4
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Map2Vertex3
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Map2Vertex4
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.NormalArray
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Normalize
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.PointSmooth
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.PolygonSmooth
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.PolygonOffsetFill
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.PolygonOffsetLine
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.PolygonOffsetPoint
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.PolygonStipple
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.ScissorTest
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.StencilTest
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Texture1D
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.Texture2D
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.TextureCoordArray
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.TextureGenQ
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.TextureGenR
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.TextureGenS
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.TextureGenT
                                       , "GL_ENABLE_BIT" ));
            m_vStates.Add(new StateBool( EnableCap.VertexArray
                                       , "GL_ENABLE_BIT" ));

            // Now test all states that have integer values, also grouping (kind of) in GL_*_BIT groups
            //                                                         RC enum name in GetPName, number of returned ints, GL_*_BIT
            m_vStates.Add(new StateInt( GetPName.ShadeModel             , 1 , "GL_LIGHTING_BIT" ));
            // This entry has an empty attribute-bit string, so its report carries no glPushAttrib
            // suggestion.
            m_vStates.Add(new StateInt( GetPName.ColorMaterialParameter , 1 , "" ));
            m_vStates.Add(new StateInt( GetPName.ColorMaterialFace      , 1 , "GL_LIGHTING_BIT" ));
            m_vStates.Add(new StateInt( GetPName.CurrentColor           , 4 , "GL_CURRENT_BIT" ));
            m_vStates.Add(new StateInt( GetPName.CullFaceMode           , 1 , "GL_POLYGON_BIT" ));
            m_vStates.Add(new StateInt( GetPName.FrontFace              , 1 , "GL_POLYGON_BIT" ));
            m_vStates.Add(new StateInt( GetPName.MatrixMode             , 1 , "GL_TRANSFORM_BIT" ));
            m_vStates.Add(new StateInt( GetPName.LightModelTwoSide      , 1 , "GL_LIGHTING_BIT" ));
            m_vStates.Add(new StateInt( GetPName.LightModelLocalViewer  , 1 , "GL_LIGHTING_BIT" ));
            m_vStates.Add(new StateInt( GetPName.PolygonMode            , 2 , "GL_POLYGON_BIT" ));
            m_vStates.Add(new StateInt( GetPName.BlendSrc               , 1 , "GL_COLOR_BUFFER_BIT" ));
            m_vStates.Add(new StateInt( GetPName.BlendDst               , 1 , "GL_COLOR_BUFFER_BIT" ));
            // The attribute stack depth is captured as well, so an unmatched glPushAttrib or
            // glPopAttrib inside a scope shows up as a difference.
            m_vStates.Add(new StateInt( GetPName.AttribStackDepth       , 1 , "" ));

            // Now float stuff
            //                                                           RC enum name in GetPName, number of returned floats, GL_*_BIT
            m_vStates.Add(new StateFloat( GetPName.LineWidth           , 1 , "GL_LINE_BIT" ));
            // DepthRange yields two floats, near and far.
            m_vStates.Add(new StateFloat( GetPName.DepthRange          , 2 , "GL_VIEWPORT_BIT" ));

            // Check texture settings
            m_vStates.Add( new StateTexture() );
        }

        /// <summary>
        /// Compares this snapshot, taken at push time, with the fresh one taken at pop time. Each
        /// changed entry whose name has not been reported before gets a number and a line in the
        /// message, and its name is remembered in the static list. Example: if Blend and LineWidth
        /// changed in scope S, the message starts "1: Blend was not preserved in scope S. Use
        /// glPushAttrib(GL_ENABLE_BIT) to preserve!" and the next line is "2: LineWidth was not
        /// preserved in scope S. Use glPushAttrib(GL_LINE_BIT) to preserve!".
        /// </summary>
        protected void CompareTo(GLState state)
        {
            int nNumberOfDifferences = 0;
            System.String sMessage = "";

            // Both lists come from the same constructor, so they have the same count and order,
            // and the index lines up entries of the same kind.
            int nVectorSize = m_vStates.Count;
            for (int i=0; i<nVectorSize; i++)
            {
                State rc = m_vStates[i];
                State rcOther = state.m_vStates[i];
                bool bDifferent = !rc.Compare(rcOther);
                if (bDifferent == true && !m_vNamesListed.Contains(rc.m_sName))
                {
                    m_vNamesListed.Add(rc.m_sName);
                    string sAttrib = "";
                    if (rc.m_sAttributeBit.Length > 0) sAttrib = " Use glPushAttrib(" + rc.m_sAttributeBit + ") to preserve!";
                    string sDifference = rc.m_sName + " was not preserved in scope " + m_sScopeName + "." + sAttrib;
                    nNumberOfDifferences += 1;
                    sMessage += nNumberOfDifferences.ToString() + ": " + sDifference + "\n";
                }
            }

            // A different scope name means pushes and pops did not nest as the caller expected.
            // This case counts toward showing the box but gets no number in the message.
            if (m_sScopeName != state.m_sScopeName)
            {
                nNumberOfDifferences += 1;
                sMessage += "GLState Push/Pop mismatch! Popped " + state.m_sScopeName + ", where " + m_sScopeName + " was expected to pop!";
            }

            // The static flag is cleared before showing, so only the first pop that finds a
            // difference opens a message box. Names found by later pops are still recorded in
            // m_vNamesListed, so they are not reported later either.
            if (nNumberOfDifferences > 0 && m_bNeedMessageBox == true)
            {
                m_bNeedMessageBox = false;
                Alvetro.Utils.EMessageBox.Show(sMessage);
            }
                
        }

        System.String m_sScopeName;
        System.Collections.Generic.List<State> m_vStates = new System.Collections.Generic.List<State>();
        System.Collections.Generic.List<StateFloat> m_vStatesFloat = new System.Collections.Generic.List<StateFloat>();

        private static bool m_bNeedMessageBox = true;
        /// <summary>
        /// Shared stack of pushed snapshots. At level 1 it may hold null placeholders above the
        /// single real snapshot at the bottom.
        /// </summary>
        static System.Collections.Generic.Stack<GLState> m_vStateStack = new System.Collections.Generic.Stack<GLState>();

        /// <summary>
        /// 0=off, 1=only first state, 2=full
        /// </summary>
        public static int glDiagnosticsLevel = 2;

        /// <summary>
        /// Names already reported. This list is static and is not cleared anywhere in this class,
        /// so each state name is reported at most once.
        /// </summary>
        static System.Collections.Generic.List<string> m_vNamesListed = new System.Collections.Generic.List<string>();
        
        /// <summary>
        /// BeginFrame and EndFrame have empty bodies. Because they are Conditional, calls to them
        /// are also removed from callers compiled without DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        static public void BeginFrame()
        {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static public void EndFrame()
        {
        }

        /// <summary>
        /// Callers compiled without DEBUG drop this call entirely, including the evaluation of its
        /// argument. At level 1, only a push onto an empty stack takes a snapshot, and deeper
        /// pushes store null so that pops stay balanced. Example: push A, then push B, gives the
        /// stack [A's snapshot, null]. Any level other than 0 and 1 snapshots every push.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        static public void PushState(System.String sScopeName)
        {
            if (glDiagnosticsLevel == 0) //no logging
            {
                return;
            }

            if (glDiagnosticsLevel == 1) //partial logging, state is saved only for the first push, pops are not logged
            {
                // PushState is called twice in certain places, if no push before the state is null -> probably this is not an error scenario
                if (m_vStateStack.Count > 0)
                {
                    m_vStateStack.Push(null);
                    return;
                }
            }

            //Log everything.
            m_vStateStack.Push( new GLState(sScopeName) );
        }

        /// <summary>
        /// At level 1, while more than one entry is on the stack, a pop only discards the top
        /// entry, so only the pop that empties the stack compares. Example: after push A and push
        /// B, the first pop drops the null and the second compares A's snapshot with a fresh one.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        static public void PopState( System.String sScopeName ) // sScopeName describes scope we should have been in for this pop
        {
            if (glDiagnosticsLevel == 0) //no logging
            {
                return;
            }

            if (glDiagnosticsLevel == 1 && m_vStateStack.Count > 1) //partial logging, all pops are ignored until the stack is empty
            {
                m_vStateStack.Pop();
                return;
            }

            // A pop without a matching push is ignored.
            if (m_vStateStack.Count == 0)
            {
                return;
            }

            // The fresh snapshot carries the name given to this pop, which CompareTo checks
            // against the name given at push time.
            GLState state = new GLState(sScopeName); // Create a state with new data
            m_vStateStack.Pop().CompareTo(state); // Compare with old state
        }
    }
}
