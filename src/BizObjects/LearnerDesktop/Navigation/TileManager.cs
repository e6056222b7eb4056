/*
 * Loads a mandator's tile definitions and home-screen layout, then builds per-user rows of tiles
 * for the content and footer areas. LoadTileDefinitions fills a codekey-to-Tile dictionary from
 * Tiles.config. LoadHomeScreenConfiguration then builds TileManagerRow lists from
 * HomeScreen.config and looks each tile id up in that dictionary, so definitions must be loaded
 * first. Both loaders share one mutex and reload only when their file, or the default mandator's
 * copy for a non-default mandator, has changed. GetUserSpecificTiles copies the cached rows, drops
 * tiles the user cannot access and lets autofill rows take tiles from the following row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Xml.Linq;
using WELRODOR.Utils;
using System.Threading;

namespace Veldabex.BizObjects.LearnerDesktop.Navigation
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TileManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TileManager));

        /// <summary>
        /// Rows of the content and footer areas as loaded; null before the home screen is loaded or
        /// when the config has no such area.
        /// </summary>
        private List<TileManagerRow> _contentRows;
        private List<TileManagerRow> _footerRows;
        /// <summary>
        /// Tile definitions by codekey; null until Tiles.config yields at least one tile.
        /// </summary>
        private Dictionary<string, Tile> _definedTiles;

        /// <summary>
        /// Shared by both loaders, so a definition reload and a home-screen reload never run at the
        /// same time on one instance.
        /// </summary>
        private readonly Mutex _fileAccessMutix = new Mutex();

        #region Constructor

        public TileManager()
        {
        }
        #endregion

        #region Load the tile definitions from file

        /// <summary>
        /// Returns early when _definedTiles exists and neither this mandator's Tiles.config nor,
        /// for a non-default mandator, the default mandator's has changed. Any exception is logged
        /// and swallowed, keeping whatever definitions were parsed before it.
        /// </summary>
        public void LoadTileDefinitions(Mandator mandator)
        {
            try
            {
                _fileAccessMutix.WaitOne();
                bool defTileChanged = false;
                if (!mandator.IsDefault) defTileChanged |= BOMandator.DefaultMandator.HasChangedXConfig("Tiles.config");
                if (!defTileChanged && _definedTiles != null && !mandator.HasChangedXConfig("Tiles.config")) return;
                _definedTiles = null;
                if (_definedTiles == null)
                {
                    XDocument doc = mandator.Tiles;
                    if (doc != null)
                        GetTiles(doc);
                    else
                        Log.Warn(String.Format("error reading tile definitions from Tiles.config for mandator {0}", mandator.Name));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                _fileAccessMutix.ReleaseMutex();
            }
        }

        /// <summary>
        /// Searches content rows first. Once a tile with the codekey is found there, the footer is
        /// skipped even if the user lacks access, and the result then stays null. Codekeys compare
        /// case-sensitively.
        /// </summary>
        public Tile GetTile(string codeKey, AppUser user)
        {
            Tile result = null;
            bool isContent = true;
            foreach (TileManagerRow row in _contentRows ?? new List<TileManagerRow>())
            {
                // Tiles is null for an empty row, hence the count check before enumerating.
                if (row.TilesCount > 0)
                {
                    foreach (Tile tile in row.Tiles)
                    {
                        if (tile.Codekey.Equals(codeKey))
                        {
                            if (tile.CheckUserAccess(user)) result = tile;
                            isContent = false;
                            break;
                        }
                    }
                }
            }
            if (isContent)
            {
                foreach (TileManagerRow row in _footerRows ?? new List<TileManagerRow>())
                {
                    if (row.TilesCount > 0)
                    {
                        foreach (Tile tile in row.Tiles)
                        {
                            if (tile.Codekey.Equals(codeKey))
                            {
                                if (!tile.CheckUserAccess(user)) break;
                                result = tile;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each child of the root becomes a Tile. The first definition of a codekey wins and later
        /// duplicates are ignored. An exception stops parsing, is logged and makes the result
        /// false, while tiles parsed before it stay.
        /// </summary>
        private bool GetTiles(XDocument doc)
        {
            bool result = true;
            try
            {
                foreach (XElement element in doc.Root.Elements())
                {
                    Tile tile = new Tile(element);
                    if (_definedTiles == null) _definedTiles = new Dictionary<string, Tile>();
                    if (!_definedTiles.ContainsKey(tile.Codekey))
                    {
                        _definedTiles.Add(tile.Codekey, tile);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                result = false;
            }
            return result;
        }

        #endregion

        #region Load homescreen configuration

        public enum HomeScreenArea
        {
            Content = 1,
            Footer = 2
        }

        /// <summary>
        /// Skips reloading only when both area lists are loaded and neither this mandator's nor the
        /// default mandator's HomeScreen.config changed. Unlike LoadTileDefinitions, exceptions
        /// from parsing reach the caller after the mutex is released.
        /// </summary>
        public void LoadHomeScreenConfiguration(Mandator mandator)
        {
            try
            {
                _fileAccessMutix.WaitOne();
                bool homeScreenChanged = false;
                if (!mandator.IsDefault) homeScreenChanged |= BOMandator.DefaultMandator.HasChangedXConfig("HomeScreen.config");
                if (!homeScreenChanged && _contentRows != null && _footerRows != null && !mandator.HasChangedXConfig("HomeScreen.config")) return;
                _contentRows = null;
                _footerRows = null;
                if (mandator != null)
                {
                    if (_contentRows == null && _footerRows == null)
                    {
                        // Relies on _definedTiles from LoadTileDefinitions, which GetAreaTiles
                        // indexes for every tile.
                        LoadHomeScreenConfiguration(mandator, mandator.HomeScreen);
                    }
                    else
                        Log.Warn(String.Format("error reading HomeScreen.config file for given mandator {0}", mandator.Name));
                }
            }
            finally
            {
                _fileAccessMutix.ReleaseMutex();
            }


        }

        /// <summary>
        /// Walks the HomeScreen element's children. An area with id content or footer, in any case,
        /// rebuilds that list; other ids are ignored. An include loads the named config of the
        /// mandator and processes it recursively. Each area replaces its list, so a later area with
        /// the same id wins. Mixing include and area at one level throws, but only after the
        /// element that reveals the mix has been processed; the flags are per call, so an included
        /// file may contain areas.
        /// </summary>
        private void LoadHomeScreenConfiguration(Mandator mandator, XDocument doc)
        {
            bool hasInclude = false;
            bool hasArea = false;
            if (doc != null)
            {
                foreach (XElement element in doc.Element("HomeScreen").Elements())
                {
                    switch (element.Name.LocalName.ToLower())
                    {
                        case "area":
                            hasArea = true;
                            switch (element.Attribute("id").Value.ToLower())
                            {
                                case "content":
                                    GetAreaTiles(mandator, element, ref _contentRows);
                                    break;
                                case "footer":
                                    GetAreaTiles(mandator, element, ref _footerRows);
                                    break;
                                default:
                                    break;
                            }
                            if (hasInclude) throw new Exception("invalid HomeScreen.config file since include mechanism is combined with <area> elements!");
                            break;
                        case "include":
                            hasInclude = true;
                            string fileName = element.Attribute("file").Value;
                            XDocument xmlArea = mandator.GetXConfig(fileName);
                            if (xmlArea != null)
                            {
                                LoadHomeScreenConfiguration(mandator, xmlArea);
                            }
                            else
                            {
                                Log.WarnFormat("Cannot include {0} for mandator {1}", fileName, mandator.Name);
                            }
                            if (hasArea) throw new Exception("invalid HomeScreen.config file since include mechanism is combined with <area> elements!");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns each child of the area's grid elements into a row, reading maxTiles (default 0,
        /// which makes addTileToRow accept nothing), autoFill and the display attributes. A tile is
        /// added only when it is defined, its room is available for the mandator and the row has
        /// space. An undefined codekey makes the result false, but the row is still kept.
        /// </summary>
        private bool GetAreaTiles(Mandator mandator, XElement rootElement, ref List<TileManagerRow> tiles)
        {
            bool result = true;
            bool autoFill = false;
            string title = null;
            string shortTitle = null;
            string cssClass = null;
            string type = null;
            tiles = new List<TileManagerRow>();
            foreach (XElement tile2Row in rootElement.Elements("grid").Elements())
            {
                int maxTilesPerRow = (tile2Row.Attribute("maxTiles") != null) ? Int32.Parse(tile2Row.Attribute("maxTiles").Value) : 0;
                autoFill = (tile2Row.Attribute("autoFill") != null) ? Boolean.Parse(tile2Row.Attribute("autoFill").Value) : false;
                title = (tile2Row.Attribute("title") != null) ? tile2Row.Attribute("title").Value : String.Empty;
                shortTitle = (tile2Row.Attribute("shortTitle") != null) ? tile2Row.Attribute("shortTitle").Value : String.Empty;
                type = (tile2Row.Attribute("type") != null) ? tile2Row.Attribute("type").Value : String.Empty;
                cssClass = (tile2Row.Attribute("cssClass") != null) ? tile2Row.Attribute("cssClass").Value : String.Empty;
                TileManagerRow tileManagerRow = new TileManagerRow(maxTilesPerRow, autoFill, title, shortTitle, cssClass, type);
                foreach (XElement tile in tile2Row.Elements("tile"))
                {
                    string codeKey = tile.Attribute("id").Value;
                    string tileWidthValue = (tile.Attribute("tileWidth") != null) ? tile.Attribute("tileWidth").Value : TileWidth.Undefined.ToString();
                    // Enum.Parse here is case-sensitive, so the attribute must match a TileWidth
                    // name exactly; a missing attribute maps to Undefined.
                    TileWidth tileWidth = (TileWidth)Enum.Parse(typeof(TileWidth), tileWidthValue);
                    // The width is recorded for every tile element, whether or not the tile itself
                    // is added below.
                    tileManagerRow.TilesSizes.Add(tileWidth);

                    if (_definedTiles.ContainsKey(codeKey))
                    {
                        if (mandator.Rooms.IsRoomAvailable(_definedTiles[codeKey].Room))
                        {
                            if (!tileManagerRow.addTileToRow(_definedTiles[codeKey]))
                            {
                                Log.WarnFormat("Tile {0} can't be added to row due of to much tiles in the row", _definedTiles[codeKey].Codekey);
                            }
                        }
                        else
                        {
                            Log.WarnFormat("Room is not available for the mandator {0}", _definedTiles[codeKey].Room);
                        }
                    }
                    else
                    {
                        Log.Info(String.Format("given tile with the key {0} wasn't found in the tile definitions", codeKey));
                        result = false;
                    }
                }
                tiles.Add(tileManagerRow);
            }
            return result;
        }

        /// <summary>
        /// Builds the rows shown to one user for the given area as a new list. The cached list is
        /// copied, and filtering and moving tiles work on the rows returned by DeepCopy.Clone.
        /// </summary>
        public List<TileManagerRow> GetUserSpecificTiles(AppUser user, HomeScreenArea area)
        {
            Dictionary<int, TileManagerRow> newTiles = new Dictionary<int, TileManagerRow>();
            List<TileManagerRow> getRows = null;
            switch (area)
            {
                case HomeScreenArea.Content:
                    if (_contentRows != null)
                    {
                        getRows = new List<TileManagerRow>(_contentRows);
                    }
                    break;
                case HomeScreenArea.Footer:
                    if (_footerRows != null)
                    {
                        getRows = new List<TileManagerRow>(_footerRows);
                    }
                    break;
                default:
                    break;
            }
            // Numbers only kept rows, starting at 1 without gaps, so key + 1 below is always the
            // next kept row.
            int rowCount = 1;
            if (getRows != null)
            {
                foreach (TileManagerRow item in getRows)
                {
                    TileManagerRow newRow = null;
                    newRow = DeepCopy.Clone(item);
                    // Rows that had no tiles after loading are left out. Rows that lose all their
                    // tiles to the access check are still kept and may be filled from the next
                    // row.
                    if (newRow.TilesCount > 0)
                    {
                        try
                        {
                            // Iterates over a copy because removing from the row's dictionary
                            // while enumerating it would throw.
                            foreach (Tile tile in new List<Tile>(newRow.Tiles))
                            {
                                if (!tile.CheckUserAccess(user))
                                {
                                    newRow.removeTileFromRow(tile.Codekey);
                                }
                            }
                            newTiles.Add(rowCount, newRow);
                            rowCount++;
                        }
                        catch (Exception ex)
                        {
                            Log.Debug(String.Format("the current row #{0} doesn't contains any tiles referencing to the Tiles.config of mandator {1}{2}", rowCount.ToString(), user.Mandator.Name, ex));
                        }
                    }
                }
                // The list is emptied and reused to collect the result.
                getRows.Clear();
            }
            else
            {
                Log.Warn(String.Format("current configuration doesn't contain a xml section for the {0} in the HomeScreen.config of the Mandator {1}", area.ToString(), user.Mandator.Name));
                getRows = new List<TileManagerRow>();
            }
            Tile tileToMove = null;
            foreach (KeyValuePair<int, TileManagerRow> kvpair in newTiles)
            {
                tileToMove = null;
                // For an int, GetHashCode returns the value itself, so this compares with the
                // row's maximum. Example: an autofill row with maximum 3 and one tile, followed by
                // a row of three tiles, takes two tiles and leaves one behind.
                while (kvpair.Value.AutoFill && (kvpair.Value.TilesCount < kvpair.Value.TilesPerRow.GetHashCode() && newTiles.ContainsKey(kvpair.Key + 1)))
                {
                    if (newTiles[kvpair.Key + 1].removeNextTileFromRow(out tileToMove))
                    {
                        if (!kvpair.Value.addTileToRow(tileToMove))
                        {
                            Log.Info(String.Format("given tile with the key {0} couldn't be added to the required row {1}", tileToMove.Codekey, kvpair.Key.ToString()));
                        }
                    }
                    else
                    {
                        // An empty next row yields no tile, which ends filling for this row.
                        if (tileToMove == null) break;
                        Log.Info(String.Format("given tile with the key {0} couldn't be removed to the required row {1}", tileToMove.Codekey, (kvpair.Key + 1).ToString()));
                    }
                }
                getRows.Add(kvpair.Value);
            }
            return getRows;
        }

        #endregion

        /// <summary>
        /// Exposes the live dictionary, not a copy; null until definitions load.
        /// </summary>
        public Dictionary<string, Tile> DefinedTiles { get { return _definedTiles; } }

        [Serializable]
        public class TileManagerRow
        {
            /// <summary>
            /// Maximum used by the constructor that takes only the autofill flag.
            /// </summary>
            private const int MAXTILESPERROW = 3;

            public TileManagerRow(int tilesPerRow)
                : this(tilesPerRow, false, String.Empty, String.Empty, String.Empty, String.Empty)
            {
            }
            public TileManagerRow(bool fillRow)
                : this(MAXTILESPERROW, fillRow, String.Empty, String.Empty, String.Empty, String.Empty)
            {
            }
            /// <summary>
            /// Keyed by codekey, so one row never holds the same tile twice.
            /// </summary>
            private Dictionary<string, Tile> _tiles = new Dictionary<string, Tile>();
            /// <summary>
            /// One width per configured tile element in document order, independent of which tiles
            /// made it into _tiles.
            /// </summary>
            private List<TileWidth> _tilesSizes = new List<TileWidth>();

            private bool _autoFillRow;
            private int _maxTilesPerRow;
            private string _title;
            private string _shortTile;
            private string _cssClass;
            private string _rowType;
            public TileManagerRow(int tilesPerRow, bool fillRow, string title, string shortTitle, string cssClass, string rowType)
            {
                _autoFillRow = fillRow;
                _maxTilesPerRow = tilesPerRow;
                _title = title;
                _shortTile = shortTitle;
                _rowType = rowType;
                _cssClass = cssClass;
            }

            public bool AutoFill { get { return _autoFillRow; } }
            public string Title { get { return _title; } }
            public string ShortTile { get { return _shortTile; } }
            public string CssClass { get { return _cssClass; } }
            public string RowType { get { return _rowType; } }
            public int TilesPerRow { get { return _maxTilesPerRow; } }
            public int TilesCount { get { return _tiles.Count; } }
            public List<TileWidth> TilesSizes { get { return _tilesSizes; } }

            /// <summary>
            /// Rejects duplicates and any tile beyond the row maximum; callers use the return value
            /// to log rejections.
            /// </summary>
            public bool addTileToRow(Tile tile)
            {
                bool result = false;
                if (!_tiles.ContainsKey(tile.Codekey) && _tiles.Count < _maxTilesPerRow)
                {
                    _tiles.Add(tile.Codekey, tile);
                    result = true;
                }
                return result;
            }

            public bool removeTileFromRow(string key, out Tile tile)
            {
                bool result = false;
                tile = null;
                if (_tiles.ContainsKey(key))
                {
                    tile = _tiles[key];
                    result = _tiles.Remove(key);
                }
                return result;
            }

            public void removeTileFromRow(string key)
            {
                if (_tiles.ContainsKey(key))
                {
                    _tiles.Remove(key);
                }
            }
            /// <summary>
            /// Returns null, not an empty sequence, for an empty row, so callers check TilesCount
            /// first.
            /// </summary>
            public IEnumerable<Tile> Tiles
            {
                get
                {
                    if (_tiles.Count > 0)
                        return _tiles.Values;
                    else
                        return null;
                }
            }
            /// <summary>
            /// Removes the first tile in dictionary enumeration order and returns it through tile.
            /// Returns false with tile null when the row is empty, or with tile set and still in
            /// the row when its codekey is empty.
            /// </summary>
            public bool removeNextTileFromRow(out Tile tile)
            {
                bool result = false;
                tile = null;
                if (_tiles.Count > 0)
                {
                    foreach (KeyValuePair<string, Tile> kvpair in _tiles)
                    {
                        tile = kvpair.Value;
                        break;
                    }
                    if (tile != null && tile.Codekey != String.Empty)
                    {
                        result = _tiles.Remove(tile.Codekey);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Undefined is used when a tile element has no tileWidth attribute.
        /// </summary>
        public enum TileWidth
        {
            Undefined = 0,
            Small = 2,
            Half = 3,
            Middle = 4,
            Large = 6
        }
    }
}
