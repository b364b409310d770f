/*
 * A MonoBehaviour whose constructor, Start and Update are empty; it holds no state.
 */
using Engine.Audio;
using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;
using UnityEngine;
using Engine.Dialog;

public class PauseState : MonoBehaviour
{
    public PauseState()
    {
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
