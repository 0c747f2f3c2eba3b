/*
 * Handles a menu button click in one of three ways, chosen by the serialized fields: join a random
 * online game, switch menus through MenusManager, or leave the current match first. Leaving hides
 * the game UI, clears players and the camera, and loads the "Empty" scene. It then opens the
 * target menu from a coroutine after the frame ends.
 */
using UnityEngine;
using System.Collections;

public class MenuSwitchButton : MonoBehaviour {
    [SerializeField]
    private MenuType menuType;
    [SerializeField]
    private bool leaveMatch = false;

    public void OnClick() {
        if (menuType == MenuType.MP_JOIN)
        {
            SoundManager.PlaySound2D(GameSound.Menu_TitleSound);
            NetworkManagerWiz.Instance().JoinRandomGame(false, MatchmakingMode.FillRoom);
        }
        else
        {
            // MatchManager.CleanUp is used when a match manager exists; otherwise each
            // NetworkedPlayer object found is destroyed directly.
            if (this.leaveMatch)
            {
                UIManager.Instance().gameObject.SetActive(false);

                MatchManager matchManager = MatchManager.Instance();
                if (matchManager != null)
                {
                    matchManager.CleanUp();
                }
                else
                {
                    NetworkedPlayer[] players = GameObject.FindObjectsOfType<NetworkedPlayer>();
                    foreach (NetworkedPlayer player in players)
                        GameObject.Destroy(player.gameObject);
                }

                Camera cam = GameCamera.Instance();
                if (cam != null)
                    cam.GetComponent<GameCamera>().TearDown();
                Application.LoadLevel("Empty");

                if (this.menuType == MenuType.START)
                {
                    HighScoreSnapshot.Instance().MakeHighestSnapshot();
                }

                // Opening waits for the end of the frame; MenusManager survives the scene load
                // because it calls DontDestroyOnLoad.
                StartCoroutine(this.WaitThenOpenMenu(this.menuType));
            }
            else
            {
                MenusManager.Instance().OpenMenu(this.menuType);
            }
        }
    }

    public void SwitchSound ()
    {
        SoundManager.PlaySound2D(GameSound.Menu_Switch);
    }

    private IEnumerator WaitThenOpenMenu(MenuType menuType)
    {
        yield return new WaitForEndOfFrame();
        MenusManager.Instance().OpenMenu(menuType);
    }
}
