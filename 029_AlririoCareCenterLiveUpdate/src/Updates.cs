/*
 * Holds update items in a Hashtable keyed by object id, and takes every access under the table's
 * SyncRoot so threads can share one instance. Enumeration copies the entries as DictionaryEntry
 * values under the lock and then walks the copy. The two static builders load each package node of
 * the metadata XML as an UpdateItem. One keeps the installed and post-command items, and the other
 * keeps the hidden items.
 */
using System;
using System.Collections;
using System.Xml;

namespace Alririo.CareCenter.LiveUpdate
{
    /// <summary>
    /// Update items keyed by object id. Enumeration walks a copy, so callers may remove items while
    /// they enumerate.
    /// </summary>
    public class Updates : IEnumerable
    {
        private Hashtable _items;

        public Updates(IDictionary items)
        {
            // The given dictionary is copied, so later changes to it do not reach this instance.
            // Null gives an empty table.
            _items = (items == null) ? new Hashtable() : new Hashtable(items);
        }

        public object this[object key]
        {
            get
            {
                lock (_items.SyncRoot)
                {
                    // A missing key gives null rather than an exception.
                    return _items[key];
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_items.SyncRoot)
                {
                    return _items.Count;
                }
            }
        }

        public void Add(object key, object value)
        {
            lock (_items.SyncRoot)
            {
                // Hashtable.Add throws when the key is already present, while Update replaces the
                // value or inserts it.
                _items.Add(key, value);
            }
        }

        public void Update(object key, object value)
        {
            lock (_items.SyncRoot)
            {
                _items[key] = value;
            }
        }

        public void Remove(object key)
        {
            lock (_items.SyncRoot)
            {
                _items.Remove(key);
            }
        }

        public IEnumerator GetEnumerator()
        {
            ArrayList snapshot = new ArrayList();
            lock (_items.SyncRoot)
            {
                foreach (DictionaryEntry pair in _items)
                {
                    snapshot.Add(pair);
                }
            }
            return snapshot.GetEnumerator();
        }

        /// <summary>
        /// Items of UpdaterMetaFile.xml that are installed or wait for their post command.
        /// </summary>
        public static Updates UpdateHistoryInit()
        {
            LogDebug.Log.t("LiveUpdater.Updates::UpdateHistoryInit()");
            Updates history = new Updates(null);
            foreach (UpdateItem item in LoadMetaItems())
            {
                if (item.FPStatus == UpdateItem.FixpackStatus.INSTALLED || item.FPStatus == UpdateItem.FixpackStatus.POST)
                {
                    // Update is used rather than Add, so a duplicate objId in the file keeps the
                    // last item instead of throwing.
                    history.Update(item.ObjectId, item);
                }
            }
            return history;
        }

        /// <summary>
        /// Items of UpdaterMetaFile.xml that the user has hidden.
        /// </summary>
        public static Updates HiddenHistoryInit()
        {
            LogDebug.Log.t("LiveUpdater.Updates::HiddenHistoryInit()");
            Updates hidden = new Updates(null);
            foreach (UpdateItem item in LoadMetaItems())
            {
                if (item.IsHidden == true)
                {
                    hidden.Update(item.ObjectId, item);
                }
            }
            return hidden;
        }

        private static ArrayList LoadMetaItems()
        {
            ArrayList items = new ArrayList();
            XmlNodeList nodes = null;
            // The mutex is held only while the XML loads. The UpdateItem constructors below run
            // after it is released.
            UpdaterEnvironment.XmlMutex.WaitOne();
            try
            {
                XmlDocument metaDoc = new XmlDocument();
                metaDoc.Load(UpdaterEnvironment.UpdaterMetaFilePath);
                nodes = metaDoc.SelectNodes("/updater2/packages/node");
            }
            catch (Exception ex)
            {
                LogDebug.Log.d("LiveUpdater.Updates::LoadMetaItems()", ex);
            }
            // The release comes after the catch, so a failed load still frees the mutex. In that
            // case nodes stays null and an empty list is returned.
            UpdaterEnvironment.XmlMutex.ReleaseMutex();
            if (nodes == null)
            {
                return items;
            }
            foreach (XmlNode node in nodes)
            {
                // A node without an objId attribute throws here. The error is logged and only that
                // node is skipped.
                try
                {
                    // The item reads its own status back from the metadata file.
                    items.Add(new UpdateItem(node.Attributes["objId"].Value));
                }
                catch (Exception ex)
                {
                    LogDebug.Log.d("LiveUpdater.Updates::LoadMetaItems()", ex);
                }
            }
            return items;
        }
    }
}
