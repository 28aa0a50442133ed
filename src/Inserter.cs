/*
 * Opens catalog parts through SolidWorks' OpenDoc6. EnsureLoaded loads a part silently and
 * read-only and then returns focus to the previous document. Open opens it for the user and
 * reports the outcome as a message.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace SWFastenersAddin
{
    /// <summary>
    /// Puts a part into the active document.
    /// </summary>
    public static class Inserter
    {
        /// <summary>Loads a part read-only into memory without showing a window,
        /// then reactivates the document that was active before.</summary>
        public static void EnsureLoaded(ISldWorks app, string path)
        {
            // A part already open under that path is left as it is.
            if (app.GetOpenDocumentByName(path) != null)
                return;
            int err = 0, warn = 0;
            var before = app.ActiveDoc as ModelDoc2;
            app.OpenDoc6(path, (int)swDocumentTypes_e.swDocPART,
                (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly),
                "", ref err, ref warn);
            // With no document active beforehand nothing is reactivated; reactivation skips the
            // rebuild.
            if (before != null)
            {
                int e = 0;
                app.ActivateDoc3(before.GetTitle(), false,
                    (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref e);
            }
        }

        public static string Open(ISldWorks app, PartInfo p)
        {
            int err = 0, warn = 0;
            var doc = app.OpenDoc6(p.FullPath, (int)swDocumentTypes_e.swDocPART,
                (int)swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref err, ref warn);
            if (doc == null)
                return "SolidWorks could not open the part (error " + err + ").";
            return "Opened " + p.FileName;
        }
    }
}
