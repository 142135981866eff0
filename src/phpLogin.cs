/*
 * Runs a Unity game's sign-in flow and derives the player's progress stats. At startup it fetches
 * an encrypted Photon app ID, region and minimum version from a server script. FixedUpdate then
 * keeps retrying the Photon connection, and Update only shows the login form once Photon is
 * connected, copying the sanitized inputs into static form fields. Login posts those fields to
 * playerLogin.php and either parses a JSON player record or reacts to a plain status word. The
 * results land in static fields that other classes read. updateXPstats turns XP and per-login
 * upgrade PlayerPrefs into level, rank requests and spendable bucks.
 */
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;

namespace Zalritor{
/// <summary>
/// Singleton MonoBehaviour: Awake stores the instance in s. The static members logout and
/// updateXPstats reach instance state through s, so they rely on this component having woken up
/// first.
/// </summary>
public class phpLogin : MonoBehaviour {

    // Callback that occurs when GUI was changed to inGame from (inLogin,inSignup)
    public UnityEvent OnBecameLogged = new UnityEvent();
    /// <summary>
    /// Raised only from the logged setter, on a change from true to false.
    /// </summary>
    public static UnityEvent OnLoggedOut = new UnityEvent();

    private static bool _logged = false;
    /// <summary>
    /// The setter fires OnLoggedOut only on a real true-to-false change, so assigning false while
    /// already false raises nothing. It still rewrites NetworkStatus.curStatus either way.
    /// </summary>
    public static bool logged {
        get{ return _logged; }
        private set {
            if (!value && _logged) {
                OnLoggedOut.Invoke();
            }
            _logged = value;

            // Change internet message in SplashUI:
            NetworkStatus.curStatus = _logged ? NetStatus.ok : NetStatus.noSignIn;
        }
    }

    /// <summary>
    /// Filled from the server's ip field only for guest logins. While non-empty it stands in as the
    /// player's identity for rank and country-code posts, and logout clears the guest login fields
    /// when it is set.
    /// </summary>
    public static string loggedWithIP="";
    public static bool isGuest = false;
    /// <summary>
    /// While true, Update shows lockFormsObj and stops copying and sanitizing the input fields.
    /// Login sets it during a request and again after a successful reply to keep the form from
    /// bouncing back.
    /// </summary>
    public static bool lockForms = false;
    public static bool isAdmin { get { return false; } }

    /// <summary>
    /// curXP is the working XP that updateXPstats copies into xp. initXP holds the value from the
    /// last login reply. Both use the CodeStage anti-cheat ObscuredInt type.
    /// </summary>
    public static ObscuredInt curXP = 0;
    public static ObscuredInt initXP = 0;
    /// <summary>
    /// Builds two base paths. loginPHPpath switches to the previous game's title and folder when
    /// useOldGameLogin is set, so the report, leaders, rank and country scripts hit that folder.
    /// phpPath always uses the current settings. Example: host "h", title "T", phpFolder "p" gives
    /// "h/gamez/T/p/". It runs again after a login reply sets useOldGameLogin and on logout.
    /// </summary>
    private void updateURLpaths()
    {
        // Check if "useOldGameLogin":
        string usePhpFolder = (useOldGameLogin) ? GameData.s.settings.prevGamePhpFolder : GameData.s.settings.phpFolder;
        string gameTitle    = (useOldGameLogin) ? GameData.s.settings.prevGameTitle : GameData.s.settings.title;

        loginPHPpath = GameData.s.settings.host + "/gamez/" + gameTitle + "/" + usePhpFolder + "/";
        print("loginPHPpath="+loginPHPpath);

        phpPath = GameData.s.settings.host + "/gamez/" + GameData.s.settings.title + "/" + GameData.s.settings.phpFolder + "/";
        phpChatPath = phpPath;

        URL_getPhotonAppID = phpPath + "getPhotonAppIDregion.php";

        // LoginPHP stuff:
        URL_reportPlayer = loginPHPpath + "reportPlayer.php";
        URL_analyzePlayer = loginPHPpath + "analyzePlayer.php";
        URL_playerUpdate = loginPHPpath + "playerUpdate.php";
        URL_getLeaders = loginPHPpath + "getLeaders.php";
        URL_getRank = loginPHPpath + "getRank.php";
        URL_playerSetCountryCode = loginPHPpath + "playerSetCountryCode.php";
    }

    /// <summary>
    /// s and the URL fields must be ready before Start launches getPhotonAppID, which reads
    /// URL_getPhotonAppID.
    /// </summary>
    private void Awake() {
        s = this;

        updateURLpaths();

        guiMode = "login";

        splashUI = FindObjectOfType<SplashUI>();
        g = Game.s;
    }

    void Start() {

        // Static state survives a scene reload, so a logged session carries over. Otherwise
        // assigning false only refreshes the network status through the setter, without firing
        // OnLoggedOut.
        if( !logged ) {
            logged = false;
        }
        StartCoroutine( getPhotonAppID() );
    }

    public static string formLogin = "";
    public static string formNickname = "";
    public static string formPassword = "";
    private string assignNickname = "";
    public string guiMode = "login";
    [HideInInspector] public string formText = "";
    public static string savedLogin = "";
    public static string phpPath;
    public static string phpChatPath;
    public static string loginPHPpath;
    public static string fullGameURL;
    public static string URL_reportPlayer;
    public static string URL_analyzePlayer;
    public static string URL_getPhotonAppID;
    public static string URL_playerUpdate;
    public static string URL_getLeaders;
    public static string URL_getRank;
    public static string URL_playerSetCountryCode;
    public static int updateXPstats_prevXP = -1;
    public static int curLevel = 0;
    public static int curRank = 0;
    public static ObscuredInt xp = 0;
    public static ObscuredInt xpNeeded = 0;
    /// <summary>
    /// Bucks still available: totalMotorBucks minus the cost of the upgrades already bought, both
    /// recomputed by updateXPstats.
    /// </summary>
    public static ObscuredInt curMotorBucks = 0;
    public static ObscuredInt totalMotorBucks = 0;
    public static bool chatBanned = false;
    public static bool useOldGameLogin = false;
    /// <summary>
    /// Counts FixedUpdate ticks spent disconnected. It is reset to 0 whenever a connection is seen,
    /// in both FixedUpdate and Update.
    /// </summary>
    private int cPhotonConnectAttempt;
    public static int playerIDnum = 0;

    /// <summary>
    /// Set while Update sees no Photon connection, so the first connected frame calls showWelcome
    /// exactly once.
    /// </summary>
    private bool waitingForPhotonConnect = false;

    public static SplashUI splashUI;

    private Game g;


    /// <summary>
    /// Polls the WWW request every frame until it finishes. The reply is "~"-separated: [0] a
    /// base64 AES-encrypted app ID, [1] a region name, [2] the minimum version, and an optional [3]
    /// download URL. Example: "abc==~eu~12~url" with pcVersion "11" takes the update-required
    /// branch; with "12" or higher it sets hasPhotonAppID and calls init.
    /// </summary>
    IEnumerator getPhotonAppID() {
        WWW www = new WWW(URL_getPhotonAppID);
        while (!www.isFinished()) {
            yield return null;
        }

        string respText = www.text();
        // A server "inform-" message is checked before the error flag. Its text, with the prefix
        // removed, becomes the whole message and stops setup without the 7 s reload that
        // unableToConnect schedules.
        if (respText.Contains("inform-") ) {
            respText = respText.Replace("inform-", "");
            isUnableToConnect = true;
            LoginPanel.s.txtInfo.text = respText;
            www.Dispose();
            yield break;
        }

        if (www.hasError()) {
            Debug.LogError("www error: " + www.error + ":" + www.text());
            unableToConnect(www.error);
        } else {
            // Got photon AppID...
            string[] ids = www.text().Split("~"[0]);
            // Fewer than three fields cannot supply ID, region and version, so it is reported as
            // malformed.
            if (ids.Length > 2) {

                // Decrypt:
                byte[] key = FromHexString("3f9a1c4e7b2d8f60a5c31e9b7d4f2a86");
                byte[] iv = FromHexString("c07e4b19a2f3d5e8916b0c7a3e5f2d41");
                string encryptedAppID = ids[0];
                string decryptedAppID = DecryptMessage(encryptedAppID, key, iv);

                PhotonNetwork.PhotonServerSettings.AppID = decryptedAppID;
                PhotonNetwork.PhotonServerSettings.PreferredRegion = getCloudRegionByName(ids[1]);

                // int.Parse throws on a non-integer pcVersion or ids[2], which ends this coroutine
                // without reaching init or unableToConnect.
                int thisGameVersion = int.Parse(GameData.s.settings.pcVersion);


                int reqGameVersion = int.Parse(ids[2]);

                // Check for fullGameURL var:
                // (the full game URL may be null--in that case, just display version msg)
                if (ids.Length >=4) {
                    fullGameURL = ids[3];
                }
                print("fullGameURL=" + fullGameURL);

                // An older client sets isUnableToConnect, which freezes Update and FixedUpdate, so
                // no Photon connection is attempted.
                if (thisGameVersion < reqGameVersion) {
                    // Player needs to download new version:

                    isUnableToConnect = true;

                    // The dedicated panel is used only when it exists and a download URL came
                    // back. Otherwise a text message goes into txtInfo.
                    if (WrongVersionPanel.s && !string.IsNullOrEmpty(fullGameURL)) {
                        WrongVersionPanel.s.HandleWrongVersion(thisGameVersion, reqGameVersion, fullGameURL);
                    } else {

                        LoginPanel.s.txtInfo.text = "You are using version: "+thisGameVersion+"\n"+
                        "Please download version: "+reqGameVersion+" from:\n\n"+
                        "ourgames.example";
                    }

                    www.Dispose();
                    yield break;
                } else {
                    // hasPhotonAppID is what lets FixedUpdate start calling ConnectUsingSettings.
                    hasPhotonAppID = true;
                    init();
                }
            } else {
                unableToConnect("Malformed photon region data");
            }
        }

        www.Dispose();
    }




    /// <summary>
    /// Set only after a valid, current-version reply; it gates the connect loop in FixedUpdate.
    /// </summary>
    bool hasPhotonAppID = false;
    /// <summary>
    /// Once true, Update and FixedUpdate return immediately until the scene reloads.
    /// </summary>
    private bool isUnableToConnect = false;
    /// <summary>
    /// Any non-empty value makes FixedUpdate start LogDisconnect. LogDisconnect clears it only
    /// after a successful post.
    /// </summary>
    public static string disconnectCause = "";
    /// <summary>
    /// Keeps FixedUpdate from starting a second LogDisconnect while one is still posting or in its
    /// 1 s pause.
    /// </summary>
    private bool loggingDisconnect;

    /// <summary>
    /// Shows the cause, then reloads the Lobby scene after 7 s. Invoke finds reloadScene by its
    /// string name, so renaming that method breaks the reload.
    /// </summary>
    public void unableToConnect(string cause) {
        isUnableToConnect = true;
        LoginPanel.s.txtInfo.text = "Cannot connect!\n" +
         "Contact: support@ourgames.example\n"+
         "Cause: "+cause;
        Invoke("reloadScene", 7f);
    }
    void reloadScene() {
        SceneManager.LoadScene("Lobby");
    }
    /// <summary>
    /// Mirrors the JSON record from playerLogin.php. JsonUtility matches these field names to JSON
    /// keys. blockedLogins arrives as one "~"-separated string.
    /// </summary>
    public struct PlayerLoginData {

        public string ip;
        public int xp;
        public string nickname;
        public int timeSinceLastLogin;
        public bool chatBanned;
        public string blockedLogins;
        public string blockedIPs;
        public bool useOldGameLogin;
    }
    [System.NonSerialized] public PlayerLoginData playerLoginData;

    /// <summary>
    /// Static and only ever added to by readSavedPlayerData, so entries pile up across logins in
    /// the same session.
    /// </summary>
    public static List<string> blockedLogins = new List<string>();

    /// <summary>
    /// Maps the server's region name to Photon's enum. Any unmatched name, null included, falls
    /// back to us.
    /// </summary>
    CloudRegionCode getCloudRegionByName (string regionName) {
        switch (regionName) {
            case "asia": return CloudRegionCode.asia;
            case "sa": return CloudRegionCode.sa;
            case "us": return CloudRegionCode.us;
            case "eu": return CloudRegionCode.eu;
            case "usw": return CloudRegionCode.usw;
            case "kr": return CloudRegionCode.kr;
            case "au": return CloudRegionCode.au;
            case "jp": return CloudRegionCode.jp;
            case "cae": return CloudRegionCode.cae;
        }
        return CloudRegionCode.us;
    }

    /// <summary>
    /// logged is set first so SplashUI.updateUI sees the signed-in state. Only then is the lobby
    /// shown and OnBecameLogged raised.
    /// </summary>
    void becomeLogged() {
        logged = true;


        if ((splashUI != null)) {
            splashUI.updateUI();
            splashUI.showLobby();
        }

        OnBecameLogged.Invoke();
    }



    /// <summary>
    /// Called once the app ID is valid. Single player skips the form and counts as a logged-in
    /// guest. Otherwise it shows the login panel. It restores the saved login and gives a random
    /// nickname; Random.Range's integer maximum is exclusive, so the number is 1000 to 9998, e.g.
    /// "Noob 4821". A session still logged from before re-joins the chat lobby.
    /// </summary>
    public void init() {
        if( Game.isSinglePlayer ) {
            logged = true;
            isGuest = true;
        } else {
            showWelcome();
        }
        formLogin = PlayerPrefs.GetString("savedLogin");
        LoginPanel.s.inputLogin.text = formLogin;

        assignNickname = "Noob " + UnityEngine.Random.Range(1000,9999);
        PhotonNetwork.playerName = assignNickname;
        LoginPanel.s.inputNickname.text = assignNickname;

        // if already logged in:
        if (logged) {
            SuperChat.s.startAddLobbyPlayer();
        }


    }

    /// <summary>
    /// Only formText changes here; Update copies it into txtInfo on a later frame.
    /// </summary>
    private void showWelcome() {
        LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.Login);
        formText = "Welcome to " + GameData.s.settings.displayTitle+" !";
  
    }

    public static phpLogin s;

    // logDisconnect

    IEnumerator LogDisconnect() {
        loggingDisconnect = true;
        print("LOGGING DISCONNECT: " + disconnectCause);

        WWWForm form = new WWWForm();
        bool isPC = true;
        form.AddField("gameVersion", (isPC) ? "PC-" + Game.displayVersion : "WebGL-" + Game.displayVersion);
        form.AddField("formLogin", formLogin);
        form.AddField("formNickname", formNickname);
        form.AddField("cause", disconnectCause);
        UnityWebRequest www = UnityWebRequest.Post (phpPath + "log.php", form);
        yield return www.SendWebRequest();
        string webResp = www.text();
        if (www.hasError()) {
            print("www.error=" + www.error + "   :   response=" +  webResp);
        }
        else {
            print("SUCCESSFULLY LOGGED DISCONNECT: " + disconnectCause);
            disconnectCause = "";
        }
        www.Dispose();
        yield return new WaitForSeconds(1f);
        loggingDisconnect = false;
    }



    /// <summary>
    /// Fixed-step connection manager. A pending disconnect log takes priority: each tick with a
    /// cause waiting returns before any connection logic. After that it leaves any room Photon
    /// still reports, then counts disconnected ticks. At Unity's default 0.02 s step, the 120-tick
    /// retry gap is 2.4 s and the 700-tick bail-out about 14 s.
    /// </summary>
    void FixedUpdate() {
        if( Game.isSinglePlayer || isUnableToConnect) {
            return;
        }

        // Log the client disconnect stack trace:
        if (!loggingDisconnect) {
            if (disconnectCause.Length > 0) {
                StartCoroutine("LogDisconnect");
                return;
            }
        }

        if( PhotonNetwork.inRoom ) {
            PhotonNetwork.Disconnect();
            print("Photon thinks we are still in a room, so disconnecting...");
        }

        // If got photonAppID:
        if( hasPhotonAppID ) {
            if( !PhotonNetwork.connected ) {
                ++cPhotonConnectAttempt;
                // After 700 disconnected ticks it stops trying and reloads the Lobby scene, which
                // restarts the whole fetch-and-connect sequence.
                if( cPhotonConnectAttempt == 700 ) {
                    if( PhotonNetwork.connectionState != ConnectionState.Disconnecting ) {
                        PhotonNetwork.Disconnect();
                    }
                    // Bail Out:
                    reloadScene();
                    return;
                }


                // A connect call is made only when Photon is fully Disconnected, on tick 1 and
                // then on ticks 120, 240, ... 600, so a connect in flight is not restarted.
                if( PhotonNetwork.connectionState != ConnectionState.Connecting &&
                    PhotonNetwork.connectionState != ConnectionState.InitializingApplication &&
                    PhotonNetwork.connectionState != ConnectionState.Disconnecting &&
                    (cPhotonConnectAttempt <= 1 || cPhotonConnectAttempt % 120 == 0) &&
                    PhotonNetwork.connectionState == ConnectionState.Disconnected ) {
                    PhotonNetwork.ConnectUsingSettings( Game.gameVersion );
                }
            } else {
                cPhotonConnectAttempt = 0;
            }
        }

    }

    /// <summary>
    /// Drives the login panel each frame. The panel is hidden once logged or in single player.
    /// While Photon is not connected the panel shows the connection state name instead of the form.
    /// After that, unless forms are locked, the inputs are copied into the static form fields.
    /// </summary>
    private void Update() {
        if (isUnableToConnect) {
            return;
        }
        if( logged || Game.isSinglePlayer ) {
            if( LoginPanel.s.gameObject.activeSelf ) {
                LoginPanel.s.gameObject.SetActive( false );
            }
            return;
        }

        if( !LoginPanel.s.gameObject.activeSelf ) {
            LoginPanel.s.gameObject.SetActive( true );
        }

        // Shows the formText set on earlier frames; changes made below appear on the next frame.
        LoginPanel.s.txtInfo.text = formText;

        // Check if we can show login GUI yet:
        if( !PhotonNetwork.connected ) {
            waitingForPhotonConnect = true;
            formText = ""+PhotonNetwork.connectionState;
            return;	
        }

        // A live connection also clears FixedUpdate's retry counter, so the 700-tick bail-out only
        // counts continuous disconnection.
        cPhotonConnectAttempt = 0;

        if( waitingForPhotonConnect ) {
            waitingForPhotonConnect = false;
            showWelcome();
        }

        if( lockForms ) {
            LoginPanel.s.lockFormsObj.SetActive( true );
        } else {
            LoginPanel.s.lockFormsObj.SetActive( false );

            switch( guiMode ) {
                case "login": {
                    formLogin = LoginPanel.s.inputLogin.text;
                    // Removes everything except ASCII letters, digits and spaces, both from the
                    // stored value and the visible field; e.g. "ab_c!1" becomes "abc1".
                    LoginPanel.s.inputLogin.text = Regex.Replace( formLogin, "[^a-zA-Z0-9 ]", "" );

                    formPassword = LoginPanel.s.inputPass.text;
                    LoginPanel.s.inputPass.text = Regex.Replace( formPassword, "[^a-zA-Z0-9 ]", "" );
                    break;
                };
                case "newAccount": {
                    formLogin = LoginPanel.s.inputLogin.text;
                    LoginPanel.s.inputLogin.text = Regex.Replace( formLogin, "[^a-zA-Z0-9 ]", "" );

                    formPassword = LoginPanel.s.inputPass.text;
                    LoginPanel.s.inputPass.text = Regex.Replace( formPassword, "[^a-zA-Z0-9 ]", "" );

                    assignNickname = LoginPanel.s.inputNickname.text;
                    // Single-character entries are not processed, and formNickname keeps whatever
                    // value it had before.
                    if( assignNickname.Length > 1 ) {


                        // Replace bad characters:
                        assignNickname = assignNickname.CleanNickname();
                        LoginPanel.s.inputNickname.text = assignNickname;


                        // Check if clean nickname is empty:
                        if (assignNickname.Length == 0) {
                            assignNickname = "";
                        } else {


                            // A nickname shorter than 3 characters after trimming is wrapped in
                            // dashes around the untrimmed text, e.g. "ab" becomes "-ab-". The
                            // result is used as formNickname and saved under the "nickname" pref.
                            var trimmed = assignNickname.Trim();
                            if (trimmed.Length < 3) {
                                trimmed = "-" + assignNickname + "-";
                            }
                            formNickname = trimmed;
                            PlayerPrefs.SetString("nickname", trimmed);
                        }
                    }
                    LoginPanel.s.inputNickname.text = assignNickname;
                    break; 
                }
            }
        }
    }

    /// <summary>
    /// Clears credentials and marks the player as a guest, so Login sends the fixed "Guest"
    /// credentials and asks the server for a nickname.
    /// </summary>
    public void playAsGuest() {
        curXP = 0;
        formLogin = "";
        formPassword = "";
        lockForms = true;
        isGuest = true;
        startLogin();
    }

    public void startLogin() {
        StartCoroutine( Login() );
    }

    /// <summary>
    /// Sends the credentials and interprets the reply in a fixed order: a "inform-" message, then
    /// an HTTP error, then a JSON player record. A reply that does not parse is treated as a status
    /// word such as "banned" or "wrongPassword". A record marks the session as logged in, and the
    /// follow-up rank, country and chat calls run after it.
    /// </summary>
    IEnumerator Login() {
        print("Login()");
        formText = "...Connecting...";

        if (logged) {
            print("WARNING:  Already logged in!  (ABORT)");
            splashUI.updateUI();
            splashUI.showLobby();
            yield break;
        }

        lockForms = true;
        if( guiMode != "newAccount" ) {

            // Spaces login attempts at least 3 s apart, except for account creation. Example: last
            // attempt at t=10, a call at t=11 waits at 11 and 12 and proceeds from t=13. A value
            // of 0 means no earlier attempt.
            while( timeOfLastLoginAttempt > 0 && ( Time.time - timeOfLastLoginAttempt < 3f ) ) {
                print("WAITING FOR 3 SECONDS BEFORE CALLING ANOTHER LOGIN()...");
                formText = "...Connecting...";
                yield return new WaitForSeconds(1f);
            }
        }
        timeOfLastLoginAttempt = Time.time;


        WWWForm form = new WWWForm();
        bool isPC = true;
        form.AddField("gameVersion", (isPC) ? "PC-" + Game.displayVersion : "WebGL-" + Game.displayVersion);

        if( isGuest ) {
            form.AddField("formLogin", "Guest");
            form.AddField("formPassword", "Guest");
            form.AddField("requestNickname", "1");
        } else {
            form.AddField("formLogin", formLogin);
            form.AddField("formPassword", formPassword);
            form.AddField("formNickname", formNickname);
            print("AddField:formNickname=" + formNickname);
        }
        form.AddField("guiMode", guiMode);

        UnityWebRequest www = UnityWebRequest.Post (loginPHPpath + "playerLogin.php", form);
        yield return www.SendWebRequest();
        // The form unlocks once the reply is in, so error cases leave it editable. The success
        // paths lock it again.
        lockForms = false;

        string respText = www.text();
        if (respText.Contains("inform-") ) {
            respText = respText.Replace("inform-", "");
            formText = respText;
            www.Dispose();
            yield break;
        }

        // LOGIN PHP ERROR:
        if (www.hasError()) {
            print("www.error=" + www.error + "   :   www.text()=" + www.text());
            formText = "Cannot Connect! (Sorry)\nEmail support at: support@ourgames.example\n";
            www.Dispose();
            yield break;
        }

        // LOGIN PANEL SHOWING:
        if( !readSavedPlayerData( www.text() ) ) {
            print("readSavedPlayerData returned false!");

            switch (www.text()) {
                case "banned": {
                    formText = "PROBLEM!\n" + "You have been banned!\n" + "Contact: support@ourgames.example";
                    isGuest = false;
                    logged = false;
                    phpLogin.loggedWithIP = "";          
                    lockForms = true;
                    break;
                };
                // The server created an IP-based account. Retrying in login mode goes through the
                // 3 s throttle, because timeOfLastLoginAttempt was just set.
                case "createdIPAccount": {
                    guiMode = "login";
                    www.Dispose();
                    StartCoroutine( Login() );
                    yield break;
                };
                case "wrongPassword": {
                    formText = "PROBLEM!\n" +
                        "Your Login or Password is wrong!";
                    formPassword = "";
                    break;
                };
                case "missingLoginOrPass": {
                    formText = "PROBLEM!\n" +
                        "You must enter your Login and Password!";
                    break;
                };
                case "noAccount": {
                    formPassword = "";
                    formText = "PROBLEM!\n" +
                        "We cannot find that Login.\n" +
                        "Have you created an account?";
                    break;
                };
                case "accountAlreadyExists": {
                    formText = "PROBLEM!\n" +
                        "That Login ID already exists!\n" +
                        "(Please choose another)";
                    break;
                };
                // Clears the rejected nickname from the static field, the input box and the saved
                // pref, so it is not resubmitted.
                case "nicknameTaken": {
                    formText = "PROBLEM!\n" +
                        "Nickname \"" + formNickname + "\" already exists!\n" +
                        "(Please choose another)";
                    formNickname = "";
                    LoginPanel.s.inputNickname.text = "";
                    PlayerPrefs.SetString("nickname","");
                    break;
                };
                // New account: the login and trimmed nickname are saved, Photon is named after the
                // login, and after a 1 s pause the player is logged in starting from 0 XP.
                case "createdAccount": {
                    formText = "Welcome To " + GameData.s.settings.displayTitle+"!";
                    PlayerPrefs.SetString( "savedLogin", formLogin );
                    PlayerPrefs.SetString("nickname", formNickname.Trim());
                    curXP = 0;
                    if( formLogin != null && formLogin.Length > 0 ) {
                        PhotonNetwork.playerName = formLogin;
                    }

                    // Lock forms to avoid login bounce-back:
                    lockForms = true;
                    yield return new WaitForSeconds(1f);
                    becomeLogged();
                    isGuest = false;
                    updateXPstats();

                    StartCoroutine(savePlayerCountryCode());
                    break;
                };
            }
        } else {
            // In this class alreadyLoggedIn returns false, so the else branch handles a parsed
            // record.
            if( alreadyLoggedIn() ) { // Continue login if no other function aborts:
                www.Dispose();
                yield break;
            } else {
                // Only a registered login is remembered; guest sessions carry an IP in
                // loggedWithIP and are not saved.
                if (loggedWithIP.Length == 0) {
                    PlayerPrefs.SetString("savedLogin", formLogin);
                }



                if (formNickname.Length > 0) {
                    formText = "Welcome Back, "+formNickname+"!";
                } else {
                    formText = "";
                }
                formText = formText + "\n...Connecting...";

                 // Lock forms to avoid login bounce-back:
                lockForms = true;
                yield return new WaitForSeconds(1f);
   
                // For a guest, a reply of at least 7 characters counts as success, and the
                // returned IP becomes the login, password and Game.login.
                if (isGuest) {
                    if (www.text().Length >= 7) {
                        www.Dispose();
                        formLogin = loggedWithIP;
                        formPassword = loggedWithIP;
                        Game.login = loggedWithIP;
                        becomeLogged();
                        isGuest = false;
                        timeOfLastLoginAttempt = 0;
                    } else {
                        if (www.text() == "banned") {
                            formText = "PROBLEM!\n" +
                                "You have been banned!\n" +
                                "Contact: support@ourgames.example";
                            isGuest = false;
                            logged = false;
                            phpLogin.loggedWithIP = "";          
                            lockForms = true;      
                            yield break;
                        }
                        print("WARNING: www.text()==" + www.text() );
                        phpLogin.loggedWithIP = "";
                    }
                } else {
                    becomeLogged();
                    isGuest = false;
                    Game.login = formLogin;
                }
            }
            // Runs after any handled record: it refreshes level and bucks, uploads the country
            // code and joins the chat lobby.
            updateXPstats();
            StartCoroutine(savePlayerCountryCode());
            SuperChat.s.startAddLobbyPlayer();
        }
        www.Dispose();
    }


    /// <summary>
    /// Resets every XP, rank and level static before parsing, so a reply that fails to parse leaves
    /// them zeroed. JsonUtility throws on text that is not JSON, which is how plain status words
    /// reach Login's switch through the false return.
    /// </summary>
    bool readSavedPlayerData( string webdata ) {
        curXP = 0;
        xp = 0;
        xpNeeded = 0;
        initXP = 0;
        curRank = 0;
        Game.curRank = curRank;
        curLevel = 0;
        Game.curPlayerLevel = curLevel;
        updateXPstats_prevXP = -1;
        PhotonNetwork.playerName = formLogin;

        try {
            playerLoginData = JsonUtility.FromJson<PlayerLoginData>(webdata);
        } catch  {
            return false;
        }

         // Populate blocked logins list
        string[] blockedFormIDs = playerLoginData.blockedLogins.Split( "~"[0] );
        foreach( string bLogin in blockedFormIDs ) {
            if( bLogin.Length == 0 ) {
                continue;
            }
            if( !blockedLogins.Contains( bLogin ) ) { // No need to override data:
                blockedLogins.Add( bLogin );
            }
        }


        assignNickname = playerLoginData.nickname;
        chatBanned = playerLoginData.chatBanned;
        // Rebuilding the URLs here makes later rank, leaderboard and country posts go to the
        // previous game's folder.
        useOldGameLogin = playerLoginData.useOldGameLogin;
        if (useOldGameLogin) {
            print("useOldGameLogin!  prevGametitle: " + GameData.s.settings.prevGameTitle);
            updateURLpaths();
        }

        initXP = playerLoginData.xp;
        curXP = initXP;

        // Only guests take the server's ip, which later stands in for the login name.
        if (isGuest) {
            loggedWithIP = playerLoginData.ip;

            formNickname = assignNickname;
            PlayerPrefs.SetString("nickname", assignNickname);


            print("IS GUEST!  loggedWithIP=" + loggedWithIP + " assignNickname=" + assignNickname);
        } else {
            PlayerPrefs.SetString("nickname", assignNickname);
            formNickname = assignNickname;
        }

        // Runs with the fresh curXP. updateXPstats_prevXP was reset to -1 above, so in multiplayer
        // this always triggers a rank fetch unless formLogin is "Guest".
        updateXPstats();

        return true;
    }

    public bool alreadyLoggedIn() {
        return false;
    }


    /// <summary>
    /// Time.time of the last Login request, used by the 3 s throttle. The guest success path sets
    /// it back to 0 so the next call does not wait.
    /// </summary>
    float timeOfLastLoginAttempt = 0;

    /// <summary>
    /// Waits one frame before setting formText, so the message replaces anything written on the
    /// current frame.
    /// </summary>
    IEnumerator showDelayedMsg(string msg) {
        yield return null;
        formText = msg;
    }

    /// <summary>
    /// Static, and depends on s and splashUI already being set. Switches the URLs back to the
    /// current game. A guest's login fields are cleared, and every input box is emptied. init then
    /// refills the login box from the "savedLogin" pref and assigns a new random nickname.
    /// </summary>
    public static void logout() {
        formPassword = "";
        isGuest = false;
        logged = false;
        lockForms = false;

        initXP = 0;
        useOldGameLogin = false;
        s.updateURLpaths();

        if (loggedWithIP.Length > 0) {
            loggedWithIP = "";
            formLogin = "";
            savedLogin = null;
        }

        LoginPanel.s.inputPass.text = "";
        LoginPanel.s.inputLogin.text = "";
        LoginPanel.s.inputNickname.text = "";
        Game.login = "";

        s.init();
        splashUI.init();
        s.guiMode = "login";
    }

    /// <summary>
    /// Derives level, XP-to-next and bucks from curXP. It is skipped while formLogin is still
    /// "Guest". A rank fetch starts only in multiplayer, and only when xp differs from the previous
    /// call, so repeated refreshes do not spam getRank.php.
    /// </summary>
    public static void updateXPstats() {
        if (formLogin == "Guest") {
            print("ABORT updateXPstats, waiting for formLogin...");
            return;
        }
        xp = curXP;
        xpNeeded = Game.calcXPNeededForNextLevel();
        curLevel = Game.calcLevel(xp);

        // Trying new XP here, to avoid spamming updateRank():
        if ((Game.isMultiplayer) && (xp != updateXPstats_prevXP)) {

            if (s != null) {
                s.StartCoroutine(UpdateRank());
            }
        }
        updateXPstats_prevXP = xp;

        int clampedLevel = curLevel;

        // -1 means the chosen room has no level cap. Above the cap, bucks are computed at the cap.
        // In the garage the upgrades are also reset, so purchases cannot exceed that budget.
        if (GameData.s.choices.chosenRoomMaxLevel > -1) {
            if (clampedLevel > GameData.s.choices.chosenRoomMaxLevel) {
                print("Clamping Level to: MainMenu.chosenRoomMaxLevel: "
                    +GameData.s.choices.chosenRoomMaxLevel);
                clampedLevel = GameData.s.choices.chosenRoomMaxLevel;
                if (Game.s.isInGarage) {
                    resetCurUpgrades();
                }
            }
        }

        // Cash grows by a triangular number of levels; clampedLevel*(clampedLevel+1) is always
        // even, so the integer division is exact. Example: level 4, startCash 100, bucksPerLevel
        // 50 gives 100 + 10*50 = 600.
        totalMotorBucks = GameData.s.settings.startCash + Mathf.FloorToInt(clampedLevel*(clampedLevel+1)/2)*GameData.s.settings.bucksPerLevel;
        curMotorBucks = totalMotorBucks - getTotalBucksSpent();

        // Overspending resets the upgrade prefs, but curMotorBucks keeps its negative value until
        // the next updateXPstats call.
        if( curMotorBucks < 0 ) {
            Debug.LogError( "OOPS: curMotorBucks = " + curMotorBucks );
            resetCurUpgrades();
        }

        Game.curPlayerLevel = curLevel;

        Game game = Game.s;
        if (game != null && game.hasClient) {
            game.client.assignLevel(xp); // Client may be using different Xp than phpLogin.curXP
        }
        if (splashUI != null) {
            splashUI.updateUI();
        }
    }

    /// <summary>
    /// Sends the login name, or the guest IP when there is no login name, and expects a plain
    /// integer rank. int.Parse throws on any other reply, ending the coroutine before the rank is
    /// stored.
    /// </summary>
    public static IEnumerator UpdateRank() {
        WWWForm form = new WWWForm();
        if( formLogin.Length == 0 && phpLogin.loggedWithIP.Length > 0 ) {
            // I have no permanent login, send IP:
            form.AddField( "loginName", loggedWithIP );
        } else {
            form.AddField( "loginName", formLogin );
        }

        UnityWebRequest www = UnityWebRequest.Post (URL_getRank, form);
        yield return www.SendWebRequest();
        if( www.hasError() ) {
            print( www.error );
            www.Dispose();
        } else {
            int rank = int.Parse( www.text() );
            www.Dispose();
            phpLogin.curRank = rank;
            Game.curRank = phpLogin.curRank;
            if (phpLogin.splashUI) {
                phpLogin.splashUI.updateUI();
            }
        }
    }

    /// <summary>
    /// Prefs are keyed "login.car.upgrade", e.g. "bob.2.3", and default to 0 when missing. A stored
    /// level above the per-stat maximum is capped and written back.
    /// </summary>
    public static int getUpgradePref( int carNum, int upgradeNum ) {
        string pref = formLogin + "." + carNum + "." + upgradeNum;
        int lev = PlayerPrefs.GetInt( pref );
        if( lev > GameData.s.settings.maxUpgradeLevelPerStat ) {
            lev = GameData.s.settings.maxUpgradeLevelPerStat;
            PlayerPrefs.SetInt( pref, lev );
        }
        return lev;
    }

    /// <summary>
    /// Sums costForUpgrade over every level bought on the chosen car. Example: an upgrade at level
    /// 3 costs costForUpgrade(2) + costForUpgrade(1) + costForUpgrade(0).
    /// </summary>
    public static int getTotalBucksSpent() {
        int spent = 0;
        for( int upgradeNum=1; upgradeNum<=Game.totalUpgrades; upgradeNum++ ) {
            int upgradeLevel = getUpgradePref( Game.chosenCarNum, upgradeNum );
            for( int j = upgradeLevel; j > 0; j-- ) {
                spent += Game.costForUpgrade( j - 1 );
            }
        }
        return spent;
    }

    /// <summary>
    /// Zeroes every upgrade pref for the current login, for car indices 0 through carPrefabs.Length
    /// inclusive.
    /// </summary>
    public static void resetCurUpgrades( ) {
        print (">>>>>>>>>>>> resetCurUpgrades <<<<<<<<<<<<<<");
        for (int upgradeNum=1;upgradeNum<=Game.totalUpgrades;upgradeNum++) {
            for (int carNum=0;carNum<=GameData.s.settings.carPrefabs.Length;carNum++) {
                PlayerPrefs.SetInt( formLogin + "." + carNum + "." + upgradeNum, 0 );
            }
        }
    }

    /// <summary>
    /// Refreshes stats, then writes the chosen car's upgrade levels, each followed by a dot; e.g.
    /// levels 2, 0, 5 give "2.0.5.".
    /// </summary>
    public static string getUpgradesTxt() {
        updateXPstats();
        string txt = "";
        for( int i = 1; i <= Game.totalUpgrades; i++ ) {
            int upgradeLevel = getUpgradePref( Game.chosenCarNum, i );

            txt += upgradeLevel + ".";
        }
        return txt;
    }

    /// <summary>
    /// Reverses getUpgradesTxt. Only the first totalUpgrades pieces are read, so the trailing empty
    /// piece is ignored; "2.0.5." gives {2,0,5}. Fewer pieces or a non-number throws.
    /// </summary>
    public static int[] getUpgradesList( string upgradesTxt ) {

        int[] levs = new int[ Game.totalUpgrades  ];
        for( int i = 1; i <= Game.totalUpgrades; i++ ){
            string upgradeLevelTxt = upgradesTxt.Split ("." [0]) [i-1] ;
            levs[i-1] = int.Parse( upgradeLevelTxt );
        }

        return levs;
    }

    /// <summary>
    /// Runs only when the "CountryCode" pref holds exactly two characters after trimming. A
    /// non-empty loggedWithIP is sent as the login. Failures are only printed.
    /// </summary>
    IEnumerator savePlayerCountryCode() {

        string countryCodeTxt = PlayerPrefs.GetString("CountryCode").Trim();
        if (countryCodeTxt.Length != 2) {
            print("WARNING: countryCodeTxt:" + countryCodeTxt + " is missing.  (ABORT)" );
            yield break;
        }

        WWWForm form = new WWWForm();
        if( loggedWithIP.Length > 0 ) {
            // I have no permanent login, send IP:
            form.AddField( "login", loggedWithIP );
        } else {
            form.AddField( "login", formLogin );
        }
        form.AddField("countryCode", countryCodeTxt);

        UnityWebRequest www = UnityWebRequest.Post (phpLogin.URL_playerSetCountryCode, form);
        yield return www.SendWebRequest();

        if (www.hasError()) {
            print("countryCode DB ERROR:" + www.error + ":" + www.text());
        }
        www.Dispose();


    }

    /// <summary>
    /// Reads two hex digits per byte; e.g. "0aff" gives {0x0A, 0xFF}. An odd length throws
    /// ArgumentException, and a non-hex pair makes Convert.ToByte throw FormatException.
    /// </summary>
    public static byte[] FromHexString(string hex)
    {
        if (hex.Length % 2 != 0)
            throw new System.ArgumentException("Hex string must have an even length.");

        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            bytes[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }
        return bytes;
    }

    /// <summary>
    /// Base64-decodes the text, decrypts it with AES in CBC mode with PKCS7 padding and reads the
    /// result as UTF-8. Invalid base64 throws FormatException, a key length AES rejects throws when
    /// assigned, and a wrong key or IV usually fails the padding check with a
    /// CryptographicException.
    /// </summary>
    public static string DecryptMessage (string base64Encrypted, byte[] key, byte[] iv)
    {
        byte[] encryptedData = System.Convert.FromBase64String(base64Encrypted);
       string decryptedText;
        using (Aes aes = Aes.Create())
        {
           
            
            aes.Key = key;
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
            byte[] plainBytes =  decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            decryptedText = Encoding.UTF8.GetString(plainBytes);
            }
        }
        return decryptedText;
    }

}
}
