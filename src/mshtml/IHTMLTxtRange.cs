/*
 * Declares a text range's HTML markup and plain text as COM properties bound by dispatch id.
 */
using System.Runtime.InteropServices;

namespace mshtml {
    [ComImport, Guid("3050F220-98B5-11CF-BB82-00AA00BDCE0B"), TypeIdentifier]
    public interface IHTMLTxtRange {
        [DispId(1003)]
        string htmlText { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1003)] get; }

        /// <summary>
        /// CopySelected reads this value and replaces each U+2000 with a plain space.
        /// </summary>
        [DispId(1004)]
        string text { [DispId(1004)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1004)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
