#nullable disable

namespace WinRT.EvtaVexVtableClasses
{
    /// <summary>
    /// Describes the COM interfaces that EvtaVex_MainPage exposes to WinRT, so the page can be
    /// handed across the ABI without runtime reflection.
    /// </summary>
    internal sealed class EvtaVex_MainPageWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            // Only INotifyPropertyChanged is listed; any other interface the page should expose
            // natively needs its own entry here.
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    IID = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.IID,
                    Vtable = global::ABI.System.ComponentModel.INotifyPropertyChangedMethods.AbiToProjectionVftablePtr,
                },
            };
        }
    }
}
