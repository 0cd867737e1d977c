/*
 * Holds the interaction state the HUD reads for one object: a title plus press, hold and remove
 * prompts, each with an availability flag and a description. It broadcasts onInteractiveChanged
 * when that state changes. Property setters fire the event only when the value really differs.
 * SetInteractParams writes the backing fields directly and fires the event once at the end.
 * Interact and InteractTool only forward input to subscribers such as ItemCharger.Interact, which
 * acts on the one event it is configured for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Interactive : MonoBehaviour
{
    /// <summary>
    /// Each value is a distinct bit, so an object can sit on several layers at once, e.g. Furniture
    /// | Flammable = 4 | 32 = 36.
    /// </summary>
    [Flags]
    public enum Layer
    {
        None = 0,
        // usable object
        Useable = 1 << 0,
        // can be damaged with breakable enemies
        Vulnerable = 1 << 1,
        // destructible
        Furniture = 1 << 2,
        // mess
        Mess = 1 << 3,
        // Garden bed
        GardenBed = 1 << 4,
        // Flammable
        Flammable = 1 << 5,
        // Animal
        Animal = 1 << 6,
        // Breakage
        Breakage = 1 << 7,
    }

    /// <summary>
    /// Each member is a separate bit; SetInteractParams gives special handling only to UseDown,
    /// UseUp, UseHold and RemoveHold.
    /// </summary>
    [Flags]
    public enum Event
    {
        None            = 0,
        UseDown         = 1 << 0,
        UseUp           = 1 << 1,            // для отмены UseHold
        UseHold         = 1 << 2,
        LookOver        = 1 << 3,
        LookOut         = 1 << 4,
        UseHoldBegin    = 1 << 5,
        UseHoldCancel   = 1 << 6,
        
        RemoveHold      = 1 << 7,
        RemoveHoldBegin = 1 << 8,
        RemoveHoldCancel= 1 << 9,

        ToolHold        = 1 << 10,
    }

    private bool _debugLog;

    public Action<Event, ushort, uint>  onInteract;
    public Action<Interactive>          onInteractiveChanged;
    public Action<ushort>               onInteractTool;

    public Layer layer = Layer.Useable;

    [SerializeField] private string _objectTitle;

    [SerializeField] private bool _isPressAvailable = false;
    [SerializeField] private string _pressDescr;

    [SerializeField] private bool _isHoldAvailable = false;
    [SerializeField] private string _holdDescr;
    public float holdTime = 2.0f;
    /// <summary>
    /// Instance ids of the callers that currently enable press or hold; the matching flag stays
    /// true while its list is non-empty.
    /// </summary>
    private List<int> _pressConcurrent;
    private List<int> _holdConcurrent;

    [SerializeField] private bool _isRemoveAvailable = false;
    [SerializeField] private string _removeDescr;
    public float removeHoldTime = 2.0f;

    public string ObjectTitle 
    {
        get { return _objectTitle; } 
        set { 
            // Comparing first means an unchanged assignment raises no onInteractiveChanged, so
            // listeners see only real changes.
            if (value != _objectTitle)
            {
                _objectTitle = value;
                onInteractiveChanged?.Invoke(this);
            }
        }
    }

    public bool IsPressAvailable
    {
        get { return _isPressAvailable; }
        set
        {
            if (value != _isPressAvailable)
            {
                _isPressAvailable = value;
                onInteractiveChanged?.Invoke(this);
            }
        }
    }

    public string PressDescr
    {
        get { return _pressDescr;}
        set
        {
            if (value != _pressDescr)
            {
                _pressDescr = value;
                onInteractiveChanged?.Invoke(this);
            }
        }
    }

    public bool IsHoldAvailable
    {
        get { return _isHoldAvailable; }
        set
        {
            if (value != _isHoldAvailable)
            {
                _isHoldAvailable = value;
                onInteractiveChanged?.Invoke(this);
            }
        }
    }

    public string HoldDescr
    {
        get { return _holdDescr; }
        set
        {
            if (value != _holdDescr)
            {
                _holdDescr = value;
                onInteractiveChanged?.Invoke(this);
            }
        }
    }

    public bool IsRemoveAvailable
    {
        get { return _isRemoveAvailable;}
        set
        {
            if (value != _isRemoveAvailable)
            {
                _isRemoveAvailable = value;
                onInteractiveChanged?.Invoke(this);
            }
        }
    }

    public string RemoveDescr
    {
        get { return _removeDescr; }
        set
        {
            if (value != _removeDescr)
            {
                _removeDescr = value;
                onInteractiveChanged?.Invoke(this);
            }
        }
    }

    private void Awake()
    {
        _debugLog = DebugLog.Instance.interactive;
        _pressConcurrent = new List<int>();
        _holdConcurrent = new List<int>();   
    }

    /// <summary>
    /// Logs when enabled, then hands the event and both item ids to every onInteract subscriber;
    /// nothing happens if none are attached.
    /// </summary>
    public void Interact(Event e, ushort itemDataId, uint itemId)
    {
        if (_debugLog) Debug.Log($"Interactive.Interact {e}, {itemDataId}, {itemId}");

        onInteract?.Invoke(e, itemDataId, itemId);
    }

    // enable or disable hud interact from the object, we mailnly use object own collider for the interaction trigger
    public void SetInteractParams(Event interactEvent, bool isEnabled, string description = "", int instanceId = 0)
    {
        if (_debugLog) Debug.Log($"Interactive.SetInteractParams {interactEvent}, {isEnabled}, {description}");

        // UseDown and UseUp both drive the press prompt. Any event other than these, UseHold and
        // RemoveHold changes no field but still fires onInteractiveChanged below.
        if (interactEvent == Event.UseDown || interactEvent == Event.UseUp)
        {
            // concurrent fix condition
            if (instanceId != 0)
            {
                // With a non-zero instanceId, several callers share the press flag. For example,
                // ids 5 and 7 enable it, then 5 disables; one id remains, so press stays
                // available. Add does not check for duplicates, so an id enabled twice needs two
                // disables.
                if (isEnabled)
                {
                    _pressConcurrent.Add(instanceId);
                }
                else
                {
                    if (_pressConcurrent.Contains(instanceId))
                    {
                        _pressConcurrent.Remove(instanceId);
                    }
                }

                _isPressAvailable = _pressConcurrent.Count > 0;
            }
            else
            {
                // Without an id the flag is set outright, whatever the concurrent list holds.
                _isPressAvailable = isEnabled;
            }

            // The description changes only when enabling with non-empty text; disabling keeps the
            // last text.
            if (isEnabled && description != "")
            {
                _pressDescr = description;
            }
        }
        else if (interactEvent == Event.UseHold)
        {
            // concurrent fix condition
            if (instanceId != 0)
            {
                if (isEnabled)
                {
                    _holdConcurrent.Add(instanceId);
                }
                else
                {
                    if (_holdConcurrent.Contains(instanceId))
                    {
                        _holdConcurrent.Remove(instanceId);
                    }
                }

                _isHoldAvailable = _holdConcurrent.Count > 0;
            }
            else
            {
                _isHoldAvailable = isEnabled;
            }

            if (isEnabled && description != "")
            {
                _holdDescr = description;
            }
        }
        else if (interactEvent == Event.RemoveHold)
        {
            // RemoveHold has no per-caller tracking, so the latest call decides.
            _isRemoveAvailable = isEnabled;

            if (isEnabled && description != "")
            {
                _removeDescr = description;
            }
        }

        // Fires even when nothing changed, and only after every field is set, so listeners read a
        // consistent state.
        onInteractiveChanged?.Invoke(this);
    }

    public void InteractTool(ushort toolItemId)
    {
        if (_debugLog) Debug.Log($"Interactive.InteractTool {toolItemId}");
        onInteractTool?.Invoke(toolItemId);
    }
}
