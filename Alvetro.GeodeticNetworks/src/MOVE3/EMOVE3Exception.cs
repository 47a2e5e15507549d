/*
 * Declares an exception type whose three constructors pass their arguments straight to
 * System.Exception.
 */
namespace Alvetro.GeodeticNetworks.MOVE3
{
    public class EMOVE3Exception : System.Exception
    {
        public EMOVE3Exception()
            : base()
        { }
        public EMOVE3Exception(string message)
            : base(message)
        { }
        /// <summary>
        /// Passing e to the base keeps it as InnerException, so the underlying failure stays
        /// visible.
        /// </summary>
        public EMOVE3Exception(string message, System.Exception e)
            : base(message, e)
        { }
    }
}
