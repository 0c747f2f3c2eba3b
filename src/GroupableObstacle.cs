/*
 * Builds the list of colliders that touch an obstacle. Each child collider is measured unrotated,
 * then a slightly enlarged box in its real pose is tested against the Obstacles layer. A match
 * joins when its rotation equals the child's or when either side is a corner piece. The result is
 * stored in groupedColliders and drawn in red when the object is selected in the editor.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroupableObstacle : MonoBehaviour {
	[SerializeField]
	public bool isCornerPiece;
	[SerializeField]
	public Collider[] groupedColliders;

	public void Group () {
		List<Collider> collidersForGroup = new List<Collider> ();
		Collider[] groupingColliders = this.GetComponentsInChildren<Collider> ();

		foreach (Collider groupingCollider in groupingColliders) {
			if (!collidersForGroup.Contains (groupingCollider)) {
				collidersForGroup.Add (groupingCollider);
			}

			Vector3 savedPosition = groupingCollider.transform.position;
			Quaternion savedRotation = groupingCollider.transform.rotation;

			// Bounds are axis-aligned, so the collider is briefly set to identity rotation to read
			// its true size. SyncTransforms pushes each rotation change to the physics engine so
			// the bounds reflect it.
			groupingCollider.transform.rotation = Quaternion.identity;
			Physics.SyncTransforms ();
			
			Bounds groupingBounds = groupingCollider.bounds;
			
			groupingCollider.transform.rotation = savedRotation;
			Physics.SyncTransforms ();
			Bounds overlapBounds = groupingCollider.bounds;

			// Half extents are the unrotated size enlarged by 10%; for example, a 2 x 1 x 4
			// collider gives 1.1 x 0.55 x 2.2, so neighbours that merely touch are caught. Only
			// one level is searched: colliders added here are not probed in turn.
			Collider[] overlappedColliders = Physics.OverlapBox (overlapBounds.center, groupingBounds.size * 0.5f * 1.1f, savedRotation, 1 << LayerMask.NameToLayer ("Obstacles"));

			foreach (Collider overlappedCollider in overlappedColliders) {
				if (!collidersForGroup.Contains (overlappedCollider)) {
					// Rotations are compared with Unity's quaternion equality, so a neighbour
					// turned by a visible angle joins only through the corner-piece rule. The
					// Contains checks keep each collider in the list once.
					if (overlappedCollider.transform.rotation == savedRotation || this.isCornerPiece || 
						(overlappedCollider.GetComponentInParent<GroupableObstacle> () != null && overlappedCollider.GetComponentInParent<GroupableObstacle> ().isCornerPiece)) {
						collidersForGroup.Add (overlappedCollider);
					}
				}
			}
		}

		this.groupedColliders = collidersForGroup.ToArray ();
	}

	public void Clear () {
		this.groupedColliders = new Collider[0];
	}

	private void OnDrawGizmosSelected () {
		Gizmos.color = Color.red;
		foreach (Collider groupedCollider in groupedColliders) {
			MeshFilter[] meshFilters = groupedCollider.GetComponentsInChildren<MeshFilter>();


			foreach (MeshFilter meshFilter in meshFilters) {
				Gizmos.DrawWireMesh (meshFilter.sharedMesh, meshFilter.transform.position, meshFilter.transform.rotation, meshFilter.transform.lossyScale);
			}
		}
	}
}
