/*
 * Keeps game progress in sync with Google Play Games saved games and raises UI triggers for each
 * stage. OnEnable signs in on first run or while AutoSignIn is set, and Update auto-saves about
 * hourly while signed in and idle. A save goes SaveNotificationStatus, SaveCurrent, OpenSavedGame,
 * SavedGameOpened, then the serializer and SerializationCompleted, which commits and calls
 * SaveEnded to clear the working flag. A load goes FetchAll, SavedGameRead and CloudData, which
 * flags a newer save that Update announces; the newer-data button then applies it through
 * LoadLatest and WriteData. Static fields carry the fetched cloud data, and JEDataAccess keys
 * persist the sign-in flags, save name, version and last-save time.
 */
using UnityEngine;
using Assets.Scripts.System.Security;
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

public class JENewCloudSaveLoad : MonoBehaviour
{
    #region Steam
    public static readonly string STEAM_SAVEFILE = "savefile";
    #endregion

    #region statics
    /// <summary>
    /// Falls back to DateTime.MinValue when nothing is stored, so Update treats a missing date as
    /// more than six hours old and postpones the first auto-save.
    /// </summary>
    public static System.DateTime LastCloudSave
    {
        get { return JEDataAccess.GetDateTime("cloudLastSave", DateTime.MinValue); }
    }

    /// <summary>
    /// Persisted flag that OnEnable sets on the first run, so later runs sign in only while
    /// AutoSignIn is set.
    /// </summary>
    public static bool TriedToSignIn
    {
        get { return JEDataAccess.GetBool("triedSignIn"); }
        set { JEDataAccess.SetBool("triedSignIn", value); }
    }
    public static bool AutoSignIn
    {
        get { return JEDataAccess.GetBool("autoSignIn"); }
        set
        {
            JEDataAccess.SetBool("autoSignIn", value);
        }
    }
    #endregion
    #region Delegates

    public ButtonClicked signInButton;
    public ButtonClicked signOutButton;
    public ButtonClicked loadData;
    public ButtonClicked loadNewerData;
    public ButtonClicked saveData;
    
    public static Action windowsCloudLoad;
    public static Action<string> windowsCloudSave;

    /// <summary>
    /// Static, so it is shared by every instance; CloudData sets it and WriteData clears it.
    /// </summary>
    public static bool newerCloudSaveAvailable = false;
    #endregion
    #region Booleans
    public bool testData;
    public bool debugFakeData;
    public bool debugLoad;
    public bool debugSave;

    #endregion
    #region Triggers
    public OnTriggerInteraction newerSaveAvailable;
    public OnTriggerInteraction dataSavedTrigger;
    public OnTriggerInteraction dataSavedSuccessTrigger;
    public OnTriggerInteraction dataSavedFailedTrigger;
    public OnTriggerInteraction onStartedLoading;
    public OnTriggerInteraction onLoadingEnded;
    public OnTriggerInteraction onStartedSaving;
    public OnTriggerInteraction onEndedSaving;
    

    public OnTriggerInteraction isSignedIn; 
    public OnTriggerInteraction isSignedOut; 
    public OnTriggerInteraction isWorking; 
    public OnTriggerInteraction isWorkingCompleted;
    #endregion
    #region Privates
    [System.NonSerialized]
    bool working=false;
    /// <summary>
    /// Cloud save text kept by CloudData and read when the newer-data button is clicked.
    /// </summary>
    static string LastCloudData;
    static string cloudDataToWrite;
    #endregion
    #region Method
    void Awake()
    {
        Init();
    }
    void OnEnable()
    {
        try
        {
            // Reading Authenticated fires isSignedIn or isSignedOut, so the UI shows the current
            // state; any exception from the social platform is ignored here.
            bool signedIn = Authenticated;
        }
        catch (Exception)
        {
        }


        // Signs in on the very first run, and afterwards only while AutoSignIn is set.
        // OnAuthenticated sets AutoSignIn after a successful login, and SignOut clears it.
        if (!TriedToSignIn || AutoSignIn)
        {
            // Stamps the last-save time on the first run, so the hourly auto-save in Update waits
            // an hour instead of seeing a missing date.
            if (!TriedToSignIn) SetSaveDate();
            TriedToSignIn = true;
            Authenticate();
        }
        if (windowsCloudLoad != null)
            windowsCloudLoad();
    }

    void Start()
    {
        signInButton.OnFullButtonClick += SignInExtra;
        signOutButton.OnFullButtonClick += SignOutExtra;
        loadData.OnFullButtonClick += LoadNotificationStatus;
        // The lambda reads LastCloudData at click time, so it applies whatever CloudData stored
        // most recently.
        loadNewerData.OnFullButtonClick += (sender, clicked) => LoadLatest(LastCloudData);
        saveData.OnFullButtonClick += SaveNotificationStatus;
    }

    /// <summary>
    /// Stores UtcNow plus extra seconds; a negative extra backdates the stamp to pull the next
    /// auto-save closer.
    /// </summary>
    public static void SetSaveDate(double extra = 1)
    {
        JEDataAccess.SetDateTime("cloudLastSave", System.DateTime.UtcNow.AddSeconds(extra));
    }
    /// <summary>
    /// Called whenever a new cloud saveData is found. This may be from plattform provider.
    /// </summary>
    /// <param name="currentData">Current data.</param>
    public static void CloudData(string currentData)
    {
        // The flag is cleared first, so short or older data also withdraws any earlier
        // announcement; currentData must not be null.
        newerCloudSaveAvailable = false;
        if (currentData.Length > 5 && JEGameDataSerializer.NewVersion(GetBytes(currentData)))
        {
            LastCloudData = currentData;
            newerCloudSaveAvailable = true;
        }
    }

    void Update()
    {
        if (working)
        {
            OnTriggerExtensions.Trigger(isWorking);
            return;
        }
        else
        {
            OnTriggerExtensions.Trigger(isWorkingCompleted);
            // Calling Authenticated fires the sign-in trigger on every idle frame.
            if (Authenticated)
            {
                // Example: a stamp two hours old saves now; one seven hours old is instead reset
                // by SetSaveDate(-55 * 60) to 55 minutes ago, so the save runs about five minutes
                // later.
                if (LastCloudSave.AddMinutes(60) < System.DateTime.UtcNow)
                {
                    if (LastCloudSave.AddHours(6) < System.DateTime.UtcNow)
                    {
                        Debug.Log("Postpone cloud save 5 minutes. More than 6 hours since last access.");
                        SetSaveDate(-55 * 60);
                        return;
                    }
                    SaveNotificationStatus(null, false);
                }
            }
        }
        if (newerCloudSaveAvailable)
        {
            OnTriggerExtensions.Trigger(newerSaveAvailable);
        }
       
    }

    void SignOutExtra(ButtonClicked sender, bool Clicked)
    {
        print("+++ SignOutExtra");
        if (Authenticated)
        {
            SignOut();
        }
    }

    void SignInExtra(ButtonClicked sender, bool Clicked)
    {
        print("+++ SignInExtra");
        Authenticate();
    }

    /// <summary>
    /// The working flag is set only here and cleared in SaveEnded, so a second save cannot start
    /// while one is pending.
    /// </summary>
    void SaveNotificationStatus(ButtonClicked sender, bool Clicked)
    {
        if (working)
        {
            return;
        }
        if (Authenticated)
        {
            OnTriggerExtensions.Trigger(dataSavedTrigger);
            working = true;
            // A new file name is generated only when none is stored yet; later saves overwrite the
            // same cloud file.
            SaveCurrent(string.IsNullOrEmpty(saveFileName));
            // Runs after SaveCurrent has started the save, overwriting the one-minute-ahead stamp
            // written by the saveFileName setter.
            SetSaveDate();
        }
        else
        {
            Authenticate();
        }
    }

    void LoadNotificationStatus(ButtonClicked sender, bool Clicked)
    {
        if (working)
        {
            return;
        }
        if (Authenticated)
        {
            ShowSelectUI(false);
        }
        else
        {

            Authenticate();
        }
    }


    /// <summary>
    /// Deserializes the pending cloud text into local data, persists it, rereads level statistics
    /// and restamps the save time so the hourly auto-save does not upload straight back;
    /// DataLoaded, given as the completion callback, reloads scene 0.
    /// </summary>
    public static void WriteData()
    {
        JEGameDataSerializer.CloudSaveLoadHolder startData = new JEGameDataSerializer.CloudSaveLoadHolder();
        startData.completed = DataLoaded;
        JEGameDataSerializer.DeserializeData(startData, GetBytes(cloudDataToWrite));
        JEDataAccess.Save();
        GlobalStatistics.ReadLevelFile();
        newerCloudSaveAvailable = false;
        SetSaveDate();
    }

    public static void DataLoaded(JEGameDataSerializer.CloudSaveLoadHolder h)
    {
        Application.LoadLevel(0);
    }

    /// <summary>
    /// Always returns true.
    /// </summary>
    public bool LoadLatest(string data)
    {
        cloudDataToWrite = data;
        WriteData();
        return true;
    }

    public string saveFileName
    {
        get
        {
            return JEDataAccess.GetString("cloudsaveFileName");
        }
        set
        {
            // Stamps the last save a minute ahead whenever the name changes, which pushes back the
            // next hourly auto-save.
            SetSaveDate(60);
            JEDataAccess.SetString("cloudsaveFileName", value);
        }
    }

    public bool Authenticating
    {
        get
        {
            return mAuthenticating;
        }
    }
    /// <summary>
    /// Has side effects: each read fires isSignedIn or isSignedOut besides returning the state.
    /// </summary>
    public bool Authenticated
    {
        get
        {
            if (UnityEngine.Social.Active.localUser.authenticated)
            {
                OnTriggerExtensions.Trigger(isSignedIn);
                return true;
            }
            OnTriggerExtensions.Trigger(isSignedOut);

            return false;
        }
    }
    bool mAuthenticating = false;
    /// <summary>
    /// Signs the out.
    /// </summary>
    public void SignOut()
    {
        PlayGamesPlatform.Instance.SignOut();
        // Clearing AutoSignIn stops OnEnable from signing in again on the next start.
        AutoSignIn = false;
        mAuthenticating = false;
        OnTriggerExtensions.Trigger(isSignedOut);
    }

    string mAuthProgressMessage = "Authenticating";
    string mAutoSaveName = null;
    /// <summary>
    /// Called whenever the user should try to sign in.
    /// </summary>
    public void Authenticate()
    {
        mAuthenticating = true;
        UnityEngine.Social.localUser.Authenticate(OnAuthenticated);
    }

    public void Init()
    {
        // The static flag makes this run once per process, whichever instance calls it first.
        if (initialized) return;
        Debug.Log("GPG initalized");
        initialized = true;
    }

    #region SelectGUI
    /// <summary>
    /// Only loading is started here; with createNew false it fires onStartedLoading and fetches
    /// from the network.
    /// </summary>
    private void ShowSelectUI(bool createNew)
    {
        saving = createNew;
        Debug.Log("Show Selection UI");
        if(saving) OnTriggerExtensions.Trigger(onStartedSaving);
        else
        {
            OnTriggerExtensions.Trigger(onStartedLoading);
            FetchAll();
        }
    }
    static bool initialized;
    /// <summary>
    /// Saves the current.
    /// </summary>
    /// <remarks>When pressing save game available in settings menu</remarks>
    public void SaveCurrent(bool generateSaveFile = false)
    {
        saving = true;
        saveFileSelected = false;
        if (generateSaveFile)
        {
            // Example of the name pattern: "save" followed by the local time's ToBinary value, so
            // each generated name differs.
            saveFileName = ("save" + System.DateTime.Now.ToBinary());
        }
        OpenSavedGame(saveFileName);
    }

    /// <summary>
    /// Reads the most recently committed cloud save and hands it to CloudData.
    /// </summary>
    public void FetchAll()
    {
        // Reads from the network only, so the cached copy on this device is ignored; any failure
        // or an empty list just ends the loading state.
        PlayGamesPlatform.Instance.SavedGame.FetchAllSavedGames(DataSource.ReadNetworkOnly, (status, games) =>
        {
            if (status != SavedGameRequestStatus.Success || games.Count == 0)
            {
                OnTriggerExtensions.Trigger(onLoadingEnded);
                return;
            }
            ISavedGameMetadata newest = games[0];
            // Keeps the save with the latest modification time; on a tie the earlier entry in the
            // list wins.
            foreach (ISavedGameMetadata game in games)
                if (game.LastModifiedTimestamp > newest.LastModifiedTimestamp) newest = game;
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(newest.Filename, DataSource.ReadNetworkOnly,
                ConflictResolutionStrategy.UseLongestPlaytime, (openStatus, game) => PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, SavedGameRead));
        });
    }

    /// <summary>
    /// onLoadingEnded fires whether or not the read succeeded.
    /// </summary>
    void SavedGameRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status == SavedGameRequestStatus.Success)
            CloudData(GetString(data));
        OnTriggerExtensions.Trigger(onLoadingEnded);
    }
    bool saving = false;
    bool saveFileSelected = false;

    public Texture2D _savedImage;
    /// <summary>
    /// Takes a screenshot lazily on first access and reuses it afterwards.
    /// </summary>
    Texture2D savedImage
    {
        get
        {
            if (_savedImage == null)
                _savedImage = getScreenshot();
            return _savedImage;
        }
    }

    public Texture2D getScreenshot()
    {
        Texture2D image = new Texture2D(1024, 700);
        // Reads the screen's lower left corner, as much of it as fits the 1024 x 700 texture.
        image.ReadPixels(new Rect(0, 0, Mathf.Min(Screen.width, 1024), Mathf.Min(Screen.height, 700)), 0, 0);
        return image;
    }

    void OpenSavedGame(string filename)
    {
        saveFileName = filename;
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime, SavedGameOpened);
    }

    /// <summary>
    /// Each save raises the stored save version, so another device sees the cloud save as newer.
    /// </summary>
    void SavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
    {
        if (status != SavedGameRequestStatus.Success)
        {
            SaveEnded(false);
            return;
        }
        // The version is raised and persisted before serializing, so it stays raised even if the
        // later commit fails.
        int version = JEDataAccess.GetInt("saveVersion", 0) + 1;
        JEDataAccess.SetInt("saveVersion", version);
        JEGameDataSerializer.CloudSaveLoadHolder holder = new JEGameDataSerializer.CloudSaveLoadHolder();
        holder.game = game;
        holder.completed = SerializationCompleted;
        // Room for every section; the unused end stays zero.
        JEGameDataSerializer.SerializeData(holder, version, 0, new byte[16 * 1024]);
    }

    void SerializationCompleted(JEGameDataSerializer.CloudSaveLoadHolder h)
    {
        // Commits with an empty metadata update, so no description or cover image is set.
        PlayGamesPlatform.Instance.SavedGame.CommitUpdate(h.game, new SavedGameMetadataUpdate.Builder().Build(), h.mySaveState,
            (status, game) => SaveEnded(status == SavedGameRequestStatus.Success));
    }

    /// <summary>
    /// Clears working, letting Update resume its auto-save checks, and reports the outcome before
    /// the closing onEndedSaving trigger.
    /// </summary>
    void SaveEnded(bool success)
    {
        working = false;
        saving = false;
        OnTriggerExtensions.Trigger(success ? dataSavedSuccessTrigger : dataSavedFailedTrigger);
        OnTriggerExtensions.Trigger(onEndedSaving);
    }
    #endregion
    #region Datahandling
    /// <summary>
    /// Copies the string's raw UTF-16 code units, two bytes per char; example: "abc" becomes 6
    /// bytes, and GetString turns them back into "abc".
    /// </summary>
    static byte[] GetBytes(string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    /// <summary>
    /// Inverse of GetBytes: every two bytes become one char.
    /// </summary>
    static string GetString(byte[] bytes)
    {
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }
    #endregion
    #region WSA
    /// <summary>
    /// These file helpers store nothing, report no file and return null for reads and listings.
    /// </summary>
    internal static bool SaveFile(string filename, byte[] bytes)
    {
        return false;
    }

    internal static bool HasFile(string filename)
    {
        return false;
    }

    internal static byte[] ReadFile(string filename)
    {
        return null;
    }

    internal static void DeleteFile(string filename)
    {
    }

    internal static string[] GetFiles()
    {
        return null;
    }
    #endregion


    /// <summary>
    /// Clears mAuthenticating on both outcomes; after a success with no stored save name, it
    /// fetches existing cloud saves so that newer data can be offered.
    /// </summary>
    void OnAuthenticated(bool success)
    {
        mAuthenticating = false;
        if (success)
        {
            Debug.Log("Login successful!");
            AutoSignIn = true;
            OnTriggerExtensions.Trigger(isSignedIn);
            if (string.IsNullOrEmpty(saveFileName)) FetchAll();
        }
        else
        {
            OnTriggerExtensions.Trigger(isSignedOut);
            Debug.LogWarning("Failed to sign in with Google Play Games.");
        }
    }

    #endregion
}
