/*
 * Maps inspector-set keys to UnityEvents: each frame, every command whose key went down fires its
 * event, so commands sharing a key all fire together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DevDebug : MonoBehaviour
{

    private void Update()
    {
        for(int i = 0; i < debugCommands.Count; i++)
        {
            // GetKeyDown is true only on the press frame, so holding a key fires once.
            if(Input.GetKeyDown(debugCommands[i].keyCode))
            {
                debugCommands[i].commandEvent.Invoke();
            }
        }
    }
    
    [Serializable]
    public class DevDebugCommand
    {
        public KeyCode keyCode;
        public UnityEvent commandEvent;
    }
    
    [SerializeField] List<DevDebugCommand> debugCommands = new List<DevDebugCommand>();
}
