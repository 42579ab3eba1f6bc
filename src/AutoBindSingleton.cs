/*
 * Gives T one lazily created instance, added to the main camera's GameObject. A camera tagged
 * MainCamera must exist at first access.
 */
using UnityEngine;

public abstract class AutoBindSingleton<T> : MonoBehaviour where T : MonoBehaviour {
    private static T instance = null;
    public static T Instance {
        get {
            if (instance == null) {
                instance = Camera.main.gameObject.AddComponent<T>();
            }
            return instance;
        }
    }
}
