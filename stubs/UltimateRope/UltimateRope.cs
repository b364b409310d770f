// Stand-in for the bought UltimateRope rope asset (written from what src/ calls, no vendor code):
// components that hold their values only. No rope is built, simulated or drawn; Regenerate and
// DeleteRope change nothing, and no segment is dynamic.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UltimateRope : MonoBehaviour {
	[Serializable]
	public class RopeNode {
		public GameObject goNode;
		public float fLength;
	}

	public GameObject RopeStart;
	public List<RopeNode> RopeNodes = new List<RopeNode>();

	public bool HasDynamicSegmentNodes() { return false; }
	public void Regenerate(bool resetSegments) {}
	public void DeleteRope(bool resetNodePositions = false) {}
}

public class UltimateRopeLink : MonoBehaviour {}
