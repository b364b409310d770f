/*
 * Adds nothing to DialogBase; a concrete dialog with only base behaviour.
 */
using UnityEngine;
using Engine.Dialog;

namespace Engine.Dialog {
	public class StaticDialog : DialogBase {
	}
}
