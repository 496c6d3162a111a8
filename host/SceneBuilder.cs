// Builds in code what the engine's editor held: the scene's objects with their components and
// inspector references, and the prefabs that the game loads by path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using PathologicalGames;
using SkywardRay.FileBrowser;
using TMPro;
using TorvaTec;
using TorvaTec.Story;
using TorvaTec.UI;
using UnityEngine;
using UnityEngine.UI;

// The scene: "Main Camera", "Game" with the managers, the plugin objects, "GameUI" with every panel,
// "Playfield" and "Player". Build() makes it inactive, wires it and wakes it up root by root, as loading a
// scene does.
public class SceneBuilder
{
    public const string SUB_PANELS = "UIPrefabs/UIStatePanels/SubPanels/";

    private const BindingFlags MEMBERS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private const int MAX_WIRE_DEPTH = 3;
    private const int DEFAULT_ARRAY_LENGTH = 3;
    private const int NUM_TERRAINS = 3;
    private const float TERRAIN_SIZE = 1000f;
    private const float CITY_RADIUS = 5f;
    private const float BARRIER_RADIUS = 3f;
    private const int LEVEL_REWARD_SIZE = 3;
    private const int TOOLTIP_CARDS = 6;

    // Array lengths the code relies on, by "Type.Field" or "Field"; others get DEFAULT_ARRAY_LENGTH.
    private static readonly Dictionary<string, int> ARRAY_LENGTHS = new Dictionary<string, int>
    {
        { "Stars", 5 }, { "DialogPanel.Commanders", 4 },
        { "GearPlayingPanel.PlayCardHandlerList", GearPlayingPanel.MAX_ACTIVE_CARDS },
        { "GearPlayingPanel.CoolDownOverlayList", GearPlayingPanel.MAX_ACTIVE_CARDS },
        { "ShopPanel.BuyButtons", ShopPanel.SHOP_ITEM_ADVERTISEMENT_GEAR + 1 },
        { "ShopPanel.Prices", ShopPanel.SHOP_ITEM_ADVERTISEMENT_GEAR + 1 },
        { "BottomNavigation.ActiveButtons", 4 }, { "BottomNavigation.ButtonVisuals", 4 },
    };

    // Runtime objects the game makes itself: the wiring leaves fields of these types empty.
    private static readonly Type[] NOT_WIRED =
    {
        typeof(Node), typeof(NodeData), typeof(PlayerData), typeof(PlayerAi), typeof(LineData),
        typeof(Connection), typeof(NodeContainer), typeof(NodeConnectionHandler), typeof(Camera),
    };

    // GameUI's panels: GameUI field, object name (UITransitions picks panels by it), components.
    private static readonly string[][] PANELS =
    {
        new[] { "MainMenuPanel", "MainMenuPanel", "MainMenuPanel" },
        new[] { "PlanetSelectionPanel", "PlanetSelectionPanel", "PlanetSelectionPanel" },
        new[] { "SettingsPanel", "SettingsPanel", "SettingsPanel", "FileUploader" },
        new[] { "ShopPanel", "ShopPanel", "ShopPanel" },
        new[] { "PlayingPanel", "PlayingPanel", "PlayingPanel", "StatusBar" },
        new[] { "PausedPanel", "PausedPanel", "PausedPanel" },
        new[] { "WinPanel", "LevelSuceededPanel", "WinPanel" },
        new[] { "LosePanel", "LevelFailedPanel", "LosePanel" },
        new[] { "LevelEditorPanel", "LevelEditorPanel", "LevelEditor", "StatusBar" },
        new[] { "DialogPanel", "DialogPanel", "DialogPanel" },
        new[] { "DeveloperTransmissionPanel", "DeveloperTransmissionPanel", "DeveloperTransmissionPanel" },
        new[] { "TestSaveGamePanel", "TestSaveGamePanel", "TestSaveGamePanel" },
        new[] { "GearRequesterPanel", "GearRequesterPanel", "GearRequesterPanel" },
        new[] { "GearCardToolTip", "GearCardToolTip", "GearCardToolTip" },
    };

    // Panels whose Start looks up a BottomNavigation among their children.
    private static readonly Type[] WITH_NAVIGATION =
    {
        typeof(MainMenuPanel), typeof(PlanetSelectionPanel), typeof(SettingsPanel), typeof(ShopPanel),
        typeof(WinPanel), typeof(LosePanel),
    };

    // The events wired in the editor: component, control, method of the component, argument.
    private static readonly string[][] EVENTS =
    {
        new[] { "MainMenuPanel", "GameCenterGooglePlayButton", "OnGameCenterGooglePlayButton" },
        new[] { "MainMenuPanel", "AchievementButton", "ShowAchievements" },
        new[] { "MainMenuPanel", "LeaderboardButton", "ShowLeaderBoard" },
        new[] { "MainMenuPanel", "QuestButton", "ShowQuests" },
        new[] { "SettingsPanel", "LeftHandedToggle", "OnChangeLeftHanded" },
        new[] { "SettingsPanel", "BestQualityToggle", "OnChangeBestQuality" },
        new[] { "SettingsPanel", "PowerSaveToggle", "OnChangePowerSaveToggle" },
        new[] { "SettingsPanel", "MusicVolumeSlider", "OnChangeMusicVolumeSlider" },
        new[] { "SettingsPanel", "SfxVolumeSlider", "OnChangeSfxVolumeSlider" },
        new[] { "ShopPanel", "BuyButtons[0]", "OnBuyGearWithSoftCurrency" },
        new[] { "ShopPanel", "ShowAd", "OnBuyGearViaAds" },
        new[] { "WinPanel", "ShowAd", "OnDoubleReward" },
        new[] { "LosePanel", "ShowAd", "OnReclaimGear" },
        new[] { "LosePanel", "RecoverGearButton", "UpgradeGearWithRetron" },
        new[] { "LevelEditor", "ValueSlider", "OnSliderValueChange", "SliderVirusCount" },
        new[] { "LevelEditor", "ChangeTimeSlider", "OnSliderValueChange", "SliderChangeTime" },
        new[] { "LevelEditor", "StartTimeSlider", "OnSliderValueChange", "SliderChangeTime" },
        new[] { "LevelEditor", "ChangeNameButton", "OnChangeName" },
        new[] { "LevelEditor", "InputField", "OnNameChanged" },
        new[] { "LevelEditor", "DynamicBarrierButton", "OnDynamicBarrier" },
        new[] { "LevelEditor", "ConquerNeutralsButton", "OnConquerNeutralNodes" },
        new[] { "LevelEditor", "TutorialButton", "OnTutorialLevel" },
        new[] { "LevelEditor", "TestWithBoosterButton", "OnTestWithBooster" },
        new[] { "GearRequesterPanel", "BackButton", "OnButton", GearRequesterPanel.BACK_BUTTON.ToString() },
        new[] { "GearRequesterPanel", "GetMoreGear", "OnButton", GearRequesterPanel.GETMOREGEAR_BUTTON.ToString() },
    };

    private static readonly string[] BASE_VALUE_SLIDERS =
    {
        "SliderProduction", "SliderAttack", "SliderSpeed", "SliderStorage", "SliderDefense"
    };

    // Objects (component.field) that are inactive until the code shows them.
    private static readonly string[] HIDDEN =
    {
        "SettingsPanel.WaitingPanel", "ShopPanel.WaitingPanel", "LevelEditor.InputField", "StatusBar.Bar",
        "PlayingPanel.CardInfoPanels", "PlayingPanel.AiCards", "DialogPanel.Commanders",
        "DialogPanel.TextBoxLeft", "DialogPanel.TextBoxRight",
    };

    // The AI prefabs (Playfield.AI_VARIATIONS order): ThinkTime, AttackRatio, SupportRatio, MaxConnections,
    // CardTime.
    private static readonly float[][] AI_SETTINGS =
    {
        new[] { 3f, 1.0f, 0.3f, 3f, 15f }, new[] { 4f, 1.2f, 0.5f, 2f, 20f }, new[] { 5f, 1.5f, 0.7f, 1f, 25f },
    };

    // The scene built last; prefabs built later share its objects.
    public static SceneBuilder Current { get; private set; }

    public GameObject Game { get; private set; }
    public GameObject Camera { get; private set; }
    public GameObject GameUI { get; private set; }
    public GameObject Playfield { get; private set; }
    public GameObject Player { get; private set; }

    // Root objects in the order they wake up.
    public List<GameObject> Roots { get; } = new List<GameObject>();

    // What inspector references share across the scene: panels by field and object name, and the scene's main
    // components.
    private readonly Dictionary<string, GameObject> m_shared = new Dictionary<string, GameObject>();
    private readonly List<Component> m_sharedComponents = new List<Component>();

    // Registers the prefabs and builds, wires and wakes up the scene.
    public static SceneBuilder Build()
    {
        RegisterPrefabs();
        Current = new SceneBuilder();
        Current.BuildScene();
        return Current;
    }

    private void BuildScene()
    {
        Camera = Root("Main Camera");
        Camera.tag = "MainCamera";
        Camera.transform.position = new Vector3(0, 100, 0);
        Share(Camera.AddComponent<Camera>(), Camera.AddComponent<GameCamera>(), Camera.AddComponent<AmplifyColorEffect>());

        Game = Root("Game");
        Type[] managers =
        {
            typeof(TorvaTec.Game), typeof(SaveGameManager), typeof(PlanetSystemDatabase), typeof(GachaManager),
            typeof(StoryManager), typeof(AchievementManager), typeof(AudioSystem), typeof(SpriteManager),
            typeof(GraphicManager), typeof(GooglePlayQuestManager), typeof(RewardedAds), typeof(InAppPurchasesManager)
        };
        Array.ForEach(managers, _type => Share(Game.AddComponent(_type)));
        // The plugins that are components live on objects of their own.
        Type[] plugins = { typeof(HedgehogTeam.EasyTouch.EasyTouch), typeof(DarkTonic.MasterAudio.MasterAudio), typeof(ISN_GameSaves), typeof(GoogleAnalyticsV4) };
        foreach (Type plugin in Array.FindAll(plugins, typeof(MonoBehaviour).IsAssignableFrom))
            Share(Root(plugin.Name).AddComponent(plugin));

        GameUI = Root("GameUI");
        GameUI.AddComponent<CanvasGroup>();
        BuildGameUI();
        Playfield = Root("Playfield");
        BuildPlayfield();
        Player = Root("Player");
        Share(Player.AddComponent<TorvaTec.Player>());

        foreach (GameObject root in Roots)
            Wire(root);
        WireByHand();
        foreach (GameObject root in Roots)
            root.SetActive(true);
        CardList(Panel<LevelEditor>().Cards);
        CardList(Panel<PlayingPanel>().CardsList);
    }

    // The card lists of the level editor and of test play: a slot for every card of the pool, named after
    // its card (e.g. "Cards/Shield", "CardsList/Shield").
    private void CardList(GameObject _list)
    {
        foreach (CardData card in GachaManager.Instance.CardPool.Values)
        {
            var handler = Child(_list, card.Name).AddComponent<PlayCardHandler>();
            handler.gameObject.AddComponent<DragHandler>();
            WireFields(handler, 1);
            handler.SetNextCard(card, true);
        }
    }

    private void BuildGameUI()
    {
        Share(GameUI.AddComponent<GameUI>(), GameUI.AddComponent<UITransitions>());
        foreach (string[] panel in PANELS)
        {
            GameObject go = m_shared[panel[0]] = m_shared[panel[1]] = Child(GameUI, panel[1]);
            go.SetActive(false);
            for (int i = 2; i < panel.Length; i++)
            {
                Type type = FindType(panel[i]);
                if (type != null)
                {
                    Component c = go.AddComponent(type);
                    if (i == 2)
                        Share(c);
                }
            }
        }
        foreach (Type type in WITH_NAVIGATION)
        {
            GameObject navigation = Child(Panel<Component>(type.Name).gameObject, "BottomNavigation");
            navigation.tag = "bottomNavigation";
            navigation.AddComponent<BottomNavigation>();
            navigation.AddComponent<ElementMoveTransition>();
        }

        // The level editor's palette: DragHandlers named after what they place, far below the
        // terrain so that no ray meets their colliders. Player1..4 show a container and four
        // node parts in their player's colour.
        var editor = Panel<LevelEditor>();
        Child(editor.gameObject, "SkywardFileBrowser").AddComponent<SkywardFileBrowser>();
        editor.Nodes = Child(editor.gameObject, "Nodes");
        editor.ContainerRenderers = new MeshRenderer[TorvaTec.Playfield.MAX_PLAYERS - 1];
        editor.NodeRenderers = new MeshRenderer[editor.ContainerRenderers.Length * 4];
        for (int i = 0; i <= TorvaTec.Playfield.MAX_PLAYERS; i++)
        {
            GameObject item = Child(editor.Nodes, i < TorvaTec.Playfield.MAX_PLAYERS ? "Player" + i : "Barrier");
            item.transform.localPosition = new Vector3(i * 10, -10000, 0);
            item.AddComponent<SphereCollider>().radius = CITY_RADIUS;
            item.AddComponent<DragHandler>();
            for (int j = 0; i > 0 && i < TorvaTec.Playfield.MAX_PLAYERS && j < 4; j++)
            {
                editor.ContainerRenderers[i - 1] = editor.ContainerRenderers[i - 1] ?? Child(item, "Container").AddComponent<MeshRenderer>();
                editor.NodeRenderers[(i - 1) * 4 + j] = Child(item, "Node" + j).AddComponent<MeshRenderer>();
            }
        }
        // The node value sliders are found by name and show their value in a text child.
        editor.BaseDataEdit = Child(editor.gameObject, "BaseDataEdit");
        editor.BaseValueSliders = Array.ConvertAll(BASE_VALUE_SLIDERS, _name => Labelled<Slider>(editor.BaseDataEdit, _name));
        editor.ValueSlider = Child(editor.gameObject, "SliderVirusCount").AddComponent<Slider>();
        editor.ChangeTimeSlider = Child(editor.gameObject, "SliderChangeTime").AddComponent<Slider>();
        editor.StartTimeSlider = Child(editor.gameObject, "SliderStartTime").AddComponent<Slider>();
        editor.ChangeNameButton = Labelled<Button>(editor.gameObject, "ChangeNameButton");
        // The level name shows on the name button, which the screenshot is named after.
        editor.LevelNameLabel = editor.ChangeNameButton.GetComponentInChildren<TextMeshProUGUI>(true);

        // Win and lose panels: a long tap finds the gear slot by its parent's name.
        var win = Panel<WinPanel>();
        RewardSlots(win, LEVEL_REWARD_SIZE);
        win.ShowAd = Child(win.gameObject, "ShowAd").AddComponent<Button>();
        win.ShowAdRectTransform = win.ShowAd.transform as RectTransform;
        var lose = Panel<LosePanel>();
        lose.GearObject = Child(lose.gameObject, "gear");
        lose.GearRarityFrame = Child(lose.GearObject, "GearRarityFrame").AddComponent<Image>();
        lose.GearIcon = Child(lose.GearObject, "GearIcon").AddComponent<Image>();
        lose.GearLostIcon = Child(lose.GearObject, "GearLostIcon").AddComponent<Image>();
        lose.GearRarityColor = Child(lose.GearObject, "GearRarityColor").AddComponent<Image>();

        // The gear panels sit in their handedness objects, the dialog's texts in their boxes.
        var playing = Panel<PlayingPanel>();
        playing.LeftHanded = Child(playing.gameObject, "LeftHanded");
        playing.RightHanded = Child(playing.gameObject, "RightHanded");
        playing.GearPanelLeftHanded = Child(playing.LeftHanded, "GearPanelLeftHanded").AddComponent<GearPlayingPanel>();
        playing.GearPanelRightHanded = Child(playing.RightHanded, "GearPanelRightHanded").AddComponent<GearPlayingPanel>();
        var dialog = Panel<DialogPanel>();
        dialog.TextBoxLeft = Child(dialog.gameObject, "TextBoxLeft");
        dialog.TextBoxRight = Child(dialog.gameObject, "TextBoxRight");
        dialog.TextFieldLeft = Child(dialog.TextBoxLeft, "TextFieldLeft").AddComponent<TextMeshProUGUI>();
        dialog.CommanderNameLeft = Child(dialog.TextBoxLeft, "CommanderNameLeft").AddComponent<TextMeshProUGUI>();
        dialog.TextFieldRight = Child(dialog.TextBoxRight, "TextFieldRight").AddComponent<TextMeshProUGUI>();
        dialog.CommanderNameRight = Child(dialog.TextBoxRight, "CommanderNameRight").AddComponent<TextMeshProUGUI>();

        // The tool-tip's cards are toggles named "Card" + i holding their icon, count and frame.
        var tooltip = Panel<GearCardToolTip>();
        tooltip.Cards = new GameObject[TOOLTIP_CARDS];
        tooltip.CardIcon = new Image[TOOLTIP_CARDS];
        tooltip.CardFrame = new Image[TOOLTIP_CARDS];
        tooltip.CardCount = new TextMeshProUGUI[TOOLTIP_CARDS];
        for (int i = 0; i < TOOLTIP_CARDS; i++)
        {
            tooltip.Cards[i] = Child(tooltip.gameObject, "Card" + i);
            tooltip.Cards[i].AddComponent<Toggle>();
            tooltip.CardFrame[i] = Child(tooltip.Cards[i], "Frame").AddComponent<Image>();
            tooltip.CardIcon[i] = Child(tooltip.Cards[i], "Icon").AddComponent<Image>();
            tooltip.CardCount[i] = Child(tooltip.Cards[i], "Count").AddComponent<TextMeshProUGUI>();
        }

        // Settings opens the test-save panel that sits beside it.
        Panel<SettingsPanel>().SaveTestPanel = Panel<TestSaveGamePanel>().GetComponent<CanvasGroup>();
    }

    private void BuildPlayfield()
    {
        var playfield = Playfield.AddComponent<TorvaTec.Playfield>();
        GameObject managerObject = Child(Playfield, "ObjectManager");
        var manager = managerObject.AddComponent<ObjectManager>();
        Share(playfield, manager);
        manager.NodePool = Child(managerObject, "NodePool").AddComponent<SpawnPool>();
        manager.LineDataPool = Child(managerObject, "LineDataPool").AddComponent<SpawnPool>();
        manager.StandardNodeData = Child(managerObject, "StandardNodeData").AddComponent<NodeData>();

        // Terrain boxes with their top at y = 0. The first collider under the Playfield is the
        // active terrain's, as LineOfSightCheck expects; the bounds come after it.
        playfield.Terrains = new GameObject[NUM_TERRAINS];
        for (int i = 0; i < NUM_TERRAINS; i++)
        {
            GameObject terrain = playfield.Terrains[i] = Child(Playfield, "Terrain" + i);
            terrain.transform.localPosition = new Vector3(0, -0.5f, 0);
            terrain.transform.localScale = new Vector3(TERRAIN_SIZE, 1, TERRAIN_SIZE);
            terrain.AddComponent<MeshRenderer>();
            terrain.AddComponent<MeshCollider>();
            terrain.SetActive(i == 0);
        }
        var bounds = Child(Playfield, "Bounds").AddComponent<BoxCollider>();
        bounds.center = new Vector3(0, -0.5f, 0);
        bounds.size = new Vector3(TERRAIN_SIZE, 1, TERRAIN_SIZE);
    }

    // What the generic wiring cannot know: the transitions' elements, events, slider ranges and the objects
    // hidden at start.
    private void WireByHand()
    {
        var transitions = GameUI.GetComponent<UITransitions>();
        transitions.UIRoot = GameUI;
        foreach (FieldInfo field in typeof(UITransitions).GetFields())
        {
            if (field.GetValue(transitions) is GameObject go && go.GetComponent<ElementMoveTransition>() == null)
                go.AddComponent<ElementMoveTransition>();
        }

        var settings = Panel<SettingsPanel>();
        var editor = Panel<LevelEditor>();
        Range(settings.MusicVolumeSlider, 0, 1, false);
        Range(settings.SfxVolumeSlider, 0, 1, false);
        Range(editor.ValueSlider, 0, 100, true);
        Range(editor.ChangeTimeSlider, editor.MinBarrierTime, editor.MaxBarrierTime, true);
        Range(editor.StartTimeSlider, 0, editor.MaxBarrierTime, true);
        foreach (Slider slider in editor.BaseValueSliders)
        {
            // Slider value / 4 is the factor on the standard value.
            Range(slider, 0, 8, true);
            slider.value = 4;
            Listen(slider, editor, "OnSliderValueChange", slider.name);
        }

        foreach (string[] e in EVENTS)
        {
            Component target = Panel<Component>(e[0]);
            Listen(Member(target, e[1]), target, e[2], e.Length > 3 ? e[3] : null);
        }
        var tooltip = Panel<GearCardToolTip>();
        for (int i = 0; i < tooltip.Cards.Length; i++)
            Listen(tooltip.Cards[i].GetComponent<Toggle>(), tooltip, "OnChangeSelection", i.ToString());

        foreach (string hidden in HIDDEN)
        {
            string[] parts = hidden.Split('.');
            foreach (Component c in GameUI.GetComponentsInChildren<Component>(true))
            {
                if (c.GetType().Name == parts[0])
                {
                    object value = Member(c, parts[1]);
                    foreach (object o in value as IEnumerable ?? new[] { value })
                        (o as GameObject ?? ((Component) o).gameObject).SetActive(false);
                }
            }
        }
    }

    // Registers a factory for every prefab path the game loads.
    public static void RegisterPrefabs()
    {
        Register(SUB_PANELS + "YesNoRequesterPanel", true, _go => _go.AddComponent<YesNoRequesterPanel>());
        foreach (var reward in new[] { ("ShopGearReward", 3), ("ShopGearRewardSmall", 3), ("ShopGearRewardBig", 10), ("LevelGearReward", LEVEL_REWARD_SIZE) })
        {
            Register(SUB_PANELS + reward.Item1, true, _go =>
            {
                var panel = _go.AddComponent<ShopGearReward>();
                panel.PanelSize = reward.Item2;
                RewardSlots(panel, reward.Item2);
            });
        }
        Register("Playfield/Data/NodeData_Base", false, _go => _go.AddComponent<NodeData>());
        Register("Playfield/Data/PlayerData", false, _go => _go.AddComponent<PlayerData>());
        for (int i = 0; i < TorvaTec.Playfield.AI_VARIATIONS.Length; i++)
        {
            float[] s = AI_SETTINGS[i];
            Register(TorvaTec.Playfield.AI_VARIATIONS[i], false, _go =>
            {
                PlayerAi ai = _go.AddComponent<PlayerAi>();
                ai.ThinkTime = s[0];
                ai.AttackRatio = s[1];
                ai.SupportRatio = s[2];
                ai.MaxConnections = (int) s[3];
                ai.CardTime = s[4];
            });
        }
        Register("City", false, _go => Node(_go, true));
        Register("Barrier", false, _go => Node(_go, false));
        Register("LineData", false, _go => _go.AddComponent<LineData>());
    }

    // A prefab's factory: builds the object inactive, wires it, then wakes it up.
    private static void Register(string _path, bool _ui, Action<GameObject> _build)
    {
        Resources.RegisterPrefab(_path, () =>
        {
            var go = new GameObject(_path.Substring(_path.LastIndexOf('/') + 1));
            go.SetActive(false);
            if (_ui)
                go.AddComponent<CanvasGroup>();
            _build(go);
            (Current ?? new SceneBuilder()).Wire(go);
            go.SetActive(true);
            return go;
        });
    }

    // A city or a barrier: the collider that picking and line of sight use, the node's data, a city's
    // container, connections and visuals, and the display above it facing the camera.
    private static void Node(GameObject _go, bool _city)
    {
        _go.AddComponent<SphereCollider>().radius = _city ? CITY_RADIUS : BARRIER_RADIUS;
        _go.AddComponent(_city ? typeof(City) : typeof(Barrier));
        _go.AddComponent<NodeData>();
        if (_city)
        {
            _go.AddComponent<NodeContainer>();
            _go.AddComponent<NodeConnectionHandler>();
            _go.AddComponent<ContainerVisuals>();
        }
        GameObject ui = Child(_go, "NodeUI");
        ui.AddComponent<NodeUI>();
        ui.AddComponent<CameraFacingBillboard>();
    }

    // Gear slots "reward_gear" + i holding the images and counter of the fields of the same names in
    // WinPanel and ShopGearReward.
    private static void RewardSlots(Component _owner, int _size)
    {
        string[] fields = { "GearRarityFrames", "GearRarityColors", "GearIcons", "GearCounters" };
        string[] names = { "Frame", "Color", "Icon", "Counter" };
        Array[] arrays = { new Image[_size], new Image[_size], new Image[_size], new TextMeshProUGUI[_size] };
        var slots = new GameObject[_size];
        for (int i = 0; i < _size; i++)
        {
            slots[i] = Child(_owner.gameObject, "reward_gear" + i);
            for (int j = 0; j < fields.Length; j++)
                arrays[j].SetValue(Child(slots[i], names[j]).AddComponent(arrays[j].GetType().GetElementType()), i);
        }
        _owner.GetType().GetField("RewardGearObjects").SetValue(_owner, slots);
        for (int j = 0; j < fields.Length; j++)
            _owner.GetType().GetField(fields[j]).SetValue(_owner, arrays[j]);
    }

    // Fills every empty inspector reference of the game's components under _root with a shared object, a
    // component on the same object, or a new child named after the field.
    public void Wire(GameObject _root)
    {
        foreach (MonoBehaviour c in _root.GetComponentsInChildren<MonoBehaviour>(true))
            WireFields(c, 0);
    }

    private void WireFields(Component _c, int _depth)
    {
        if (_c.GetType().Assembly != typeof(TorvaTec.Game).Assembly)
            return;
        foreach (FieldInfo field in _c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            bool list = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            Type element = type.IsArray ? type.GetElementType() : list ? type.GetGenericArguments()[0] : null;
            object value = field.GetValue(_c);
            if (field.IsDefined(typeof(NonSerializedAttribute)) || field.IsDefined(typeof(HideInInspector)))
                continue;
            if (element != null && Wirable(element) && (value == null || ((IList) value).Count == 0))
            {
                // A collection is filled only when its elements can be made.
                int length = _c is ShopGearReward reward ? reward.PanelSize
                    : ARRAY_LENGTHS.TryGetValue(_c.GetType().Name + "." + field.Name, out int n) ? n
                    : ARRAY_LENGTHS.TryGetValue(field.Name, out n) ? n : DEFAULT_ARRAY_LENGTH;
                IList items = type.IsArray ? Array.CreateInstance(element, length) : (IList) Activator.CreateInstance(type);
                for (int i = 0; i < length; i++)
                {
                    object item = Make(_c, element, field.Name + i, _depth);
                    if (item == null)
                        break;
                    if (type.IsArray)
                        items[i] = item;
                    else
                        items.Add(item);
                }
                if (length == 0 || (items.Count > 0 && items[0] != null))
                    field.SetValue(_c, items);
            }
            else if (Wirable(type) && value == null)
                field.SetValue(_c, Make(_c, type, field.Name, _depth));

            // As the engine loads a scene, other lists, arrays and strings are empty, not null.
            if (field.GetValue(_c) == null && (element != null || type == typeof(string)))
                field.SetValue(_c, type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type));
        }
    }

    private object Make(Component _owner, Type _type, string _name, int _depth)
    {
        if (_type == typeof(GameObject))
            return m_shared.TryGetValue(_name, out GameObject shared) ? shared : Child(_owner.gameObject, _name);
        Component existing = m_sharedComponents.Find(_c => _type.IsInstanceOfType(_c));
        if (existing == null && _type.Assembly == typeof(TorvaTec.Game).Assembly)
            existing = _owner.GetComponent(_type);
        // Runtime objects and singletons are never made here.
        const BindingFlags STATIC = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        if (existing != null || Array.Exists(NOT_WIRED, _t => _t.IsAssignableFrom(_type)) ||
            _type.GetProperty("Instance", STATIC) != null || _type.GetField("instance", STATIC) != null)
        {
            return existing;
        }

        GameObject go = Child(_owner.gameObject, _name);
        if (_type == typeof(Transform) || _type == typeof(RectTransform))
            return go.transform;
        Component made = go.AddComponent(_type == typeof(Renderer) ? typeof(MeshRenderer)
            : _type == typeof(Collider) ? typeof(SphereCollider)
            : _type == typeof(TMP_Text) ? typeof(TextMeshProUGUI)
            : _type == typeof(Graphic) ? typeof(Image)
            : _type == typeof(Selectable) ? typeof(Button) : _type);
        // Components that the made one looks up on its own object.
        if (made is DragHandler || made is PlayCardHandler)
            go.AddComponent(made is DragHandler ? typeof(PlayCardHandler) : typeof(DragHandler));
        else if (made is CoolDownOverlay)
            go.AddComponent<Image>();
        for (int i = 0; _depth < MAX_WIRE_DEPTH && i < go.GetComponents<MonoBehaviour>().Length; i++)
            WireFields(go.GetComponents<MonoBehaviour>()[i], _depth + 1);
        return made;
    }

    private static bool Wirable(Type _type)
    {
        return _type == typeof(GameObject) || typeof(Component).IsAssignableFrom(_type);
    }

    private GameObject Root(string _name)
    {
        var go = new GameObject(_name);
        go.SetActive(false);
        Roots.Add(go);
        return go;
    }

    // A child object; children of UI objects are UI objects and carry a CanvasGroup.
    private static GameObject Child(GameObject _parent, string _name)
    {
        var go = new GameObject(_name);
        go.transform.SetParent(_parent.transform);
        if (_parent.GetComponent<CanvasGroup>() != null)
            go.AddComponent<CanvasGroup>();
        return go;
    }

    // A control with a text child that the code looks up with GetComponentInChildren.
    private static T Labelled<T>(GameObject _parent, string _name) where T : Component
    {
        GameObject go = Child(_parent, _name);
        Child(go, "Label").AddComponent<TextMeshProUGUI>();
        return go.AddComponent<T>();
    }

    private void Share(params Component[] _components)
    {
        m_sharedComponents.AddRange(_components);
    }

    // A panel's main component (or another shared component) by type name.
    private T Panel<T>(string _typeName = null) where T : Component
    {
        string name = _typeName ?? typeof(T).Name;
        return (T) m_sharedComponents.Find(_c => _c.GetType().Name == name) ?? throw new ArgumentException("no " + name);
    }

    private static void Range(Slider _slider, float _min, float _max, bool _whole)
    {
        _slider.minValue = _min;
        _slider.maxValue = _max;
        _slider.wholeNumbers = _whole;
    }

    // Wires a control's event (a click, a changed value, an ended edit) to a method, as the editor does; a
    // plain object gets a button.
    private static void Listen(object _control, Component _target, string _method, string _arg)
    {
        Action call = () => Invoke(_target, _method, _arg);
        if (_control is GameObject go)
            _control = go.GetComponent<Button>() ?? go.AddComponent<Button>();
        (_control as Button)?.onClick.AddListener(() => call());
        (_control as Toggle)?.onValueChanged.AddListener(_ => call());
        (_control as Slider)?.onValueChanged.AddListener(_ => call());
        (_control as InputField)?.onEndEdit.AddListener(_ => call());
    }

    // A type of the game or the stand-ins by its simple name, or null.
    public static Type FindType(string _name)
    {
        foreach (Assembly assembly in new[] { typeof(TorvaTec.Game).Assembly, typeof(GameObject).Assembly })
        {
            Type type = Array.Find(assembly.GetTypes(), _t => _t.Name == _name);
            if (type != null)
                return type;
        }
        return null;
    }

    // A field or property by name, public or not, optionally indexed: "Name" or "Name[2]".
    public static object Member(object _target, string _name)
    {
        Match m = Regex.Match(_name, @"^(\w+)(?:\[(\d+)\])?$");
        string name = m.Groups[1].Value;
        Type type = _target.GetType();
        object value = type.GetField(name, MEMBERS)?.GetValue(_target) ?? type.GetProperty(name, MEMBERS)?.GetValue(_target) ??
                       throw new HostException("no " + name + " in " + type.Name);
        return m.Groups[2].Success ? ((IList) value)[int.Parse(m.Groups[2].Value)] : value;
    }

    // Calls a method by name, public or not, with no argument or one converted from _arg.
    public static object Invoke(object _target, string _method, string _arg)
    {
        // Several arguments are separated by " | ".
        string[] parts = _arg == null ? new string[0] : _arg.Split(" | ");
        MethodInfo method = Array.Find(_target.GetType().GetMethods(MEMBERS),
                                _m => _m.Name == _method && _m.GetParameters().Length == parts.Length) ??
                            throw new HostException("no method " + _method + " with " + parts.Length + " argument(s) in " + _target.GetType().Name);
        object[] args = new object[parts.Length];
        for (int i = 0; i < parts.Length; i++)
            args[i] = Convert(parts[i], method.GetParameters()[i].ParameterType);
        try
        {
            return method.Invoke(method.IsStatic ? null : _target, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    // Converts a command's text to an int, float, bool, string, enum, gear (by id), the player's saved data
    // ("player"), an action that prints its name and value, or a type with an implicit conversion from one of those.
    public static object Convert(string _text, Type _type)
    {
        try
        {
            if (_type == typeof(string))
                return _text;
            if (_type.IsEnum)
                return Enum.Parse(_type, _text, true);
            if (_type == typeof(GearData))
                return GachaManager.Instance.GearPool[int.Parse(_text, CultureInfo.InvariantCulture)];
            if (_type == typeof(PersistentPlayerData) && _text == "player")
                return TorvaTec.Game.Instance.Player.PersistentData;
            if (_type == typeof(Action<string>))
                return (Action<string>) (_value => Console.WriteLine("[Host] " + _text + " called with " + _value));
            if (_type.IsPrimitive)
                return System.Convert.ChangeType(_text, _type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is KeyNotFoundException)
        {
            throw new HostException("can't read '" + _text + "' as " + _type.Name);
        }
        foreach (Type from in new[] { typeof(int), typeof(float), typeof(bool), typeof(string) })
        {
            MethodInfo op = _type.GetMethod("op_Implicit", new[] { from });
            if (op != null && op.ReturnType == _type)
                return op.Invoke(null, new[] { Convert(_text, from) });
        }
        throw new HostException("can't convert '" + _text + "' to " + _type.Name);
    }
}

// A mistake in a command rather than in the game: reported, and the run goes on.
public class HostException : Exception
{
    public HostException(string _message) : base(_message) { }
}
