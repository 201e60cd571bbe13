/*
 * Declares an IDispatch COM interface with a single call that reads a named option as a BSTR
 * string, passing a default string alongside the option name.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
	namespace NGOptMan
	{
		[ComImport()]
		[Guid("FC3E676D-0835-4821-AEE9-B29DDA0C127D")]
		[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
		public interface IOptionsManager
		{
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			string GetOption([MarshalAs(UnmanagedType.BStr)] string strOption, [MarshalAs(UnmanagedType.BStr)] string strDefault);
		}
	}
}
