/*
 * Drives a looping hop sequence for three child items named Paper, Rock and Scissors, each of
 * which carries a JumpPath. Awake maps every path node transform to the item that owns it and
 * replaces each item's box collider with a sphere. Start puts each item on its last node in
 * jumpOrder and then starts the cycle. In each cycle, _OnLanded plays a landing sound if any item
 * is on camera, advances _currentNode and starts a visitTime timer. The timer's OnNextJump message
 * makes _OnJump send the item that owns the current node to that node, and the item's landed
 * message starts the next cycle.
 */
using System.Collections.Generic;
using Engine.Audio;
using Engine.Messaging;
using Engine.Utility;
using UnityEngine;

public class RockPaperScissors : Enemy
{
    /// <summary>
    /// Every entry must be a node under one of the items' Path objects, because it is looked up in
    /// _nodeToObjectMap with the indexer, which throws on a missing key.
    /// </summary>
    public Transform[] jumpOrder;
    public float visitTime = 2.0f;

    public static string OnNextJump = "OnNextJump";

    /// <summary>
    /// This is -1 until the first landing, so the first _OnLanded plays no sound and advances to
    /// node 0.
    /// </summary>
    private int _currentNode;
    private JumpPath _paper;
    private JumpPath _rock;
    private JumpPath _scissors;
    private Dictionary<Transform, JumpPath> _nodeToObjectMap;

    protected override void Awake()
    {
        base.Awake();

        // Collider is not needed on this
        collider.enabled = false;
        _currentNode = -1;
        _nodeToObjectMap = new Dictionary<Transform, JumpPath>();

        // Get each item and save a reference to the JumpPath
        _paper = _ParseObject("Paper");
        _rock = _ParseObject("Rock");
        _scissors = _ParseObject("Scissors");

        JumpPath[] paths = {_paper, _rock, _scissors};
        foreach (JumpPath path in paths)
        {
            Collider oldColl = path.GetComponent<BoxCollider>();
            // The sphere radius is half the box width, so a box 3 wide gives a radius of 1.5.
            // Items whose parent name contains "aper" get a fixed radius of 0.5 instead.
            float originalSize = (oldColl as BoxCollider).size.x * 0.5f;

            // The box is removed at once rather than at the end of the frame, before the sphere is
            // added.
            DestroyImmediate(oldColl);

            Collider newColl = path.gameObject.AddComponent<SphereCollider>();
            if (path.transform.parent.name.Contains("aper"))
            {
                (newColl as SphereCollider).radius = 0.5f;
            } 
            else
            {
                (newColl as SphereCollider).radius = originalSize;
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        MessageSubscription.GetInstance().Subscribe(GameState.OnGameExit, this);

        // Move all the objects to their starting point
        bool rockSet = false;
        bool paperSet = false;
        bool scissorsSet = false;
        // Walking backwards, the first node met for each item is its last entry in jumpOrder, and
        // the flags stop earlier entries from overwriting it. With the order [rock node A, paper
        // node, rock node B], rock starts at B and paper at its node. An item with no entry stays
        // where it is.
        for (int i = jumpOrder.Length - 1; i >=0 ; i--)
        {
            JumpPath path = _nodeToObjectMap[jumpOrder[i]];
            if (path == _rock && !rockSet)
            {
                _rock.transform.position = jumpOrder[i].transform.position;
                rockSet = true;
            }
            if (path == _paper && !paperSet)
            {
                _paper.transform.position = jumpOrder[i].transform.position;
                paperSet = true;
            }
            if (path == _scissors && !scissorsSet)
            {
                _scissors.transform.position = jumpOrder[i].transform.position;
                scissorsSet = true;
            }
        }

        // This starts the cycle as if a landing had just happened. No sound plays because
        // _currentNode is -1, node 0 becomes current, and the first jump follows after visitTime.
        _OnLanded();
    }

    public override void OnMessage(string message, object data)
    {
        base.OnMessage(message, data);

        if (message == OnNextJump)
        {
            _OnJump();
        }
        else if (message == JumpPath.OnJump)
        {
            // Do nothing
        }
        else if (message == JumpPath.OnLanded)
        {
            _OnLanded();
        }
        else if (message == JumpPath.OnMaxHeight)
        {
            // Do nothing
        }
        else if (message == GameState.OnGameExit)
        {
            // This cancels pending timers that carry OnNextJump, so no further jump is triggered
            // once the game exits.
            TimerManager.GetInstance().CancelTimersWithMessage(OnNextJump);
        }
    }

    /// <summary>
    /// Gets an item by name.
    /// Sets properties on the Jump Path.
    /// Marks the path children.
    /// </summary>
    /// <param name="objName">Name of the object under "Items"</param>
    /// <returns>A reference to the JumpPath</returns>
    private JumpPath _ParseObject(string objName)
    {
        Transform itemRoot = transform.FindChild(objName);
        JumpPath jumpPath = null;
        if (itemRoot != null)
        {
            Transform jumpObject = itemRoot.FindChild("Object");
            if (jumpObject != null)
            {
                jumpPath = jumpObject.gameObject.GetComponent<JumpPath>();

                jumpPath.visitTime = -1.0f;
                jumpPath.actor = this;
                jumpPath.path = null;
                jumpPath.landOnStart = false;
                jumpPath.recalculatePath = true;

                Transform jumpPathTransform = itemRoot.FindChild("Path");
                if (jumpPathTransform != null)
                {
                    // Zero the transform of the path and mark all children
                    jumpPathTransform.localPosition = Vector3.zero;
                    jumpPathTransform.localRotation = Quaternion.identity;
                    jumpPathTransform.localScale = Vector3.one;

                    // GetComponentsInChildren also returns the Path transform itself, which the
                    // name test skips. Dictionary.Add throws if a node is already mapped, so each
                    // node can belong to only one item.
                    Transform[] path = jumpPathTransform.GetComponentsInChildren<Transform>();
                    foreach (Transform node in path)
                    {
                        if (node.name != "Path")
                        {
                            _nodeToObjectMap.Add(node, jumpPath);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("No path found");
                }
            }
            else
            {
                Debug.LogWarning("No object found");
            }
        }
        else
        {
            Debug.LogWarning("No " + objName + " found");
        }
        return jumpPath;
    }

    private void _OnLanded()
    {
        if (_currentNode >= 0)
        {

            Transform node = jumpOrder[_currentNode];
            JumpPath path = _nodeToObjectMap[node];

            // Check if an object is visible by the camera
            bool isVisibleByCamera = false;
            // The sound plays if any item's collider is on camera, not only the collider of the
            // item that landed.
            foreach (KeyValuePair<Transform, JumpPath> pair in _nodeToObjectMap)
            {
                if (Misc.IsObjectVisibleByCamera(Camera.main, pair.Value.collider))
                {
                    isVisibleByCamera = true;
                    break;
                }
            }
            if (isVisibleByCamera)
            {
                // Now play the correct audio
                AudioController audioController = null;
                if (path == _paper)
                {
                    audioController = AudioManager.GetInstance().PlayClip("paper");
                }
                else if (path == _rock)
                {
                    audioController = AudioManager.GetInstance().PlayClip("rock");
                }
                else if (path == _scissors)
                {
                    audioController = AudioManager.GetInstance().PlayClip("rock");
                }
                if (audioController != null)
                {
                    // The clip follows the landed item's root and is centred on it, with linear
                    // falloff between 20 and 40 units.
                    audioController.transform.parent = path.transform.parent;
                    audioController.transform.localPosition = Vector3.zero;
                    audioController.audio.rolloffMode = AudioRolloffMode.Linear;
                    audioController.audio.minDistance = 20.0f;
                    audioController.audio.maxDistance = 40.0f;
                }
            }
        }

        // Go to the next node, wrapping around after the last one
        if (jumpOrder != null && jumpOrder.Length > 0)
        {
            // The index wraps around: with 4 nodes, node 3 is followed by node 0.
            _currentNode = (_currentNode + 1) % jumpOrder.Length;
        }
        // A new timer starts on every landing, so each jump comes visitTime after the previous
        // landing.
        TimerManager.GetInstance().StartTimer(visitTime, this, OnNextJump);
    }

    private void _OnJump()
    {
        // This uses the node chosen by the last _OnLanded, and the item that owns that node jumps
        // to the node's position.
        Transform node = jumpOrder[_currentNode];
        JumpPath path = _nodeToObjectMap[node];
        path.Jump(node.position);
    }
}
