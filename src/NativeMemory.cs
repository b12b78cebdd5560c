/*
 * Declares P/Invoke bindings for the Win32 kernel32 local heap functions LocalAlloc, LocalFree and
 * LocalReAlloc, along with the flag values they accept.
 */
using System;
using System.Runtime.InteropServices;

internal class NativeMemory
{
	// kernel32
	public const string KernelLibraryName = "kernel32.dll";

	public const uint LocalFixedFlag = 0U;

	/// <summary>
	/// The flags are bit values that can be combined; for example, fixed plus zero-init gives 0 |
	/// 64 = 64.
	/// </summary>
	public const uint LocalZeroInitFlag = 64U;

	public const uint LocalMoveableFlag = 2U;

	/// <summary>
	/// With LocalReAlloc, this flag changes a block's attributes rather than its size.
	/// </summary>
	public const uint LocalModifyFlag = 128U;

	[DllImport(KernelLibraryName, EntryPoint = "LocalAlloc")]
	public static extern IntPtr LocalAlloc(uint flags, uint bytes);

	[DllImport(KernelLibraryName, EntryPoint = "LocalFree")]
	public static extern IntPtr LocalFree(IntPtr memory);

	[DllImport(KernelLibraryName, EntryPoint = "LocalReAlloc")]
	public static extern IntPtr LocalReAlloc(IntPtr memory, uint bytes, uint flags);
}
