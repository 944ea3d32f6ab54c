using UnityEngine;

public static class GameObjectExtend
{
    /// <summary>
    /// Destroys every child of the object: a list's old rows.
    /// </summary>
    public static void Clear(this GameObject gameObject)
    {
        foreach (Transform child in gameObject.transform)
        {
            Object.Destroy(child.gameObject);
        }
    }
}
