using System;
using System.Runtime.InteropServices;

internal class NativeMemory
{
	// kernel32
	public const string KernelLibraryName = "kernel32.dll";

	public const uint LocalFixedFlag = 0U;

	public const uint LocalZeroInitFlag = 64U;

	public const uint LocalMoveableFlag = 2U;

	public const uint LocalFlag128 = 128U;

	// AllocateMemory
	[DllImport("kernel32.dll", EntryPoint = "LocalAlloc")]
	public static extern IntPtr LocalAlloc(uint p0, uint p1);

	// FreeMemory
	[DllImport("kernel32.dll", EntryPoint = "LocalFree")]
	public static extern IntPtr LocalFree(IntPtr p0);

	[DllImport("kernel32.dll", EntryPoint = "LocalReAlloc")]
	public static extern IntPtr LocalReAlloc(IntPtr p0, uint p1, uint p2);
}
