// The player's hands: what a line on standard input does (README lists the lines). Keys and axes go to the
// engine's Input; clicks, drags and typing go to the open scene's UI as a pointer and a keyboard would;
// `go` walks the local player up to an object and looks at it; `connect` has a second player join.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using Unity.Netcode;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Hands {
    /// <summary>Does one input line; false when the line is none of the hands' (a console line).</summary>
    public static bool Do(string line) {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
        switch (words[0]) {
            case "key":
                var keys = words[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToList();
                keys.ForEach(Input.Press);
                Hold(words);
                if (words.Length > 2 && PlayerNet.Instance != null) Debug.Log($"[host] holding {words[1]}: {Body()}");
                keys.ForEach(Input.Release);
                return true;
            case "axis":
                Input.SetAxis(words[1], float.Parse(words[2]));
                Hold(words.Skip(1).ToArray());
                Input.SetAxis(words[1], 0f);
                return true;
            case "wait":
                Engine.RunSeconds(float.Parse(words[1]));
                return true;
            case "go":
                Go(Find(rest, AllObjects()));
                return true;
            case "rclick":
                Click(Find(rest, Clickables()), PointerEventData.InputButton.Right, 1);
                return true;
            case "dclick":
                Click(Find(rest, Clickables()), PointerEventData.InputButton.Left, 2);
                return true;
            case "drag":
                Drag(Find(words[1], Draggables()), words[2] == "out" ? null : Find(words[2], Droppables()));
                return true;
            case "type":
                Type(Find(words[1], AllObjects()).GetComponent<TMP_InputField>(), rest.Substring(words[1].Length).Trim());
                return true;
            case "set":
                Set(Find(words[1], AllObjects()), words[2]);
                return true;
            case "connect":
                Connect(words[1], words.Length > 2 ? ulong.Parse(words[2]) : (ulong?)null);
                return true;
            case "disconnect":
                NetworkManager.Singleton.DisconnectTestClient(ulong.Parse(words[1]));
                return true;
            case "lobby":
                OtherLobby(rest);
                return true;
        }
        var clickable = Find(line, Clickables(), false);
        if (clickable == null) return false;
        Click(clickable, PointerEventData.InputButton.Left, 1);
        return true;
    }

    /// <summary>Whether the line's object (its first target) is there yet: a line waits for it as the player waits for a panel.</summary>
    public static bool Ready(string line) {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
        switch (words[0]) {
            case "key": case "axis": case "wait": case "connect": case "disconnect": return true;
            case "lobby": return SteamManager.Instance != null || UrelayManager.Instance != null;
            case "go": return Find(rest, AllObjects(), false) != null;
            case "rclick": case "dclick": return Find(rest, Clickables(), false) != null;
            case "drag": return Find(words[1], Draggables(), false) != null;
            case "type": case "set": return Find(words[1], AllObjects(), false) != null;
        }
        return Find(line, Clickables(), false) != null;
    }

    /// <summary>Runs the loop for the line's seconds (its last word, when a number), else one frame.</summary>
    static void Hold(string[] words) {
        if (words.Length > 2 && float.TryParse(words[words.Length - 1], out float seconds)) Engine.RunSeconds(seconds);
        else Engine.Frame();
    }

    // ---- finding objects by what the player sees ----

    static IEnumerable<GameObject> AllObjects() => UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject);

    static bool Live(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

    /// <summary>Objects a click reaches: an interactable Button or Toggle, or any pointer-click handler.</summary>
    static IEnumerable<GameObject> Clickables() => AllObjects().Where(go =>
        go.GetComponents<Component>().Any(c => c is IPointerClickHandler && Live(c) && (!(c is Selectable s) || s.IsInteractable())));

    static IEnumerable<GameObject> Draggables() => AllObjects().Where(go =>
        go.GetComponents<Component>().Any(c => c is IBeginDragHandler && Live(c)));

    /// <summary>Objects a drag can be let go over: those in a drop handler.</summary>
    static IEnumerable<GameObject> Droppables() => AllObjects().Where(go =>
        go.GetComponentsInParent<Component>().Any(c => c is IDropHandler && Live(c)));

    /// <summary>The object a name stands for: its name, its label's text, a parent/child path or its image's sprite, with #n for the n-th of them.</summary>
    public static GameObject Find(string name, IEnumerable<GameObject> among, bool required = true) {
        int n = 1, hash = name.LastIndexOf('#');
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth)) { n = nth; name = name.Substring(0, hash); }
        // A name goes before a label or a path (a prompt may show a device's name), and those before an image's sprite.
        var found = new Func<GameObject, bool>[] { go => Named(go, name), go => Label(go) == name || IsPath(go, name), go => Sprite(go) == name }
            .Select(match => among.Where(match).Skip(n - 1).FirstOrDefault()).FirstOrDefault(go => go != null);
        if (found == null && required) throw new ArgumentException($"nothing named \"{name}\" is there");
        return found;
    }

    /// <summary>An object's name; a clone answers to its prefab's name too, also when renamed "prefab(id)" as spawned creatures are.</summary>
    static bool Named(GameObject go, string name) => go.name == name || go.name == name + "(Clone)" || go.name.StartsWith(name + "(");

    /// <summary>Whether the object bears the name, shows it as its label, or shows the sprite of that name (a bag's cell shows its item's icon).</summary>
    static bool Shows(GameObject go, string name) => Named(go, name) || Label(go) == name || Sprite(go) == name;

    static string Sprite(GameObject go) => go.GetComponent<Image>()?.sprite?.name;

    /// <summary>The text the object shows: its own or a direct child's.</summary>
    static string Label(GameObject go) =>
        (go.GetComponent<TMP_Text>() ?? go.GetComponentsInChildren<TMP_Text>().FirstOrDefault(t => t.transform.parent == go.transform))?.text;

    static bool IsPath(GameObject go, string path) {
        var names = path.Split('/');
        if (names.Length < 2) return false;
        var t = go.transform;
        for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
            if (t == null || !Shows(t.gameObject, names[i])) return false;
        return true;
    }

    // ---- the pointer ----

    static PointerEventData Pointer(GameObject over, PointerEventData.InputButton button) {
        var rt = over != null ? over.transform as RectTransform : null;
        var at = rt != null ? rt.TransformPoint(rt.rect.center) : over != null ? over.transform.position : Vector3.zero;
        Input.mousePosition = at;
        return new PointerEventData(EventSystem.current) { button = button, position = at, clickCount = 1 };
    }

    /// <summary>A press selects what it lands on (or nothing), then the click goes to the object; a double click is two.</summary>
    static void Click(GameObject target, PointerEventData.InputButton button, int clicks) {
        Debug.Log($"[host] {(button == PointerEventData.InputButton.Right ? "right " : clicks == 2 ? "double " : "")}click {target.name}");
        var data = Pointer(target, button);
        var selectable = target.GetComponentsInParent<Component>().FirstOrDefault(c => c is ISelectHandler && Live(c));
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != selectable?.gameObject)
            EventSystem.current.SetSelectedGameObject(selectable?.gameObject, data);
        for (int i = 1; i <= clicks; i++) {
            data.clickCount = i;
            ExecuteEvents.Execute<IPointerClickHandler>(target, data, (h, e) => h.OnPointerClick((PointerEventData)e));
        }
    }

    /// <summary>Picks an object up, moves it over the target (or outside every target) and lets go there.</summary>
    static void Drag(GameObject from, GameObject to) {
        Debug.Log($"[host] drag {from.name} to {(to != null ? to.name : "out")}");
        var data = Pointer(from, PointerEventData.InputButton.Left);
        data.pointerDrag = from;
        ExecuteEvents.Execute<IBeginDragHandler>(from, data, (h, e) => h.OnBeginDrag((PointerEventData)e));
        Engine.Frame();
        var over = Pointer(to, PointerEventData.InputButton.Left);
        data.position = over.position;
        ExecuteEvents.Execute<IDragHandler>(from, data, (h, e) => h.OnDrag((PointerEventData)e));
        var drop = to?.GetComponentsInParent<Component>().FirstOrDefault(c => c is IDropHandler && Live(c));
        if (drop != null) ExecuteEvents.Execute<IDropHandler>(drop.gameObject, data, (h, e) => h.OnDrop((PointerEventData)e));
        ExecuteEvents.Execute<IEndDragHandler>(from, data, (h, e) => h.OnEndDrag((PointerEventData)e));
    }

    /// <summary>Clicks into the field, types the text and presses Enter.</summary>
    static void Type(TMP_InputField field, string text) {
        Debug.Log($"[host] type {field.name}: {text}");
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(field.gameObject);
        else field.ActivateInputField();
        field.text = text;
        field.OnSubmit(new BaseEventData(EventSystem.current));
    }

    /// <summary>Moves a slider to a value, or picks a dropdown's option by its index or its text.</summary>
    static void Set(GameObject target, string value) {
        Debug.Log($"[host] set {target.name} {value}");
        if (target.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(value);
        else if (target.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            dropdown.value = int.TryParse(value, out int i) ? i : dropdown.options.FindIndex(o => o.text == value);
        else throw new ArgumentException($"{target.name} is no slider or dropdown");
    }

    // ---- the body ----

    /// <summary>The local player walks up to the object, within reach, turns to it and looks at its middle.</summary>
    static void Go(GameObject target) {
        var player = PlayerMovement.Instance;
        // Its solid body, else (a pad, a zone) its triggers.
        var colliders = target.GetComponentsInChildren<Collider>().Where(c => c.enabled).OrderBy(c => c.isTrigger).ToList();
        colliders = colliders.Where(c => c.isTrigger == colliders.FirstOrDefault()?.isTrigger).ToList();
        var box = colliders.Count > 0 ? colliders[0].bounds : new Bounds(target.transform.position, Vector3.zero);
        foreach (var c in colliders) box.Encapsulate(c.bounds);
        var flat = box.center - player.transform.position;
        flat.y = 0f;
        var dir = flat.sqrMagnitude > 1E-6f ? flat.normalized : player.transform.forward;
        // From the middle out of the box along the way back, then a step beyond it.
        float edge = Mathf.Min(Mathf.Abs(dir.x) > 1E-6f ? box.extents.x / Mathf.Abs(dir.x) : float.MaxValue,
            Mathf.Abs(dir.z) > 1E-6f ? box.extents.z / Mathf.Abs(dir.z) : float.MaxValue);
        var stand = box.center - dir * (edge + 0.6f);
        player.transform.position = new Vector3(stand.x, player.transform.position.y, stand.z);
        player.transform.rotation = Quaternion.LookRotation(dir);
        var eye = player.fpView.position;
        float pitch = Mathf.Atan2(eye.y - box.center.y, Vector3.Distance(new Vector3(eye.x, 0, eye.z), new Vector3(box.center.x, 0, box.center.z))) * Mathf.Rad2Deg;
        typeof(PlayerMovement).GetField("_cameraVerticalAngle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(player, pitch);
        Debug.Log($"[host] go {target.name}: at {player.transform.position}, looking {pitch:0} degrees down");
        Engine.Frame();
    }

    /// <summary>A second player joins with the payload the game's own client sends (name, body, avatar items, and
    /// its Steam id on Steam), and, once approved, asks for its player as its client does when the scene is loaded.</summary>
    static void Connect(string name, ulong? steamId) {
        var avatar = AppSettingsManager.Instance.appSettings.avatar;
        var payload = new MemoryStream();
        var nameBytes = Encoding.ASCII.GetBytes(name);
        payload.WriteByte((byte)nameBytes.Length);
        payload.Write(nameBytes);
        payload.WriteByte(avatar.body);
        payload.Write(avatar.itemIds);
        if (steamId != null) payload.Write(BitConverter.GetBytes(steamId.Value));
        var net = NetworkManager.Singleton;
        ulong id = net.ConnectTestClient(payload.ToArray());
        Debug.Log($"[host] connect {name}: client {id} {(net.ConnectedClientsIds.Contains(id) ? "joined" : "refused")}");
        if (net.ConnectedClientsIds.Contains(id))
            PlayerManager.Instance.AddPlayerServerRPC(name, new ServerRpcParams { Receive = new ServerRpcReceiveParams { SenderClientId = id } });
    }

    /// <summary>Another player's lobby, in the running net scene's service: Steam's (named and coded as the game's host does), else
    /// Relay's (with its relay allocation's join code for the members).</summary>
    static void OtherLobby(string name) {
        string code;
        if (SteamManager.Instance != null) {
            var lobby = Steamworks.SteamMatchmaking.CreateOtherUsersLobby(4);
            lobby.SetPublic();
            lobby.SetData("name", name);
            lobby.SetData("code", code = SteamManager.EncodeBase36(lobby.Id.Value));
        } else {
            var relayCode = RelayService.Instance.GetJoinCodeAsync(RelayService.Instance.CreateAllocationAsync(3).Result.AllocationId).Result;
            code = LobbyService.Instance.CreateLobbyAsync(name, 4, new CreateLobbyOptions { Player = new Player(name),
                Data = new() { { "relayJoinCode", new DataObject(DataObject.VisibilityOptions.Member, relayCode) } } }).Result.LobbyCode;
        }
        Debug.Log($"[host] lobby {name}: code {code}");
    }

    // ---- what the player sees ----

    /// <summary>The texts the HUD shows now (its open panel, popups, prompt, event log), by the name of their object.</summary>
    public static string Hud() {
        var hud = PlayerUI.Instance;
        if (hud == null) return "";
        return string.Join(" | ", hud.GetComponentsInChildren<TMP_Text>().Where(t => !string.IsNullOrEmpty(t.text))
            .Select(t => $"{t.name}: {t.text}"));
    }

    /// <summary>Where the local player stands and how: position, heading, on the ground or not, the capsule's height.</summary>
    static string Body() {
        var body = PlayerNet.Instance.transform;
        var text = $"pos=({body.position.x:0.0}, {body.position.y:0.0}, {body.position.z:0.0}) yaw={body.eulerAngles.y:0}";
        return PlayerMovement.Instance == null ? text
            : text + $" grounded={PlayerMovement.Instance.isGrounded} height={body.GetComponent<CharacterController>().height:0.0}";
    }

    /// <summary>The game's state after a line: the tavern, the clock, the local player and the bag.</summary>
    public static string Status() {
        var status = GameStatus.Instance;
        var text = new StringBuilder($"money={status.money.Value} exp={status.exp.Value} level={status.level.Value} " +
            $"reputation={status.reputation.Value} cleanliness={status.cleanliness.Value} tavern={(status.isTavernOpen.Value ? "open" : "closed")} " +
            $"day={DayNight.Instance.day.Value} time={(int)DayNight.Instance.dayTime:00}:{DayNight.Instance.minutes:00} " +
            $"sun={GameObject.Find("Sun")?.GetComponent<Light>().intensity:0.0} moon={GameObject.Find("Moon")?.GetComponent<Light>().intensity:0.0}");
        var player = PlayerNet.Instance;
        if (player != null) text.Append($" hp={player.hp.Value} state={player.playerState.Value} {Body()}");
        text.Append($" customers={CustomersManager.Instance.CustomersList.Count} items={CollectibleManager.Instance.collectibles.Count}");
        var inventory = PlayerInventory.Instance;
        if (inventory != null && inventory.inventory != null) {
            var bag = inventory.inventory.items.AsEnumerable().Where(i => i.dataId != 0).OrderBy(i => i.order).Select(i =>
                $"{i.order + 1}:" + (ItemManager.Instance.GetItemData(i.dataId, out var data) ? $"{data.name} x{i.amount}" : $"#{i.dataId} x{i.amount}"));
            text.Append($" slot={inventory.selectedSlot + 1} bag=[{string.Join(", ", bag)}]");
        }
        return text.ToString();
    }
}
