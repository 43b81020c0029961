// Stand-in for the host program's COM type library (SNAGITLib): the interfaces and enums that the output
// plug-in and CommonUtilAssembly call, and nothing else. The host stand-in (stubs/Host) implements them.
namespace SNAGITLib
{
    public enum componentInitializeType
    {
        componentInitializeStartup
    }

    public enum componentTerminateType
    {
        componentTerminateShutdown
    }

    public enum snagDocumentType
    {
        snagDocumentTypeOther,
        snagDocumentTypeImage,
        snagDocumentTypeVideo
    }

    public enum snagVideoFileType
    {
        snagVideoFileTypeMP4
    }

    /// <summary>
    /// Five members have two names, one each for the spelling that CommonUtilAssembly and the output
    /// plug-in use; both names of a pair share one value.
    /// </summary>
    public enum snagImageFileType
    {
        snagImageFileTypeBMP,
        snagImageFileTypeBitmap = snagImageFileTypeBMP,
        snagImageFileTypeGIF,
        snagImageFileTypeJPEG,
        snagImageFileTypePNG,
        snagImageFileTypeTIFF,
        snagImageFileTypeEMF,
        snagImageFileTypeEPS,
        snagImageFileTypeWMF,
        snagImageFileTypeTarga,
        snagImageFileTypeTGA = snagImageFileTypeTarga,
        snagImageFileTypeSUN,
        snagImageFileTypeRAS = snagImageFileTypeSUN,
        snagImageFileTypeOS2,
        snagImageFileTypeWin95,
        snagImageFileTypeWFX = snagImageFileTypeWin95,
        snagImageFileTypeWPG,
        snagImageFileTypePSD,
        snagImageFileTypeICO,
        snagImageFileTypeCUR,
        snagImageFileTypePDF,
        snagImageFileTypeSNAG,
        snagImageFileTypeMHT,
        snagImageFileTypeMHTML = snagImageFileTypeMHT
    }

    public interface IComponent
    {
    }

    public interface IComponentInitialize
    {
        void InitializeComponent(object obj, IComponent component, componentInitializeType type);
    }

    public interface IComponentTerminate
    {
        void TerminateComponent(componentTerminateType termType);
    }

    public interface SnagItOutputPreferences
    {
        string PreferencesDir { get; }
        string PackageDir { get; }
    }

    public interface IComponentWantsCategoryPreferences
    {
        void SetComponentCategoryPreferences(SnagItOutputPreferences prefs);
    }

    public interface IOutput
    {
        void Output();
    }

    public interface IOutput2
    {
        void CancelOutput();
        void ToasterClicked();
    }

    public interface IOutputMenu
    {
        string GetOutputMenuData();
        void SelectOutputMenuItem(string id);
    }

    public interface IPackageOptionsUI
    {
        void ShowPackageOptionsUI();
    }

    public interface IPackageSetup
    {
        void Install();
        void Uninstall();
    }

    public interface ISnagItDocument
    {
        snagDocumentType DocumentType { get; }
    }

    public interface ISnagItImageDocument : ISnagItDocument
    {
        /// <summary>The type the image was captured or opened in.</summary>
        snagImageFileType ImageFileType { get; }

        /// <summary>Writes the image to filePath in the given type.</summary>
        void SaveImage(string filePath, snagImageFileType fileType);
    }

    public interface ISnagItVideoDocument : ISnagItDocument
    {
        /// <summary>Sets filePath to the video's file in the given type.</summary>
        void GetFile(ref string filePath, snagVideoFileType fileType = snagVideoFileType.snagVideoFileTypeMP4, object options = null);
    }

    public interface ISnagIt
    {
        ISnagItDocument SelectedDocument { get; }
        int TopLevelHWnd { get; }
    }

    public interface ISnagIt2
    {
        bool IsFromEditor { get; }
    }

    /// <summary>The host's side of an output that runs in the background.</summary>
    public interface ISnagItAsyncOutput
    {
        void SetProgress(int percentComplete);
        void OutputComplete(bool done);
    }

    /// <summary>The host's toaster.</summary>
    public interface ISnagitStatusReporterOutput
    {
        void ShowToaster(string caption, string message);
    }
}
