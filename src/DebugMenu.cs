/*
 * Debug panel driven by the SelectionMenu on the same object, with rows 0..5 for character,
 * health, planet points, spawn, god mode and FPS display. Update steps the highlighted row left or
 * right with the joypad. SelectOption steps a row forward, except row 3, where it teleports the
 * player to the chosen spawn. _ChangeIndex applies every step and writes the new value into
 * optionNames.
 */
using Engine.Messaging;
using Engine.Utility;
using System.Collections.Generic;
using UnityEngine;

public class DebugMenu : MonoBehaviour
{
    private string[] _playerNames = new string[]{"Kip", "Tovi", "Brenn", "Odo"};

    /// <summary>
    /// Matches _spawns by index: _spawnNames[i] is the label for _spawns[i], and each list gets ten
    /// entries in Start.
    /// </summary>
    private List<string> _spawnNames = new List<string>();

    private List<PlayerSpawn> _spawns = new List<PlayerSpawn>();

    /// <summary>
    /// Cycles through 1..3.
    /// </summary>
    private int _currentHealth = 3;

    private int _currentPlayerIndex;

    private int _currentPPs;

    private int _currentSpawn;

    private bool _moveEnabled = true;

    public UILabel[] optionNames;

    private SelectionMenu _menu;

    public void SelectOption(int option)
    {
        if (option != 3)
        {
            _ChangeIndex(option, 1);
        }
        else
        {
            // Builds a throwaway Teleport on a disabled, zero-radius collider and sends it with
            // OnTeleport. The menu is closed and the game unpaused before the teleport flag is set
            // and the message is sent.
            GameObject teleportObject = new GameObject();
            teleportObject.name = "temp teleport";
            SphereCollider collider = teleportObject.AddComponent<SphereCollider>();
            collider.enabled = false;
            collider.radius = 0f;
            Teleport teleport = teleportObject.AddComponent<Teleport>();
            teleport.destination = _spawns[_currentSpawn];
            _menu.SelectOption(_menu.cancelOption);
            Singleton<PauseScreen>.GetInstance().Unpause();
            TeleportState.isTeleporting = true;
            Singleton<Rennomex>.GetInstance().OnMessage(Teleport.OnTeleport, teleport);
        }
    }

    private void Start()
    {
        _menu = GetComponent<SelectionMenu>();
        // The last label is cancel; Update only steps the rows above it.
        _menu.cancelOption = _menu.labelList.Count - 1;

        List<PlayerSpawn> spawns = new List<PlayerSpawn>(FindObjectsOfType<PlayerSpawn>());
        // Find returns null when no spawn has that name, so an entry can be null.
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Start"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Forest 1 (From Waterfall)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Underground 1 (From Forest 1)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Underground 2 (From Underground 1)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Underground 3 (From Underground 2)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Forest 2 (From Underground 3)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Field (From Forest 2)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Boss (From Field)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Secret 1 (From Waterfall 1)"));
        _spawns.Add(spawns.Find(obj => obj != null && obj.name == "Secret 2 (From Underground 1)"));

        _spawnNames.Add("Start");
        _spawnNames.Add("Forest 1");
        _spawnNames.Add("Cavern 1");
        _spawnNames.Add("Cavern 2");
        _spawnNames.Add("Cavern 3");
        _spawnNames.Add("Forest 2");
        _spawnNames.Add("Field");
        _spawnNames.Add("Boss");
        _spawnNames.Add("Secret 1");
        _spawnNames.Add("Secret 2");

        // Initial texts mirror the current god mode and FPS visibility.
        optionNames[4].text = Singleton<Rennomex>.GetInstance().GetPlayer().isGod ? "YES" : "NO";

        GameObject fpsText = Misc.FindGameObjectExt("FPS text");
        optionNames[5].text = fpsText.activeSelf ? "SHOW" : "HIDE";
    }

    private void Update()
    {
        float joypadHorizontal = Singleton<Rennomex>.GetInstance().JoypadHorizontal;
        if (_moveEnabled)
        {
            // A push past 0.5 steps once; stepping re-arms only when the stick reads exactly 0.
            if (_menu.CurrentSelection < _menu.cancelOption && Mathf.Abs(joypadHorizontal) > 0.5f)
            {
                joypadHorizontal /= Mathf.Abs(joypadHorizontal);
                _ChangeIndex(_menu.CurrentSelection, joypadHorizontal > 0f ? 1 : -1);
                _moveEnabled = false;
            }
        }
        else
        {
            if (joypadHorizontal == 0)
            {
                _moveEnabled = true;
            }
        }
    }

    private void _ChangeIndex(int option, int dir)
    {
        switch (option)
        {
            case 0:
                // Adding Length keeps the sum non-negative before the modulo: index 0 with dir -1
                // gives (0+4-1)%4 = 3.
                _currentPlayerIndex = (_currentPlayerIndex + _playerNames.Length + dir) % _playerNames.Length;
                optionNames[option].text = _playerNames[_currentPlayerIndex].ToUpper();
                Singleton<Rennomex>.GetInstance().GetPlayer().ChangeCharacter(_currentPlayerIndex);
                break;
            case 1:
                // Maps the step into 1..3: 3 with +1 gives 6%3+1 = 1, and 1 with -1 gives 2%3+1 =
                // 3.
                _currentHealth = (_currentHealth + 2 + dir) % 3 + 1;
                optionNames[option].text = _currentHealth.ToString();
                Singleton<MessageSubscription>.GetInstance().Dispatch(Health.OnHealthChanged, _currentHealth);
                break;
            case 2:
                // The +1 makes the range inclusive: with 5 points in the scene, values cycle
                // through 0..5.
                int totalPP = Singleton<Rennomex>.GetInstance().TotalNumberPlanetPointsInScene() + 1;
                _currentPPs = (_currentPPs + totalPP + dir) % totalPP;
                optionNames[option].text = _currentPPs.ToString();
                Singleton<MessageSubscription>.GetInstance().Dispatch(PlanetPoint.OnConsumePlanetPoint, _currentPPs);
                break;
            case 3:
                _currentSpawn = (_currentSpawn + _spawnNames.Count + dir) % _spawnNames.Count;
                optionNames[option].text = _spawnNames[_currentSpawn];
                break;
            case 4:
                Singleton<Rennomex>.GetInstance().GetPlayer().isGod = !Singleton<Rennomex>.GetInstance().GetPlayer().isGod;
                optionNames[option].text = Singleton<Rennomex>.GetInstance().GetPlayer().isGod ? "YES" : "NO";
                break;
            case 5:
                // Flips the FPS object's current visibility through a dispatched message, and the
                // label follows the new value.
                GameObject fps = Misc.FindGameObjectExt("FPS text");
                bool show = !fps.activeSelf;
                if (show)
                {
                    Singleton<MessageSubscription>.GetInstance().Dispatch(PlayerHUD.OnShowFPS, true);
                    optionNames[option].text = "SHOW";
                }
                else
                {
                    Singleton<MessageSubscription>.GetInstance().Dispatch(PlayerHUD.OnShowFPS, false);
                    optionNames[option].text = "HIDE";
                }
                break;
            default:
                break;
        }
    }
}
