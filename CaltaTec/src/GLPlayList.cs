using System;
using Alvetro.Common.MGeometry;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec
{
    /// <summary>
    /// Class for storing and playing back the contents of an OpenGL display list.
    /// </summary>
    public class GLPlayList : IDisposable
    {
        #region Properties ///////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Get the OpenGL identifier for the display list.
        /// </summary>
        public int id { get { return listID; } }

        /// <summary>
        /// Offset subtracted when playing with playTranslated. It is reset to null by clear(), so a
        /// re-record without a centre plays untranslated.
        /// </summary>
        public EVector3D center;

        #endregion ///////////////////////////////////////////////////////////////////////////////////////

        #region Public methods ///////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Initialise a display list. If it has already been initialised, the previous contents are deleted.
        /// </summary>
        public void beginRecord()
        {
            // A list recorded in another context is still passed to clear, which deletes it
            // through GLParameters with the context it was made in.
            if (listID != -1) clear();

            listID = GL.GenLists(1);
            GL.NewList(listID, ListMode.Compile); // Start compiling a display list.
            // Remembers which GL context owns the list id. Ids are only meaningful in that
            // context, so play and isRecorded refuse the list once the current context changes.
            context_id = GLParameters.context_id;
        }

        /// <summary>
        /// Initialise a display list with a center rotation point. The center is substracted when drawing to decrease floating point artifacts.
        /// If the display list is already initialised, the previous contents are deleted.
        /// </summary>
        public void beginRecord(EVector3D playlistCenter)
        {
            // Must come first, because beginRecord() calls clear(), which resets center to null.
            beginRecord();
            // The centre is copied so that later changes to the caller's vector do not move the
            // recorded geometry.
            if (playlistCenter is null)
                center = null;
            else
                center = new EVector3D(playlistCenter);
        }

        /// <summary>
        /// Finialise a display list.
        /// </summary>
        public void endRecord()
        {
            // Must pair with a preceding beginRecord; GL.EndList without an open GL.NewList is a
            // GL error.
            GL.EndList();
        }

        /// <summary>
        /// Play back the contents of the display list to the screen.
        /// </summary>
        public void play()
        {
            if (listID == -1) return; // Display list not initialised.
            if (context_id != GLParameters.context_id) return; // List is not valid in this context.
            GL.CallList(listID); // Play back the stored commands.
        }

        /// <summary>
        /// Play back the contents of the display list to the screen.
        /// The center of the display list is translated to origo to prevent floating point artifacts.
        /// The translation is done relative to currentCameraPosition.
        /// </summary>
        public void playTranslated(EVector3D currentCameraPosition)
        {
            eGl.PushMatrix();
            // Translating by center minus camera keeps the numbers passed to GL small near the
            // camera. For example, a centre at 100000 and a camera at 99990 give a translation of
            // 10.
            if (!(currentCameraPosition is null) && !(center is null))
                eGl.glTranslate(center - currentCameraPosition);
            // Runs inside the pushed matrix, so a skipped play (wrong context or empty list) still
            // leaves the matrix stack balanced.
            play();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Check whether the display list has been initialised, e.g. whether new plotting commands can be saved to the display list.
        /// </summary>
        public bool isRecorded()
        {
            if (context_id != GLParameters.context_id) return false;
            return listID != -1;
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////////////

        #region Constructor / destructor /////////////////////////////////////////////////////////////////

        /// <summary>
        /// Create an uninitialised display list.
        /// </summary>
        public GLPlayList()
        {
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread, where no GL context is current, so deletion
        /// goes through GLParameters.deletePlaylist with the stored context id rather than through
        /// a direct GL call.
        /// </summary>
        ~GLPlayList()
        {
            clear();
        }

        public void Dispose()
        {
            clear();
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////////////

        #region Data ////////////////////////////////////////////////////////////////////////////////////

        private int context_id;
        /// <summary>
        /// -1 marks "no list". GL.GenLists never returns -1, so this value cannot clash with a real
        /// id.
        /// </summary>
        private int listID = -1; // Old list stored from earlier frame (for geometry that is repeated).

        #endregion ///////////////////////////////////////////////////////////////////////////////////////

        #region Public methods ///////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Delete the display list with all contents, so that it can be re-initialised.
        /// </summary>
        public void clear()
        {
            if (listID == -1) return; // Display list not initialised.
            // The centre is cleared together with the list, so a later plain beginRecord() does
            // not inherit an old offset.
            center = null;
            GLParameters.deletePlaylist(context_id, listID);
            listID = -1;
        }

        public bool isValid()
        {
            return (context_id == GLParameters.context_id) && (listID != -1);
        }

        #endregion ///////////////////////////////////////////////////////////////////////////////////////
    };
}
