/*
 * Runs a scripted wizard visit that a listener drives. A player entry while no wizard exists
 * instantiates the wizard inactive under this object and broadcasts OnWizardTriggered. The
 * listener then calls SpawnWizard with an observer, and Update lerps the wizard from the sky point
 * to the ground over flyTime, sending OnWizardLanded. The heart methods hand the player an item,
 * and WizardFlyAway reverses the lerp, which ends with OnWizardDisappear and CleanUp.
 */
using Engine.Audio;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class WizardController : MonoBehaviour
{
    public static string OnWizardTriggered = "WizardController.OnWizardTriggered";
    public static string OnWizardLanded = "WizardController.OnWizardLanded";
    public static string OnWizardDisappear = "WizardController.OnWizardDisappear";
    
    public string cinemaKey;
    public GameObject wizardPrefab;
    public Transform wizardGroundLocation;
    public Transform wizardSkyPoint;
    public float flyTime;
    public Transform itemPosition;

    public GameObject Wizard
    {
        get
        {
            return _wizard;
        }
    }

    private IMessageReceiver _observer;
    private GameObject _wizard;
    private Player _player;
    private Consumable _item;

    /// <summary>
    /// Set only when GivePlayerAHeart builds its own landing spot; the flag lets CleanUp destroy
    /// just that object.
    /// </summary>
    private Transform _itemDestination;
    private bool _createdItemDestination = false;

    /// <summary>
    /// Fly state: _teleportTime runs from 0 at the sky point to 1 on the ground, and
    /// _teleportDirection is +1 for descent and -1 for ascent.
    /// </summary>
    private bool _isTeleporing;
    private float _teleportDirection;
    private float _teleportTime;

    void Start()
    {
        collider.isTrigger = true;
    }

    void Update()
    {
        if (_isTeleporing && _wizard != null)
        {
            // Each frame advances by deltaTime/flyTime; e.g. flyTime 2 with 0.02 s frames moves
            // 0.01 per frame, so a trip takes 100 frames.
            _teleportTime += _teleportDirection * Time.deltaTime / flyTime;
            // Clamping makes the exact 0 and 1 checks below reachable.
            _teleportTime = Mathf.Clamp01(_teleportTime);
            Vector3 pos = Vector3.Lerp(wizardSkyPoint.position, wizardGroundLocation.position, _teleportTime);
            _wizard.transform.position = pos;

            if (_teleportTime == 0f)
            {
                _isTeleporing = false;
                _observer.OnMessage(OnWizardDisappear, null);
                CleanUp();
            }
            else if (_teleportTime == 1f)
            {
                _isTeleporing = false;
                _observer.OnMessage(OnWizardLanded, null);
            }
        }
    }

    void OnTriggerEnter(Collider collider)
    {
        Player player = Singleton<Rennomex>.GetInstance().GetPlayer();
        // The _wizard check allows one visit at a time; CleanUp must clear the field before
        // another can start.
        if (collider == player.collider && _wizard == null)
        {
            _player = player;

            _wizard = Instantiate(wizardPrefab) as GameObject;
            _wizard.name = "Wizard";
            _wizard.transform.parent = transform;

            _wizard.SetActive(false);

            if (_wizard != null)
            {
                Singleton<MessageSubscription>.GetInstance().Dispatch(OnWizardTriggered, this);
            }
        }

    }

    public void SpawnWizard(IMessageReceiver observer)
    {
        _observer = observer;
        _wizard.SetActive(true);
        _wizard.transform.position = wizardSkyPoint.transform.position;

        _isTeleporing = true;
        _teleportDirection = 1f;
        _teleportTime = 0f;
    }

    public void GivePlayerAHeart()
    {
        if (itemPosition == null)
        {
            _itemDestination = new GameObject("item destination").transform;
            // A fallback spot five units to the player's right, stored in itemPosition so later
            // calls reuse it; needs _player, which only a trigger entry sets.
            _itemDestination.position = _player.transform.position + Vector3.right * 5f;
            itemPosition = _itemDestination;
            _createdItemDestination = true;
        }

        _item = (Instantiate(Resources.Load("Prefabs/Items/Heart")) as GameObject).GetComponent<Consumable>();
        // The Consumable sits on a child of the prefab root: the root moves under the scene's
        // Items object to the wizard's position, and the child is zeroed onto it.
        _item.transform.parent.parent = GameObject.Find("Items").transform;
        _item.transform.parent.position = Wizard.transform.position;
        _item.transform.localPosition = Vector3.zero;
        _item.DeleteOnConsume = true;
        _item.gameObject.AddComponent<LoadByProximityIgnore>();

        JumpPath jumpPath = _item.transform.parent.gameObject.AddComponent<JumpPath>();
        jumpPath.actor = _item;
        jumpPath.maxHeight = 2f;
        jumpPath.path = new Transform[] { _item.transform, itemPosition };
        jumpPath.gravity = 20f;
        jumpPath.currentNode = 1;
        jumpPath.visitTime = -1;
        jumpPath.landOnStart = false;
        jumpPath.recalculatePath = true;

        jumpPath.Jump();
    }

    public void GivePlayerAHeartSnap()
    {
        _item = (Instantiate(Resources.Load("Prefabs/Items/Heart")) as GameObject).GetComponent<Consumable>();
        _item.transform.parent.parent = GameObject.Find("Items").transform;
        if (itemPosition == null)
        {
            _item.transform.parent.position = _player.transform.position + Vector3.right * 5f;
        }
        else
        {
            _item.transform.parent.position = itemPosition.position;
        }
        _item.transform.localPosition = Vector3.zero;
        _item.DeleteOnConsume = true;
        _item.gameObject.AddComponent<LoadByProximityIgnore>();
    }

    public void WizardFlyAway()
    {
        _isTeleporing = true;
        _teleportDirection = -1f;
        _teleportTime = 1f;
    }

    public void CleanUp()
    {
        if (_wizard != null)
        {
            if (_item != null)
            {
                // Removes the JumpPath added by GivePlayerAHeart from the item's parent; the heart
                // itself stays in the scene.
                Destroy(_item.transform.parent.GetComponent<JumpPath>());
            }
            Destroy(_wizard);
            if (_createdItemDestination)
            {
                Destroy(_itemDestination.gameObject);
                _createdItemDestination = false;
            }
            // Clearing _wizard lets the next player entry start a new visit.
            _wizard = null;
        }
    }
}
