// The host's commands: frames, game states, button presses, method calls, control values,
// touches, and printouts of panels and of the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using HedgehogTeam.EasyTouch;
using SkywardRay.FileBrowser;
using TMPro;
using TorvaTec;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.UI;

// Runs command lines against the scene and prints each change of the game's state.
public class Commands
{
    /// <summary>
    /// Each Frame advances the player loop by this step, and "wait" turns seconds into frames with
    /// it: "wait 2" gives round(2 / (1/30)) = 60 frames.
    /// </summary>
    public const float FRAME_TIME = 1f / 30f;
    /// <summary>
    /// This caps the loading loop in Start at 300 frames, which is 10 seconds of game time at
    /// FRAME_TIME.
    /// </summary>
    private const int MAX_LOADING_FRAMES = 300;

    /// <summary>
    /// This stays null until PollState first finds a game with a state machine. Because an int
    /// never equals a null int?, that first state is always printed.
    /// </summary>
    private int? m_lastState;

    // The first frames: until the game has loaded, and one more for the first panel's Start.
    public void Start()
    {
        // The i == 0 term forces at least one frame even if the game is not loading yet. The loop
        // ends once the state leaves STATE_LOADING or after MAX_LOADING_FRAMES frames.
        for (int i = 0; i < MAX_LOADING_FRAMES && (TorvaTec.Game.Instance.GameFsm.GetState() == TorvaTec.Game.STATE_LOADING || i == 0); i++)
            Frame();
        Frame();
    }

    // Runs one frame and reports a state change.
    public void Frame()
    {
        // PollState follows every step, so a state change is printed right after the frame that
        // caused it.
        PlayerLoop.Step(FRAME_TIME);
        PollState();
    }

    /// <summary>
    /// Runs one command line; its first word selects the command. Input commands run one Frame so
    /// the game reacts at once. Mistakes in a command surface as HostException.
    /// </summary>
    public void Run(string _line)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries drops the empty words
        // that runs of spaces would give.
        string[] w = _line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
        // The text after the second word, e.g. a value with spaces.
        string rest = w.Length > 2 ? _line.Substring(_line.IndexOf(w[1], w[0].Length, StringComparison.Ordinal) + w[1].Length).Trim() : null;
        switch (w[0])
        {
            case "wait":
                // The loop also stops early once Application.HasQuit is set, so a long wait ends
                // with the game.
                for (int i = Mathf.RoundToInt(Number(w, 1) / FRAME_TIME); i > 0 && !Application.HasQuit; i--)
                    Frame();
                break;
            case "state":
                // The name is upper-cased and prefixed, so "state loading" reads
                // Game.STATE_LOADING. The field's value is read as a static int.
                FieldInfo state = typeof(TorvaTec.Game).GetField("STATE_" + Word(w, 1).ToUpperInvariant());
                TorvaTec.Game.Instance.GameFsm.SetState(state != null ? (int) state.GetValue(null) : throw new HostException("no state " + w[1]));
                break;
            case "press":
                // The index is parsed as a float and truncated by the cast, so "1.7" presses
                // button 1.
                Press(Word(w, 1), (int) Number(w, 2));
                break;
            case "call":
                // Resolve yields the object that holds the method and the method's name.
                // SceneBuilder.Invoke splits the rest on " | " into arguments, and a null rest
                // means no arguments.
                SceneBuilder.Invoke(Resolve(Word(w, 1), out string method), method, rest);
                break;
            case "set":
                // The value is all the text after the member path, so it may contain spaces.
                Set(Resolve(Word(w, 1), out string member), member, rest ?? throw new HostException("set needs a value"));
                break;
            case "touch":
                // The phase name is read case-insensitively through Enum.Parse in
                // SceneBuilder.Convert.
                var phase = (EasyTouch.TouchPhase) SceneBuilder.Convert(Word(w, 1), typeof(EasyTouch.TouchPhase));
                // The words are touch PHASE FINGER X Y, with an optional OBJECT as the sixth word.
                // UiObject returns null when that word is absent.
                EasyTouch.Touch(phase, (int) Number(w, 2), Position(w, 3), UiObject(w, 5));
                Frame();
                break;
            case "tap":
                EasyTouch.Tap(Position(w, 1), UiObject(w, 3));
                Frame();
                break;
            case "longtap":
                // UiObject returns null only when the word is missing, so the throw here makes the
                // object required.
                EasyTouch.LongTap(Position(w, 1), UiObject(w, 3) ?? throw new HostException("longtap needs a UI object"));
                Frame();
                break;
            case "pinch":
                EasyTouch.Pinch(Number(w, 1));
                Frame();
                break;
            case "longtap2":
                EasyTouch.LongTap2Fingers();
                Frame();
                break;
            case "doubletap2":
                EasyTouch.DoubleTap2Fingers();
                Frame();
                break;
            case "key":
                // The key name is read as a KeyCode, case-insensitively.
                Input.PressKey((KeyCode) SceneBuilder.Convert(Word(w, 1), typeof(KeyCode)));
                Frame();
                break;
            case "browse":
                // Only a browser whose window is open can take the answer. The answer is all the
                // text after the command word, so a path may contain spaces.
                SkywardFileBrowser browser = All<SkywardFileBrowser>().FirstOrDefault(_b => _b.IsWindowOpen);
                (browser ?? throw new HostException("no file dialog is open")).Answer(_line.Substring(w[0].Length).Trim());
                Frame();
                break;
            case "show":
                Show(Word(w, 1));
                break;
            case "print":
                Print();
                break;
            default:
                throw new HostException("unknown command " + w[0]);
        }
        // This also reports changes made without a frame, as when "state" sets the state machine
        // directly.
        PollState();
    }

    // Prints "[State] NAME" when the game's state has changed since the last look.
    public void PollState()
    {
        TorvaTec.Game game = TorvaTec.Game.Instance;
        // Both the game and its state machine may still be missing during start-up, so they are
        // checked before reading the state.
        if (game != null && game.GameFsm != null && game.GameFsm.GetState() != m_lastState)
        {
            m_lastState = game.GameFsm.GetState();
            Console.WriteLine("[State] " + StaticName(typeof(TorvaTec.Game), "STATE_", m_lastState.Value));
        }
    }

    // Clicks a shown button of the panel's bottom navigation.
    private void Press(string _panel, int _index)
    {
        // Passing true lets the search include inactive children. FindComponent throws when no
        // component of that type name exists.
        var navigation = FindComponent(_panel).GetComponentInChildren<BottomNavigation>(true);
        // The index must fall inside ActiveButtons: with 4 buttons, 0 to 3 are accepted.
        if (navigation == null || _index < 0 || _index >= navigation.ActiveButtons.Length)
            throw new HostException(_panel + " has no navigation button " + _index);
        // A button that is hidden anywhere up its hierarchy cannot be pressed.
        if (!navigation.ActiveButtons[_index].gameObject.activeInHierarchy)
            throw new HostException("navigation button " + _index + " of " + _panel + " is hidden");
        // Listeners run at once, without a frame.
        navigation.ActiveButtons[_index].onClick.Invoke();
    }

    // Sets a field or, through its setter (so that a control raises its event), a property.
    private static void Set(object _target, string _name, string _value)
    {
        // Non-public and static members are included, so private fields can be set too.
        const BindingFlags FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        PropertyInfo property = _target.GetType().GetProperty(_name, FLAGS);
        FieldInfo field = _target.GetType().GetField(_name, FLAGS);
        // A writable property wins over a field of the same name. A read-only property falls
        // through to the field lookup.
        if (property != null && property.CanWrite)
            property.SetValue(_target, SceneBuilder.Convert(_value, property.PropertyType));
        else
            (field ?? throw new HostException("no settable " + _name + " in " + _target.GetType().Name)).SetValue(_target, SceneBuilder.Convert(_value, field.FieldType));
    }

    // The panel's active children, then its texts, toggles and sliders, with their paths.
    private void Show(string _panel)
    {
        GameObject go = FindObject(_panel);
        // Only direct children whose own active flag is set are listed.
        Console.WriteLine("[Show] " + go.name + (go.activeInHierarchy ? " (active)" : " (inactive)"));
        foreach (Transform child in go.transform)
        {
            if (child.gameObject.activeSelf)
                Console.WriteLine("  child " + child.name);
        }
        ShowControls(go.transform, "");
    }

    private static void ShowControls(Transform _transform, string _path)
    {
        foreach (TMP_Text text in _transform.GetComponents<TMP_Text>())
            Console.WriteLine("  text " + _path + ": " + text.text.Substring(0, Math.Min(text.text.Length, Math.Max(0, text.maxVisibleCharacters))));
        foreach (Toggle toggle in _transform.GetComponents<Toggle>())
            Console.WriteLine("  toggle " + _path + ": " + toggle.isOn);
        foreach (Slider slider in _transform.GetComponents<Slider>())
            Console.WriteLine("  slider " + _path + ": " + F(slider.value) + " [" + F(slider.minValue) + ".." + F(slider.maxValue) + "]");
        foreach (Transform child in _transform)
        {
            // Inactive children and all their descendants are skipped.
            if (child.gameObject.activeSelf)
                ShowControls(child, _path.Length == 0 ? child.name : _path + "/" + child.name);
        }
    }

    // The state, the level (cities with owner, units, world and screen position; connections; barriers) and
    // the player's saved data.
    private static void Print()
    {
        TorvaTec.Game game = TorvaTec.Game.Instance;
        Console.WriteLine("[Print] state " + StaticName(typeof(TorvaTec.Game), "STATE_", game.GameFsm.GetState()));
        Playfield playfield = game.Playfield;
        // The level is printed only once the playfield is initialized; the player data below is
        // printed either way.
        if (playfield != null && playfield.Initialized)
        {
            Console.WriteLine("[Print] level " + playfield.LevelName + ", status " + StaticName(typeof(Playfield), "GAMESTATUS_", playfield.GameStatus));
            List<City> cities = playfield.CityList;
            for (int i = 0; i < cities.Count; i++)
            {
                // The screen position comes from Camera.main's projection of the city's world
                // position.
                Vector3 p = cities[i].Position, screen = Camera.main.WorldToScreenPoint(p);
                // Only x and z of the world position are printed. The "taken by" part appears only
                // while NewOwner is set.
                Console.WriteLine("[Print] city " + i + " owner " + cities[i].Owner.Id + (cities[i].NewOwner != null ? " taken by " + cities[i].NewOwner.Id : "") + " units " + F(cities[i].Container.VirusCount) +
                                  " at " + F(p.x) + "," + F(p.z) + " screen " + F(screen.x) + "," + F(screen.y));
            }
            for (int i = 0; i < cities.Count; i++)
            {
                foreach (Connection connection in cities[i].ConnectionHandler.Connections)
                {
                    // The connection ends at the city nearest to its end point.
                    int end = cities.IndexOf(cities.OrderBy(_c => Vector3.Distance(_c.Position, connection.EndPoint)).First());
                    Console.WriteLine("[Print] connection " + i + " -> " + end);
                }
            }
            for (int i = 0; i < playfield.BarrierList.Count; i++)
            {
                Vector3 p = playfield.BarrierList[i].Position;
                Console.WriteLine("[Print] barrier " + i + " at " + F(p.x) + "," + F(p.z));
            }
        }
        // Saved data may be missing, and then the player line is left out.
        PersistentPlayerData data = game.Player.PersistentData;
        if (data != null)
        {
            Console.WriteLine("[Print] player currency " + (int) data.SoftCurrency + ", stars " + (int) data.NumStarsEarned +
                              ", points " + (int) data.PointsForPaidMode + ", draws " + Join(data.GachaDraws) +
                              ", gears " + Join(data.Gears) + ", levels " + Join(data.LevelDifficulty));
        }
        // When the player has no current gear, the game's selected gear is shown instead.
        GearData gear = game.Player.CurrentGear ?? game.SelectedGear;
        Console.WriteLine("[Print] gear " + (gear != null ? gear.Id + " " + gear.Name : "none"));
    }

    // A component of the scene by its type name, an active one if there is one.
    public Component FindComponent(string _typeName)
    {
        // The search includes inactive objects and matches the simple type name exactly.
        Component[] found = All<Component>().Where(_c => _c.GetType().Name == _typeName).ToArray();
        // An active match is preferred, then any match; with none, a HostException is thrown.
        return found.FirstOrDefault(_c => _c.gameObject.activeInHierarchy) ?? found.FirstOrDefault() ??
               throw new HostException("no " + _typeName + " in the scene");
    }

    // The object of a component by type name, or else an object by name.
    private GameObject FindObject(string _name)
    {
        // A type name is tried first. Otherwise the name is looked up with _touched false, so
        // inactive objects can still be shown.
        return All<Component>().Any(_c => _c.GetType().Name == _name) ? FindComponent(_name).gameObject : UiObject(new[] { _name }, 0, false);
    }

    private static IEnumerable<T> All<T>() where T : Component
    {
        // Passing true includes inactive objects in the result.
        return UnityEngine.Object.FindObjectsOfType<T>(true);
    }

    // "Type.member.member[index].last": the object that holds the last member, and its name.
    private object Resolve(string _path, out string _last)
    {
        // For "LevelEditor.ValueSlider.value", the component LevelEditor is found, its member
        // ValueSlider is read, and "value" is returned as the last name. Middle parts may be
        // indexed, as in "BuyButtons[0]".
        string[] parts = _path.Split('.');
        if (parts.Length < 2)
            throw new HostException("expected PANEL.Member, got " + _path);
        object target = FindComponent(parts[0]);
        for (int i = 1; i < parts.Length - 1; i++)
            target = SceneBuilder.Member(target, parts[i]);
        _last = parts[parts.Length - 1];
        return target;
    }

    // A UI object by name or path (e.g. reward_gear0/Icon), an active one if there is one.
    private static GameObject UiObject(string[] _words, int _index, bool _touched = true)
    {
        if (_words.Length <= _index)
            return null;
        // Only the first segment is searched scene-wide; later segments are found under it with
        // Transform.Find.
        string[] path = _words[_index].Split('/');
        Transform[] found = All<Transform>().Where(_t => _t.name == path[0]).ToArray();
        // An active object with that name is preferred over an inactive one.
        Transform t = found.FirstOrDefault(_t => _t.gameObject.activeInHierarchy) ?? found.FirstOrDefault();
        for (int i = 1; i < path.Length && t != null; i++)
            t = t.Find(path[i]);
        if (t == null)
            throw new HostException("no UI object " + _words[_index]);
        // A finger can only touch what is shown.
        if (_touched && !t.gameObject.activeInHierarchy)
            throw new HostException("UI object " + _words[_index] + " is not shown");
        return t.gameObject;
    }

    private static string StaticName(Type _type, string _prefix, int _value)
    {
        // The first public static int field with the prefix and the value is used. Without one,
        // the number itself is returned, so 7 prints "7".
        FieldInfo field = _type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(
            _f => _f.Name.StartsWith(_prefix) && _f.FieldType == typeof(int) && (int) _f.GetValue(null) == _value);
        return field != null ? field.Name.Substring(_prefix.Length) : _value.ToString();
    }

    private static string Word(string[] _words, int _index)
    {
        // The error names the command, e.g. "press: missing argument".
        return _words.Length > _index ? _words[_index] : throw new HostException(_words[0] + ": missing argument");
    }

    private static float Number(string[] _words, int _index)
    {
        // Convert reads with the invariant culture, so "0.5" parses the same whatever the system
        // language.
        return (float) SceneBuilder.Convert(Word(_words, _index), typeof(float));
    }

    private static Vector2 Position(string[] _words, int _index)
    {
        // X and Y are two consecutive words.
        return new Vector2(Number(_words, _index), Number(_words, _index + 1));
    }

    private static string F(float _value)
    {
        // At most two decimals are kept and trailing zeros are dropped, with a period as the
        // decimal point: 2f gives "2" and 1.456f gives "1.46".
        return _value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    // A dictionary as {key: value, ...}.
    private static string Join(IEnumerable _dictionary)
    {
        var items = new List<string>();
        // Key and Value are read by reflection, so any collection of key/value pairs works; an
        // empty one prints "{}".
        foreach (object pair in _dictionary)
            items.Add(pair.GetType().GetProperty("Key").GetValue(pair) + ": " + pair.GetType().GetProperty("Value").GetValue(pair));
        return "{" + string.Join(", ", items) + "}";
    }

}
