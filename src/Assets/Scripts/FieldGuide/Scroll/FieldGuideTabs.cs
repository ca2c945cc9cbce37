/*
 * Routes tab buttons to the manager, which switches from the current field guide page to the
 * target page's PageData. The discovery tab is shown only when the creature creator is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Evo.FieldGuide {
public class FieldGuideTabs : MonoBehaviour {
    public FieldGuideManager Manager;

    public Image DiscoveryTabButton;

    private void Awake() {
        DiscoveryTabButton.gameObject.SetActive(PlatformManager.Instance.CreatureCreatorEnabled);
    }

    public void MainMenuTab() {
        // Each tab passes the current page as the source page, the target page's PageData and
        // true.
        Manager.ChangeMenu(Manager.CurrentFieldGuidePage, Manager.MainMenu.PageData, true);
    }
    public void AccountTab() {
        Manager.ChangeMenu(Manager.CurrentFieldGuidePage, Manager.AccountManagement.PageData, true);
    }
    public void DiscoveryTab() {
        Manager.ChangeMenu(Manager.CurrentFieldGuidePage, Manager.DiscoveryManagerment.PageData, true);
    }
    public void FriendsTab() {
        Manager.ChangeMenu(Manager.CurrentFieldGuidePage, Manager.FriendsManagement.PageData, true);
    }
    public void AwardsTab() {
    }
    public void StoreTab() {
    }
    public void HelpTab() {
        Manager.ChangeMenu(Manager.CurrentFieldGuidePage, Manager.HelpPage.PageData, true);
    }
    public void ChatTab() {
        Manager.ChangeMenu(Manager.CurrentFieldGuidePage, Manager.ChatPage.PageData, true);
    }
}
}
