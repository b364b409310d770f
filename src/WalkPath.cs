/*
 * Walks the object along the path nodes in a loop at a fixed speed. Distance left over after
 * reaching a node is used toward the next node in the same frame, and each node change sends
 * OnDirectionChanged with the vector to the new target.
 */
using UnityEngine;

public class WalkPath : BaseAI {
    public static string OnDirectionChanged = "OnDirectionChanged";

    public Transform[] path;
    public float speed = 0;

    private int _currentNode = 0;

    protected override void Start() {
        base.Start();

        _WalkToNextNode(0);
    }

    void Update () {
        // Speed 3 and a frame of 0.5 s give 1.5; with the node 1 away, the object moves 1 and the
        // other 0.5 carries on to the next node.
        float distanceToTravel = speed * Time.deltaTime;
        while(distanceToTravel > 0) {
            Transform nextNode = path[_currentNode];
            Vector3 toNextNode = nextNode.position - transform.position;
            float distanceRemaining = toNextNode.magnitude;
            float lost = 0;
            toNextNode.Normalize();

            if(distanceRemaining < distanceToTravel) {
                // Standing on the node already carries nothing over, so a path whose nodes all sit
                // on one spot ends the frame's walk instead of looping forever.
                lost = distanceRemaining > 0 ? distanceToTravel - distanceRemaining : 0;
                distanceToTravel = distanceRemaining;

                _WalkToNextNode(_currentNode + 1);
            }

            transform.Translate(toNextNode * distanceToTravel, Space.World);

            distanceToTravel = lost;
        }
    }

    private void _WalkToNextNode(int nodeIndex) {
        // The index wraps, so with 4 nodes index 4 becomes 0.
        _currentNode = nodeIndex % path.Length;
        Transform node = path[_currentNode];
        Vector3 toNode = node.position - transform.position;

        _SendMessageToActor(OnDirectionChanged, toNode);
    }
}
