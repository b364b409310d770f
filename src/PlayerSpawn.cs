/*
 * A spawn point for the player. Spawn hands the player this point, teleports the camera to
 * cameraNode and decides what music plays. EnableObjects separately switches on lights and applies
 * the enable and disable lists.
 */
using Engine.Audio;
using Engine.Cameras;
using Engine.StateMachine;
using Engine.Utility;
using UnityEngine;
using System.Collections.Generic;

public class PlayerSpawn : MonoBehaviour
{
    public bool snapToGround;
    public CameraNode cameraNode;
    public Color cameraBackgroundColor;
    public List<Light> lightsToEnable;
    public List<GameObject> gameObjectsToEnable;
    public List<GameObject> gameObjectsToDisable;
    public string cinemaKey;
    public string musicKey = string.Empty;
    public PlayerSpawn destination;
    public Vector3 directionToWalk;
    public float distanceToWalk = 1f;

    private void Start()
    {
        // Makes sure the Rennomex singleton exists before any spawn happens.
        Singleton<Rennomex>.GetInstance();
    }

    public void Spawn(Player player)
    {
        player.SpawnAtLocation(this);
        CameraSwitch.TeleportCamera(cameraNode);
        // An empty musicKey fades the music out over one second. A key that already names a
        // playing music controller leaves that track playing. Any other key stops the current
        // music and plays the new clip.
        if (musicKey != string.Empty)
        {
            List<AudioController> playing = Singleton<AudioManager>.GetInstance().GetPlayingAudio(AudioId.MUSIC);
            bool alreadyPlaying = false;
            foreach (AudioController controller in playing)
            {
                if (controller.name == musicKey)
                {
                    alreadyPlaying = true;
                }
            }
            if (!alreadyPlaying)
            {
                Singleton<AudioManager>.GetInstance().StopAudio(AudioId.MUSIC);
                Singleton<AudioManager>.GetInstance().PlayClip(musicKey, true);
            }
        }
        else
        {
            Singleton<AudioManager>.GetInstance().FadeOut(AudioId.MUSIC, 1f, true);
        }
    }

    /// <summary>
    /// Lights without IgnoreSettingShadow take the saved shadow setting: 0 turns shadows off, and
    /// any other value gives hard shadows. The disable list runs before the enable list, so an
    /// object in both lists ends active.
    /// </summary>
    public void EnableObjects()
    {
        foreach (Light light in lightsToEnable)
        {
            if (light != null)
            {
                light.enabled = true;
                if (light.GetComponent<IgnoreSettingShadow>() == null)
                {
                    int shadowSetting = 0;
                    SaveLoad.Load(GameData.SHADOWS_KEY, out shadowSetting);
                    light.shadows = shadowSetting == 0 ? LightShadows.None : LightShadows.Hard;
                }
            }
        }
        foreach (GameObject toDisable in gameObjectsToDisable)
        {
            if (toDisable != null)
            {
                toDisable.SetActive(false);
            }
        }
        foreach (GameObject toEnable in gameObjectsToEnable)
        {
            if (toEnable != null)
            {
                toEnable.SetActive(true);
            }
        }
    }
}
