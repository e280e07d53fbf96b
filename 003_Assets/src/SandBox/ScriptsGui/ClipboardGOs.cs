/*
 * Temporarily reparents game objects under one holder object and remembers each one's previous
 * parent and local position so they can be put back. Setup must supply the holder first, or AddGO
 * does nothing. RemoveGO and RemoveAllGOs restore the stored parent and position. Entries are
 * GOInfo structs, so lookups return copies, and a null go in a copy means "not found".
 */
using System.Collections.Generic;
using UnityEngine;


public class ClipboardGOs
{
    private List<GOInfo> gos;
    private GameObject parent;

    public ClipboardGOs() { }

    public void Setup(GameObject _parent){
        parent = _parent;
    }

    public void AddGO(GameObject _value,bool _markParentAsChanged=true){
        if (_value!=null){
            if (parent!=null){
                GOInfo goInfo = GetGOInfo(_value);
                // A null go in the returned copy means the object is not held yet, so adding the
                // same object twice is ignored.
                if (goInfo.go==null){
                    Transform p = _value.transform.parent;
                    GameObject previousParent = p ==null?null:p.gameObject;

                    goInfo.Setup(_value,previousParent);

                    if (gos == null)
                        gos = new List<GOInfo>();

                    gos.Add(goInfo);
                    NGUITools.SetActiveSelf(parent,true);
                    NGUITools.SetParentToChild(parent,_value,false);
                    Vector3 pos = _value.transform.localPosition;
                    // Local z is zeroed after reparenting so the object lies on the holder's own z
                    // plane.
                    pos.z=0;
                    _value.transform.localPosition = pos;
                    if (_markParentAsChanged)
                        NGUITools.MarkParentAsChanged(_value);
                }
            }
        }
    }

    public void RemoveGO(GameObject _value){
        if (gos!=null){
            GOInfo goInfo = GetGOInfo(_value);
            if (goInfo.go==_value){
                NGUITools.SetActiveSelf(_value,false);
                NGUITools.SetParentToChild(goInfo.previousParent,_value,false);
                _value.transform.localPosition = goInfo.localPosition;
                NGUITools.SetActiveSelf(_value,true);
                NGUITools.MarkParentAsChanged(_value);

                gos.Remove(goInfo);
            }
        }
    }

    public void RemoveAllGOs(){
        if (gos!=null){
            // Each RemoveGO call drops the entry at index 0, so the list shrinks until it is
            // empty.
            while (gos.Count>0){
                RemoveGO(gos[0].go);
            }
        }
    }

    public bool ContainsGO(GameObject _value){
        return GetGOInfo(_value).go == _value;
    }

    /// <summary>
    /// Scans the whole list and keeps the last match. When nothing matches, it returns a freshly
    /// reset struct, so callers compare its go with the object they asked about.
    /// </summary>
    private GOInfo GetGOInfo(GameObject _value){
        GOInfo goInfo = new GOInfo();
        goInfo.Reset();
        if (gos!=null){
            for (int i=0,count=gos.Count;i<count;++i)
            {
                if (gos[i].go==_value)
                    goInfo = gos[i];
            }
        }
        return goInfo;
    }

    private struct GOInfo
    {
        public GameObject go;
        public GameObject previousParent;
        public Vector3 localPosition;

        public void Reset(){
            go = null;
            previousParent = null;
        }

        public void Setup(GameObject _go,GameObject _previousParent){
            go = _go;
            previousParent = _previousParent;
            localPosition = _go.transform.localPosition;
        }
    }
}
