/*
 * Extension methods that search a transform's descendants by name and return the first match. The
 * GameObject overload wraps the Transform one and returns null when nothing matches.
 */
using UnityEngine;

public static class GameObjectExtension {
    /// <summary>
    /// The object itself is never compared. Each child's whole subtree is searched before the next
    /// sibling.
    /// </summary>
    public static Transform FindInChildren(this Transform self, string name)
    {
        int max = self.childCount;

        for (int count = 0; count < max; count++)
        {
            Transform tnsChild = self.GetChild(count);

            if (tnsChild.name == name)
                return tnsChild;

            Transform tnsFind = FindInChildren(tnsChild, name);
            if (tnsFind != null)
                return tnsFind;
        }

        return null;
    }

    public static GameObject FindInChildren(this GameObject self, string name)
    {
        Transform tns = self.transform;

        Transform tnsFind = FindInChildren(tns, name);

        return tnsFind != null ? tnsFind.gameObject : null;
    }
}
