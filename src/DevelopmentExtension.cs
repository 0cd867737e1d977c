/*
 * Debug helper: in debug mode the slash key shows or hides its canvas, and ActivateAllQuests
 * starts the start quest of every listed dialog data through QuestManager.Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class DevelopmentExtension: MonoBehaviour
{
    public bool isGodMode;
    public bool isAlwaysClean;
    public bool isMaxLevel;
    public List<QuestDialogData> dialogDatas = new List<QuestDialogData>();
    public Canvas canvas;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Slash) && Master.Instance.isDebug)
        {
            ToggleUI();
        }
    }

    public void ToggleUI()
    {
        canvas.enabled = !canvas.enabled;
    }

    public void ActivateAllQuests()
    {
        foreach (QuestDialogData dialog in dialogDatas)
        {
            QuestManager.Instance.StartQuest(dialog.startQuest.id, true);
        }
    }
}
