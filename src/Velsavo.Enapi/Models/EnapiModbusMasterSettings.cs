/*
 * Keeps a list of Modbus master settings keyed by slot index, plus two change lists recording
 * which indexes were added or removed since the trackers were last reset. Add and Remove move an
 * index from one change list to the other, so a caller can read AddedIndexes and RemovedIndexes to
 * apply the changes and then call ResetChangeTrackers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents a collection of <see cref="EnapiModbusMasterSetting"/>.
    /// </summary>
    public class EnapiModbusMasterSettings
    {
        public static readonly byte MAX_NBR_OF_INDEXES = 64;

        private List<EnapiModbusMasterSetting> _settings;

        private List<int> _addedIndexes;

        private List<int> _removedIndexes;

        public EnapiModbusMasterSettings()
            : this(null)
        {
        }

        /// <summary>
        /// Settings passed in here count as already present, so neither change list records them; a
        /// null array gives an empty collection.
        /// </summary>
        public EnapiModbusMasterSettings(EnapiModbusMasterSetting[] settings)
        {
            _settings = new List<EnapiModbusMasterSetting>();

            if (settings != null)
            {
                _settings.AddRange(settings);
            }

            _addedIndexes = new List<int>();
            _removedIndexes = new List<int>();
        }

        /// <summary>
        /// Returns false with no change if the index is already present; Convert.ToByte throws
        /// OverflowException for an index outside 0 to 255.
        /// </summary>
        public bool Add(int index)
        {
            bool ret = false;

            EnapiModbusMasterSetting setting = this.Find(index);
            if (setting == null)
            {
                setting = new EnapiModbusMasterSetting(System.Convert.ToByte(index));
                ret = this.Add(setting);
            }

            return ret;
        }

        public bool Add(EnapiModbusMasterSetting setting)
        {
            bool ret = false;

            // A duplicate index is refused and Add returns false.
            if (!this.Contains(setting.Index))
            {
                _settings.Add(setting);

                _addedIndexes.Add(setting.Index);
                // Re-adding an index cancels its pending removal.
                _removedIndexes.Remove(setting.Index);

                ret = true;
            }

            return ret;
        }

        public bool Remove(int index)
        {
            bool ret = false;

            EnapiModbusMasterSetting setting = this.Find(index);
            if (setting != null)
            {
                _settings.Remove(setting);

                // For example, Add(3) then Remove(3) leaves 3 only in RemovedIndexes.
                _removedIndexes.Add(setting.Index);
                _addedIndexes.Remove(setting.Index);

                ret = true;
            }

            return ret;
        }

        public bool Remove(EnapiModbusMasterSetting setting)
        {
            bool ret = false;

            if (setting != null)
            {
                ret = this.Remove(setting.Index);
            }

            return ret;
        }

        public void Replace(EnapiModbusMasterSetting newSetting)
        {
            // Removing first lets Add's duplicate check pass, so the index always ends up in
            // AddedIndexes rather than RemovedIndexes.
            this.Remove(newSetting.Index);
            this.Add(newSetting);
        }

        public bool Contains(int index)
        {
            EnapiModbusMasterSetting setting = this.Find(index);
            return setting != null;
        }

        public void Clear()
        {
            _settings.Clear();
            _addedIndexes.Clear();
            _removedIndexes.Clear();
        }

        /// <summary>
        /// Clears only the change lists, leaving the settings themselves in place.
        /// </summary>
        public void ResetChangeTrackers()
        {
            _addedIndexes.Clear();
            _removedIndexes.Clear();
        }

        public EnapiModbusMasterSetting Find(int index)
        {
            // Returns the first setting with that index, or null if none matches.
            return _settings?.Find(setting => setting.Index == index);
        }

        public int[] Indexes
        {
            get { return _settings.Select(s => Convert.ToInt32(s.Index)).ToArray(); }
        }

        public int[] AddedIndexes
        {
            get { return _addedIndexes.ToArray(); }
        }

        public int[] RemovedIndexes
        {
            get { return _removedIndexes.ToArray(); }
        }
    }
}
