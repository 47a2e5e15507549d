/*
 * Two selectable base classes, one deriving from E3DLink and one from ENMSelectable, give
 * subclasses the same three wrappers. Each wrapper passes AddChild, Refresh or RemoveChild through
 * GlobalSingleton.MF.Invoke instead of calling it directly. OnlineCatenaryLineCntr.processPackage
 * builds and trims its children through these wrappers.
 */
using SelroNor;

namespace NaviModel.NaviCat
{
    public class ENCSelectableItem : E3DLink
    {
        public ENCSelectableItem( string name ) 
            : base(name)
        {
        }

        /// <summary>
        /// The child is passed as the single element of the argument array, which matches the
        /// one-parameter ESelectableDelegate.
        /// </summary>
        protected void wAddChild(ESelectable sel)
        {
            GlobalSingleton.MF.Invoke( new ESelectable.ESelectableDelegate(this.AddChild), new object[] {sel} );
        }

        protected void wRefresh(ESelectable sel)
        {
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(this.Refresh), new object[] { sel });
        }

        protected void wRemoveChild(ESelectable sel)
        {
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(this.RemoveChild), new object[] { sel });
        }
    }

    /// <summary>
    /// Has the same three Invoke wrappers as ENCSelectableItem, for types derived from
    /// ENMSelectable.
    /// </summary>
    public class ENCSelectable : ENMSelectable
    {
        public ENCSelectable( string name )
            :base( name )
        {
        }

        protected void wAddChild(ESelectable sel)
        {
            GlobalSingleton.MF.Invoke( new ESelectable.ESelectableDelegate(this.AddChild), new object[] {sel} );
        }

        protected void wRefresh(ESelectable sel)
        {
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(this.Refresh), new object[] { sel });
        }

        protected void wRemoveChild(ESelectable sel)
        {
            GlobalSingleton.MF.Invoke(new ESelectable.ESelectableDelegate(this.RemoveChild), new object[] { sel });
        }
    }
}
