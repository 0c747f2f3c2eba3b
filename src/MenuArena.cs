using UnityEngine;

/// <summary>
/// 3D backdrop shown behind the menus and hidden during a match. It survives scene loads.
/// </summary>
public class MenuArena : MonoBehaviour
{
    private static MenuArena instance;

    [SerializeField]
    private GameObject arenaObj;

    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static MenuArena Instance()
    {
        return instance;
    }

    public void Show()
    {
        arenaObj.SetActive(true);
    }

    public void Hide()
    {
        arenaObj.SetActive(false);
    }
}
