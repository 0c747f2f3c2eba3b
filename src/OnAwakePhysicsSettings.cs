/*
 * On objects owned by another client, makes the body kinematic in Awake so local physics does not
 * move it. A 3D Rigidbody takes precedence; Rigidbody2D is checked only when no Rigidbody exists.
 */
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class OnAwakePhysicsSettings : Photon.MonoBehaviour
{
    public void Awake()
    {
        if (!photonView.isMine)
        {
            Rigidbody rb = GetComponent<Rigidbody>();

            if (rb != null)
            {
                rb.isKinematic = true;
            }
            else
            {
                Rigidbody2D rb2d = GetComponent<Rigidbody2D>();
                if (rb2d != null)
                {
                    rb2d.isKinematic = true;
                }
            }
        }

    }

}
