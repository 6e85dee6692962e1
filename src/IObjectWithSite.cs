using System;
using mshtml;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace RefGrabItBHO {
	/// <summary>
	/// interface for handling BHO site registration
	/// </summary>
	[ComVisible(true), Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IObjectWithSite {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetSite([MarshalAs(UnmanagedType.IUnknown)] Object site);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetSite(ref Guid guid, out IntPtr ppvSite);
    }
}
