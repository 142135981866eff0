/*
 * Login form. Awake publishes the panel as s. SetMode stores the matching guiMode string
 * (newAccount or login) on phpLogin.s and shows the nickname row only for new accounts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class LoginPanel : MonoBehaviour {
		public enum LoginPanelMode { Login, NewAccount }
		public static LoginPanel s;
		public InputField inputLogin, inputPass, inputNickname;
		public Text txtInfo;
		public GameObject lockFormsObj, nicknameRow;

		void Awake() {
			s = this;
		}

		public void SetMode(LoginPanelMode m) {
			phpLogin.s.guiMode = m == LoginPanelMode.NewAccount ? "newAccount" : "login";
			if (nicknameRow) nicknameRow.SetActive(m == LoginPanelMode.NewAccount);
		}
	}
}
