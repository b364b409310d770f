/*
 * Launches the player from an animated pad toward one of two end nodes. Launch records the
 * receiver, the object and the object's offset from the Platform child, then plays the animation.
 * While the animation plays, Update keeps the object pinned to the moving platform. When _OnLaunch
 * runs, it stops the pinning and sends the receiver OnJumpPadLaunch with jumpMaxHeight and the
 * chosen end node's position. Trigger enter and exit tell the player it stands on or has left the
 * pad.
 */
using UnityEngine;
using Engine.Messaging;
using Engine.Utility;
using Engine.Audio;

[RequireComponent( typeof(BoxCollider) )]
public class JumpPad : MonoBehaviour
{
    public static string OnEnterJumpPad = "OnEnterJumpPad";
    public static string OnExitJumpPad = "OnExitJumpPad";
    public static string OnJumpPadLaunch = "OnJumpPadLaunch";

	/// <summary>
	/// Payload of OnJumpPadLaunch: the apex height of the jump and the world position to land at.
	/// </summary>
	[System.Serializable]
	public class JumpPadData
	{
		public float maxHeight;
		public Vector3 destination;
		
		public JumpPadData(float maxH, Vector3 dest)
		{
			maxHeight = maxH;
			destination = dest;
		}
	}
	
	public enum JumpDirection
	{
		Up = 1,
		Down = 2
	}
	
	public Transform endNodeUp;
	public Transform endNodeDown;
	public float jumpMaxHeight = 5f;
	
	private IMessageReceiver _receiver;
	private Transform _object;
	private JumpDirection _jumpDirection;
	private Transform _platform;
	private UISprite _platformSprite;
	private UISprite _platformOverlay;
	private Vector3 _attachOffset;
	private bool _launched;
	
	void Start()
	{
        _platform = transform.FindChild("Platform").GetComponent<Transform>();
	    if (_platform != null)
	    {
	        _platformSprite = _platform.GetChild(0).FindChild("Sprite").GetComponent<UISprite>();
	        _platformOverlay = _platform.GetChild(0).FindChild("Overlay").GetComponentInChildren<UISprite>();
	    }

        _launched = false;
		
		// Without an assigned node, a child with positive local z becomes the up node; if several
		// qualify, the last one iterated wins.
		if (endNodeUp == null)
		{
			foreach (Transform child in transform)
			{
				if (child.localPosition.z > 0)
				{
					endNodeUp = child;
				}
			}
		}
		
		if (endNodeDown == null)
		{
			foreach (Transform child in transform)
			{
				if (child.localPosition.z < 0)
				{
					endNodeDown = child;
				}
			}
		}
	}

    private void Update()
    {
        // Nothing to follow without an Animation component; otherwise the object is moved only
        // while the animation plays and before launch.
        if (animation == null)
        {
            return;
        }

        if (animation.isPlaying && !_launched)
        {
            _object.position = _platform.position + _attachOffset;
        }
    }
	
	public void Launch(JumpDirection jumpDirection, IMessageReceiver receiver, Transform obj)
	{
		_receiver = receiver;
        _object = obj;
        _jumpDirection = jumpDirection;
        // The offset is captured before the animation moves the platform, so the object keeps its
        // place relative to it, e.g. 0.5 above it.
        _attachOffset = obj.position - _platform.position;
        
		animation.Play();
        _launched = false;
		
        Singleton<AudioManager>.GetInstance().PlayClip("jumppad");
	}

	private void _OnLaunch()
	{
        _launched = true;

		Transform target = (_jumpDirection == JumpDirection.Up) ? endNodeUp : endNodeDown;
		
		_receiver.OnMessage(OnJumpPadLaunch, new JumpPadData(jumpMaxHeight, target.position));
	}
	
	private void OnTriggerEnter(Collider otherCollider)
	{
		if (otherCollider.tag == "Player")
		{			
            Player player = Singleton<Rennomex>.GetInstance().GetPlayer();
			
			if (player.collider == otherCollider)
			{
				player.OnMessage(OnEnterJumpPad, this);
			}
		}
	}
	
	private void OnTriggerExit(Collider otherCollider)
	{
		if (otherCollider.tag == "Player")
		{
			Player player = Singleton<Rennomex>.GetInstance().GetPlayer();
			
			if (player.collider == otherCollider)
			{
				player.OnMessage(OnExitJumpPad, this);
			}
		}
	}
}
