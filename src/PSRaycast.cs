using UnityEngine;

public static class PSRaycast {
	/// <summary>
	/// Finds the submesh holding the hit triangle by matching its three vertex indices, and returns
	/// -1 without a mesh, a hit triangle or a match. triangleIndex is only meaningful for MeshCollider
	/// hits and is -1 for other colliders.
	/// </summary>
	public static int GetMaterialIndexFromHit(RaycastHit hit) {
		Mesh mesh = GetMesh(hit.collider.gameObject);
		if (mesh && hit.triangleIndex >= 0) {
			int[] hitTriangle = new[] {
				mesh.triangles[hit.triangleIndex * 3], mesh.triangles[hit.triangleIndex * 3 + 1],
				mesh.triangles[hit.triangleIndex * 3 + 2]
			};
			for (int m = 0; m < mesh.subMeshCount; m++) {
				int[] subMeshTriangles = mesh.GetTriangles(m);
				for (int r = 0; r < subMeshTriangles.Length; r += 3) {
					if (subMeshTriangles[r] == hitTriangle[0] && subMeshTriangles[r + 1] == hitTriangle[1] && subMeshTriangles[r + 2] == hitTriangle[2]) {
						return m;
					}
				}
			}
		}
		return -1;
	}

	public static Material GetMaterialFromHit(RaycastHit hit) {
		Mesh mesh = GetMesh(hit.collider.gameObject);
		if (mesh && hit.triangleIndex >= 0) {
			int[] hitTriangle = new[] {
				mesh.triangles[hit.triangleIndex * 3], mesh.triangles[hit.triangleIndex * 3 + 1],
				mesh.triangles[hit.triangleIndex * 3 + 2]
			};
			for (int m = 0; m < mesh.subMeshCount; m++) {
				int[] subMeshTriangles = mesh.GetTriangles(m);
				for (int r = 0; r < subMeshTriangles.Length; r += 3) {
					if (subMeshTriangles[r] == hitTriangle[0] && subMeshTriangles[r + 1] == hitTriangle[1] && subMeshTriangles[r + 2] == hitTriangle[2]) {
						// Assumes renderer materials are ordered like submeshes.
						return hit.collider.GetComponent<Renderer>().sharedMaterials[m];
					}
				}
			}
		}
		return null;
	}

	static private Mesh GetMesh(GameObject go) {
		if (go) {
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if (mf) {
				Mesh mesh = mf.sharedMesh;
				if (!mesh) {
					// Falls back to the instance mesh when no shared mesh is assigned.
					mesh = mf.mesh;
				}
				if (mesh) {
					return mesh;
				}
			}
		}
		return null;
	}
}
