/*
 * Runs an in-game browser for user-made maps held on a remote server. It fetches the map list as
 * gzip-compressed XML, keeps a compressed copy on disk, parses it into MapEntry records, filters
 * and sorts them by settings stored in GameSettings, and draws them as a paged grid with Unity's
 * immediate-mode GUI. Thumbnails and map files are downloaded through two queues that each OnGUI
 * pass drains one item at a time. A busy flag set while a download coroutine runs keeps each kind
 * of download to one at a time. The window's mode depends on which of launchingGame,
 * viewScoresMap, reportMap and playMap is set, tested in that order; the list with its filter
 * panels shows when none is. A rating goes out through a WebClient whose callback leaves its reply
 * in a field that Update moves into the GUI state between passes, and launching a map prepares
 * GameSpace and loads the "Game" scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Linq;

using UnityEngine;


/// <summary>
/// Shown and hidden by switching its own GameObject on and off in Show and ReturnToOrigin. Unity
/// calls OnGUI several times per frame (layout, repaint and input events) only while the object is
/// active, so all queue processing and drawing happen only while the browser is visible.
/// </summary>
public class ColonialSpaceManager : MonoBehaviour {
    // Default width/height of window
    [System.NonSerialized]
    public int WINDOW_WIDTH  = 800;
    [System.NonSerialized]
    public int WINDOW_HEIGHT = 600;
    /// <summary>
    /// Rebuilt on every OnGUI pass. Because its size equals the screen, the centring formula gives
    /// an origin of 0,0; for a 1280 wide screen, 1280/2 - 1280/2 = 0.
    /// </summary>
    private Rect windowRect;
    public Texture background;
    public GUISkin skin;
    /// <summary>
    /// These styles are copied from skins on first use and then kept. bStyle is shared by the
    /// filter panels and every map box, and DrawMapBox changes its margin and padding in place, so
    /// whatever it last set carries over to later users in the same or later passes.
    /// </summary>
    private GUIStyle winStyle;
    private GUIStyle bStyle;
    private GUIStyle tnStyle;
    public Font font;

    /// <summary>
    /// One map as listed by the server's metadata. The caller parses the numeric fields with
    /// int.Parse, which throws on bad text, while rating, number of ratings and thumbnail size
    /// arrive as strings and are parsed here with a fallback of 0.
    /// </summary>
    public class MapEntry {

        public int id;
        public int ts;
        public string guid;
        public string author;
        public string title;
        public int width;
        public int height;
        public string desc;
        public int downloads;
        public int scores;
        public int mediantime;
        public float rating;
        public int numRatings;
        public string topic;

        /// <summary>
        /// Compared with the length of the cached thumbnail file in IsThumbnailCached; a mismatch
        /// makes the thumbnail count as stale and be fetched again.
        /// </summary>
        public int tnSize; // thumbnail size

        /// <summary>
        /// Copies the already-parsed fields as they are. Only the three string arguments that can
        /// legitimately be empty or malformed are parsed here, so one bad rating value does not
        /// stop the whole list from loading.
        /// </summary>
        public MapEntry(int id, int ts, string guid, string author, string title, 
            int width, int height, string desc, int downloads, int scores, int mediantime,
            string rating, string numRatings, 
            string topic, string tnSize) {

            this.id          = id;
            this.ts          = ts;
            this.guid        = guid;
            this.author      = author;
            this.title       = title;
            this.width       = width;
            this.height      = height;
            this.desc        = desc;
            this.downloads   = downloads;
            this.scores      = scores;
            this.mediantime  = mediantime;
            // A failed parse leaves rating at 0.0, which DrawMapBox shows as "NR" and which still
            // passes a Min Rating filter left empty (that filter falls back to 0).
            if (!float.TryParse(rating, out this.rating)) {
                this.rating = 0.0f;
            }
            // Same fallback for the rating count: an empty or non-numeric value counts as 0
            // ratings, so a Num Ratings filter of 1 or more excludes such maps.
            if (!int.TryParse(numRatings, out this.numRatings)) {
                this.numRatings = 0;
            }
            this.topic       = topic;
            if (!int.TryParse(tnSize, out this.tnSize)) {
                this.tnSize = 0;
            }
        }

        /// <summary>
        /// Tests one search token against this map. A token whose first colon is after position 0
        /// is read as qualifier:value, for example "title:moon" or "tag:easy". Only the text
        /// between the first and second colon is used as the value, so "title:a:b" searches titles
        /// for "a".
        /// </summary>
        bool MatchesText(string t) {
            // A colon at index 0, or no colon, skips qualifier handling, so ":moon" is searched
            // for literally in description, author and title.
            if (t.IndexOf(":") > 0) {
                // see if it's author:xxx, tag:xxx, title:xxx, desc:xxx
                string[] parts = t.Split(':');
                // The qualifier is upper-cased, so "Author", "AUTHOR" and "author" are all
                // accepted here.
                string qual = parts[0].ToUpper();
                // Author is the only qualifier that needs an exact match, ignoring case and
                // surrounding spaces; "author:jo" does not match an author named "Joe".
                if (qual == "AUTHOR")
                    return author.Trim().ToUpper() == parts[1].Trim().ToUpper();
                // A tag is a substring of the description preceded by '#', so "tag:easy" matches
                // any description containing "#easy", and also "#easymode", since this is a plain
                // substring search.
                if (qual == "TAG")
                    return desc.IndexOf("#" + parts[1], StringComparison.OrdinalIgnoreCase) >= 0;
                if (qual == "TITLE")
                    return title.IndexOf(parts[1], StringComparison.OrdinalIgnoreCase) >= 0;
                // An unknown qualifier such as "foo:bar" skips all four tests and falls through,
                // so the whole token including the colon is matched as plain text.
                if (qual == "DESC")
                    return desc.IndexOf(parts[1], StringComparison.OrdinalIgnoreCase) >= 0;
            }
            // Plain tokens pass if any one of description, author or title contains them, ignoring
            // case. An empty token, produced by two spaces in a row in the filter box, is found at
            // index 0 in any string and so never rejects a map.
            return desc.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   author.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   title.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0;

        }


        /// <summary>
        /// Applies the whole Text filter box. An empty box lets every map through; otherwise every
        /// space-separated token must match, so "moon tag:easy" needs both.
        /// </summary>
        bool MatchesTextFilter(string textFilter) {
            if (textFilter == null || textFilter == string.Empty)
                return true;

            // The prefix test is case-sensitive and checks the whole string. A filter starting
            // with lowercase "author:" is kept as one token so author names with spaces, such as
            // "author:Jane Doe", are compared whole; "Author:Jane Doe" instead goes to the split
            // below and is matched token by token.
            if (textFilter.StartsWith("author:")) {
                if (!MatchesText(textFilter))
                    return false;
            } else {
                // Splits on single spaces only; tabs or other whitespace stay inside a token.
                string[] parts = textFilter.Split(' ');
                foreach (string t in parts) {
                    if (!MatchesText(t))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decides whether this map appears in the list. Each criterion becomes a boolean and all
        /// of them are combined with AND at the end. The numeric criteria come in as the raw
        /// filter-box text and are parsed here, so an empty or non-numeric box places no limit. The
        /// caller must pass a loaded hidden set; favorites is read only when favoriteFilter is
        /// true.
        /// </summary>
        public bool MeetsFilterCriteria(HashSet<string> hidden, bool hiddenFilter, 
                                        HashSet<string> favorites, bool favoriteFilter, 
                                        bool inprogressFilter, bool completedFilter, bool notPlayedFilter, bool downloadedFilter,
                                        string textFilter, string startNum, 
                                        string minWidth, string maxWidth, 
                                        string minHeight, string maxHeight, string minRating,
                                        bool myRatingsFilter, string minNumRatings) {

            // View Hidden flips the test: with it on, only hidden maps pass; with it off, only
            // maps not in the hidden set pass. No setting shows both at once.
            bool hidden_val;
            if (hiddenFilter)
                hidden_val = hidden.Contains(guid);
            else 
                hidden_val = !hidden.Contains(guid);

            // Favorites is looked up only when the Favorites filter is on, which is why
            // GetMapListFromMetadata can leave the favorites set unloaded otherwise.
            bool fav = (!favoriteFilter || 
                        (favoriteFilter && favorites.Contains(guid)));

            bool text = MatchesTextFilter(textFilter);

            bool status; 

            bool inprog = false;

            // The save-file check is done only when a filter needs it. suppressCreate keeps this
            // read-only test from creating map directories for every listed map.
            if (inprogressFilter || notPlayedFilter) {
                // In progress means not marked complete in MissionStats and a base save file
                // exists for the map's id.
                inprog = !MissionStats.IsMissionComplete(guid) && SaveGameManager.SaveGameExists(GetBaseMapFile(id.ToString(), suppressCreate:true));
            }

            // Each status toggle contributes only when checked; an unchecked toggle adds false so
            // it cannot admit maps by itself.
            bool inprog_val = inprogressFilter   ? inprog : false;
            bool mcomp_val  = completedFilter    ? MissionStats.IsMissionComplete(guid) : false;
            // Not played means neither in progress nor complete. It relies on inprog, which was
            // computed above because notPlayedFilter is set.
            bool mnplay_val = notPlayedFilter    ? !(inprog || MissionStats.IsMissionComplete(guid)) : false;
            // Unlike the status toggles, the Downloaded filter is a plain AND term: off means true
            // for every map.
            bool downl      = downloadedFilter   ? IsMapDownloaded(id.ToString()) : true;

            // With no status toggle checked there is no status restriction. Checked toggles are
            // ORed: Completed plus Not Played shows every map except those in progress.
            if (!inprogressFilter && !completedFilter && !notPlayedFilter) {
                status = true;
            } else {
                status = inprog_val || mcomp_val || mnplay_val;
            }

            // Start # is an upper bound on map id, not a page offset. An empty box becomes
            // int.MaxValue so every id passes; "500" keeps maps with id 500 or lower.
            int startNumVal;
            if (!int.TryParse(startNum, out startNumVal)) {
                startNumVal = int.MaxValue;
            }

            int minWidthVal;
            if (!int.TryParse(minWidth, out minWidthVal)) {
                minWidthVal = 0;
            }

            // Missing width and height bounds become 0 and 9999, so an empty Max Width lets
            // through any map up to 9999 wide.
            int maxWidthVal;
            if (!int.TryParse(maxWidth, out maxWidthVal)) {
                maxWidthVal = 9999;
            }

            int minHeightVal;
            if (!int.TryParse(minHeight, out minHeightVal)) {
                minHeightVal = 0;
            }

            int maxHeightVal;
            if (!int.TryParse(maxHeight, out maxHeightVal)) {
                maxHeightVal = 9999;
            }


            // For example, with startNum "500" a map with id 480 passes and one with id 501 does
            // not.
            bool num = startNumVal >= this.id;
            bool wid = this.width >= minWidthVal &&
                       this.width <= maxWidthVal;
            bool hei = this.height >= minHeightVal &&
                       this.height <= maxHeightVal;

            float minRatingVal;
            if (!float.TryParse(minRating, out minRatingVal)) {
                minRatingVal = 0.0f;
            }

            // Parsed as float and compared with an integer count, so "2.5" is accepted and behaves
            // like 3.
            float numRatingsVal;
            if (!float.TryParse(minNumRatings, out numRatingsVal)) {
                numRatingsVal = 0.0f;
            }

            bool  ratingMet = true;
            // With My Ratings on, the minimum is compared with the player's own rating from
            // MissionStats instead of the server average. A map with no MissionStats record gets
            // -1 and fails even when the Min Rating box is empty (which falls back to 0).
            if (myRatingsFilter) {
                float r = -1;
                MissionStats.MissionData data = MissionStats.GetData(guid);
                if (data != null)
                    r = data.rating;
                ratingMet = r >= minRatingVal;
            } else {
                // The server average is used otherwise; unrated maps have 0 and pass only when the
                // minimum is 0 or empty.
                ratingMet = this.rating >= minRatingVal;
            }

            // num ratings 
            bool numr = this.numRatings >= numRatingsVal;

            // Every criterion must hold; numr is the rating-count check computed just above.
            return hidden_val && downl && fav && status && text && num && wid && hei && ratingMet && numr;
        }
    }

    // How many maps to show per page
    private int                  PAGESIZE                    = 30;

    // scroll offsets in the descriptions
    Dictionary<string, Vector2>  descScrolls                 = new Dictionary<string, Vector2>();
    /// <summary>
    /// Keyed by map id, holding 15 when the map's title wrapped to a second line and 0 otherwise;
    /// DrawMapBox subtracts it from the description height so the box keeps its size. It is filled
    /// during repaint and read on later passes.
    /// </summary>
    Dictionary<int, int>         descHeightShorteners        = new Dictionary<int, int>();

    // Main 'viewing' window scroll bar
    Vector2                      masterScrollPos             = new Vector2(0, 0);

    /// <summary>
    /// Guid to loaded texture. Entries are added by ProcessThumbnailRetrievalList and
    /// RetrieveThumbnailCo, and nothing in this class removes them, so a texture stays cached for
    /// the life of the component.
    /// </summary>
    Dictionary<string, Texture2D>thumbnailCache              = new Dictionary<string, Texture2D>();
    /// <summary>
    /// Maps whose thumbnails DrawMapBox has asked for. ProcessThumbnailRetrievalList takes one
    /// entry per call, loading it from disk or starting a download.
    /// </summary>
    Queue<MapEntry>              thumbnailRetrievalQueue     = new Queue<MapEntry>();
    /// <summary>
    /// Key is the map guid, sent to the server; Value is the id string, used to build the local
    /// file path.
    /// </summary>
    Queue<KeyValuePair<string, string>> mapRetrievalQueue    = new Queue<KeyValuePair<string, string>>();

    /// <summary>
    /// The filter boxes hold raw text and are parsed only inside MeetsFilterCriteria. Show loads
    /// them from GameSettings, and SaveFilters writes them back when filters are applied or
    /// cleared.
    /// </summary>
    string                       textFilter                  = string.Empty;
    string                       startNum                    = string.Empty;
    string                       minWidth                    = string.Empty;
    string                       maxWidth                    = string.Empty;
    string                       minHeight                   = string.Empty;
    string                       maxHeight                   = string.Empty;
    string                       minRating                   = string.Empty;
    string                       minNumRatings               = string.Empty;

    string                       reportReason                = string.Empty;

    /// <summary>
    /// Each flag is set when a download coroutine starts and cleared when it ends. While set, the
    /// matching queue processor does nothing, so at most one thumbnail and one map download run at
    /// once.
    /// </summary>
    bool                         loadThumbnail               = false;
    bool                         loadMap                     = false;
    /// <summary>
    /// A default pair (null key and value) while idle. It lets the detail view show
    /// "Downloading..." for the map whose download is running.
    /// </summary>
    KeyValuePair<string, string> currentMapDownloading       = new KeyValuePair<string, string>();


    /// <summary>
    /// The last successfully parsed map list, read either from the server or from the LastMetaData
    /// file on disk. Every filter or sort change rebuilds mapList from this document without
    /// contacting the server.
    /// </summary>
    XDocument                    metaData;

    /// <summary>
    /// Set true the first time Show(true) runs. Being static, it keeps its value across instances
    /// of this component.
    /// </summary>
    public static bool subsequentShow = false;

    string focusedControl                                    = null;

    /// <summary>
    /// The filtered, sorted maps currently listed. It stays null until metadata has been parsed,
    /// and the grid is drawn only when it is non-null.
    /// </summary>
    List<MapEntry>               mapList                     = null;
    /// <summary>
    /// Loaded lazily from SaveGameManager on first need and written back through it whenever a map
    /// is hidden, favorited, reported or the reverse.
    /// </summary>
    HashSet<String>              hidden                      = null;
    HashSet<String>              favorites                   = null;
    HashSet<string>              reports                     = null;

    bool hiddenFilter                                        = false;
    bool favoriteFilter                                      = false;
    bool inprogressFilter                                    = false;
    bool completedFilter                                     = false;
    bool notPlayedFilter                                     = false;
    bool downloadedFilter                                    = false;

    int  sortBy                                              = 0;   // 0 - newest first, 1 - highest rated first, 2 - most scores first, 3 - largest maps first, 4 - random, 5 - median time
    bool reverseSort                                         = false;
    /// <summary>
    /// Seed for Shuffle. 0 means none chosen yet. Keeping the seed makes the random order repeat
    /// when the list is rebuilt for other reasons, so pages do not reshuffle until Random is
    /// pressed again.
    /// </summary>
    int  randomOrderSeed                                     = 0;
    bool myRatingsFilter                                     = false;               

    /// <summary>
    /// The map shown in detail mode. Setting it to null also drops any rating reply, so the next
    /// map opened starts with a fresh rate widget rather than an old message.
    /// </summary>
    public MapEntry playMap {
        get {
            return _playMap;
        }
        set {
            _playMap = value;
            if (_playMap == null) {
                submitRatingResponse = null;
            }
        }
    }
    private MapEntry _playMap;

    /// <summary>
    /// The map whose report form is open; while set, DoColonialSpaceWindow shows that form instead
    /// of the list.
    /// </summary>
    private MapEntry reportMap;

    /// <summary>
    /// Static, so it keeps its value across instances. Every filter or sort change resets it to 0;
    /// a refresh from the server does not.
    /// </summary>
    static int       currentPage                             = 0;
    /// <summary>
    /// First page number shown in the pager; the &lt;&lt; and &gt;&gt; buttons move it by 10.
    /// </summary>
    int              startPage                               = 0;
    /// <summary>
    /// True while RetrieveMetadataCo runs. It stops a second fetch from starting, hides the grid,
    /// and stops OnGUI from reading the disk cache at the same time.
    /// </summary>
    bool             retrievingMetaData                      = false;
    /// <summary>
    /// Text the server sends in place of a map list when its reply starts with '2'. Nothing in this
    /// class sets it back to null, so once set it replaces the grid for the life of the component.
    /// </summary>
    string           illegitimateMessage                     = null;

    MapEntry viewScoresMap                                   = null;
    bool launchingGame                                       = false;

    /// <summary>
    /// The value selected in the rate widget, 0 meaning no rating ("NR"). Details sets it from the
    /// player's saved rating, and Return, Play, Restart and Load reset it to 0.
    /// </summary>
    int rating                                               = 0;
    /// <summary>
    /// Null means no submission is pending or answered. SubmitRating sets "Submitting...", and
    /// Update replaces it with the server's reply.
    /// </summary>
    string submitRatingResponse;
    /// <summary>
    /// Written only by SubmitRatingCallback, which may run on another thread; Update is the only
    /// reader.
    /// </summary>
    string ratingReply;

    // The rating reply comes on a worker thread; it is taken here, between OnGUI's passes.
    private void Update() {
        // The exchange reads the reply and clears the field in one atomic step, so each reply is
        // taken exactly once even if the callback writes a new one at the same moment.
        string reply = System.Threading.Interlocked.Exchange(ref ratingReply, null);
        if (reply != null) {
            submitRatingResponse = reply;
        }
    }


    /// <summary>
    /// On each pass it first falls back to the disk copy of the last good map list if nothing is
    /// parsed and no fetch is running, for example after a failed fetch. It then draws the
    /// full-screen window and advances both download queues.
    /// </summary>
    private void OnGUI() {
        if (!retrievingMetaData && metaData == null && File.Exists(FileManager.GetColonialSpaceDir() + "LastMetaData")) {
            // The file holds the server's reply exactly as received, still gzip-compressed, so it
            // goes through the same Decompress step as a live reply.
            byte[] dat = File.ReadAllBytes(FileManager.GetColonialSpaceDir() + "LastMetaData");
            metaData = XDocument.Parse(Decompress(dat));
            GetMapListFromMetadata(metaData);
        }

        // Built once, on the first pass, from the assigned skin; later passes reuse the same
        // objects, which DrawMapBox then changes in place.
        if (bStyle == null) {
            bStyle = new GUIStyle(skin.GetStyle("BoxSemiTransparent"));
        }

        if (winStyle == null) {
            winStyle = new GUIStyle(skin.GetStyle("MyWindow"));
        }

        // The window always fills the screen, so a resize takes effect on the next pass.
        WINDOW_HEIGHT = Screen.height;
        WINDOW_WIDTH = Screen.width;
        // Recalculate window location and size in case of screen size change
        windowRect = new Rect(Screen.width / 2 - WINDOW_WIDTH / 2, Screen.height / 2 - WINDOW_HEIGHT / 2, WINDOW_WIDTH, WINDOW_HEIGHT);

        // Draw our window
        GUIUtils.MyWindowWithImage(windowRect, DoColonialSpaceWindow, "Colonial Space", background, winStyle);

        // Both processors run on every OnGUI pass, several times per frame. A thumbnail already on
        // disk is loaded at once without setting loadThumbnail, so several cached thumbnails can
        // load within one frame while network downloads go one at a time.
        ProcessThumbnailRetrievalList();
        ProcessMapRetrievalList();
    }

    /// <summary>
    /// Switches the browser on or off and reloads every persisted filter and sort setting from
    /// GameSettings, discarding unapplied edits in the boxes. View Hidden and the random seed are
    /// not persisted, so they keep their in-memory values. Showing also starts a fresh metadata
    /// fetch.
    /// </summary>
    public void Show(bool show) {
        gameObject.active = show;

        loadThumbnail       = false;
        favoriteFilter      = GameSettings.cs_favoriteFilter;
        inprogressFilter    = GameSettings.cs_inprogressFilter;
        completedFilter     = GameSettings.cs_completedFilter; 
        notPlayedFilter     = GameSettings.cs_notPlayedFilter;
        downloadedFilter    = GameSettings.cs_downloadedFilter;
        textFilter          = GameSettings.cs_textFilter;
        startNum            = GameSettings.cs_startNum;
        minWidth            = GameSettings.cs_minWidth;
        maxWidth            = GameSettings.cs_maxWidth;
        minHeight           = GameSettings.cs_minHeight;
        maxHeight           = GameSettings.cs_maxHeight;
        minRating           = GameSettings.cs_minRating;
        myRatingsFilter     = GameSettings.cs_myRatingsFilter;
        minNumRatings       = GameSettings.cs_minNumRatings;
        sortBy              = GameSettings.cs_sortBy;
        reverseSort         = GameSettings.cs_reverseSort;

        if (show) {
            RetrieveMetadata();
            subsequentShow = true;
        }
    }

    /// <summary>
    /// Handles at most one queued map per call. A disk copy with the expected size is loaded
    /// directly into the cache; anything else starts a download, which pauses this queue until
    /// RetrieveThumbnailCo clears loadThumbnail.
    /// </summary>
    void ProcessThumbnailRetrievalList() {
        if (loadThumbnail)
            return;
        if (thumbnailRetrievalQueue.Count > 0) {
            MapEntry me = thumbnailRetrievalQueue.Dequeue();
            if (IsThumbnailCached(me)) {
                thumbnailCache[me.guid] = GetThumbnailTexture(me.guid);
            } else {
                RetrieveThumbnail(me.guid);
            }
        }
    }

    /// <summary>
    /// Takes one queued request per call. Requests for maps whose file already exists are dropped,
    /// so repeated clicks on Download that queue the same map twice cause one download.
    /// </summary>
    void ProcessMapRetrievalList() {
        if (loadMap)
            return;
        if (mapRetrievalQueue.Count > 0) {
            KeyValuePair<string,string> mrp = mapRetrievalQueue.Dequeue();
            if (!IsMapDownloaded(mrp.Value)) {
                currentMapDownloading = mrp;
                RetrieveMap(mrp.Key, mrp.Value);
            }
        }
    }



    /// <summary>
    /// Hides the browser and clears every detail mode, so the next Show opens on the list. Clearing
    /// playMap also drops the rating reply through its setter.
    /// </summary>
    void ReturnToOrigin() {
        gameObject.active = false;
        playMap = null;
        reportMap = null;
        viewScoresMap = null;
    }


    /// <summary>
    /// Draws the window body. The Return button is placed at a fixed position; the rest is
    /// automatic layout whose mode is chosen by the first set field among launchingGame,
    /// viewScoresMap, reportMap and playMap, with the filter panels and grid shown when none is.
    /// </summary>
    void DoColonialSpaceWindow(int windowID) {
        // Recorded on every pass; this class only stores it.
        focusedControl = GUI.GetNameOfFocusedControl();

        GUIStyle returnStyle                = new GUIStyle(GUI.skin.button);
        returnStyle.margin                  = new RectOffset(0, 0, 2, 0);
        returnStyle.padding                 = new RectOffset(0, 0, 0, 0);
        returnStyle.border                  = new RectOffset(5, 5, 5, 5);
        returnStyle.contentOffset           = new Vector2(-2.0f, 0.0f);
        returnStyle.alignment               = TextAnchor.MiddleCenter;
        returnStyle.fontStyle               = FontStyle.Bold;

        GUI.contentColor = Color.white;

        int rtop = 5;

        // Placed with an absolute rectangle at the top right, so it stays put whatever the layout
        // below does. Returning right after the click skips the rest of this pass on a window that
        // has just been hidden.
        if (GUI.Button(new Rect(Screen.width - 124, rtop, 120, 22), "Return to Origin", returnStyle)) {
            ReturnToOrigin();
            return;
        }

        GUI.contentColor = Color.white;

        // Once OpenFile sets this, only the launching message is drawn until the "Game" scene
        // replaces this one; nothing here clears it.
        if (launchingGame) {
            GUIStyle launchingMissionLabelStyle = new GUIStyle(GUI.skin.label);
            launchingMissionLabelStyle.fontSize = 24;
            launchingMissionLabelStyle.fontStyle = FontStyle.Bold;
            launchingMissionLabelStyle.wordWrap = false;

            GUILayout.FlexibleSpace();

            GUILayout.BeginHorizontal();
            {
                GUILayout.FlexibleSpace();
                GUILayout.Label("Launching Mission...", launchingMissionLabelStyle);
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
        } else if (viewScoresMap != null) {
            // Scores mode: a button to go back, then the selected map's box next to the embedded
            // score list that ScoreViewerManager fills.
            GUILayout.BeginHorizontal();
            {
                GUILayout.FlexibleSpace();
                GUIStyle returnToMapList = new GUIStyle(GUI.skin.button);
                returnToMapList.fontSize = 16;
                returnToMapList.fontStyle = FontStyle.Bold;
                GUI.contentColor = Color.red;
                // Clicking clears viewScoresMap during this pass, so it is tested again below
                // before being drawn.
                if (GUILayout.Button("Return to Map List", returnToMapList, GUILayout.Width(650))) {
                    viewScoresMap = null;
                }
                GUI.contentColor = Color.white;
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();

            // Without this second test, DrawMapBox would receive null in the same pass in which
            // Return to Map List was clicked.
            if (viewScoresMap != null) {

                GUILayout.BeginHorizontal();
                {
                    GUILayout.FlexibleSpace();
                    DrawMapBox(viewScoresMap, false);

                    // Scores were requested by the Scores button in DrawMapBox; this only draws
                    // whatever ScoreViewerManager currently holds.
                    GetComponent<ScoreViewerManager>().DoEmbeddedScoreWindow(400);

                    GUILayout.FlexibleSpace();
                }
                GUILayout.EndHorizontal();
            }
        } else if (reportMap != null) {
            // Report mode draws the map box with the reason box and the Report Map and Return
            // buttons.
            GUILayout.BeginHorizontal();
            {
                GUILayout.FlexibleSpace();
                DrawMapBox(reportMap, false, report:true);
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();

        } else if (playMap != null) {
            // Detail mode: launch=true gives a larger thumbnail, an untruncated title, the play or
            // download controls and, for started maps, the rate widget.
            GUILayout.BeginHorizontal();
            {
                GUILayout.FlexibleSpace();
                DrawMapBox(playMap, true);
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();
        } else {
            // List mode: filter panel, sort panel, pager and grid. Changes to filter boxes and
            // toggles take effect only on Apply Filters, while sort and reverse changes rebuild
            // the list at once.
            GUILayout.BeginHorizontal();
            {
                GUILayout.FlexibleSpace();
                GUILayout.BeginVertical(bStyle, GUILayout.Width(250));
                {
                    GUIStyle mapListRetrieveStyle   = new GUIStyle(GUI.skin.button);
                    mapListRetrieveStyle.fontSize   = 18;
                    mapListRetrieveStyle.fontStyle  = FontStyle.Bold;
                    GUI.contentColor                = new Color(0.9f, 0.95f, 1.0f);

                    // RetrieveMetadata does nothing while a fetch is running, so repeated clicks
                    // start only one request.
                    if (GUILayout.Button("Refresh Map List From Server",mapListRetrieveStyle, GUILayout.Height(25))) {
                        RetrieveMetadata();
                    }

                    GUI.contentColor = Color.white;

                    int rsLabelWidth = 80;

                    GUILayout.BeginHorizontal();
                    {     
                        GUILayout.BeginVertical();
                        {
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Favorites:", GUILayout.Width(rsLabelWidth - 6));
                                favoriteFilter = GUILayout.Toggle(favoriteFilter, string.Empty);
                            }
                            GUILayout.EndHorizontal();

                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("In Progress:", GUILayout.Width(rsLabelWidth - 6));
                                inprogressFilter = GUILayout.Toggle(inprogressFilter, string.Empty);
                            }
                            GUILayout.EndHorizontal();

                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Completed:", GUILayout.Width(rsLabelWidth - 6));
                                completedFilter = GUILayout.Toggle(completedFilter, string.Empty);
                            }
                            GUILayout.EndHorizontal();

                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Not Played:", GUILayout.Width(rsLabelWidth - 6));
                                notPlayedFilter = GUILayout.Toggle(notPlayedFilter, string.Empty);
                            }
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();

                        GUILayout.Space(25);

                        GUILayout.BeginVertical();
                        {
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Start #:", GUILayout.Width(rsLabelWidth));
                                startNum = GUILayout.TextField(startNum, GUILayout.Width(50));
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Text:", GUILayout.Width(rsLabelWidth));
                                textFilter = GUILayout.TextField(textFilter, GUILayout.Width(150));
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Min Rating:", GUILayout.Width(rsLabelWidth));
                                minRating = GUILayout.TextField(minRating, GUILayout.Width(50));
                                myRatingsFilter = GUILayout.Toggle(myRatingsFilter, "My Ratings");
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Num Ratings:", GUILayout.Width(rsLabelWidth));
                                minNumRatings = GUILayout.TextField(minNumRatings, GUILayout.Width(50));
                            }
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();

                        GUILayout.Space(25);

                        GUILayout.BeginVertical();
                        {
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Min Width:", GUILayout.Width(rsLabelWidth));
                                minWidth = GUILayout.TextField(minWidth, GUILayout.Width(50));
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Max Width:", GUILayout.Width(rsLabelWidth));
                                maxWidth = GUILayout.TextField(maxWidth, GUILayout.Width(50));
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Min Height:", GUILayout.Width(rsLabelWidth));
                                minHeight = GUILayout.TextField(minHeight, GUILayout.Width(50));
                            }
                            GUILayout.EndHorizontal();
                            GUILayout.BeginHorizontal();
                            {
                                GUILayout.Label("Max Height:", GUILayout.Width(rsLabelWidth));
                                maxHeight = GUILayout.TextField(maxHeight, GUILayout.Width(50));
                            }
                            GUILayout.EndHorizontal();
                        }
                        GUILayout.EndVertical();
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.Label("Downloaded:", GUILayout.Width(rsLabelWidth - 6));
                        downloadedFilter = GUILayout.Toggle(downloadedFilter, string.Empty);

                        int numMaps = 0;
                        if (mapList != null)
                            numMaps = mapList.Count;

                        GUILayout.FlexibleSpace();
                        GUILayout.Space(10);
                        GUI.contentColor = new Color(0.8f, 0.85f, 1f);
                        // The count shown is the size of the list from the last applied filters,
                        // not the number of maps on the server.
                        if (GUILayout.Button("Apply Filters (" + numMaps.ToString() + ")", GUILayout.Width(150))) {
                            // Saves first so the settings persist even if the rebuild throws. The
                            // page goes back to 0 because the old page number may point past the
                            // new list's end.
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }

                        GUI.contentColor = new Color(1f, 1f, 0.5f);
				
                        // Resets every filter, including View Hidden and My Ratings, then saves
                        // and rebuilds. The sort order and Reverse are left as they were.
                        if (GUILayout.Button("Clear", GUILayout.Width(90))) {
                            hiddenFilter = false;
                            favoriteFilter = false;
                            inprogressFilter = false;
                            completedFilter = false;
                            notPlayedFilter = false;
                            downloadedFilter = false;
                            startNum = string.Empty;
                            textFilter = string.Empty;
                            minRating = string.Empty;
                            myRatingsFilter = false;
                            minWidth = string.Empty;
                            maxWidth = string.Empty;
                            minHeight = string.Empty;
                            maxHeight = string.Empty;
                            minNumRatings = string.Empty;

                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }

                        GUI.contentColor = Color.white;

                        GUILayout.Space(10);
                        GUILayout.Label("View Hidden:", GUILayout.Width(78));
                        // Not persisted by SaveFilters and, like the other toggles, applied only
                        // on the next rebuild.
                        hiddenFilter = GUILayout.Toggle(hiddenFilter, string.Empty);
                    }
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();

                GUILayout.BeginVertical(bStyle, GUILayout.Width(150));
                {
                    GUIStyle orderBy                = new GUIStyle(GUI.skin.label);                   
                    orderBy.fontStyle               = FontStyle.Bold;
                    orderBy.margin                  = new RectOffset(2, 2, 0, 0);
                    orderBy.padding                 = new RectOffset(0, 0, 4, 0);
                    orderBy.wordWrap                = false;

                    GUIStyle revStyle               = new GUIStyle(GUI.skin.toggle);
                    revStyle.fontStyle = FontStyle.Bold;
                    revStyle.margin = new RectOffset(2, 2, 0, 0);
                    revStyle.padding = new RectOffset(15, 0, 4, 0);
                    revStyle.wordWrap = false;

                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.FlexibleSpace();
                        GUILayout.Label("Sort Order", orderBy);
                        GUILayout.FlexibleSpace();
                        GUI.contentColor = new Color(1f, 1f, 0.7f);
                        // GUILayout.Toggle returns the new state, so comparing it with the
                        // previous value is how a click is detected; a click rebuilds and saves at
                        // once.
                        bool wasReverseSort = reverseSort;
                        reverseSort = GUILayout.Toggle(reverseSort, "Reverse", revStyle);
                        if (wasReverseSort != reverseSort) {
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }

                        GUI.contentColor = Color.white;
                    }
                    GUILayout.EndHorizontal();

                    // Used as radio buttons: a toggle returns true when already selected or just
                    // clicked, and the inner check rebuilds only on a real change. Clicking the
                    // selected option returns false and is ignored, so one option always stays
                    // selected.
                    if (GUILayout.Toggle(sortBy == 0, "Newest")) {
                        if (sortBy != 0) {
                            sortBy = 0;
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }
                    }
                    if (GUILayout.Toggle(sortBy == 1, "Rating")) {
                        if (sortBy != 1) {
                            sortBy = 1;
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }
                    }
                    if (GUILayout.Toggle(sortBy == 2, "Scores")) {
                        if (sortBy != 2) {
                            sortBy = 2;
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }
                    }
                    if (GUILayout.Toggle(sortBy == 5, "Median Time")) {
                        if (sortBy != 5) {
                            sortBy = 5;
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }
                    }
                    if (GUILayout.Toggle(sortBy == 3, "Size")) {
                        if (sortBy != 3) {
                            sortBy = 3;
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }
                    }
                    GUILayout.BeginHorizontal();
                    {
                        // Choosing the random toggle keeps the current seed, so the previous
                        // random order comes back; GetMapListFromMetadata picks a seed only if
                        // none exists yet.
                        if (GUILayout.Toggle(sortBy == 4, string.Empty)) {
                            if (sortBy != 4) {
                                sortBy = 4;
                                SaveFilters();
                                GetMapListFromMetadata(metaData);
                                currentPage = 0;
                            }
                        }
                        // Unlike the toggle, this button always picks a new seed and reshuffles,
                        // even when random order is already selected.
                        if (GUILayout.Button("Random")) {
                            // A hash of a new Guid serves as a seed. If it happens to be 0,
                            // GetMapListFromMetadata replaces it, since 0 means "no seed yet"
                            // there.
                            randomOrderSeed = System.Guid.NewGuid().GetHashCode();
                            sortBy = 4;
                            SaveFilters();
                            GetMapListFromMetadata(metaData);
                            currentPage = 0;
                        }
                        GUILayout.FlexibleSpace();
                    }
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();

                GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();

            // While the list is being fetched the filter panels stay usable but the pager and grid
            // are replaced by a status line.
            if (retrievingMetaData) {
                GUIStyle retrievingStyle = new GUIStyle(GUI.skin.label);
                retrievingStyle.fontSize = 16;
                retrievingStyle.fontStyle = FontStyle.Bold;
                retrievingStyle.wordWrap = false;

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUI.contentColor = Color.green;
                GUILayout.Label("Retrieving Map List from Server...", retrievingStyle);
                GUI.contentColor = Color.white;
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                return;
            }

            // Shows the server's message in place of the list, using the same look as the
            // retrieving line but with wrapping for long text.
            if (illegitimateMessage != null) {
                GUIStyle retrievingStyle = new GUIStyle(GUI.skin.label);
                retrievingStyle.fontSize = 16;
                retrievingStyle.fontStyle = FontStyle.Bold;
                retrievingStyle.wordWrap = true;

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUI.contentColor = Color.green;
                GUILayout.Label(illegitimateMessage, retrievingStyle);
                GUI.contentColor = Color.white;
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                return;
            }

            if (mapList != null) {

                // Works out how many 430-pixel-wide boxes fit. Each column needs 439 pixels, each
                // row 213 plus 2 of spacing, and 212 pixels of height are kept for the panels and
                // pager. On a 1920x1080 screen: 1920/439 = 4 columns, (1080-212)/215 = 4 rows, so
                // 16 maps per page.
                int boxHeight = 213;
                int otherHeight = 80 + 132;
                int slop = 2;

                int numHoriz = Screen.width / 439;
                int numVert = (Screen.height - otherHeight) / (boxHeight + slop);
                // A screen narrower than 439 or too short for one row draws no grid. This also
                // keeps PAGESIZE from being 0 in the divisions below.
                if (numHoriz <= 0 || numVert <= 0)
                    return;
                // The last row does not need the 2-pixel spacing, so one more row is added when
                // the leftover height is 213 or 214. For 855 pixels of height: 643 available,
                // 643/215 = 2 rows with 213 left over, so 3 rows.
                if ((boxHeight + slop) * numVert + boxHeight <= Screen.height - otherHeight) {
                    ++numVert;
                }
                // PAGESIZE is recomputed on every pass, so a resize changes page boundaries at
                // once while currentPage keeps its number.
                PAGESIZE = numVert * numHoriz;

                GUIStyle pageStyle                      = new GUIStyle(GUI.skin.button);
                pageStyle.margin = new RectOffset(0, 2, 0, 0);
                pageStyle.padding = new RectOffset(0, 0, 0, 0);
                pageStyle.contentOffset = new Vector2(-1.0f, 0f);

                GUILayout.BeginHorizontal();
                {
                    GUILayout.FlexibleSpace();

                    // Rounds up: 17 maps at 16 per page gives 1 full page plus 1 for the single
                    // leftover map, so 2 pages.
                    int numPages = mapList.Count / PAGESIZE + ((mapList.Count % PAGESIZE) != 0 ? 1: 0);

                    int windowPageNumWidth = (Screen.width - 10) / 29;

                    // At most 20 page buttons are shown starting at startPage; << and >> move this
                    // window by 10.
                    int numPageNumsToShow = 20;

                    if (startPage > 0) {
                        if (GUILayout.Button("<<", pageStyle, GUILayout.Width(54))) {
                            startPage -= 10;
                            if (startPage < 0)
                                startPage = 0;
                        }
                    } else {
                        // Keeps the buttons in the same place whether or not << is drawn: 54 for
                        // the button plus its 2-pixel right margin.
                        GUILayout.Space(54+2);
                    }

                    // Draws buttons from startPage up to whichever is smaller, numPages or
                    // startPage + 20; the current page is drawn green.
                    for (int i = startPage; i < ((numPages < startPage + numPageNumsToShow) ? numPages: startPage + numPageNumsToShow); ++i) {
                        if (currentPage == i) {
                            GUI.contentColor = Color.green;
                        } else {
                            GUI.contentColor = Color.white;
                        }
                        if (GUILayout.Button((i+1).ToString(), pageStyle, GUILayout.Width(25 + 2))) {
                            currentPage = i;
                        }
                        GUI.contentColor = Color.white;
                    }

                    // With 35 pages, >> moves the window from 0 (pages 1 to 20) to 10, then to 20,
                    // which is clamped to 35-20 = 15 so the last button is page 35. The button
                    // only appears while pages remain past the window, so the clamp never produces
                    // a negative start.
                    if (startPage + numPageNumsToShow < numPages) {
                        if (GUILayout.Button(">>", pageStyle, GUILayout.Width(54))) {
                            startPage += 10;
                            if (startPage > numPages - numPageNumsToShow)
                                startPage = numPages - numPageNumsToShow;
                        }
                    } else {
                        GUILayout.Space(54+2);
                    }

                    GUILayout.FlexibleSpace();
                }
                GUILayout.EndHorizontal();
                // If currentPage points past the end, for example after a refresh shrinks the
                // list, firstBox is not below lastBoxP1 and no boxes are drawn until a page button
                // is pressed.
                int firstBox = currentPage * PAGESIZE;
                int lastBoxP1 = currentPage * PAGESIZE + PAGESIZE;
                if (lastBoxP1 > mapList.Count)
                    lastBoxP1 = mapList.Count;

                // Steps a row at a time; the inner test leaves the final row short when the page
                // ends mid-row.
                for (int i = firstBox; i < lastBoxP1; i += numHoriz) {
                    GUILayout.BeginHorizontal();
                    {
                        GUILayout.FlexibleSpace();
                        for (int j = 0; j < numHoriz; ++j) {
                            if (i + j < lastBoxP1) {
                                DrawMapBox(mapList[i + j], false);
                                GUILayout.Space(1);
                            }
                        }
                        GUILayout.FlexibleSpace();
                    }
                    GUILayout.EndHorizontal();
                }

            }
        }
    }


    /// <summary>
    /// Draws the rating row: labels "NR" and 1 to 10 above a row of toggles, then a Submit button
    /// or the server's reply. Colours come from GetRatingColor.
    /// </summary>
    void DrawRateWidget(MapEntry me) {
        GUIStyle rateLabelStyle = new GUIStyle(GUI.skin.label);
        rateLabelStyle.margin = new RectOffset(1, 1, 0, 2);
        rateLabelStyle.padding = new RectOffset(3, 0, 6, 0);
        rateLabelStyle.alignment = TextAnchor.LowerLeft;
        rateLabelStyle.fontStyle = FontStyle.Bold;
        rateLabelStyle.wordWrap = false;

        GUIStyle rateMessageStyle = new GUIStyle(GUI.skin.label);
        rateMessageStyle.margin = new RectOffset(1, 1, 0, 2);
        rateMessageStyle.padding = new RectOffset(3, 0, 6, 0);
        rateMessageStyle.alignment = TextAnchor.LowerLeft;
        rateMessageStyle.fontStyle = FontStyle.Bold;
        rateMessageStyle.wordWrap = true;

        GUIStyle smlStyle = new GUIStyle();
        smlStyle.fontSize = 8;
        smlStyle.margin = new RectOffset(0, 0, 0, 0);
        smlStyle.padding = new RectOffset(0, 0, 0, 0);
        smlStyle.normal.textColor = Color.white;
        smlStyle.alignment = TextAnchor.LowerLeft;

        GUIStyle toggleStyle = new GUIStyle(GUI.skin.GetStyle("Toggle"));
        toggleStyle.margin                  = new RectOffset(0, 0, 0, 0);
        toggleStyle.padding                 = new RectOffset(0, 0, 0, 0);
        toggleStyle.alignment               = TextAnchor.UpperLeft;

        // The group nesting depends on submitRatingResponse, so it must be the same in the layout
        // and repaint passes of a frame. That is why the reply from the network is moved in only
        // from Update.
        if (submitRatingResponse != null) {
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.BeginHorizontal();
        } else {
            GUILayout.BeginHorizontal(GUI.skin.box);
        }
        GUILayout.FlexibleSpace();
        GUILayout.Label("Rate Map:", rateLabelStyle, GUILayout.Width(70));
        GUILayout.BeginVertical(GUILayout.Width(100));
        GUILayout.BeginHorizontal();

        GUILayout.Space(2);

        // Eleven labels for values 0 to 10. Value 0 is shown as "NR", with 3 extra pixels after it
        // to line up with the toggles below.
        for (int i = 0; i <= 10; ++i) {
            string num = (i == 0 ? "NR" : i.ToString());
            GUILayout.Label(num, smlStyle, GUILayout.Width(15));
            if (i == 0) {
                GUILayout.Space(3);
            }
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        // The toggles work as radio buttons: clicking one selects its value, and clicking the
        // selected one returns false, which leaves rating unchanged.
        for (int i = 0; i <= 10; ++i) {
            if (i > 0)
                GUI.color = GetRatingColor(i);

            if (GUILayout.Toggle(rating == i,
                            string.Empty, 
                            toggleStyle, 
                            GUILayout.Width(15))) {
                rating = i;
            }
            GUI.color = Color.white;
        }       
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();

        if (submitRatingResponse == null) {
            // Submit appears only for a real rating from 1 to 10. The 57-pixel space in its place
            // keeps the row the same width when "NR" is selected.
            if (rating > 0) {
                GUI.color = GetRatingColor(rating);
                if (GUILayout.Button("Submit")) {
                    SubmitRating(me.guid, FileManager.GetKey(), GameSettings.userName, GameSettings.groupName, rating);
                }
                GUI.color = Color.white;
            } else {
                GUILayout.Space(57);
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        } else {
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // SubmitRatingCallback turns a success reply into "Submitted". The map box is closed
            // and the list fetched again so the updated average shows; clearing playMap also
            // clears this reply through its setter.
            if (submitRatingResponse.ToUpper().StartsWith("SUBMITTED")) {
                playMap = null; // close map box
				RetrieveMetadata();
            } else {         
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                // Replies longer than 20 characters use the wrapping style so they do not widen
                // the box.
                if (submitRatingResponse.Length > 20) {
                    GUILayout.Label(submitRatingResponse, rateMessageStyle);
                } else {
                    GUILayout.Label(submitRatingResponse, rateLabelStyle);
                }
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            GUI.contentColor = Color.white;
            GUILayout.EndVertical();
        }
    }

    /// <summary>
    /// Scales the rating from 1 to 10 onto a colour. rn goes from 0 at rating 1 to 0.5 at rating
    /// 10, giving (1, 0.5, 0) for 1, (0.75, 0.75, 0) for 5.5 and (0.5, 1, 0) for 10.
    /// </summary>
    Color GetRatingColor(float rating) {
        float rn = ((rating - 1.0f) / 9.0f) * 0.5f;
        return new Color(1 - rn, 0.5f+rn, 0);
    }

    /// <summary>
    /// The same steps as the Apply Filters button, in a method with no parameters so it can be
    /// started by name through Invoke.
    /// </summary>
    void ApplyFilters() {
        SaveFilters();
        GetMapListFromMetadata(metaData);
        currentPage = 0;
    }

    /// <summary>
    /// Draws one map's box: a 430-wide column of details with the thumbnail beside it. launch
    /// selects the detail-view variant and report adds the report form; with neither, the compact
    /// grid version with a Details button is drawn. It also queues the thumbnail for loading the
    /// first time the map is drawn.
    /// </summary>
    void DrawMapBox(MapEntry me, bool launch, bool report = false) {
        if (tnStyle == null) {
            tnStyle = new GUIStyle(GUI.skin.box);
            tnStyle.stretchWidth = true;
            tnStyle.stretchHeight = true;
        }

        GUIStyle returnStyle                  = new GUIStyle(GUI.skin.button);
        returnStyle.margin                    = new RectOffset(0, 0, 2, 2);
        returnStyle.padding                   = new RectOffset(0, 0, 0, 0);
        returnStyle.contentOffset             = new Vector2(-1.0f, 0.0f);

        // Queue membership compares MapEntry references, since the class does not override Equals.
        if (!thumbnailCache.ContainsKey(me.guid) && !thumbnailRetrievalQueue.Contains(me)) {
            thumbnailRetrievalQueue.Enqueue(me);
        }

        // Changes the shared style in place. It is set again here on each call because the
        // thumbnail column below changes the same object.
        bStyle.margin = new RectOffset(3, 3, 2, 2);
        bStyle.padding = new RectOffset(0, 0, 0, 0);

        GUILayout.BeginVertical(bStyle, GUILayout.Width(430));
        {
            GUIStyle mapLabelStyle              = new GUIStyle(GUI.skin.label);
            mapLabelStyle.margin                = new RectOffset(1, 1, 0, 2);
            mapLabelStyle.padding               = new RectOffset(3, 0, 0, 0);
            mapLabelStyle.alignment             = TextAnchor.LowerLeft;
            mapLabelStyle.fontStyle             = FontStyle.Bold;
            mapLabelStyle.wordWrap              = false;
            GUIStyle whiteLabelWrapStyle        = new GUIStyle(GUI.skin.label);
            whiteLabelWrapStyle.fontSize        = 13;
            whiteLabelWrapStyle.fontStyle       = FontStyle.Bold;
            whiteLabelWrapStyle.alignment       = TextAnchor.UpperLeft;
            whiteLabelWrapStyle.padding         = new RectOffset(3, 0, 0, 0);
            whiteLabelWrapStyle.margin          = new RectOffset(1, 1, 0, 2);
            GUIStyle favToggleStyle             = new GUIStyle(GUI.skin.toggle);
            favToggleStyle.padding              = new RectOffset(10, 5, 0, 0);
            favToggleStyle.margin               = new RectOffset(0, 0, 0, 0);
            favToggleStyle.overflow             = new RectOffset(-1, 0, 0, 0);
            GUILayout.Space(1);
            mapLabelStyle.fontSize = 13;
            // mcomplete is 2 when MissionStats has a record and marks the map complete, 1 when
            // only a base save file exists, and 0 otherwise. It colours the id and the status
            // line, and a value above 0 shows the rate widget in detail mode.
            MissionStats.MissionData missionData = MissionStats.GetData(me.guid);
            int mcomplete;
            if (missionData != null && MissionStats.IsMissionComplete(me.guid)) {
                mcomplete = 2;
            } else if (SaveGameManager.SaveGameExists(GetBaseMapFile(me.id.ToString(), suppressCreate:true))) {
                mcomplete = 1;
            } else {
                mcomplete = 0;
            }

            GUILayout.BeginHorizontal();
            {
                Color heading = new Color(0.6f, 0.75f, 0.9f);
                GUILayout.BeginVertical();
                {
                    int hdgWidth = 55;
                    GUILayout.BeginHorizontal();
                    // ID
                    {
                        GUI.contentColor = heading;
                        GUILayout.Label("Map #:", mapLabelStyle, GUILayout.Width(hdgWidth));

                        if (mcomplete == 2)
                            GUI.contentColor = Color.green;
                        else if (mcomplete == 1)
                            GUI.contentColor = Color.yellow;
                        else
                            GUI.contentColor = Color.gray;

                        GUILayout.Label(me.id.ToString(), mapLabelStyle, GUILayout.Width(40));
                        GUILayout.Space(5);
                        GUI.contentColor = Color.white;

                        GUILayout.Label("[" + me.width + "x" + me.height + "]", mapLabelStyle);

                        GUILayout.FlexibleSpace();

                        // Loaded here too because GetMapListFromMetadata loads favorites only when
                        // the Favorites filter is on.
                        if (hidden == null)
                            hidden = SaveGameManager.LoadHidden();

                        if (favorites == null)
                            favorites = SaveGameManager.LoadFavorites();

                        // A change is applied to the set and saved at once, but the list is not
                        // rebuilt, so with the Favorites filter on an unfavorited map stays listed
                        // until filters are applied again.
                        bool cur = favorites.Contains(me.guid);
                        GUI.color = Color.green;
                        bool newval = GUILayout.Toggle(cur, string.Empty, favToggleStyle);
                        GUI.color = Color.white;
                        if (newval && !cur) {
                            favorites.Add(me.guid);
                        }
                        if (!newval && cur) {
                            favorites.Remove(me.guid);
                        }
                        if (cur != newval) {
                            SaveGameManager.SaveFavorites(favorites);
                        }
                        GUI.contentColor = heading;
                        GUILayout.Label("Fav", mapLabelStyle, GUILayout.Width(25));
                        GUI.contentColor = Color.white;
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    // TITLE
                    {
                        GUI.contentColor = heading;
                        GUILayout.Label("Title:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        GUI.contentColor = Color.white;
                        GUI.contentColor = new Color(0.7f, 0.75f, 0.9f);
                        string title = me.title;
                        // In the grid, titles over 28 characters become the first 25 plus "...",
                        // 28 characters in all. In detail view the full title is shown and may
                        // wrap.
                        if (!launch && title.Length > 28)
                            title = title.Substring(0, 25) + "...";
                        GUILayout.Label(title, mapLabelStyle);
                        // hack around not being able to tell when the title gets rendered
                        // this gets rendered once the title exists and, poof, works!
                        // Can't do this in the layout/refresh event because the rect isn't calculated yet
                        if (Event.current.type == EventType.repaint) {
                            // A label taller than 15 pixels means the title took two lines. The
                            // description area is then shortened by 15 pixels (77 down to 62 in
                            // the grid), which takes effect on later passes.
                            Rect lblRect = GUILayoutUtility.GetLastRect();
                            if (lblRect.height > 15.0f) {
                                descHeightShorteners[me.id] = 15;
                            } else {
                                descHeightShorteners[me.id] = 0;
                            }
                        }
                        GUI.contentColor = Color.white;
                    }
                    GUILayout.EndHorizontal();

                    GUI.contentColor = heading;
                    GUILayout.BeginHorizontal();
                    // AUTHOR
                    {
                        GUILayout.Label("Author:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        // The hit area is the "Author:" label widened to 240 pixels so it also
                        // covers the name drawn next to it; hovering turns the name green.
                        Rect lastRect = GUILayoutUtility.GetLastRect();
                        lastRect.width = 240;
                        if (lastRect.Contains(Event.current.mousePosition)) {
                            if (Event.current.type == EventType.MouseUp) {
                                // The filter becomes one "author:" token, which MatchesTextFilter
                                // compares with the whole author name.
                                textFilter = "author:" + me.author;
                                // The rebuild is delayed by 0.05 s so the map list is not replaced
                                // while this pass is still drawing entries from it.
                                Invoke("ApplyFilters", .05f);
                            }
                            GUI.contentColor = Color.green;
                        } else {
                            GUI.contentColor = Color.white;
                        }
                        GUILayout.Label(me.author, mapLabelStyle);
                        GUI.contentColor = Color.white;
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    // COMPLETE RATING
                    {
                        GUI.contentColor = heading;
                        GUILayout.Label("Status:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        GUI.contentColor = Color.white;

                        if (mcomplete == 2) {
                            GUI.contentColor = Color.green;

                            // Shows completion time and score. The time is divided by 30 before
                            // formatting, as the median time is below.
                            string statusMessageComplete = 
                                GameSpace.GetTimeStringNoFrac(missionData.completionTime / 30.0f) + " / " + missionData.score.ToString();

                            GUILayout.Label(statusMessageComplete, mapLabelStyle, GUILayout.Width(100));
                            GUI.contentColor = Color.white;
                        } else if (mcomplete == 1) {
                            GUI.contentColor = Color.yellow;
                            GUILayout.Label("IN PROGRESS", mapLabelStyle, GUILayout.Width(100));
                            GUI.contentColor = Color.white;
                        } else {
                            GUI.contentColor = Color.gray;
                            GUILayout.Label("Not Played", mapLabelStyle, GUILayout.Width(100));
                            GUI.contentColor = Color.white;
                        }

                        GUILayout.FlexibleSpace();
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    // ~TIME
                    {
                        GUI.contentColor = heading;
                        GUILayout.Label("~Time:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        GUI.contentColor = Color.white;
                        GUILayout.Label(GameSpace.GetTimeStringNoFrac(me.mediantime / 30.0f), mapLabelStyle);
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    // RATING
                    {
                        GUI.contentColor = heading;
                        GUILayout.Label("Rating:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        GUI.contentColor = Color.white;
                        // Server average in its rating colour, or "NR" when 0.
                        if (me.rating > 0)
                            GUI.contentColor = GetRatingColor(me.rating);
                        GUILayout.Label(me.rating == 0 ? "NR" : me.rating.ToString(), mapLabelStyle);
                        GUILayout.Space(15);
                        GUI.contentColor = heading;
                        GUILayout.Label("Num:", mapLabelStyle, GUILayout.Width(35));
                        GUI.contentColor = Color.white;
                        GUILayout.Label(me.numRatings.ToString(), mapLabelStyle);
                        GUILayout.Space(20);
                        // The player's own rating appears only when it is above 0.
                        if (missionData != null && missionData.rating > 0) {
                            string myrating = missionData.rating == 0 ? "N" : missionData.rating.ToString();
                            GUI.contentColor = heading;
                            GUILayout.Label("Mine:", mapLabelStyle, GUILayout.Width(37));
                            GUI.contentColor = Color.white;
                            if (missionData.rating > 0)
                                GUI.contentColor = GetRatingColor(missionData.rating);
                            GUILayout.Label(myrating, mapLabelStyle, GUILayout.Width(20));
                            GUI.contentColor = Color.white;
                        }
                        GUILayout.FlexibleSpace();
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    // SCORES
                    {
                        GUI.contentColor = heading;
                        GUILayout.Label("Scores:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        GUI.contentColor = Color.white;
                        GUILayout.Label(me.scores.ToString(), mapLabelStyle);
                        GUILayout.FlexibleSpace();

                        returnStyle.fontSize = 12;
                        // Switches to scores mode for this map and asks ScoreViewerManager on the
                        // same GameObject to fetch its scores.
                        if (GUILayout.Button("Scores", returnStyle, GUILayout.Width(50))) {
                            viewScoresMap = me;
                            GetComponent<ScoreViewerManager>().RetrieveScores(me.guid);
                        }
                        GUILayout.Space(90);
                    }
                    GUILayout.EndHorizontal();

                    GUILayout.BeginHorizontal();
                    // DOWNLOADS
                    {
                        GUI.contentColor = heading;
                        GUILayout.Label("DLoads:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        GUI.contentColor = Color.white;
                        GUILayout.Label(me.downloads.ToString(), mapLabelStyle);
                        GUILayout.FlexibleSpace();
                        returnStyle.fontSize = 12;
                        // Opens the map's forum topic in the system browser, using the topic value
                        // from the metadata.
                        if (GUILayout.Button("Forum", returnStyle, GUILayout.Width(50))) {
                            Application.OpenURL("http://mapserver.example/forums/index.php?topic=" + me.topic);
                        }
                        GUILayout.Space(90);
                    }
                    GUILayout.EndHorizontal();

                    GUI.contentColor = heading;
                    GUILayout.BeginHorizontal();
                    // DESC
                    {
                        GUILayout.Label("Desc:", mapLabelStyle, GUILayout.Width(hdgWidth));
                        GUI.contentColor = Color.white;

                        // Scroll positions are kept per guid, so each box keeps its own
                        // description scroll across passes.
                        if (!descScrolls.ContainsKey(me.guid)) {
                            descScrolls[me.guid] = new Vector2(0,0);
                        }
                        GUILayout.BeginVertical(GUILayout.Width(180));
                        // In detail view the description height follows screen height: 200 at 600
                        // pixels or less, 300 below 768, otherwise 375. The grid uses 77 minus any
                        // title shortener.
                        int rpos = 375;
                        if (Screen.height <= 600) {
                            rpos = 200;
                        } else if (Screen.height < 768) {
                            rpos = 300;
                        }
                        int hPos = 77;
                        if (descHeightShorteners.ContainsKey(me.id)) {
                            hPos -= descHeightShorteners[me.id];
                        }
                        descScrolls[me.guid] = GUILayout.BeginScrollView(descScrolls[me.guid], 
                                                                         launch ? GUILayout.Height(rpos) : GUILayout.Height(hPos));
                        GUILayout.Label(me.desc, whiteLabelWrapStyle);
                        GUILayout.EndScrollView();
                        GUILayout.Space(1);
                        GUILayout.EndVertical();
                    }
                    GUILayout.EndHorizontal();
                }
                GUILayout.EndVertical();

                GUILayout.BeginVertical();
                {
                    bStyle.margin = new RectOffset(3, 3, 7, 3);
                    bStyle.padding = new RectOffset(0, 0, 0, 0);
                    // Square thumbnail, 180 in the grid. In detail view it is 340, 440 or 512
                    // using the same screen-height bands as the description.
                    int tnWidth = 180;
                    if (launch) {
                        if (Screen.height <= 600) {
                            tnWidth = 340;
                        } else if (Screen.height < 768) {
                            tnWidth = 440;
                        } else {
                            tnWidth = 512;
                        }
                    }
                    if (thumbnailCache.ContainsKey(me.guid)) {
                        Texture2D tn = thumbnailCache[me.guid];
                        // An empty box reserves the space; the texture is then drawn inset 4
                        // pixels on each side of that box's rectangle, scaled to fit without
                        // distortion.
                        GUILayout.Box(string.Empty, tnStyle, GUILayout.Width(tnWidth), GUILayout.Height(tnWidth));
                        Rect lr = GUILayoutUtility.GetLastRect();
                        Rect drawRect = new Rect(lr.x+4, lr.y+4, tnWidth-8, tnWidth-8);
                        GUI.DrawTexture(drawRect, tn, ScaleMode.ScaleToFit);
                    } else {
                        // Placeholder until the thumbnail reaches the cache.
                        GUILayout.Box("...", bStyle, GUILayout.Width(tnWidth), GUILayout.Height(tnWidth));                                  
                    }

                    if (!launch && !report) {
                        GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        // The Details button is green when the map file is already on disk.
                        if (IsMapDownloaded(me.id.ToString())) {
                            GUI.contentColor = Color.green;
                        } else {
                            GUI.contentColor = Color.white;
                        }

                        returnStyle.fontSize = 16;
                        // Opens detail view for this map and starts the rate widget at the
                        // player's saved rating, or "NR" if there is none.
                        if (GUILayout.Button("Details", returnStyle, GUILayout.Width(100))) {
                            viewScoresMap = null;
                            playMap = me;
                            if (missionData != null) {
                                rating = missionData.rating;
                            } else {
                                rating = 0;
                            }
                        }
                        GUI.contentColor = Color.white;
                        GUILayout.FlexibleSpace();

                        GUILayout.EndHorizontal();

                    }
                }
                GUILayout.EndVertical();
            }
            GUILayout.EndHorizontal();

            if (report) {
                // Report form. The reason typed here is kept in reportReason and sent by
                // ReportMapCo.
                GUILayout.Label("Reporting a map notifies Northwind Games that this map contains inappropriate content.  " +
                    "ONLY RERPORT MAPS THAT CONTAIN OFFENSIVE AND/OR INAPPROPRIATE CONTENT.  " +
                    "Do not report a map if your don't like it, or can't finish it.");


                GUILayout.Label("Specify a reason for reporting the map:");
                reportReason = GUILayout.TextArea(reportReason, GUILayout.Height(50));
            }

            // Loaded on first use; this set decides whether a map shows the Report button or the
            // "Reported" label.
            if (reports == null)
                reports = SaveGameManager.LoadReports();

            GUILayout.BeginHorizontal();
            returnStyle.fontSize = 16;
            GUILayout.FlexibleSpace();

            if (report) {
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("Report Map", returnStyle, GUILayout.Width(100))) {
                    // This must come before reportReason is cleared: StartCoroutine runs
                    // ReportMapCo up to its first yield at once, so the reason is copied into the
                    // form during this call. The guid is recorded as reported right away, and
                    // ReportMapCo removes it again if the server does not accept the report.
                    ReportMap(me.guid);
                    reports.Add(me.guid);
                    SaveGameManager.SaveReports(reports);
                    reportMap = null;
                    reportReason = string.Empty;
                    RetrieveMetadata();
                }
                GUI.contentColor = Color.red;
                if (GUILayout.Button("Return", returnStyle, GUILayout.Width(100))) {
                    reportMap = null;
                }
                GUI.contentColor = Color.white;
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            } else if (launch) {
                // Detail view controls. For a downloaded map with a save file: the slot list plus
                // Restart Mission; for a downloaded map without one: Play; for a map not yet on
                // disk: Download or a Downloading... label.
                bool inProgress = false;
                bool downloaded = false;
                GUILayout.BeginVertical(GUILayout.Width(236));
                if (IsMapDownloaded(me.id.ToString())) {
                    downloaded = true;
                    // Called without suppressCreate, so the map's bucket directory is created if
                    // missing.
                    string baseMap = GetBaseMapFile(me.id.ToString());
                    if (SaveGameManager.SaveGameExists(baseMap)) {
                        GUILayout.BeginHorizontal();
                        {
                            GUILayout.FlexibleSpace();
                            mapLabelStyle.wordWrap = false;
                            GUILayout.Label("Load a saved slot", mapLabelStyle);
                            mapLabelStyle.wordWrap = true;
                            GUILayout.FlexibleSpace();
                        }
                        GUILayout.EndHorizontal();
                        GUILayout.BeginHorizontal();
                        GUILayout.FlexibleSpace();
                        DrawPlayButtons(me);
                        GUILayout.FlexibleSpace();
                        GUILayout.EndHorizontal();
                        inProgress = true;
                    } 
                } 
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.Space(230);
                if (downloaded) {
                    if (inProgress) {
                        GUI.contentColor = Color.yellow;
                        // The click is only recorded here and acted on after Return is drawn, so
                        // the same buttons are laid out whether or not Restart was pressed.
                        bool rm = GUILayout.Button("Restart Mission", returnStyle, GUILayout.Width(130));
                        GUI.contentColor = Color.red;

                        if (GUILayout.Button("Return", returnStyle, GUILayout.Width(100))) {
                            playMap = null;
                            rating = 0;
                            reportMap = null;
                        }
                        GUI.contentColor = Color.white;
                        if (rm) {
                            // Restart opens the map file itself with no slot, starting the mission
                            // afresh instead of loading a save.
                            OpenFile(GetMapFile(me.id.ToString()), me.title);
                            playMap = null;
                            rating = 0;
                        }
                    } else {
                        GUI.contentColor = Color.green;
                        if (GUILayout.Button("Play", returnStyle, GUILayout.Width(100))) {
                            OpenFile(GetMapFile(me.id.ToString()), me.title);
                            playMap = null;
                            rating = 0;
                        }
                        GUI.contentColor = Color.red;

                        if (GUILayout.Button("Return", returnStyle, GUILayout.Width(100))) {
                            playMap = null;
                            rating = 0;
                            reportMap = null;
                        }
                        GUI.contentColor = Color.white;
                    }
                } else {        
                    // While a download runs, this map shows "Downloading..." if it is the one
                    // being fetched or is waiting in the queue. A map queued while no download is
                    // running still shows the button until processing starts; a second click
                    // queues it again, which ProcessMapRetrievalList handles by skipping files
                    // already on disk.
                    if (loadMap) {
                        if (currentMapDownloading.Key == me.guid || IsMapQueued(me.guid)) {
                            GUI.contentColor = Color.yellow;
                        
                            GUIStyle loadingMapStyle = new GUIStyle(GUI.skin.label);
                            loadingMapStyle.wordWrap = false;
                            GUILayout.Label("Downloading...", loadingMapStyle);
                            GUI.contentColor = Color.white;
                        } else {
                            if (GUILayout.Button("Download", returnStyle, GUILayout.Width(100))) {
                                mapRetrievalQueue.Enqueue(new KeyValuePair<string, string>(me.guid, me.id.ToString()));
                            }
                        }
                    } else {
                        if (GUILayout.Button("Download", returnStyle, GUILayout.Width(100))) {
                            mapRetrievalQueue.Enqueue(new KeyValuePair<string, string>(me.guid, me.id.ToString()));
                        }
                    }
                    GUI.contentColor = Color.red;

                    if (GUILayout.Button("Return", returnStyle, GUILayout.Width(100))) {
                        playMap = null;
                        rating = 0;
                        reportMap = null;
                    }
                    GUI.contentColor = Color.white;
                }


                GUILayout.Space(115);

                // A map the player has reported shows a label instead of the Report button.
                if (reports.Contains(me.guid)) {
                    GUI.contentColor = Color.yellow;
                    GUIStyle reportStyle = new GUIStyle(GUI.skin.label);
                    reportStyle.fontSize = 11;
                    GUILayout.Label("Reported", reportStyle);
                } else {
                    GUILayout.Space(5);
                    returnStyle.fontSize = 11;
                    GUI.contentColor = Color.red;
                    
                    if (GUILayout.Button("Report", returnStyle, GUILayout.Width(50))) {
                        reportMap = me;
                        viewScoresMap = null;
                    }
                    returnStyle.fontSize = 16;

                }
                GUI.contentColor = Color.white;

                // Un-Hide only saves the set; the list is rebuilt later. Hide also closes the
                // detail view and fetches the list again, so the rebuilt list applies the change.
                if (hidden.Contains(me.guid)) {
                    returnStyle.fontSize = 11;
                    GUI.contentColor = new Color(0.7f, 1.0f, 0.7f);
                    if (GUILayout.Button("Un-Hide", returnStyle, GUILayout.Width(50))) {
                        hidden.Remove(me.guid);
                        SaveGameManager.SaveHidden(hidden);
                    }
                    returnStyle.fontSize = 16;
                    GUI.contentColor = Color.white;
                } else {
                    returnStyle.fontSize = 11;
                    GUI.contentColor = new Color(0.8f, 0.8f, 0.8f);
                    if (GUILayout.Button("Hide", returnStyle, GUILayout.Width(50))) {
                        hidden.Add(me.guid);
                        SaveGameManager.SaveHidden(hidden);
                        this.playMap = null;
                        RetrieveMetadata();
                    }
                    returnStyle.fontSize = 16;
                    GUI.contentColor = Color.white;
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.EndVertical();
            }
            GUILayout.FlexibleSpace();
            GUI.contentColor = Color.white;
            GUILayout.EndHorizontal();
            // The rate widget appears only in detail view and only for maps that are in progress
            // or complete.
            if (launch && mcomplete > 0) {
                DrawRateWidget(me);
            }
        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// Lists five save slots for this map: auto (i = -1) and 0 to 3. For id 1234 slot 2 is
    /// maps/1200/1234-2.cw3 under the browser's directory. Load passes the map's base .cw3 path
    /// together with the slot name ("auto" or the digit) to OpenFile.
    /// </summary>
    void DrawPlayButtons(MapEntry me) {
        GUIStyle slotNumStyle               = new GUIStyle(GUI.skin.label);
        slotNumStyle.fontSize               = 12;
        slotNumStyle.fontStyle              = FontStyle.Bold;
        slotNumStyle.alignment              = TextAnchor.MiddleLeft;
        slotNumStyle.padding                = new RectOffset(3, 0, 4, 0);
        slotNumStyle.wordWrap               = false;
        GUIStyle slotLoadButtonStyle        = new GUIStyle(GUI.skin.button);
        slotLoadButtonStyle.padding         = new RectOffset(2, 2, 1, 1);

        string baseName = GetBaseMapFile(me.id.ToString());

        GUILayout.BeginVertical(slotLoadButtonStyle, GUILayout.Width(235));
        for (int i = -1; i <= 3; ++i) {
            string ext = null;
            string label = null;
            string slot = null;
            if (i == -1) {
                ext = "-auto.cw3";
                label = "Auto:";
                slot = "auto";
            } else {
                ext = "-" + i + ".cw3";
                label = "" + i + ":";
                slot = i.ToString();
            }
            // A null time means the slot file does not exist; the slot then shows "---" and gets
            // no Load button.
            string ts = SaveGameManager.DataLastWriteTime(baseName + ext);
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, slotNumStyle, GUILayout.Width(35));
            GUILayout.Label(ts == null ? "---" : ts, slotNumStyle, GUILayout.Width(145));
            GUI.contentColor = Color.green;
            // Because of the short-circuit, an empty slot's button is never drawn at all rather
            // than drawn disabled.
            if (ts != null && GUILayout.Button("Load", slotLoadButtonStyle, GUILayout.Width(40))) {
                OpenFile(baseName + ".cw3", me.title, slot);
                playMap = null;
                rating = 0;
            }
            GUI.contentColor = Color.white;
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();

    }
    
    /// <summary>
    /// Fills in the same five slot rows for a menu built from named UI objects under "UI Root
    /// (2D)". Each Load button is enabled only when its save file has a write time, and each label
    /// shows that time or "---".
    /// </summary>
    public static void SetSlotLabels(string baseName) {
        string ts = SaveGameManager.DataLastWriteTime(baseName + "-auto.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlotAutoButton").GetComponent<UIButton>().isEnabled = (ts != null);
        UberFind.Find("UI Root (2D)", "SlotAutoLabel").GetComponent<UILabel>().text = ts == null ? "---" : ts;
        ts = SaveGameManager.DataLastWriteTime(baseName + "-0.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot0Button").GetComponent<UIButton>().isEnabled = (ts != null);
        UberFind.Find("UI Root (2D)", "Slot0Label").GetComponent<UILabel>().text = ts == null ? "---" : ts;
        ts = SaveGameManager.DataLastWriteTime(baseName + "-1.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot1Button").GetComponent<UIButton>().isEnabled = (ts != null);
        UberFind.Find("UI Root (2D)", "Slot1Label").GetComponent<UILabel>().text = ts == null ? "---" : ts;
        ts = SaveGameManager.DataLastWriteTime(baseName + "-2.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot2Button").GetComponent<UIButton>().isEnabled = (ts != null);
        UberFind.Find("UI Root (2D)", "Slot2Label").GetComponent<UILabel>().text = ts == null ? "---" : ts;
        ts = SaveGameManager.DataLastWriteTime(baseName + "-3.cw3");
        UberFind.Find("UI Root (2D)", "LoadSlot3Button").GetComponent<UIButton>().isEnabled = (ts != null);
        UberFind.Find("UI Root (2D)", "Slot3Label").GetComponent<UILabel>().text = ts == null ? "---" : ts;
    }

    /// <summary>
    /// Thumbnails are spread over subdirectories named after the first two characters of the guid,
    /// for example guid "3fa9..." goes to thumbnails/3f/3fa9.... A guid whose resolved path would
    /// leave the thumbnails directory, such as one containing "..", throws instead. A guid under
    /// two characters throws from Substring. The subdirectory is created before the path is
    /// returned.
    /// </summary>
    string GetThumbnailFile(string guid) {
        string prefix = guid.Substring(0, 2);
        string thumbnailRoot = FileManager.GetColonialSpaceDir() + "thumbnails/";
        string thumbnailDir = thumbnailRoot + prefix + "/";
        string cacheEntry = thumbnailDir + guid;
        if (!IsInsideDirectory(thumbnailRoot, cacheEntry)) {
            throw new ArgumentException("Invalid map guid: " + guid);
        }
        Directory.CreateDirectory(thumbnailDir);
        return cacheEntry;
    }

    /// <summary>
    /// Resolves both paths and checks that path is strictly below baseDir. A separator is appended
    /// to the root first, so "thumbnailsX/a" is not taken as inside "thumbnails". The path must
    /// also be longer than the root, so the root itself is rejected.
    /// </summary>
    private static bool IsInsideDirectory(string baseDir, string path) {
        string root = Path.GetFullPath(baseDir);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
            !root.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
            root += Path.DirectorySeparatorChar;
        }
        string full = Path.GetFullPath(path);
        return full.StartsWith(root, StringComparison.Ordinal) && full.Length > root.Length;
    }

    /// <summary>
    /// A cached file counts only when its length equals the size listed in the metadata; a
    /// different size makes the thumbnail be downloaded again. A map whose listed size failed to
    /// parse has tnSize 0, so any non-empty file fails this test.
    /// </summary>
    bool IsThumbnailCached(MapEntry me) {
        string cacheEntry = GetThumbnailFile(me.guid);
        if (File.Exists(cacheEntry)) {
            FileInfo fi = new FileInfo(cacheEntry);
            return (fi.Length == me.tnSize);
        }
        return false;
    }

    /// <summary>
    /// Any failure, whether a bad guid or an unreadable file, gives null, which GetThumbnailTexture
    /// passes on as null.
    /// </summary>
    byte[] GetThumbnailData(string guid) {
        try {
            string cacheEntry = GetThumbnailFile(guid);
            return File.ReadAllBytes(cacheEntry);
        } catch (Exception) {
            return null;
        }
    }

    Texture2D GetThumbnailTexture(string guid) {
        byte[] imageDat = GetThumbnailData(guid);
        if (imageDat != null) {
            // The 4x4 size is only a starting value; LoadImage resizes the texture to the image it
            // decodes.
            Texture2D tex = new Texture2D(4, 4);
            tex.LoadImage(imageDat);
            return tex;
        }
        return null;
    }

    /// <summary>
    /// The flag is set before the coroutine starts so the thumbnail queue pauses until the download
    /// finishes.
    /// </summary>
    void RetrieveThumbnail(string guid) {
        loadThumbnail = true;
        StartCoroutine(RetrieveThumbnailCo(guid));
    }



    /// <summary>
    /// Posts a thumbnail query for one guid, then saves the returned bytes to disk and loads them
    /// into the cache. An empty reply adds nothing to the cache, so the next DrawMapBox pass queues
    /// the map again. The flag is cleared outside the try, so even a failed download releases the
    /// queue.
    /// </summary>
    IEnumerator RetrieveThumbnailCo(string guid) {
        string url = "http://mapserver.example/creeperworld3/queryMaps.php";

        WWWForm form = new WWWForm();
        form.AddField("query", "thumbnail");
        form.AddField("guid", guid);

        WWW www = new WWW(url, form);

        yield return www;

        try {
            byte[] data = www.bytes;
            if (data != null && data.Length > 0) {
                SaveThumbnail(guid, data);
                thumbnailCache[guid] = GetThumbnailTexture(guid);
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
        }

        loadThumbnail = false;
    }

    void SaveThumbnail(string guid, byte[] data) {
        File.WriteAllBytes(GetThumbnailFile(guid), data);
    }

    /// <summary>
    /// Linear scan of the waiting requests by guid; the request currently downloading has already
    /// left the queue and is tracked in currentMapDownloading.
    /// </summary>
    bool IsMapQueued(string guid) {
        foreach (KeyValuePair<string, string> kvp in mapRetrievalQueue) {
            if (kvp.Key == guid)
                return true;
        }
        return false;
    }


    /// <summary>
    /// As with thumbnails, the flag is set first so no other map download starts until this one
    /// ends.
    /// </summary>
    void RetrieveMap(string guid, string id) {
        loadMap = true;
        StartCoroutine(RetrieveMapCo(guid, id));
    }

    /// <summary>
    /// Posts a map query for the guid and writes the reply to the file path built from the id. An
    /// empty reply writes nothing, so the map still counts as not downloaded.
    /// </summary>
    IEnumerator RetrieveMapCo(string guid, string id) {
        string url = "http://mapserver.example/creeperworld3/queryMaps.php";

        WWWForm form = new WWWForm();
        form.AddField("query", "map");
        form.AddField("guid", guid);

        WWW www = new WWW(url, form);

        yield return www;

        try {
            byte[] data = www.bytes;
            if (data != null && data.Length > 0) {
                SaveMap(id, data);
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
        }

        // Reset whatever happened, so the map queue moves on and the Downloading... label
        // disappears.
        currentMapDownloading = new KeyValuePair<string, string>();
        loadMap = false;
    }


    /// <summary>
    /// Builds the extensionless path for a map's files, grouped into directories of 100 ids: id
    /// "1234" gives maps/1200/1234. A non-numeric id parses as 0 and lands in maps/0/ while keeping
    /// its own text as the file name. suppressCreate skips creating the directory for checks that
    /// only read.
    /// </summary>
    static string GetBaseMapFile(string id, bool suppressCreate = false) {
        int idVal = 0;
        int.TryParse(id, out idVal);
        int hdir = (idVal / 100) * 100;
        string colonialSpaceDir = FileManager.GetColonialSpaceDir();
        string mapDir = colonialSpaceDir + "maps/" + (hdir.ToString()) + "/";
        if (!suppressCreate)
            Directory.CreateDirectory(mapDir);

        string baseName = mapDir + id;
        return baseName;
    }

    /// <summary>
    /// Calls GetBaseMapFile without suppressCreate, so even the existence check in IsMapDownloaded
    /// creates the bucket directory.
    /// </summary>
    static string GetMapFile(string id) {
        return GetBaseMapFile(id) + ".cw3";
    }

    static bool IsMapDownloaded(string id) {
        string fileName = GetMapFile(id);
        return File.Exists(fileName);
    }


    void SaveMap(string id, byte[] data) {
        File.WriteAllBytes(GetMapFile(id), data);
    }

    void ReportMap(string guid) {
        StartCoroutine(ReportMapCo(guid));
    }

    /// <summary>
    /// Builds the form before the first yield, so the guid, reason and identity are the values at
    /// the moment ReportMap is called. The player key is sent only as its MD5 hash.
    /// </summary>
    IEnumerator ReportMapCo(string guid) {
        string url = "http://mapserver.example/creeperworld3/reportMap.php";

        WWWForm form = new WWWForm();
        form.AddField("guid", guid);
        form.AddField("reason", reportReason);
        form.AddField("key", MD5.Hash(FileManager.GetKey()));
        form.AddField("user", GameSettings.userName);
        form.AddField("group", GameSettings.groupName);

        WWW www = new WWW(url, form);

        yield return www;

        try {
            // Success is a reply starting with "0" after trimming and no transport error.
            string result = www.text;
            // A report the server didn't take is no longer kept as sent, so it can be sent again.
            if (www.error != null || !result.Trim().StartsWith("0")) {
                reports.Remove(guid);
                SaveGameManager.SaveReports(reports);
            }
        } catch (Exception e) {
            Debug.Log(e.Message);
            Debug.Log(e.StackTrace);
        }
    }

    /// <summary>
    /// Starts a fetch unless one is already running; the flag is cleared only at the end of
    /// RetrieveMetadataCo.
    /// </summary>
    public void RetrieveMetadata() {
        if (!retrievingMetaData) {
            retrievingMetaData = true;
            StartCoroutine(RetrieveMetadataCo());
        }
    }

    /// <summary>
    /// Asks the server for the full map list, sending the MD5 hash of the player key. The reply is
    /// gzip-compressed text. A reply starting with '2' is a message shown instead of the list,
    /// taken from the third character on; anything else is parsed as XML. Errors are only logged,
    /// and the flag is cleared afterwards in every case.
    /// </summary>
    IEnumerator RetrieveMetadataCo() {
        string url = "http://mapserver.example/creeperworld3/queryMaps.php";
        
        WWWForm form = new WWWForm();
        form.AddField("query", "maplist");
        form.AddField("hash", MD5.Hash(FileManager.GetKey()));

        WWW www = new WWW(url, form);

        yield return www;

        try {
            byte[] data = www.bytes;
            string result = Decompress(data);
            if (result.Length > 0 && result[0] == '2') {
                illegitimateMessage = result.Substring(2);
            } else {
                // Parsing comes before the file write, so a reply that fails to parse throws
                // before it can overwrite the last good copy on disk.
                metaData = XDocument.Parse(result);
                // Stores the compressed bytes as received; OnGUI decompresses them the same way
                // when falling back to this file.
                File.WriteAllBytes(FileManager.GetColonialSpaceDir() + "LastMetaData", data);
                // This rebuild keeps currentPage, unlike filter and sort changes, which reset it
                // to 0.
                GetMapListFromMetadata(metaData);
            }
        } catch (Exception e) {
            Debug.Log(e.ToString());
            Debug.Log(e.StackTrace);
        }
        retrievingMetaData = false;
    }

    /// <summary>
    /// Rebuilds mapList from the parsed document: every "m" element becomes a MapEntry, is kept if
    /// it passes the current filters, and the result is then sorted. Each "m" must have all fifteen
    /// child elements, since a missing one makes .Value throw, and the seven numeric ones must
    /// parse as integers.
    /// </summary>
    void GetMapListFromMetadata(XDocument xdoc) {
        mapList = new List<MapEntry>();

        // Child elements map to constructor arguments in this order: i id, t ts, g guid, a author,
        // l title, w width, h height, e desc, o downloads, s scores, d mediantime, r rating, n
        // numRatings, p topic, u tnSize.
        var query = from rec in xdoc.Descendants("m")
                    select new { i = rec.Element("i").Value,
                                 t = rec.Element("t").Value,
                                 g = rec.Element("g").Value,
                                 a = rec.Element("a").Value,
                                 l = rec.Element("l").Value,
                                 w = rec.Element("w").Value,
                                 h = rec.Element("h").Value,
                                 e = rec.Element("e").Value,
                                 o = rec.Element("o").Value,
                                 s = rec.Element("s").Value,
                                 d = rec.Element("d").Value,
                                 r = rec.Element("r").Value,
                                 n = rec.Element("n").Value,
                                 p = rec.Element("p").Value,
                                 u = rec.Element("u").Value,
                    };
        foreach (var a in query) {
            MapEntry map = new MapEntry(int.Parse(a.i),
                                        int.Parse(a.t),
                                        a.g,
                                        a.a,
                                        a.l,
                                        int.Parse(a.w),
                                        int.Parse(a.h),
                                        a.e,
                                        int.Parse(a.o),
                                        int.Parse(a.s),
                                        int.Parse(a.d),
                                        a.r,
                                        a.n,
                                        a.p,
                                        a.u
                                        );
            // Favorites are needed only for the Favorites filter, while hidden is always loaded
            // because MeetsFilterCriteria checks it for every map.
            if (favoriteFilter && favorites == null)
                favorites = SaveGameManager.LoadFavorites();

            if (hidden == null)
                hidden = SaveGameManager.LoadHidden();

            // When the main menu names a map to open, the matching entry becomes playMap even if
            // the filters would leave it out of the list. The request is then cleared so it takes
            // effect once.
            if (MainMenu.jumpIntoColonialSpacePlayMap != null) {
                if (map.guid == MainMenu.jumpIntoColonialSpacePlayMap) {
                    // hack - make this the currently viewed map
                    playMap = map;
                    MissionStats.MissionData missionData = MissionStats.GetData(map.guid);
                    if (missionData != null) {
                        rating = missionData.rating;
                    }
                    MainMenu.jumpIntoColonialSpacePlayMap = null;
                }
            }

            if (map.MeetsFilterCriteria(hidden, hiddenFilter,
                                        favorites, favoriteFilter, 
                                        inprogressFilter, completedFilter, notPlayedFilter, downloadedFilter,
                                        textFilter, startNum, 
                                        minWidth, maxWidth, 
                                        minHeight, maxHeight, minRating,
                                        myRatingsFilter, minNumRatings)) {
                mapList.Add(map);
            }

        }

        // sort options
        if (sortBy == 1) {
            // Each comparator returns a positive value when me2 should come first. Here, higher
            // ratings come first, and equal ratings put the higher id first. sortBy 0 ("Newest")
            // applies no sort at all and keeps the order of the "m" elements in the metadata.
            mapList.Sort((MapEntry me1, MapEntry me2) => {
                if (me1.rating == me2.rating) {
                    return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
                } else {
                    return me2.rating > me1.rating ? 1 : -1;
                }
            });
        } else if (sortBy == 2) {
            // Most scores first, equal counts ordered by higher id first.
            mapList.Sort((MapEntry me1, MapEntry me2) => {
                if (me1.scores == me2.scores) {
                    return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
                } else {
                    return me2.scores > me1.scores ? 1 : -1;
                }
            });
        } else if (sortBy == 3) {
            // Largest area first: a 200x100 map (20000) comes before a 120x120 one (14400); equal
            // areas put the higher id first.
            mapList.Sort((MapEntry me1, MapEntry me2) => {
                int s1 = me2.width * me2.height;
                int s2 = me1.width * me1.height;
                if (s2 == s1) {
                    return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
                } else {
                    return s1 > s2 ? 1 : -1;
                }
            });
        } else if (sortBy == 4) {
            // A seed of 0 means none has been chosen yet, so one is picked here and then reused on
            // later rebuilds.
            if (randomOrderSeed == 0) {
                randomOrderSeed = System.Guid.NewGuid().GetHashCode();
            }
            Shuffle(mapList);
        } else if (sortBy == 5) {
            // Unlike the other sorts this one is ascending: the shortest median time comes first,
            // while equal times still put the higher id first.
            mapList.Sort((MapEntry me1, MapEntry me2) => {
                if (me1.mediantime == me2.mediantime) {
                    return me2.id > me1.id ? 1 : (me2.id == me1.id ? 0 : -1);
                } else {
                    return me2.mediantime < me1.mediantime ? 1 : -1;
                }
            });
        }

        // Reverses the finished order, tie-breaks included, so reversed Rating lists the lowest
        // ratings first and, among equal ratings, lower ids first.
        if (reverseSort) {
            mapList.Reverse();
        }
    }

    /// <summary>
    /// Fisher–Yates shuffle driven by a System.Random seeded with randomOrderSeed. The same seed
    /// and the same input order always give the same result, which keeps random pages stable across
    /// rebuilds.
    /// </summary>
    public void Shuffle<T>(IList<T> list) {
        System.Random rng = new System.Random(randomOrderSeed);
        int n = list.Count;
        while (n > 1) {
            n--;
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    /// <summary>
    /// Stores the rating in MissionStats before anything is sent, so My Ratings and the "Mine"
    /// value change even if the upload fails. It then builds a record of guid, key, user, group and
    /// rating, each followed by a newline, appends the MD5 hash of those UTF-8 bytes, encrypts the
    /// whole with RC4 and posts it in hex as "ratingdata".
    /// </summary>
    private void SubmitRating(string missionGUID, string key, string user, string grp, int rating) {
        submitRatingResponse = "Submitting...";
        MissionStats.SetRating(missionGUID, rating);

        string record = missionGUID;
        record += '\n';
        record += key;
        record += '\n';
        record += user;
        record += '\n';
        record += grp;
        record += '\n';
        record += rating;
        record += '\n';

        // The hash covers everything up to and including the final newline, and is appended after
        // it with no separator.
        string hash = MD5.Hash(System.Text.Encoding.UTF8.GetBytes(record));
        record += hash;

        byte[] cipheredRecord = RC4.Cipher("RATING_CIPHER_KEY_PLACEHOLDER", record);
        string hrecord = RC4.GetHexFromBytes(cipheredRecord);


        // Asynchronous upload. The completion callback may run off Unity's main thread, which is
        // why it writes only ratingReply and leaves the GUI state to Update.
        System.Net.WebClient wc = new System.Net.WebClient();
        wc.UploadValuesCompleted += SubmitRatingCallback;

        System.Collections.Specialized.NameValueCollection postDat =
            new System.Collections.Specialized.NameValueCollection();

        postDat.Add("ratingdata", hrecord);

        wc.UploadValuesAsync(
            new System.Uri("https://mapserver.example/creeperworld3/submitRating.php"),
            "POST", postDat);
    }

    /// <summary>
    /// Turns the outcome into the text DrawRateWidget shows. Transport errors become "Error: " plus
    /// the message. A trimmed reply starting with "0" becomes "Submitted", which DrawRateWidget
    /// tests for without regard to case. Any other reply longer than two characters loses its first
    /// two, so "1:xyz" is shown as "xyz".
    /// </summary>
    void SubmitRatingCallback(System.Object sender, System.Net.UploadValuesCompletedEventArgs e) {
        if (e.Error != null) {
            Debug.Log("WWW Error: " + e.Error.Message);
            ratingReply = "Error: " + e.Error.Message;
        } else {
            string txtResult = System.Text.Encoding.ASCII.GetString(e.Result);
            txtResult = txtResult.Trim();
            if (txtResult.StartsWith("0")) {
                ratingReply = "Submitted";
            } else {
                ratingReply = txtResult.Length > 2 ? txtResult.Substring(2) : txtResult;
                Debug.Log(ratingReply);
            }
        }

    }

    /// <summary>
    /// Copies every persisted filter and sort setting into GameSettings and writes them out. View
    /// Hidden and the random seed are not among them, so they are not kept by GameSettings.
    /// </summary>
    void SaveFilters() {
        GameSettings.cs_favoriteFilter = favoriteFilter;
        GameSettings.cs_inprogressFilter = inprogressFilter;
        GameSettings.cs_completedFilter = completedFilter;
        GameSettings.cs_notPlayedFilter = notPlayedFilter;
        GameSettings.cs_downloadedFilter = downloadedFilter;
        GameSettings.cs_textFilter = textFilter;
        GameSettings.cs_startNum = startNum;
        GameSettings.cs_minWidth = minWidth;
        GameSettings.cs_maxWidth = maxWidth;
        GameSettings.cs_minHeight = minHeight;
        GameSettings.cs_maxHeight = maxHeight;
        GameSettings.cs_minRating = minRating;
        GameSettings.cs_myRatingsFilter = myRatingsFilter;
        GameSettings.cs_minNumRatings = minNumRatings;
        GameSettings.cs_sortBy = sortBy;
        GameSettings.cs_reverseSort = reverseSort;

        GameSettings.Write();
    }

    /// <summary>
    /// Reads the whole gzip stream into a string using SharpZipLib. Input that is not gzip throws
    /// here, and RetrieveMetadataCo catches and logs that.
    /// </summary>
    string Decompress(byte[] gzip) {
        MemoryStream gzipStream = new MemoryStream(gzip);
        ICSharpCode.SharpZipLib.GZip.GZipInputStream gzipInput =
            new ICSharpCode.SharpZipLib.GZip.GZipInputStream(gzipStream);
        StreamReader gzipReader = new StreamReader(gzipInput);
        return gzipReader.ReadToEnd();
    }

    /// <summary>
    /// Fades out all audio over half a second, waits the same half second, then loads the named
    /// scene.
    /// </summary>
    IEnumerator LoadLevel(string level) {
        AudioController.StopAll(0.5f);
        yield return new WaitForSeconds(0.5f);
        Application.LoadLevel(level);
    }

    /// <summary>
    /// Starts a map. It sets MainMenu.jumpIntoColonialSpace, sets SectorManager.ID to -1 and clears
    /// the SystemManager GUID if one exists. It then has GameSpace prepare a file load of fileName,
    /// with slot null meaning the map file itself rather than a save. Finally it switches this
    /// window to the launching message and starts the scene change to "Game".
    /// </summary>
    void OpenFile(string fileName, string title, string slot = null) {
        MainMenu.jumpIntoColonialSpace       = true;
        SectorManager.ID                     = -1;
        if (SystemManager.instance != null)
            SystemManager.instance.GUID      = null;
        GameSpace.Prep(GameSpace.LOAD_TYPE.LOADFILEGAME, fileName, slot, null, null, title);
        launchingGame = true;
        StartCoroutine(LoadLevel("Game"));
    }
}
