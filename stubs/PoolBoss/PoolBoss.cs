// Stand-in for the PoolBoss pooling library: a plain stand-in, not the real library.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.PoolBoss
{
    public static class PoolBoss
    {
        static readonly Dictionary<string, Transform> sItems = new Dictionary<string, Transform>();
        static readonly Dictionary<Transform, List<Transform>> sFree = new Dictionary<Transform, List<Transform>>();
        static readonly Dictionary<Transform, Transform> sPrefabOf = new Dictionary<Transform, Transform>();

        static PoolBoss()
        {
            Player.Resetting += () =>
            {
                sItems.Clear();
                sFree.Clear();
                sPrefabOf.Clear();
            };
        }

        // Called by Player.RegisterPoolItem (the host names the pooled prefabs).
        internal static void Register(string name, Transform prefab) => sItems[name] = prefab;

        public static Transform Spawn(string itemName, Vector3 pos, Quaternion rot, Transform parent)
        {
            if (!sItems.TryGetValue(itemName, out Transform prefab) || prefab == null)
            {
                Debug.LogError("PoolBoss: no pool item named '" + itemName + "'");
                return null;
            }
            return Spawn(prefab, pos, rot, parent);
        }

        public static Transform SpawnInPool(string itemName, Vector3 pos, Quaternion rot) => Spawn(itemName, pos, rot, null);

        // Reuses a despawned instance of the prefab (ones destroyed meanwhile are dropped), else makes one.
        public static Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            Transform item = null;
            if (sFree.TryGetValue(prefab, out List<Transform> free))
            {
                while (item == null && free.Count > 0)
                {
                    item = free[free.Count - 1];
                    free.RemoveAt(free.Count - 1);
                    if (item == null) sPrefabOf.Remove(item);
                    else if (item.gameObject.activeSelf) item = null;
                }
            }
            if (item == null)
            {
                item = Object.Instantiate(prefab, pos, rot, parent);
                sPrefabOf[item] = prefab;
            }
            item.SetParent(parent, false);
            item.position = pos;
            item.rotation = rot;
            item.gameObject.SetActive(true);
            return item;
        }

        public static void Despawn(Transform item)
        {
            if (item == null) return;
            item.gameObject.SetActive(false);
            if (!sPrefabOf.TryGetValue(item, out Transform prefab)) return;
            if (!sFree.TryGetValue(prefab, out List<Transform> free)) sFree[prefab] = free = new List<Transform>();
            if (!free.Contains(item)) free.Add(item);
        }
    }
}
