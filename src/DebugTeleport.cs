/*
 * Builds a debug teleport panel with one button per child of pointsParent, cloning the first
 * Button found under buttonsParent for each extra point. Awake pairs buttons and points by index,
 * Start hides the canvas, and Update toggles it with the backquote key only while
 * Master.Instance.isDebug is set. A click passes its index to OnButton, which teleports
 * PlayerNet.Instance to that point's position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugTeleport: MonoBehaviour
{
    public Transform pointsParent;
    Transform[] points;
    public Transform buttonsParent;
    Button[] buttons;

    KeyCode toggleKey = KeyCode.BackQuote;

    private Canvas _canvas;
    private bool _isShown;

    void Awake()
    {
        _canvas = GetComponentInChildren<Canvas>();
        Button baseButton = buttonsParent.GetComponentInChildren<Button>();
        List<Button> buttonsList = new List<Button>();
        buttonsList.Add(baseButton);
        // Starts at 1 because the existing base button serves point 0, so three points produce two
        // clones.
        for (int i = 1; i < pointsParent.childCount; i++)
        {
            buttonsList.Add(Instantiate(baseButton, buttonsParent));
        }
        buttons = buttonsList.ToArray();
        List<Transform> pointsList = new List<Transform>();
        foreach(Transform child in pointsParent)
        {
            pointsList.Add(child);
        }
        points = pointsList.ToArray();

        for (int i = 0; i < pointsParent.childCount; i++)
        {
            buttons[i].GetComponentInChildren<TextMeshProUGUI>().text = points[i].name;
            // Copies i so each listener keeps its own index; capturing the shared loop variable
            // would make every button use its final value.
            int p = i;
            buttons[i].transform.name = points[i].name + " Button";
            buttons[i].onClick.AddListener(() =>
            {
                OnButton(p);
            });
        }
    }
    void Start()
    {
        _isShown = false;
        _canvas.gameObject.SetActive(_isShown);
    }

    void Update()
    {
        if (Master.Instance.isDebug && Input.GetKeyDown(toggleKey))
        {
            _isShown = !_isShown;
            _canvas.gameObject.SetActive(_isShown);
        }
    }

    public void OnButton(int p)
    {
        Debug.Log("DebugTeleport #" + p + " " + points[p].name + " " + points[p].position) ;
        PlayerNet.Instance.Teleport(points[p].position, true);
    }
}
