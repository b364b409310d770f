/*
 * Reveals the touch controls once the player has held a touch for three continuous seconds, or in
 * the editor any mouse button, fading the controls' panel in over that time. Awake finds the touch
 * controller through the Rennomex singleton, along with its panel. Update adds up hold time and
 * resets it on release. When the hold completes, it activates the controller, dispatches
 * OnEnabledTouchControls and removes this component, so the reveal happens once.
 */
using UnityEngine;
using Engine.Utility;
using Engine.Messaging;
using Rewired;

/// <summary>
/// Listens on any game object to show the touch buttons
/// </summary>
public class EnableTouchControlsWatcher : MonoBehaviour
{
    public static string OnEnabledTouchControls = "EnableTouchControlsWatcher.OnEnabledTouchControls";
    private TouchControllerExample _touchController;
    private UIPanel _panel;
    /// <summary>
    /// Seconds of uninterrupted touching so far; any frame without a touch sets it back to zero.
    /// </summary>
    float _enableTimeout = 0f;

    private void Awake()
    {
        _touchController = Singleton<Rennomex>.GetInstance().TouchInput;
        // Requires the controller's first child to have a first child holding the UIPanel whose
        // alpha Update drives.
        _panel = _touchController.transform.GetChild(0).GetChild(0).GetComponent<UIPanel>();
    }

    
    private void Update()
    {
        bool touched = false;
        if (Application.isEditor)
        {
            if (ReInput.controllers.Mouse.GetAnyButton())
            {
                touched = true;
            }
        }
        else
        {
            if (ReInput.touch.touchCount > 0)
            {
                touched = true;
            }
        }

        if (touched)
        {
            _enableTimeout += Time.deltaTime;
            // Alpha rises linearly with hold time, e.g. 1.5 s held gives 1.5 / 3 = 0.5.
            _panel.alpha = _enableTimeout / 3f;
            if (_enableTimeout >= 3f)
            {
                _panel.alpha = 1f;
                _touchController.gameObject.SetActive(true);
                _touchController.enabled = true;
                Singleton<MessageSubscription>.GetInstance().Dispatch(OnEnabledTouchControls);
                // Destroys only this component, not its game object, so the watcher stops after
                // the first successful enable.
                GameObject.Destroy(this);
            }
            
        }
        else
        {
            _panel.alpha = 0f;
            _enableTimeout = 0f;
        }
    }
}
