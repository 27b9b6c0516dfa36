using System.Runtime.InteropServices;

namespace Ray.Aproject.UtilityModule.Structure
{
    /// <summary>
    /// Windows' touch keyboard configuration interface (inputpanelconfiguration.h).
    /// </summary>
    [ComImport]
    [Guid("41C81592-514C-48BD-A22E-E6AF638521A6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInputPanelConfiguration
    {
        /// <summary>
        /// Lets the touch keyboard show itself when a text field of this process gets the focus.
        /// </summary>
        int EnableFocusTracking();
    }

    /// <summary>
    /// Windows' touch keyboard configuration COM class; creating it fails where Windows lacks it.
    /// </summary>
    [ComImport]
    [Guid("2853ADD3-F096-4C63-A78F-7FA3EA837FB7")]
    public class InputPanelConfiguration
    {
    }
}
