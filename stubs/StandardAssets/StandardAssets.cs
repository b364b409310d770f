// Stand-in for Unity's Standard Assets scripts the game uses (written from what src/ calls, no
// Unity code): CharacterMotorCS holds its input and moves nothing; BlurEffect is an image effect that
// blurs nothing; MeshCombineUtility.Combine returns a new empty mesh and merges no geometry.
using UnityEngine;

public class CharacterMotorCS : MonoBehaviour {
	public Vector3 inputMoveDirection = Vector3.zero;
	public bool inputJump;
}

public class BlurEffect : MonoBehaviour {}

public class MeshCombineUtility {
	public struct MeshInstance {
		public Mesh mesh;
		public int subMeshIndex;
		public Matrix4x4 transform;
	}

	public static Mesh Combine(MeshInstance[] combines, bool generateStrips) {
		Mesh mesh = new Mesh();
		mesh.name = "Combined Mesh";
		return mesh;
	}
}
