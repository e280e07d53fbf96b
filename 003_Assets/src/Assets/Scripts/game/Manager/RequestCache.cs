/*
 * Caches JSON responses by string id, each with an expiry time measured in Time.time seconds. Save
 * adds or overwrites an entry and restarts its expiry, while Get returns an entry only while it is
 * unexpired and drops it otherwise. ShouldISave, HasExpired and IsContentDifferent let callers
 * decide whether a new response needs saving by checking expiry and comparing the serialized JSON
 * text.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class RequestCache {
    Dictionary<string, Register> cache = new Dictionary<string, Register>();

    // DefaultCachePeriod == 60s

    public RequestCache() {
    }

    public void Save(string id, JSONNode node, float duration = 60) {
        if (!cache.ContainsKey(id)) {
            cache.Add(id, new Register());
        }

        Register register = cache[id];
        register.response = node;
        // For example, saving at Time.time 100 with the default 60 sets expiration to 160.
        register.expiration = Time.time + duration;
    }

    public void Remove(string id) {
        cache.Remove(id);
    }

    public void CleanCache() {
        cache.Clear();
    }

    public JSONNode Get(string id) {
        if (cache.ContainsKey(id)) {
            Register register = cache[id];
            // Following that example, Get returns the node until just before 160; at 160 the entry
            // is removed and null is returned.
            if (register.expiration > Time.time) {
                return register.response;
            }
            else {
                cache.Remove(id);
            }
        }
        return null;
    }

    public bool ShouldISave(string id, JSONNode node) {
        if (cache.ContainsKey(id)) {
            Register register = cache[id];
            if (register.expiration < Time.time) {
                return true;
            }
            string oldNode = register.response.ToString();
            string newNode = node.ToString();
            // An unexpired entry is resaved only when its JSON text differs.
            return oldNode != newNode;
        }
        return true;
    }

    public bool HasExpired(string id) {
        if (cache.ContainsKey(id)) {
            Register register = cache[id];
            if (register.expiration > Time.time) {
                return false;
            }
        }
        // An id that is not in the cache counts as expired.
        return true;
    }

    public bool IsContentDifferent(string id, JSONNode node) {
        if (cache.ContainsKey(id)) {
            Register register = cache[id];
            string oldNode = register.response.ToString();
            string newNode = node.ToString();
            return oldNode != newNode;
        }
        return true;
    }

    private class Register {
        public JSONNode response = null;
        /// <summary>
        /// Save overwrites this -1 before any entry is read.
        /// </summary>
        public float expiration = -1;
    }
}
