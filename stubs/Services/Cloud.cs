// Stand-in for the platform's cloud key-value store (EPPZ.Cloud): a local store kept in cloud.json
// in Application.persistentDataPath. Its changes reach onCloudChange on a later frame, as a cloud's do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EPPZ.Cloud
{
    public enum ChangeReason
    {
        ServerChange,
        InitialSyncChange,
        QuotaViolationChange,
        AccountChange
    }

    public static class Cloud
    {
        /// <summary>
        /// A handler's answer to a change: it has loaded the changed values.
        /// </summary>
        public enum Should
        {
            Load
        }

        public delegate Should ChangeHandler(string[] changedKeys, ChangeReason changeReason);

        public static event ChangeHandler onCloudChange;

        private static readonly IntFile file = new IntFile("cloud.json");

        private class Change
        {
            public string[] keys;
            public ChangeReason reason;
        }

        private static readonly List<Change> queued = new List<Change>();
        private static readonly List<Change> due = new List<Change>();

        /// <summary>
        /// Reads the store; its keys then reach the handlers as an initial sync, on a later frame.
        /// </summary>
        public static void Initialize()
        {
            if (Values.Count > 0)
            {
                Queue(Values.Keys.ToArray(), ChangeReason.InitialSyncChange);
            }
        }

        /// <summary>
        /// The value stored under key, or -1 when there is none.
        /// </summary>
        public static int IntForKey(string key)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : -1;
        }

        /// <summary>
        /// Stores a value as if it came from another device: it is saved and the change reaches the
        /// handlers on a later frame.
        /// </summary>
        public static void SetIntForKey(string key, int value)
        {
            Values[key] = value;
            file.Save();
            Queue(new string[] { key }, ChangeReason.ServerChange);
        }

        /// <summary>
        /// Called by the frame loop once a frame: delivers the changes queued before the previous
        /// frame's call, so none reaches a handler in the frame that made it.
        /// </summary>
        internal static void DeliverChanges()
        {
            Change[] deliver = due.ToArray();
            due.Clear();
            due.AddRange(queued);
            queued.Clear();
            foreach (Change change in deliver)
            {
                if (onCloudChange != null)
                {
                    onCloudChange(change.keys, change.reason);
                }
            }
        }

        /// <summary>
        /// Forgets the handlers, pending changes and the values read, for a host that builds a new
        /// scene: the store is read again, as a new run of the program would.
        /// </summary>
        internal static void Reset()
        {
            onCloudChange = null;
            file.Forget();
            queued.Clear();
            due.Clear();
        }

        private static void Queue(string[] keys, ChangeReason reason)
        {
            queued.Add(new Change { keys = keys, reason = reason });
        }

        private static Dictionary<string, int> Values
        {
            get { return file.Values; }
        }
    }
}
