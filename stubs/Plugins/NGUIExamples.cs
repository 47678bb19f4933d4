// Stand-in for NGUI's example scripts the game uses: DragDropRoot (where dragged items are parented) and LookAtTarget.
using UnityEngine;

public class DragDropRoot : MonoBehaviour
{
    public static Transform root;

    void Awake() { root = transform; }

    void OnDestroy()
    {
        if (root == transform)
            root = null;
    }
}

public class LookAtTarget : MonoBehaviour
{
}
