/*
 * Keeps a registry of interactive objects indexed two ways, by numeric id in one dictionary and by
 * object type in a dictionary of lists, both created in Awake. AddInteractive fills both indexes
 * and generates an id through GenId when none is passed. RemoveInteractive clears both indexes and
 * drops a type's list once it is empty. Lookups return a bool and pass the result through an out
 * parameter, and the nearest-object search measures from the PlayerMovement.Instance position.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class InteractiveManager : NetworkBehaviour
{
    public static InteractiveManager Instance;


    private bool _debugLog = false;

    /// <summary>
    /// Dumps both index sizes, then each type with its list count and the network id of every
    /// object in it, passing the object as log context; it ignores the _debugLog flag.
    /// </summary>
    private void Log()
    {
        Debug.Log(string.Format("InteractiveManager.Log _intById[{0}], _intListByType[{1}]", _intById.Count, _intListByType.Count));
        foreach (var intList in _intListByType)
        {
            Debug.Log($"{intList.Key}[{intList.Value.Count}]");
            foreach (var interactive in intList.Value)
            {
                Debug.Log(string.Format("- {0}", interactive.id.Value), interactive.gameObject);
            }
        }
    }


    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing
            && (DebugLog.Instance.logAll || DebugLog.Instance.interactiveManager);

        // A second instance logs an error and returns before assigning Instance or creating its
        // dictionaries, so Instance keeps pointing at the first one.
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;

        _intById = new Dictionary<uint, InteractiveObject>();
        _intListByType = new Dictionary<InteractiveObject.Type, List<InteractiveObject>>();
    }


    /////
    // io id manager
    private uint _idIterator;

    /// <summary>
    /// Returns the next free id after the last one issued, skipping ids already in the by-id index
    /// and never returning 0. At uint.MaxValue the counter wraps to 1, so from MaxValue - 1 with id
    /// 1 taken the loop yields 2.
    /// </summary>
    public uint GenId()
    {
        do
        {
            _idIterator++;
            if (_idIterator == uint.MaxValue)
            {
                _idIterator = 1;
            }
        } while (_intById.ContainsKey(_idIterator) || _idIterator == 0);

        return _idIterator;
    }

    /////
    // objects interactive dictionary

    private Dictionary<uint, InteractiveObject> _intById;  // by id
    private Dictionary<InteractiveObject.Type, List<InteractiveObject>> _intListByType;  // by type

    /// <summary>
    /// Log is the method named in this attribute on printContent.
    /// </summary>
    [InspectorButton("Log")]
    public bool printContent;

    /// <summary>
    /// An id of 0 means none was given, so a new one is generated and written to the object's
    /// network id. A nonzero id is used as given and io.id is left unchanged.
    /// </summary>
    public void AddInteractive(InteractiveObject io, uint id = 0)
    {
        if (id == 0)
        {
            id = GenId();
            io.id.Value = id;
        }

        // With a duplicate id the object already registered under it is kept, but the new object
        // is still added to its type list below.
        if (!_intById.ContainsKey(id))
        {
            if (_debugLog)
            {
                Debug.Log(string.Format("InteractiveManager.AddInteractive id={0}, type={1}, name={2}", id, io.type, io.name));
            }
            _intById.Add(id, io);
        }
        else
        {
            if (_debugLog)
            {
                Debug.Log(string.Format("InteractiveManager.AddInteractive Id already exists id={0}, type={1}, name={2}", id, io.type, io.name));
            }
        }

        if (!_intListByType.ContainsKey(io.type))
        {
            _intListByType.Add(io.type, new List<InteractiveObject>());
        }
        if (!_intListByType[io.type].Contains(io))
        {
            _intListByType[io.type].Add(io);
        }

        if (_debugLog)
        {
            Debug.Log(string.Format($"- id={id}, type={io.type}, ({_intById.Count}, {_intListByType[io.type].Count}, {_intListByType.Count})"));
        }
    }

    /// <summary>
    /// Finds the object's type through the by-id entry and removes it from that list. An emptied
    /// list is deleted, so GetInteractiveListByType then returns false. The return value is the
    /// result of removing the id.
    /// </summary>
    public bool RemoveInteractive(uint id)
    {
        if (_intById.ContainsKey(id))
        {
            InteractiveObject io = _intById[id];
            if (_debugLog)
            {
                Debug.Log(string.Format("InteractiveManager.RemoveInteractive id={0}, type={1}, name={2}", id, io.type, io.name));
            }

            if (_intListByType[io.type].Contains(io))
            {
                _intListByType[io.type].Remove(io);
            }
            else
            {
                Debug.LogError(string.Format("InteractiveManager.RemoveInteractive No interactive in type={0}", io.type));
            }

            if(_intListByType[io.type].Count == 0)
            {
                _intListByType.Remove(io.type);
            }

            return _intById.Remove(id);
        }
        else
        {
            Debug.Log(string.Format("InteractiveManager.RemoveInteractive No interactive with id={0}", id));
            return false;
        }
    }

    /// <summary>
    /// A missing id is logged as an error and yields false with io set to null.
    /// </summary>
    public bool GetInteractive(uint id, out InteractiveObject io)
    {
        if (_intById.ContainsKey(id))
        {
            io = _intById[id];
        }
        else
        {
            Debug.LogError(string.Format("InteractiveManager.GetInteractive ERROR: No interactive with id={0}", id));
            io = null;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Hands out the registry's own list, so changes to it change the index.
    /// </summary>
    public bool GetInteractiveListByType(InteractiveObject.Type t, out List<InteractiveObject> list)
    {
        if (_intListByType.ContainsKey(t))
        {
            list = _intListByType[t];
            return true;
        }
        list = null;
        return false;
    }

    /// <summary>
    /// Starts from the first object of the type and replaces it with any closer one, with the best
    /// distance starting at 999. If nothing lies within 999 units, the first object is returned.
    /// Returns false only when the type has no list.
    /// </summary>
    public bool GetNearestInteractiveByType(InteractiveObject.Type t, out InteractiveObject interactiveObject)
    {
        if (_intListByType.ContainsKey(t))
        {
            interactiveObject = _intListByType[t][0];
            Vector3 pos = PlayerMovement.Instance.transform.position;
            float minLength = 999;
            foreach (var io in _intListByType[t])
            {
                if (io == null)
                {
                    Debug.LogError($"InteractiveManager.GetNearestInteractiveByType {t}, {io.id.Value}");
                }
                else
                {
                    float length = Vector3.Distance(pos, io.transform.position);
                    if(length < minLength)
                    {
                        interactiveObject = io;
                        minLength = length;
                    }
                }
            }
            return true;
        }
        interactiveObject = null;
        return false;
    }
}
