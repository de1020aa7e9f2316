/*
 * Keeps the single process-wide collection of favorite radio stations, keyed by playlist file id,
 * together with the playlist sets they belong to. Every read and write shown takes a lock. Every
 * change also drops the cached list of distinct playlist sets, so it is rebuilt on the next
 * request. AddStation and RemoveStation choose which of the added, modified or removed events to
 * raise, based on whether the station was already stored and how many sets it still has. Handlers
 * run while the lock is still held.
 */
using System.Collections.Generic;
using MusicManager.Delegates;
using MusicManager.Extensions.System.Collections;
using MusicManager.Objects;

namespace MusicManager.Classes
{
    class RadioPlaylistStore : IEnumerable<FavoriteRadioStation>
    {
        private static volatile RadioPlaylistStore _instance = null;
        private static readonly object InstanceLockObject = new object();

        private readonly Dictionary<string, FavoriteRadioStation> _stationList = new Dictionary<string, FavoriteRadioStation>();
        private readonly object _stationListLockObject = new object();

        private readonly PlaylistSet _defaultPlaylistSet = new PlaylistSet() {Name = "Default"};


        private RadioPlaylistStore()
        {
        }
        
        /// <summary>
        /// Creates the store on first access; taking the lock on every read means at most one
        /// instance is ever built.
        /// </summary>
        public static RadioPlaylistStore Instance
        {
            get
            {
                lock (InstanceLockObject)
                {
                    return _instance ?? (_instance = new RadioPlaylistStore());
                }
            }
        }

        public PlaylistSet DefaultPlaylistSet => _defaultPlaylistSet;

        public int Count
        {
            get
            {
                lock (_stationListLockObject)
                {
                    return _stationList.Count;
                }
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the id is not stored.
        /// </summary>
        public FavoriteRadioStation this[string playlistFileId]
        {
            get
            {
                lock (_stationListLockObject)
                {
                    FavoriteRadioStation radioStation;
                    if(_stationList.TryGetValue(playlistFileId, out radioStation))
                        return radioStation;
                    
                    return null;
                }
            }
        }

        private IList<PlaylistSet> _playlistSetsCache;
        /// <summary>
        /// Builds the list from every station's sets, keeping one set per name compared by upper
        /// case (for example Rock and ROCK give one entry). The same cached list goes to every
        /// caller until a change clears it.
        /// </summary>
        public IList<PlaylistSet> GetPlaylistSets()
        {
            lock (_stationListLockObject)
            {
                if (_playlistSetsCache == null)
                {
                    _playlistSetsCache = _stationList.Values
                        .SelectMany(st => st.PlaylistSets)
                        .Distinct(item => item.Name.ToUpper()).ToList();
                }

                return _playlistSetsCache;
            }
        }

        public PlaylistSet GetPlaylist(string name)
        {
            // The name match here is exact and case-sensitive, unlike the upper-case merging in
            // GetPlaylistSets.
            return GetPlaylistSets().FirstOrDefault(p => p.Name == name);
        }

        public IList<FavoriteRadioStation> GetStations(PlaylistSet playlistSet)
        {
            lock (_stationListLockObject)
            {
                // Returns a new list, so callers can enumerate it after the lock is released.
                return _stationList.Values
                        .Where(s => s.PlaylistSets.Contains(playlistSet)).ToList();
            }
        }

        internal FavoriteRadioStation GetStationByName(string name)
        {
            // Station names are matched ignoring case under the current culture, and the first
            // match wins.
            lock (_stationList)
                return _stationList.Values.FirstOrDefault(f => string.Equals(f.StationName, name, System.StringComparison.CurrentCultureIgnoreCase));
        }

        public void Clear()
        {
            lock (_stationListLockObject)
            {
                _playlistSetsCache = null;
                _stationList.Clear();
            }
        }

        public void AddStation(PlaylistSet playlistSet, FavoriteRadioStation station)
        {
            lock (_stationListLockObject)
            {
                bool isAddingNewStation = false;
                // The passed station object itself is changed: it gains the target set before
                // being stored.
                if (!station.PlaylistSets.Contains(playlistSet))
                {
                    station.PlaylistSets.Add(playlistSet);
                }

                // Reads through this class's indexer, which takes the same lock again; a C# lock
                // is reentrant for the thread that holds it.
                FavoriteRadioStation existingStation = this[station.PlaylistFileId];
                if (existingStation != null)
                {
                    // the station keeps the sets it was in: it is modified, not added
                    station.PlaylistSets.Union(existingStation.PlaylistSets);
                }
                else
                {
                    isAddingNewStation = true;
                }
                
                // Replaces any stored station with the same id by the passed object.
                _stationList[station.PlaylistFileId] = station;
                _playlistSetsCache = null;

                if (isAddingNewStation)
                {
                    if (OnStationAdded != null)
                        OnStationAdded(this, station, playlistSet);
                }
                else
                {
                    if (OnStationModified != null)
                        OnStationModified(this, station, playlistSet);
                }
            }
        }

        public void RemoveStation(PlaylistSet playlistSet, string playlistFileId)
        {
            lock (_stationListLockObject)
            {
                // An unknown id does nothing and raises no event.
                var existingStation = this[playlistFileId];
                if (existingStation == null)
                    return;

                _playlistSetsCache = null;

                // every favorite is in the default set (the settings put it back there on load): leaving it leaves the favorites
                if (playlistSet.Equals(DefaultPlaylistSet))
                    existingStation.PlaylistSets.Clear();
                else
                    existingStation.PlaylistSets.RemoveAll(s => s.Equals(playlistSet));

                // Example: a station in Default and Rock that is removed from Rock keeps Default
                // and raises OnStationModified. Removed from Default instead, it has no sets left,
                // leaves the store and raises OnStationRemoved.
                if (existingStation.PlaylistSets.Count == 0)
                {
                    _stationList.Remove(playlistFileId);

                    if (OnStationRemoved != null)
                        OnStationRemoved(this, existingStation, playlistSet);
                }
                else if (OnStationModified != null)
                    OnStationModified(this, existingStation, playlistSet);
            }
        }

        public bool HasStation(string playlistFileId)
        {
            lock (_stationListLockObject)
            {
                return _stationList.ContainsKey(playlistFileId);
            }
        }

        public event OnStationAdded OnStationAdded;

        /// <summary>
        /// Shares the OnStationAdded delegate type, so handlers get the store, the station and the
        /// set it was taken out of.
        /// </summary>
        public event OnStationAdded OnStationRemoved;

        public event OnStationEdited OnStationModified;

        public IEnumerator<FavoriteRadioStation> GetEnumerator()
        {
            lock (_stationListLockObject)
            {
                return _stationList.Values.GetEnumerator();                
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
