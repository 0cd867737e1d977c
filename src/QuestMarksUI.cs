/*
 * Draws screen markers, each LateUpdate once the local player has spawned, over the world objects
 * that the current quest's first unfinished task points to. Refresh hides every marker, then walks
 * the current quest's tasks in order. It skips tasks whose progress already equals the target and
 * stops after the first task that is unfinished or has no progress entry. For that task it marks
 * the interactive with the given id, or the nearest interactive of each listed type. It skips
 * targets within distToHide of the player or outside the viewport. GetMark reactivates hidden
 * markers before instantiating new ones, so _marks only grows. The camera comes from
 * PlayerMovement on enable or when the local player spawns.
 */
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;

public class QuestMarksUI : MonoBehaviour
{
    private bool _debugLog;
    private bool _updDebug;
    
    private RectTransform _rectTransform;
    
    [SerializeField] private RectTransform markSprite;
    /// <summary>
    /// Marker instances parented under this object. The active ones are those placed during the
    /// current Refresh.
    /// </summary>
    private List<RectTransform> _marks;

    private Camera cam;
    /// <summary>
    /// Stays false until the local player spawns, so Refresh never runs before there is a camera
    /// and a player position.
    /// </summary>
    private bool _canUpd;

    public int marksCount;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.questMarksUI);
        _rectTransform = GetComponent<RectTransform>();
        _marks = new List<RectTransform>();
    }

    private void Start()
    {
        PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
    }

    /// <summary>
    /// PlayerMovement may not exist yet, in which case the camera is taken in OnLocalPlayerSpawn
    /// instead.
    /// </summary>
    private void OnEnable()
    {
        if (PlayerMovement.Instance != null)
        {
            cam = PlayerMovement.Instance.mainCamera;
        }
    }

    private void LateUpdate()
    {
        if (_canUpd)
        {
            Refresh();
        }
    }

    private void OnLocalPlayerSpawn()
    {
        if (_debugLog && _updDebug) Debug.Log("QuestMarksUI.OnLocalPlayerSpawn");
        
        // The handler removes itself, so it runs only for the first local spawn after Start.
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
        cam = PlayerMovement.Instance.mainCamera;
        _canUpd = true;
    }
    
    /// <summary>
    /// Returns the first inactive marker, reactivated, or instantiates a new one from markSprite
    /// under this transform. worldPositionStays is false so it keeps its prefab layout.
    /// </summary>
    private RectTransform GetMark()
    {
        for (int i = 0; i < _marks.Count; i++)
        {
            if (!_marks[i].gameObject.activeSelf)
            {
                _marks[i].gameObject.SetActive(true);
                return _marks[i];
            }
        }

        var go = Instantiate(markSprite, transform, false);
        _marks.Add(go);
        return go;
    }

    private void Refresh()
    {
        if (_debugLog && _updDebug) Debug.Log($"QuestMarksUI.Refresh quests={QuestManager.Instance.activeQuests.Count}");
        
        // clean
        foreach (var go in _marks)
        {
            go.gameObject.SetActive(false);
        }
        
        var markAdded = false;
        // 0 means no quest is being followed, so every marker stays hidden.
        var questId = QuestManager.Instance.currentQuestId;

        if (questId == 0)
        {
            return;
        }
        
        if (QuestManager.Instance.GetQuestData(questId, out var quest))
        {
            for (int t = 0; t < quest.tasks.Length; t++)
            {
                QuestTask questTask = quest.tasks[t];
                // Task ids here pack questId*100 + taskIndex. For example, quest 12 task 3 is
                // 1203.
                var taskId = (questId * 100) + t;
                    
                // check if task is already complete (network list operation add after complete)
                if (QuestManager.Instance.GetQuestTaskNetworkListIndex(taskId, out var index, out _))
                {
                    // The value returned as index is compared with the task's target. When they
                    // are equal the task counts as done, and the loop moves to the next task.
                    if (_debugLog && _updDebug) Debug.Log($"- task={taskId}, {index}!={questTask.condition.value}");
                    
                    if (index != questTask.condition.value)
                    {
                        // trigger zone
                        if (questTask.interactiveType.Count == 0)
                        {
                            return;
                        }

                        // A positive interactiveId targets one specific object. Otherwise one
                        // marker may be placed for each listed type, at the nearest object of that
                        // type.
                        if (questTask.interactiveId > 0)
                        {
                            if (_debugLog && _updDebug) Debug.Log($"-- type={questTask.interactiveType}, id={questTask.interactiveId}");
                            if (InteractiveManager.Instance.GetInteractive(questTask.interactiveId, out var interactiveObject))
                            {
                                var pos = interactiveObject.transform.position;
                                var dist = Vector3.Distance(PlayerInventory.Instance.transform.position, pos);
                                // Distance is measured from the PlayerInventory transform. Within
                                // distToHide the marker is not drawn.
                                if (dist > questTask.distToHide)
                                {
                                    // Viewport x and y must lie strictly between 0 and 1, and z
                                    // must be positive, which means in front of the camera. For
                                    // example, (0.5, 0.5, 10) is drawn, while (0.5, 0.5, -3) is
                                    // behind the camera and skipped.
                                    var scrPos = cam.WorldToViewportPoint(pos);
                                    if (scrPos.x > 0f && scrPos.x < 1f &&
                                        scrPos.y > 0f && scrPos.y < 1f &&
                                        scrPos.z > 0f)
                                    {
                                        var rt = GetMark();
                                        // The pixel position is converted into this object's local
                                        // space and used as the marker's anchored position.
                                        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(cam, pos);
                                        Vector2 localPos = transform.InverseTransformPoint(screenPos);
                                        rt.anchoredPosition = localPos;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (var interactiveType in questTask.interactiveType)
                            {
                                if (_debugLog && _updDebug) Debug.Log($"-- type={interactiveType}");
                                if (InteractiveManager.Instance.GetNearestInteractiveByType(interactiveType, out var interactiveObject))
                                {
                                    var pos = interactiveObject.transform.position;
                                    var dist = Vector3.Distance(PlayerInventory.Instance.transform.position, pos);
                                    if (dist > questTask.distToHide)
                                    {
                                        var scrPos = cam.WorldToViewportPoint(pos);
                                        if (scrPos.x > 0f && scrPos.x < 1f &&
                                            scrPos.y > 0f && scrPos.y < 1f &&
                                            scrPos.z > 0f)
                                        {
                                            var rt = GetMark();
                                            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(cam, pos);
                                            Vector2 localPos = transform.InverseTransformPoint(screenPos);
                                            rt.anchoredPosition = localPos;
                                        }

                                        if (_debugLog && _updDebug) Debug.Log($"--- pos={pos}, scrPos={scrPos}");
                                    }
                                }
                            }
                        }

                        // Set even when no marker could be placed, so an unfinished task always
                        // ends the search.
                        markAdded = true;
                    }
                }
                else
                {
                    // No progress entry yet, so the task is handled as unfinished, with the same
                    // rules as above.
                    if (_debugLog && _updDebug) Debug.Log($"- task={taskId}");
                    
                    // trigger zone
                    if (questTask.interactiveType.Count == 0)
                    {
                        return;
                    }

                    if (questTask.interactiveId > 0)
                    {
                        if (InteractiveManager.Instance.GetInteractive(questTask.interactiveId, out var interactiveObject))
                        {
                            var pos = interactiveObject.transform.position;
                            var dist = Vector3.Distance(PlayerInventory.Instance.transform.position, pos);
                            if (dist > questTask.distToHide)
                            {
                                var scrPos = cam.WorldToViewportPoint(pos);
                                if (scrPos.x > 0f && scrPos.x < 1f &&
                                    scrPos.y > 0f && scrPos.y < 1f &&
                                    scrPos.z > 0f)
                                {
                                    var rt = GetMark();
                                    Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(cam, pos);
                                    Vector2 localPos = transform.InverseTransformPoint(screenPos);
                                    rt.anchoredPosition = localPos;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var interactiveType in questTask.interactiveType)
                        {
                            if (_debugLog && _updDebug) Debug.Log($"-- type={interactiveType}");
                            if (InteractiveManager.Instance.GetNearestInteractiveByType(interactiveType, out var interactiveObject))
                            {
                                var pos = interactiveObject.transform.position;
                                var dist = Vector3.Distance(PlayerInventory.Instance.transform.position, pos);
                                // Here the viewport point is computed before the distance check,
                                // and the debug log below also uses it.
                                var scrPos = cam.WorldToViewportPoint(pos);

                                if (dist > questTask.distToHide)
                                {
                                    if (scrPos.x > 0f && scrPos.x < 1f &&
                                        scrPos.y > 0f && scrPos.y < 1f &&
                                        scrPos.z > 0f)
                                    {
                                        var rt = GetMark();
                                        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(cam, pos);
                                        Vector2 localPos = transform.InverseTransformPoint(screenPos);
                                        rt.anchoredPosition = localPos;
                                    }

                                    if (_debugLog && _updDebug) Debug.Log($"--- pos={pos}, scrPos={scrPos}");
                                }
                            }
                        }
                    }
                    
                    markAdded = true;
                }

                // break if at least one mark spawned
                if (markAdded)
                {
                    return;
                }
            }
        }
    }
}
