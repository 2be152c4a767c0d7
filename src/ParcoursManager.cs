/*
 * The self-guided tours. One persistent instance survives scene loads and starts disabled.
 */
using UnityEngine;

public class ParcoursManager : MonoBehaviour
{
    private static ParcoursManager myInstance;

    public void Awake()
    {
        if (myInstance == null)
            myInstance = this;
        else {
            Destroy(gameObject);
            return;
        }
    }

    public void Start()
    {
        DontDestroyOnLoad(this);
        enabled = false;
    }

    public static ParcoursManager Instance
    {
        get {
            return myInstance;
    }   }

    public void Init()
    {
    }

    public void Enable()
    {
    }

    public void Reset()
    {
        enabled = false;
    }

    public bool IsPositionInsideTheWindow(Vector2 pos)
    {
        return false;
    }
}
