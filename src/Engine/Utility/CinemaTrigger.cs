/*
 * Runs a cinematic event when the scene starts (if playOnStart is set), when a collider tagged
 * "Player" enters, or when the trigger message arrives. Every path goes through TriggerEvent,
 * which loads the keyed event text into RawText and, on success, broadcasts the trigger message
 * with this component as data.
 */
using Engine.Messaging;
using UnityEngine;

namespace Engine.Utility
{
    public class CinemaTrigger : MonoBehaviour, IMessageReceiver
    {
        public static string OnCinemaTriggered = "CinemaTrigger.OnCinemaTriggered";

        // Fields.
        public int dialogType;
        public string cinemaKey;
        public bool playOnStart;
        /// <summary>
        /// When true, the collider is disabled before loading, so touching it again does not
        /// retrigger; Start and message calls are not blocked by this.
        /// </summary>
        public bool disableAfterPlay = true;

        private IMessageReceiver _observer;
        private string _rawText;

        // Methods.
        void Start()
        {
            if(playOnStart)
            {
                TriggerEvent();
            }
        }

        // Collider.
        void OnTriggerEnter(Collider collision)
        {
            if(collision.tag == "Player")
            {
                TriggerEvent();
            }
        }

        // Message.
        public void OnMessage(string message, object data)
        {
            if(message == OnCinemaTriggered)
            {
                TriggerEvent();
            }
        }

        // Properties.
        public string RawText
        {
            get
            {
                return _rawText;
            }
        }

        private void _Dispatch()
        {
            Singleton<MessageSubscription>.GetInstance().Dispatch(OnCinemaTriggered, this);
        }

        public void TriggerEvent()
        {
            if(disableAfterPlay && base.collider != null)
            {
                base.collider.enabled = false;
            }

            // RawText keeps whatever LoadEvent writes to its out parameter even when it returns
            // false, but listeners are notified only on success.
            if (CinematicEvent.LoadEvent(cinemaKey, out _rawText))
            {
                _Dispatch();
            }
        }

    }
}
