/*
 * Declares the COM dispatch interface through which late-bound callers run conversion and read
 * errors.
 */
using System.Runtime.InteropServices;

namespace XPRPDF
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _Xpr2Pdf
    {
        [DispId(1)]
        bool Convert(string source, string destination);

        [DispId(2)]
        string LastErrorDescription { get; }
    }


}
