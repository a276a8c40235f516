/*
 * Exposes createRange, whose result CopySelected casts to IHTMLTxtRange, copying nothing when that
 * cast yields null.
 */
using System.Runtime.InteropServices;

namespace mshtml {
    [ComImport, TypeIdentifier, Guid("3050F25A-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface IHTMLSelectionObject {
        [DispId(1001)] [return: MarshalAs(UnmanagedType.IDispatch)] object createRange();
    }
}
