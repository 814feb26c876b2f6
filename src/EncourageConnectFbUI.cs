/*
 * Shows the coin reward for linking a social account, and only while the config says the prompt
 * should appear. A successful login hides the prompt. The handler is removed on disable so that a
 * hidden prompt does not keep listening.
 */
using UnityEngine;

public class EncourageConnectFbUI : MonoBehaviour {
    public UnityEngine.UI.Text number;

    void OnEnable() {
        // When the prompt should not be shown, deactivating here triggers OnDisable right away,
        // which removes a handler that was never added; that is a harmless no-op in C#.
        if (!AppConfig.Instance.encourageConnectToFb.Show()) gameObject.SetActive(false);
        else {
            number.text = AppConfig.Instance.encourageConnectToFb.GetGoldCoinsReward().ToString();
            FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
        }
    }

    void OnDisable() {
        FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;
    }

    void OnUserLoggedIn(bool loggedIn) {
        if (loggedIn) {
            // Unsubscribes before hiding, because a failed login leaves the prompt visible and
            // still listening.
            FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;
            gameObject.SetActive(false);
        }
    }
}
