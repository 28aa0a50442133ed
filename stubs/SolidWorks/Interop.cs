// Stand-in for SolidWorks' interop assemblies, which no registry serves: only the types and members
// that the add-in calls, in the form in which it calls them.
using System;

namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        object ActiveDoc { get; }
        bool SetAddinCallbackInfo2(int instance, object classObject, int cookie);
        ITaskpaneView CreateTaskpaneView3(string[] icons, string tooltip);
        object GetOpenDocumentByName(string name);
        ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration,
            ref int errors, ref int warnings);
        object ActivateDoc3(string name, bool useUserPreferences, int option, ref int errors);
    }

    public interface ITaskpaneView
    {
        bool DisplayWindowFromHandlex64(long handle);
        bool DeleteView();
    }

    public interface ModelDoc2
    {
        string GetTitle();
    }
}

namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocPART = 1 }

    [Flags]
    public enum swOpenDocOptions_e { swOpenDocOptions_Silent = 1, swOpenDocOptions_ReadOnly = 2 }

    public enum swRebuildOnActivation_e { swDontRebuildActiveDoc = 1 }
}

namespace SolidWorks.Interop.swpublished
{
    public interface ISwAddin
    {
        bool ConnectToSW(object thisSw, int cookie);
        bool DisconnectFromSW();
    }
}
