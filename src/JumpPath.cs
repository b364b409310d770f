/*
 * Moves the object between path nodes in projectile arcs and pauses at each node before the next
 * jump. A TimerManager timer sends OnJump after visitTime; Jump pushes a JumpState onto the state
 * machine, and Update processes it every frame. The state sends OnMaxHeight as it passes the apex
 * and OnLanded at the end; _OnLanded pops the state, snaps to the node, advances currentNode and
 * starts the next timer. Each of these events is also forwarded to the actor. The arc comes from
 * either the jump time or the maximum height, chosen by the signs of time and maxHeight, and it
 * can be cached once and reused when recalculatePath is off.
 */
using UnityEngine;

using Engine.Messaging;
using Engine.StateMachine;
using Engine.Utility;

using System.Collections.Generic;

public class JumpPath : BaseAI, IMessageReceiver {
	public static string OnJump = "OnJump";
	public static string OnMaxHeight = "OnMaxHeight";
	public static string OnLanded = "OnLanded";

	public Transform[] path;
	public bool landOnStart = true;
	public float gravity = 20.0f;
	/// <summary>
	/// A negative value makes the arcs use time instead of a height.
	/// </summary>
	public float maxHeight = -1;
	public float time = 2;
	/// <summary>
	/// A negative value stops the automatic chain of jumps after landing.
	/// </summary>
	public float visitTime = 5.0f;
	/// <summary>
	/// When false, one arc between path[0] and path[1] is cached and reused for jumps in both
	/// directions.
	/// </summary>
	public bool recalculatePath = true;
	public int currentNode = 0;
	private StateMachine _stateMachine;
	private TimerManager.Timer _timer;

	private ProjectilePath _cachedPath = null;
	private Vector3 _cachedGroundDirection;
	private Vector3 _originOnAwake;
	/// <summary>
	/// The node set in the inspector; Start and Reset return to it.
	/// </summary>
	private int _editorSetNode;

	void Awake() {
		_originOnAwake = transform.position;
		_editorSetNode = currentNode;
		_stateMachine = new StateMachine();
	}

	protected override void Start() {
		base.Start();

		Singleton<MessageSubscription>.GetInstance().Subscribe(GameState.OnGameExit, this);

		if(path != null && path.Length > 0) {
			currentNode = _editorSetNode;
			transform.position = path[currentNode].position;
			if(path.Length > 1 && ! recalculatePath) {
				// Cache it if we can, this is an optimization
				if(maxHeight < 0) {
					_cachedPath = new ProjectilePath(time, path[0].position, path[1].position, gravity);
				}
				else if(time < 0) {
					_cachedPath = new ProjectilePath(path[0].position, path[1].position, maxHeight, gravity);
				}
				else if(maxHeight > 0) {
					_cachedPath = new ProjectilePath(path[0].position, path[1].position, maxHeight, gravity);
				}
				else if(time > 0) {
					_cachedPath = new ProjectilePath(time, path[0].position, path[1].position, gravity);
				}

				// Horizontal unit vector from node 0 to node 1, the direction that positions along
				// the cached arc are measured in.
				_cachedGroundDirection = path[1].position - path[0].position;
				_cachedGroundDirection.y = 0;
				_cachedGroundDirection.Normalize();
			}
		}

		if(landOnStart) {
			_OnLanded();
		}
	}

	void Update() {
		_stateMachine.Process();
	}

	void OnEnable() {
		if(_timer != null) {
			_timer.Resume();
		}
	}

	void OnDisable() {
		if(_timer != null) {
			_timer.Pause();
		}
	}

	void OnDestroy() {
		if(_timer != null) {
			_timer.Cancel();
		}
	}

	public void OnMessage(string key, object data = null) {
		if(key == OnJump) {
			// OnJump and OnLanded come from this component's timer and from JumpState.
			Jump();
		}
		else if(key == OnLanded) {
			_OnLanded();
		}
		else if(key == OnMaxHeight) {
			_SendMessageToActor(OnMaxHeight);
		}
		else if(key == GameState.OnGameExit) {
			if(_timer != null) {
				_timer.Cancel();
			}
		}
		else if(key == LoadByProximity.OnLoad) {
			Reset();
		}
	}

	/// <summary>
	/// Draws each leg as spheres, including the leg from the last node back to the first. Null
	/// nodes are skipped, and an empty path draws a zero-length arc at the object.
	/// </summary>
	void OnDrawGizmos() {
		if(path != null) {
			List<ProjectilePath> pathsToDraw = new List<ProjectilePath>();
			List<Vector3> starts = new List<Vector3>();
			List<Vector3> ends = new List<Vector3>();

			List<Transform> cleanedPath = new List<Transform>(path);
			if(cleanedPath.Count == 0) {
				cleanedPath.Add(transform);
				cleanedPath.Add(transform);
			}

			for(int i = 0; i < cleanedPath.Count; i++) {
				while(i < cleanedPath.Count && cleanedPath[i] == null) {
					i++;
				}
				if(i == cleanedPath.Count) {
					break;
				}

				Vector3 start = cleanedPath[i].position;

				// Skips null nodes ahead, wrapping with the modulo, to find the leg's end.
				while(i <= cleanedPath.Count && cleanedPath[(i+1) % cleanedPath.Count] == null) {
					i++;
				}

				Vector3 end = cleanedPath[(i+1) % cleanedPath.Count].position;

				ProjectilePath projectilePath = null;
				// Here a negative time is checked before a negative maxHeight.
				if(time < 0) {
					projectilePath = new ProjectilePath(start, end, maxHeight, gravity);
				}
				else if(maxHeight < 0) {
					projectilePath = new ProjectilePath(time, start, end, gravity);
				}
				else if(maxHeight > 0) {
					projectilePath = new ProjectilePath(start, end, maxHeight, gravity);
				}
				else if(time > 0) {
					projectilePath = new ProjectilePath(time, start, end, gravity);
				}

				pathsToDraw.Add(projectilePath);
				starts.Add(start);
				ends.Add(end);
			}

			for(int i = 0; i < pathsToDraw.Count; i++) {
				ProjectilePath projectilePath = pathsToDraw[i];
				Vector3 start = starts[i];
				Vector3 end = ends[i];

				// Twenty steps of a twentieth of the arc time, so about 21 spheres per leg.
				float timeStep = projectilePath.Time / 20.0f;
				float currentTime = 0;
				while(currentTime <= projectilePath.Time) {
					Vector2 position = projectilePath.ProjectilePosition(currentTime);

					Vector3 groundDirection = end - start;
					groundDirection.y = 0;
					groundDirection.Normalize();

					// Points are built as in JumpState._Projectile: the start's horizontal
					// position at the destination's height, moved by the arc's x along the ground
					// and raised by its y.
					Vector3 point = new Vector3(start.x, end.y, start.z);
					point += groundDirection * position.x;
					point.y += position.y;

					Gizmos.DrawSphere(point, 0.1f);

					currentTime += timeStep;
				}
			}
		}
	}

	private void _OnLanded() {
		// Removes the finished jump state, so Jump() can start another.
		_stateMachine.Pop();

		if(path != null && currentNode < path.Length) {
			transform.position = path[currentNode].position;
		}

		if(visitTime >= 0) {
			if(path != null && path.Length > 0) {
				// After landing, currentNode names the next target; landing on node 2 of 3 sets it
				// to 0.
				currentNode = (currentNode + 1) % path.Length;
			}

			// The old timer is cancelled so that only one pending OnJump exists.
			if(_timer != null) {
				_timer.Cancel();
			}

			_timer = Singleton<TimerManager>.GetInstance().StartTimer(visitTime, this, OnJump);
		}

		_SendMessageToActor(OnLanded);
	}

	/// <summary>
	/// Clears every state and timer and goes back to the inspector node, aimed at the node after
	/// it. It reads path.Length, so path must be assigned.
	/// </summary>
	public void Reset() {
		_stateMachine.PopAll();

		if(_timer != null) {
			_timer.Cancel();
		}
		_timer = null;

		if(path.Length > 0) {
			currentNode = _editorSetNode;
			transform.position = path[currentNode].position;
			currentNode = (currentNode + 1) % path.Length;
			if(visitTime >= 0) {
				_timer = Singleton<TimerManager>.GetInstance().StartTimer(visitTime, this, OnJump);
			}
		}
		else {
			transform.position = _originOnAwake;
			if(landOnStart) {
				_OnLanded();
			}
		}
	}

	public void Jump() {
		// Ignored while a jump is running; the target is the current node, or the object's own
		// position if there is no node.
		if(_stateMachine.Peek() == null) {
			Vector3 start = transform.position;
			if(path != null && path.Length > 0 && path[currentNode] != null) {
				start = path[currentNode].position;

			}
			Jump(start);
		}
	}

	/// <summary>
	/// Pushes a jump whether or not one is already running.
	/// </summary>
	public void Jump(Vector3 target) {
		_stateMachine.Push(new JumpState(this, target));
		_SendMessageToActor(OnJump);
	}

	private class JumpState : State {
		private JumpPath _ai;
		private ProjectilePath _path;
		private float _currentTime;
		private Vector3 _start;
		private Vector3 _destination;
		private Vector3 _groundDirection;
		/// <summary>
		/// -1 runs the cached arc backwards, from its end time down to 0.
		/// </summary>
		private float _timeDirection = 1.0f;

		public JumpState(JumpPath ai, Vector3 destination)
			: base(ai) {
			_ai = ai;
			_start = _ai.transform.position;
			_destination = destination;

			_groundDirection = _destination - _start;
			_groundDirection.y = 0;
			_groundDirection.Normalize();

			_currentTime = 0;

			// A newly built arc also replaces the cache.
			if(ai.recalculatePath || ai._cachedPath == null) {
				if(ai.maxHeight < 0) {
					_path = new ProjectilePath(ai.time, _start, _destination, ai.gravity);
				}
				else if(ai.time < 0) {
					_path = new ProjectilePath(_start, _destination, ai.maxHeight, ai.gravity);
				}
				else if(ai.maxHeight > 0) {
					_path = new ProjectilePath(_start, _destination, ai.maxHeight, ai.gravity);
				}
				else if(ai.time > 0) {
					_path = new ProjectilePath(ai.time, _start, _destination, ai.gravity);
				}
				ai._cachedPath = _path;
				ai._cachedGroundDirection = _groundDirection;
			}
			else {
				_path = ai._cachedPath;
				_groundDirection = ai._cachedGroundDirection;

				if(ai.path.Length > 1) {
					// A jump back to node 0 plays the cached node 0 to node 1 arc in reverse: at
					// node 1, the time starts at the arc's full time and falls.
					if(_destination == ai.path[0].position) {
						_timeDirection = -1.0f;
						_currentTime = _path.Time;
					}

					// The endpoints become the cached nodes so that arc positions line up with
					// them in either direction.
					_start = ai.path[0].position;
					_destination = ai.path[1].position;
				}
				else {
					// With one node, start and destination are both the current position.
					_start = ai.transform.position;
					_destination = ai.transform.position;
				}
			}
		}

		public override void Enter() {
			base.Enter();

			// The object is placed at the arc's start before the first Process.
			_ai.transform.position = _start;
		}

		public override void Process() {
			base.Process();

			// Multiplying by the direction makes the apex test work both ways; with the apex at
			// 0.6 s, going forward from 0.55 s to 0.62 s is before the apex and then after it, so
			// OnMaxHeight fires once.
			bool beforeMaxHeight = (_currentTime - _path.TimeAtMaxHeight) * _timeDirection < 0;
			_currentTime += Time.deltaTime * _timeDirection;
			bool afterMaxHeight = (_currentTime - _path.TimeAtMaxHeight) * _timeDirection >= 0;
			if(beforeMaxHeight && afterMaxHeight) {
				_ai.OnMessage(OnMaxHeight, null);
			}

			// The jump ends when the time passes either end of the arc.
			if(_currentTime >= _path.Time || _currentTime <= 0.0f) {
				_Landed();
			}
			else {
				_Projectile();
			}
		}

		private void _Projectile() {
			Vector2 position = _path.ProjectilePosition(_currentTime);

			Vector3 point = new Vector3(_start.x, _destination.y, _start.z);
			point += _groundDirection * position.x;
			point.y += position.y;

			_ai.transform.position = point;
		}

		private void _Landed() {
			// Lands at the endpoint that matches the direction of travel; OnLanded then pops this
			// state.
			if(_timeDirection > 0.0f) {
				_ai.transform.position = _destination;
			}
			else {
				_ai.transform.position = _start;
			}

			_ai.OnMessage(OnLanded, null);
		}
	}
}
