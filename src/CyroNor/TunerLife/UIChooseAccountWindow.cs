/*
 * Dialog that shows the current player and a second found account side by side and lets the user
 * pick one. After confirmation in MergeAccountsConfirmWindow, it writes the chosen pair into the
 * MergeAccounts static fields. It then loads the merge scene. A static flag keeps a second copy
 * from opening.
 */
using UnityEngine;
using System.Collections;
using CyroNor;
using CyroNor.Utils;

using CyroNor.Social;

namespace CyroNor.TunerLife
{
    public class UIChooseAccountWindow : UIDialogWindow
    {
        public UIChooseAccountWindowAccount mAccount1;
        public UIChooseAccountWindowAccount mAccount2;

        public GameObject buttonOK;

        private static bool mShown = false;

        private void Start()
        {
            GameEventDispatcher.GameEvent(ClientEvent.WindowNewsHide);

            mAccount1.Selected = false;
            mAccount2.Selected = false;

            buttonOK.SetActive(false);
        }

        /// <summary>
        /// mShown is reset only in WaitAndLoadMergeScene, so once opened, later calls return early
        /// until the merge scene is about to load.
        /// </summary>
        public static void Show(DC_User account1, DC_User account2)
        {
            if(mShown)
            {
                return;
            }

            mShown = true;

            GameObject windowObject = Show("UI/_Panels/ChooseAccount");
            var window = windowObject.GetComponent<UIChooseAccountWindow>();

            TweenAlpha alpha = window.panel.GetComponent<TweenAlpha>();
            if(alpha != null)
            {
                alpha.PlayForward();
            }

            TweenScale scale = window.panel.GetComponent<TweenScale>();
            if(scale != null)
            {
                scale.PlayForward();
            }

            window.mAccount1.SetUser(account1);
            window.mAccount2.SetUser(account2);
        }

        /// <summary>
        /// Turns OK on once either account is selected; nothing here turns it off again.
        /// </summary>
        void OnGUI()
        {
            if(!buttonOK.activeSelf)
            {
                buttonOK.SetActive(mAccount1.Selected || mAccount2.Selected);
            }
        }

        public void OnBtnOK()
        {
            MergeAccountsConfirmWindow.Show(DoMergeAccounts);
        }

        private void DoMergeAccounts()
        {
            Debug.Log("Selected account: " + (mAccount1.Selected ? "1" : "2"));

            // The selected card becomes the primary account and the other the secondary. For
            // example, selecting mAccount2 makes it "from".
            UIChooseAccountWindowAccount from = mAccount1.Selected ? mAccount1 : mAccount2;
            UIChooseAccountWindowAccount to = mAccount1.Selected ? mAccount2 : mAccount1;

            MergeAccounts.primaryNetworkType = from.networkType;
            MergeAccounts.primaryNetworkID = from.networkID;
            MergeAccounts.secondaryNetworkType = to.networkType;
            MergeAccounts.secondaryNetworkID = to.networkID;

            StartCoroutine(WaitAndLoadMergeScene());
        }

        private IEnumerator WaitAndLoadMergeScene()
        {
            // Waits half a second before loading the merge scene.
            yield return new WaitForSeconds(0.5f);
            mShown = false;

            UnityEngine.SceneManagement.SceneManager.LoadScene(MergeAccounts.SCENE_NAME);
        }

        public override void Hide()
        {
        }
    }
}
