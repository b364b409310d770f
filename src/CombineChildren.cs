/*
 * On Start, merges the meshes of every enabled child renderer into combined meshes grouped by
 * shared material, then hides the source renderers. With exactly one material the result goes on
 * this object's own MeshFilter and MeshRenderer. Otherwise a child "Combined mesh" object is
 * created for each material. Vertices are placed in this object's local space, so the combined
 * meshes line up under it.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{
	public bool generateTriangleStrips = true;
	
	void Start ()
	{
    	Component[] filters;
		filters = GetComponentsInChildren(typeof(MeshFilter));
		
		// Multiplying each child's world matrix by this inverse gives child-to-local transforms:
		// an unrotated, unscaled child 2 units to the right becomes a local x translation of 2.
		Matrix4x4 myTransform = transform.worldToLocalMatrix;
		Hashtable materialToMesh = new Hashtable();
		
		for (int i = 0;i < filters.Length;i++)
		{
			MeshFilter filter = (MeshFilter)filters[i];
			Renderer curRenderer = filters[i].renderer;
			MeshCombineUtility.MeshInstance instance;
			instance = new MeshCombineUtility.MeshInstance();
			instance.mesh = filter.sharedMesh;
			
			// Children with no renderer, a disabled renderer or no mesh are skipped and left as
			// they are.
			if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
			{
				instance.transform = myTransform * filter.transform.localToWorldMatrix;
				
				Material[] materials = curRenderer.sharedMaterials;
				// Material slot m pairs with submesh m; a mesh with 2 submeshes and 3 materials
				// maps slot 2 to submesh 1.
				for (int m=0; m<materials.Length; m++) 
				{
					// Fix for mesh combine index out of range exception
					instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);
					
					ArrayList combines = null;
					
					// A null material slot is skipped, so that submesh is left out of every
					// combined mesh.
					if (materials[m] == null) 
					{
						continue;
					}
					
					if (materialToMesh.Contains(materials[m])) 
					{
						combines = (ArrayList)materialToMesh[materials[m]];
					}
					
					if (combines != null)
					{
						combines.Add( instance );
					}
					else
					{
						combines = new ArrayList();
						combines.Add( instance );
						
						materialToMesh.Add( materials[m], combines );
					}
				}
				// The original is hidden so it does not draw alongside the combined copy.
				curRenderer.enabled = false;
			}
		}
		
		foreach( DictionaryEntry de in materialToMesh )
		{
			ArrayList elements = (ArrayList)de.Value;
			MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));
			
			// Count here is the number of distinct materials, not the number of instances.
			if( materialToMesh.Count == 1 )
			{
				if( GetComponent( typeof( MeshFilter ) ) == null )
				{
					gameObject.AddComponent( typeof( MeshFilter ) );
				}
				
				if( !GetComponent( "MeshRenderer" ) )
				{
					gameObject.AddComponent( "MeshRenderer" );
				}
				
				MeshFilter filter = (MeshFilter)GetComponent( typeof( MeshFilter ) );
				
				filter.mesh = MeshCombineUtility.Combine( instances, generateTriangleStrips );
				renderer.material = (Material)de.Key;
				renderer.enabled = true;
			}
			else
			{
				GameObject go = new GameObject( "Combined mesh" );
				// The child gets an identity local transform because the combined vertices are
				// already in this object's local space.
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one;
				go.transform.localRotation = Quaternion.identity;
				go.transform.localPosition = Vector3.zero;
				
				go.AddComponent( typeof( MeshFilter ) );
				go.AddComponent( "MeshRenderer" );
				
				go.renderer.material = (Material)de.Key;
				
				MeshFilter filter = (MeshFilter)go.GetComponent( typeof( MeshFilter ) );
				
				filter.mesh = MeshCombineUtility.Combine( instances, generateTriangleStrips );	
			}
		}
	}
}
