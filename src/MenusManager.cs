/*
 * Keeps one persistent MenusManager that opens one menu type at a time. OpenMenu opens each Menu
 * whose type matches, closes every other one, and records the menu left in the static lastMenu
 * that MenuStart reads. The start menu opens in Start, and the Prepare methods store a target that
 * TransitionFromStartMenu later opens.
 */
using UnityEngine;
using AppAdvisory.social;

public class MenusManager : MonoBehaviour {
    private static MenusManager instance;

    /// <summary>
    /// COUNT stands for no menu open; CloseAllMenus resets to it, so the next OpenMenu of any type
    /// is not skipped.
    /// </summary>
    private MenuType curMenu = MenuType.COUNT;
    public static MenuType lastMenu = MenuType.COUNT;
    /// <summary>
    /// Each entry must be set, since OpenMenu and CloseAllMenus call into every element.
    /// </summary>
    public Menu[] menus = new Menu[7];

    private MenuType transitionMenuType = MenuType.CHARACTER;

    public GameObject menuLight;

    [SerializeField]
    private GameObject matchmakingPanelObj;

    private void Awake() {
        DontDestroyOnLoad(gameObject);
        instance = this;
    }

    private void Start() {
        OpenMenu(MenuType.START);
    }


    public static MenusManager Instance() {
        return instance;
    }

    public void OpenMenu(MenuType menuType) {
        if (menuType == curMenu) return;

        lastMenu = curMenu;
        curMenu = menuType;

        foreach (Menu menu in menus) {
            if (menu.menuType == menuType) {
                menu.OpenMenu();
            }
            else {
                menu.CloseMenu();
            }
        }

        menuLight.SetActive(true);
    }

    public void CloseAllMenus() {
        foreach (Menu menu in menus) {
            menu.CloseMenu();
        }
        SoundManager.StopMenuMusic();
        curMenu = MenuType.COUNT;

        menuLight.SetActive(false);

        MenuArena.Instance().Hide();
    }

    public MenuType GetCurMenuType() {
        return curMenu;
    }

    public void PrepareCharacterMenuTransition() {
        transitionMenuType = MenuType.CHARACTER;
    }

    public void PrepareFriendsMenuTransition() {
        transitionMenuType = MenuType.FRIENDS;
    }

    public void TransitionFromStartMenu() {
        OpenMenu(transitionMenuType);
    }

    public void OpenMatchmakingMenu() {
        matchmakingPanelObj.SetActive(true);
    }
}
