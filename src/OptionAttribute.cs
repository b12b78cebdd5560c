/*
 * Attribute that can be placed on nearly any code element, more than once per element, and carries
 * four freely settable options.
 */
using System;

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false)]
[System.Runtime.InteropServices.ComVisible(true)]
internal sealed class OptionAttribute : Attribute {
    private bool enabled;
    private bool required;
    private string label;
    private bool hidden;

	/// <summary>
	/// Without named arguments an instance is enabled, required and hidden, and its label is
	/// whatever the helper returns for the arguments given.
	/// </summary>
	public OptionAttribute() {
        enabled = true;
        required = true;
        label = StringXorHelper.XorChars("", 63595);
        hidden = true;
    }

	public bool Enabled {
        get {
            return enabled;
        }
        set {
            enabled = value;
        }
    }

	public bool Required {
        get {
            return required;
        }
        set {
            required = value;
        }
    }

	/// <summary>
	/// The setter has no null check, so any string, including null, can be assigned.
	/// </summary>
	public string Label {
        get {
            return label;
        }
        set {
            label = value;
        }
    }

	public bool Hidden {
        get {
            return hidden;
        }
        set {
            hidden = value;
        }
    }
}
