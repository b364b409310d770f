// Stand-in for the Rewired input package (no Rewired code): the component of the "Rewired Input
// Manager" prefab, holding the input data as plain fields, and the data classes it lists. It has no
// editor, no controller templates, no per-platform data and no XML/JSON user data of its own: a prefab
// file or a test fills the fields by name before the component awakes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired {
	// An action the game reads by name (Player.GetAxis/GetButton).
	[Serializable]
	public class InputAction {
		public int id;
		public string name;
		public InputActionType type;
		public int categoryId;
	}

	// An action category.
	[Serializable]
	public class InputCategory {
		public int id;
		public string name;
	}

	// A map category; the game looks for the user-assignable ones.
	[Serializable]
	public class InputMapCategory {
		public int id;
		public string name;
		public bool userAssignable;
	}

	// The data source of ReInput. On Awake it makes itself the source (ReInput is ready from then on),
	// keeps itself across level loads, and creates player 0 with a keyboard map and, for each pad
	// plugged in, a joystick map, all copied from the default maps below (category mapCategoryId,
	// layout 0). A second manager awaking while one is live destroys itself.
	public class InputManager : MonoBehaviour {
		public List<InputAction> actions = new List<InputAction>();
		public List<InputCategory> actionCategories = new List<InputCategory>();
		public List<InputMapCategory> mapCategories = new List<InputMapCategory>();
		// The map category of the default keyboard and joystick maps.
		public int mapCategoryId;
		// Default maps: keyboard entries read keyCode; joystick entries read elementIdentifierId
		// (an index into the pad's buttons or axes, by elementType). ids are given at copy time.
		public List<ActionElementMap> keyboardMap = new List<ActionElementMap>();
		public List<ActionElementMap> joystickMap = new List<ActionElementMap>();

		void Awake() {
			if (!ReInput.Initialize(this)) {
				Debug.LogWarning("Rewired: another InputManager is live; " + name + " destroys itself.");
				Destroy(gameObject);
				return;
			}
			DontDestroyOnLoad(gameObject);
		}

		// Keeps the pads' previous axis values one frame behind, for GetButtonDown and polling.
		void Update() {
			if (ReInput.IsSource(this)) ReInput.SampleJoysticks();
		}
	}
}
