/*
 * Assembly-level attribute that records whether managed-to-managed DLL calls need marshaling, plus
 * a settable active flag.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
[System.Runtime.InteropServices.ComVisible(true)]
internal sealed class ClassFlagAttribute : Attribute {
	private bool isEnabled;
	private bool isActive;

	public ClassFlagAttribute(bool bManagedDllToManagedDllCallsNeedMarshaling) {
		isEnabled = bManagedDllToManagedDllCallsNeedMarshaling;
		// Every new instance starts active; only the setter can clear it.
		isActive = true;
	}

	public bool IsEnabled {
		get {
			return isEnabled;
		}
	}

	public bool IsActive {
		get {
			return isActive;
		}
		set {
			isActive = value;
		}
	}
}
