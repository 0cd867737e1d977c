/*
 * Shows one poster on the quest board for each entry in QuestManager's synced quest list. The
 * static Instance is set in Awake, so the board that wakes last is the one kept.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public partial class QuestBoard : NetworkBehaviour
{
	public static QuestBoard Instance;

	public List<Transform> postersList = new List<Transform>();

	private void Awake()
	{
		Instance = this;
	}

	public override void OnNetworkSpawn()
	{
		base.OnNetworkSpawn();

		QuestManager.Instance.genericQuestRaw.OnListChanged += OnGenericQuestRaw;
		// At spawn this only turns posters on; after that, any change to the list sets every
		// poster.
		UpdatePostersOnLoad();
	}

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        QuestManager.Instance.genericQuestRaw.OnListChanged -= OnGenericQuestRaw;
	}

	private void OnGenericQuestRaw(NetworkListEvent<GenericQuestRaw> changeEvent)
	{
		// One poster per listed quest; the rest are hidden.
		int count = QuestManager.Instance.genericQuestRaw.Count;
		for (int i = 0; i < postersList.Count; i++)
		{
			postersList[i].gameObject.SetActive(i < count);
		}
	}

	private void UpdatePostersOnLoad()
	{
		// With 3 quests and 5 posters, posters 0 to 2 are turned on and posters 3 and 4 keep their
		// current state.
		int minPosters = Mathf.Min(QuestManager.Instance.genericQuestRaw.Count, postersList.Count);
		for (int i = 0; i < minPosters; i++)
		{
			postersList[i].gameObject.SetActive(true);
		}
	}
}
