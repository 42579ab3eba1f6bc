/*
 * Gives each MonoBehaviour subclass a static Instance that is found in the scene on first use and
 * then cached.
 */
using UnityEngine;

public class UnitySingleton<T>: MonoBehaviour where T : MonoBehaviour
{
    private static T instance;
    
    /// <summary>  
    /// 获取实例。派生自UnitySingleton的类可以直接调用该属性。  
    /// </summary>  
    public static T Instance
    {
        get 
		{
			if (instance == null) 
			{
				instance = FindObjectOfType<T> ();
			}

			return instance;	
		}  
    }
	    
}
