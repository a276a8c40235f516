/*
 * Declares the one MSHTML document member that WebBrowserEx.CopySelected reads: the current
 * selection.
 */
using System.Runtime.InteropServices;

namespace mshtml {
    [ComImport, TypeIdentifier, Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    public interface IHTMLDocument2 : IHTMLDocument {
        [DispId(1017)] IHTMLSelectionObject selection { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
