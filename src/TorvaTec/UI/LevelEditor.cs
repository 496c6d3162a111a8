/*
 * Runs a touch-driven level editor on top of the game's Playfield. Palette objects dropped on the
 * terrain become new city or barrier nodes, and existing nodes are picked, dragged and dropped.
 * The selected node's values are edited through sliders and toggles. EasyTouch events enter
 * through the OnTouch handlers, which OnEnable subscribes and OnDisable removes. Placing and
 * dropping share one check: a raycast finds the terrain point, then a sphere overlap test with the
 * terrain and bounds colliders disabled rejects spots taken by other nodes. Selection lives in
 * m_currentNode and drag state in m_dragNode, and SetCurrentNode switches the panels for each node
 * type.
 */
using UnityEngine;
using System.Collections;
using System.Timers;
using System;
using HedgehogTeam.EasyTouch;
using GarneRa.utility;
using GarneRa;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using SkywardRay.FileBrowser;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace TorvaTec.UI
{
    public class LevelEditor : MonoBehaviour
    {
        #region fields
        const float CAMERA_DISTANCE_MAX = 220;
        const float CAMERA_DISTANCE_MIN = 50;
        const float SCROLL_SPEED = 20;
        /// <summary>
        /// Terrain color ids wrap modulo this value in OnChangeTerrainColor, so id 4 steps to 5 % 5
        /// = 0.
        /// </summary>
        const int MAX_TERRAIN_COLOR = 5;
        /// <summary>
        /// Indexed by player id minus one in Start, so it needs at least Playfield.MAX_PLAYERS - 1
        /// entries; player 0 gets no entry.
        /// </summary>
        public MeshRenderer[] ContainerRenderers;
        /// <summary>
        /// Every four consecutive renderers share one player color (i / 4 + 1), so renderers 0-3
        /// use color 1 and renderers 4-7 use color 2.
        /// </summary>
        public MeshRenderer[] NodeRenderers;
        public GameObject Nodes;
        public GameObject Cards;
        public GameObject NameInput;
        public InputField InputField;
        public TextMeshProUGUI LevelNameLabel;
        public GameObject BaseDataEdit;
        public Button ChangeNameButton;
        public Toggle DynamicBarrierButton;
        public Toggle ConquerNeutralsButton;
        public Toggle TutorialButton;
        public Toggle TestWithBoosterButton;
        public Button BoosterScrollRight;
        public Button BoosterScrollLeft;
        public Slider ChangeTimeSlider;
        public Slider StartTimeSlider;
        public TextMeshProUGUI ChangeTimeSliderText;
        public TextMeshProUGUI StartTimeSliderText;
        /// <summary>
        /// Five sliders in fixed order: production, attack, speed, storage, defense. A value of 4
        /// stands for the standard value, and each step is 25%.
        /// </summary>
        public Slider[] BaseValueSliders;
        public Slider ValueSlider;
        public TextMeshProUGUI ValueSliderText;
        public bool TestWithBooster = false;
        /// <summary>
        /// SetCurrentNode applies these limits: change time lies in [MinBarrierTime,
        /// MaxBarrierTime] and start time in [0, MaxBarrierTime].
        /// </summary>
        public int MinBarrierTime = 10;
        public int MaxBarrierTime = 40;
        /// <summary>
        /// Remembers whether the base data panel was toggled on, so UpdateBaseData reopens it when
        /// another node is selected.
        /// </summary>
        public bool BaseDataEditFlag;
        readonly string[] m_fileRequesterExtensions = { "bytes" };
        /// <summary>
        /// Non-null only while a node is being dragged; OnTouchBegin ignores new touches until a
        /// drop or cancel clears it.
        /// </summary>
        Transform m_dragNode;
        Camera m_camera;
        /// <summary>
        /// Restored by OnTouchEnded when the drop spot is rejected.
        /// </summary>
        Vector3 m_oldNodePosition;
        Node m_currentNode;
        Node m_oldNode;
        /// <summary>
        /// OnTouchMoved compares against this to start moving only after a 10 pixel threshold.
        /// </summary>
        Vector2 m_startTouchPos;
        SkywardFileBrowser m_fileBrowser;
        /// <summary>
        /// Returned by SetNextTerrain and passed to the rotation and color setters so they act on
        /// the current terrain.
        /// </summary>
        int m_terrainId = 0;
        #endregion
        #region init
        /// <summary>
        /// Resets the playfield to an empty unnamed level, hides the edit panels and reads the
        /// booster toggle, so the editor starts with nothing selected.
        /// </summary>
        public void Init()
        {
            Game.Instance.Playfield.InitForLevelEditor("unnamed", false, false);
            BaseDataEdit.SetActive(false);
            Cards.SetActive(false);
            ValueSlider.gameObject.SetActive(false);
            DynamicBarrierButton.gameObject.SetActive(false);
            BaseDataEditFlag = false;
            TestWithBooster = TestWithBoosterButton.isOn;
            m_terrainId = 0;
        }
        #endregion
        #region nodes
        /// <summary>
        /// Turns a palette object dropped at a screen point into a real node. The palette object
        /// always snaps back: ResetPosition(true) when the spot is rejected, ResetPosition(false)
        /// after a successful placement.
        /// </summary>
        public void PlaceNode(Vector2 _touchPos, GameObject _node)
        {
            Vector3 pos;
            // The object's own collider is switched off so the terrain raycast passes through it
            // and the overlap test does not count it.
            SphereCollider nodeCollider = _node.GetComponentInChildren<SphereCollider>();
            nodeCollider.enabled = false;
            bool success = GetTerrainPosition(_touchPos, out pos);
            if (success)
            {
                success = !CheckNodeCollision(_node, pos);
            }

            // Re-enabled before either return so the palette object stays pickable.
            nodeCollider.enabled = true;

            if (!success)
            {
                _node.GetComponentInChildren<DragHandler>().ResetPosition(true);
                return;
            }

            Node node;
            string name = _node.name;
            // Names containing "Player" spawn a City. The first run of digits is the player index,
            // so a name like "Player2" gives PlayerList[2]; every other name spawns a Barrier.
            if(name.Contains("Player"))
            {
                int playerId = int.Parse(Regex.Match(name, "\\d+").Value);
                node = Game.Instance.Playfield.ObjectManager.NodePool.Spawn("City").GetComponent<City>();
                ((City)node).Init(Game.Instance.Playfield.PlayerList[playerId], 50, pos, 0, true);
            }
            else
            {
                node = Game.Instance.Playfield.ObjectManager.NodePool.Spawn("Barrier").GetComponent<Barrier>();
                ((Barrier)node).Init(pos, false, 0, 0);
            }
            // Registers the node, recounts enemy owners because a new city may add one, and
            // selects the node so its panels show.
            Game.Instance.Playfield.AddNode(node);
            UpdateNumberOfEnemies();
            SetCurrentNode(node);
            _node.GetComponentInChildren<DragHandler>().ResetPosition(false);
        }

        /// <summary>
        /// Same rejection rules as PlaceNode, but it moves m_dragNode rather than _node, so it
        /// expects a drag in progress. On false the node stays where the drag left it and the
        /// caller restores it.
        /// </summary>
        public bool DropNode(Vector2 _touchPos, GameObject _node)
        {
            Vector3 pos;
            SphereCollider nodeCollider = _node.GetComponentInChildren<SphereCollider>();
            nodeCollider.enabled = false;
            bool success = GetTerrainPosition(_touchPos, out pos);
            if (success)
            {
                success = !CheckNodeCollision(_node, pos);
            }

            nodeCollider.enabled = true;

            if (!success)
            {
                return false;
            }

            // Also clears m_dragNode, which ends the drag.
            SetNewNodePosition(pos);

            return true;
        }


        /// <summary>
        /// Deselects and removes the node before destroying it. m_currentNode is nulled first so
        /// that SetCurrentNode does not call Select on the destroyed node, and then only hides the
        /// panels.
        /// </summary>
        public void OnDeleteNode()
        {
            if (m_currentNode == null)
            {
                return;
            }
            m_currentNode.Select(false);
            Game.Instance.Playfield.RemoveNode(m_currentNode);
            UpdateNumberOfEnemies();
            m_currentNode.Destroy();
            m_currentNode = null;
            SetCurrentNode(null);
        }
        #endregion nodes
        #region ButtonReactions
        /// <summary>
        /// Only one browser window at a time; the chosen path arrives in FileRequesterLoadAction.
        /// </summary>
        public void OnOpenFileRequester()
        {
            if (m_fileBrowser.IsWindowOpen)
            {
                return;
            }
            m_fileBrowser.OpenFile("Assets/Prefabs/Resources/Levels/", FileRequesterLoadAction, null, m_fileRequesterExtensions);
        }

        public void OnSaveFileRequester()
        {
            if (m_fileBrowser.IsWindowOpen)
            {
                return;
            }
            m_fileBrowser.SaveFile("Assets/Prefabs/Resources/Levels/", FileRequesterSaveAction, null, m_fileRequesterExtensions);
        }

        /// <summary>
        /// Commits the typed name to the playfield and button label, then swaps the input field
        /// back for the button; OnChangeName does the reverse swap.
        /// </summary>
        public void OnNameChanged()
        {
            Game.Instance.Playfield.LevelName = InputField.text;
            ChangeNameButton.GetComponentInChildren<TextMeshProUGUI>(true).text = InputField.text;
            InputField.gameObject.SetActive(false);
            ChangeNameButton.gameObject.SetActive(true);
        }

        public void OnChangeName()
        {
            InputField.gameObject.SetActive(true);
            ChangeNameButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Overwrites the fixed TestLevel.bytes file each time before switching the game state.
        /// </summary>
        public void OnTestLevel()
        {
            Game.Instance.Playfield.SaveLevel("Assets/Prefabs/Resources/Levels/TestLevel.bytes");
            Game.Instance.GameFsm.SetState(Game.STATE_TEST_LEVEL);
        }

        /// <summary>
        /// The dynamic toggle is only made visible for barriers by SetCurrentNode; any other node
        /// type throws.
        /// </summary>
        public void OnDynamicBarrier()
        {
            if (m_currentNode.GetType() != typeof(Barrier))
            {
                throw new ApplicationException("no barrier node selected!");
            }

            ((Barrier)m_currentNode).SetDynamic(DynamicBarrierButton.isOn);
            ValueSlider.gameObject.SetActive(false);
            StartTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
            ChangeTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
            // Pushes the current slider times into the barrier data and labels.
            ChangeBarrierSliders();
        }

        public void OnBackToMainMenu()
        {
            Game.Instance.GameFsm.SetState(Game.STATE_MAIN_MENU);
        }
        public void OnChangeTerrain()
        {
            // A new terrain starts with its rotation reset to 0.
            m_terrainId = Game.Instance.Playfield.SetNextTerrain();
            Game.Instance.Playfield.SetTerrainRotation(0, m_terrainId);
        }

        public void OnChangeTerrainRotation()
        {
            float currentRotation = Game.Instance.Playfield.TerrainRotation;
            // Steps of 10 degrees that wrap around: 350 becomes 360 % 360 = 0.
            currentRotation += 10;
            currentRotation %= 360;
            Game.Instance.Playfield.SetTerrainRotation(currentRotation, m_terrainId);
        }

        public void OnChangeTerrainColor()
        {
            int id = Game.Instance.Playfield.TerrainColorId;
            id++;
            id %= MAX_TERRAIN_COLOR;
            Game.Instance.Playfield.SetTerrainColor(id, m_terrainId);
        }

        public void OnTestWithBooster()
        {
            TestWithBooster = TestWithBoosterButton.isOn;
        }

        /// <summary>
        /// Toggles the card panel. The name input is shown when the cards were visible before the
        /// toggle, that is, when they are being hidden. Opening the cards closes the base data
        /// panel, so the two never show together.
        /// </summary>
        public void OnCardSelectorSelection()
        {
            NameInput.SetActive(Cards.activeSelf);
            Cards.SetActive(!Cards.activeSelf);
            if (Cards.activeSelf)
            {
                BaseDataEdit.SetActive(false);
            }
        }

        /// <summary>
        /// Needs a selected node. Opening the panel closes the cards and reloads the slider
        /// positions from the node.
        /// </summary>
        public void OnBaseDataEdit()
        {
            if (m_currentNode == null)
            {
                return;
            }
            BaseDataEditFlag = !BaseDataEditFlag;
            BaseDataEdit.SetActive(BaseDataEditFlag);
            if (!BaseDataEdit.activeSelf)
            {
                return;
            }

            Cards.SetActive(false);
            UpdateBaseData();
        }

        /// <summary>
        /// Routes slider events by name. Each base slider value v becomes a multiplier m = max(v /
        /// 4, 0.1), so slider 8 gives 2x and slider 0 is clamped to 0.1x.
        /// </summary>
        public void OnSliderValueChange(string _sliderName)
        {
            if (_sliderName == "SliderVirusCount")
            {
                ChangeVirusSlider();
                return;
            }

            if (_sliderName == "SliderChangeTime")
            {
                ChangeBarrierSliders();
                return;
            }
            NodeData standard = Game.Instance.Playfield.ObjectManager.StandardNodeData;
            switch (_sliderName)
            {
                case "SliderProduction":
                    // Production is divided by m: slider 8 gives OrigProdSpeed = standard / 2,
                    // which the label shows as PRD:200%.
                    m_currentNode.Data.OrigProdSpeed = standard.ProdSpeed / Mathf.Max(BaseValueSliders[0].value / 4, 0.1f);
                    BaseValueSliders[0].GetComponentInChildren<TextMeshProUGUI>(true).text = "PRD:" + (int)System.Math.Round(standard.ProdSpeed / m_currentNode.Data.OrigProdSpeed * 100) + "%";
                    break;
                case "SliderAttack":
                    m_currentNode.Data.OrigAttack = Mathf.Max(BaseValueSliders[1].value / 4, 0.1f) * standard.Attack;
                    BaseValueSliders[1].GetComponentInChildren<TextMeshProUGUI>(true).text = "ATK:" + (int)System.Math.Round(m_currentNode.Data.OrigAttack / standard.Attack * 100) + "%";
                    break;
                case "SliderSpeed":
                    // One slider scales both values: line speed is multiplied by m and send speed
                    // divided by it.
                    m_currentNode.Data.OrigLineSpeed = standard.LineSpeed * Mathf.Max(BaseValueSliders[2].value / 4, 0.1f);
                    m_currentNode.Data.OrigSendSpeed = standard.SendSpeed / Mathf.Max(BaseValueSliders[2].value / 4, 0.1f);
                    BaseValueSliders[2].GetComponentInChildren<TextMeshProUGUI>(true).text = "SPD:" + (int)System.Math.Round(m_currentNode.Data.OrigLineSpeed / standard.LineSpeed * 100) + "%";
                    break;
                case "SliderStorage":
                    // Truncated to int, so a standard Space of 100 with slider 5 (m = 1.25) gives
                    // 125.
                    m_currentNode.Data.OrigSpace = (int)(standard.Space * Mathf.Max(BaseValueSliders[3].value / 4, 0.1f));
                    BaseValueSliders[3].GetComponentInChildren<TextMeshProUGUI>(true).text = "STG:" + (int)System.Math.Round((float)m_currentNode.Data.OrigSpace / (float)standard.Space * 100) + "%";
                    break;
                case "SliderDefense":
                    m_currentNode.Data.OrigDefense = standard.Defense * Mathf.Max(BaseValueSliders[4].value / 4, 0.1f);
                    BaseValueSliders[4].GetComponentInChildren<TextMeshProUGUI>(true).text = "DEF:" + (int)System.Math.Round(m_currentNode.Data.OrigDefense / standard.Defense * 100) + "%";
                    break;
            }
            // Derived values are recomputed from the Orig* values. The virus slider's max follows
            // the new Space, and the count is reapplied to the city's container.
            m_currentNode.Data.RecalulateValues();
            ValueSlider.maxValue = m_currentNode.Data.Space;

            ChangeVirusSlider();
        }

        public void OnTutorialLevel()
        {
            Game.Instance.Playfield.Tutorial = TutorialButton.isOn;
        }

        public void OnConquerNeutralNodes()
        {
            Game.Instance.Playfield.ConquerNeutrals = ConquerNeutralsButton.isOn;
        }
        #endregion
        #region randomFunctions
        /// <summary>
        /// Fetched here because Update and both file requesters use the browser.
        /// </summary>
        void Awake()
        {
            m_fileBrowser = GetComponentInChildren<SkywardFileBrowser>();
        }

        /// <summary>
        /// Zoom runs only in the edit state and not while the file browser window is open.
        /// </summary>
        void Update()
        {
            if (Game.Instance.GameFsm.GetState() != Game.STATE_LEVEL_EDIT)
            {
                return;
            }
            if (m_fileBrowser.IsWindowOpen)
            {
                return;
            }
            m_camera.GetComponent<GameCamera>().Zoom();
        }


        void OnEnable()
        {
            // Uses Camera.main rather than m_camera because OnEnable runs before Start, which
            // caches m_camera.
            Camera.main.GetComponent<GameCamera>().SetCurrentCamDistance();
            PlayCardHandler.StatusBar = GetComponent<StatusBar>();
            EasyTouch.On_TouchStart += OnTouchBegin;
            EasyTouch.On_TouchDown += OnTouchMoved;
            EasyTouch.On_TouchUp += OnTouchEnded;
            EasyTouch.On_Cancel += OnTouchCancelled;
            // Single touch only, so one finger drives every drag; OnDisable turns multitouch back
            // on.
            Input.multiTouchEnabled = false;
        }

        void OnDisable()
        {
            EasyTouch.On_TouchStart -= OnTouchBegin;
            EasyTouch.On_TouchDown -= OnTouchMoved;
            EasyTouch.On_TouchUp -= OnTouchEnded;
            EasyTouch.On_Cancel -= OnTouchCancelled;
            Input.multiTouchEnabled = true;
            // Camera.main can be null while the scene is torn down.
            if (Camera.main != null)
            {
                Camera.main.GetComponent<GameCamera>().ResetCameraPosition();
            }
        }

        /// <summary>
        /// Inverse of the formulas in OnSliderValueChange: slider = ratio * 4, with production
        /// inverted. For example, OrigAttack at 1.5x the standard puts slider 1 at 6.
        /// </summary>
        void UpdateBaseData()
        {
            if (m_currentNode == null)
            {
                return;
            }

            if (BaseDataEditFlag)
            {
                BaseDataEdit.SetActive(true);
            }
            ObjectManager om = Game.Instance.Playfield.ObjectManager;
            BaseValueSliders[0].value = om.StandardNodeData.ProdSpeed / m_currentNode.Data.OrigProdSpeed * 4;
            BaseValueSliders[1].value = m_currentNode.Data.OrigAttack / om.StandardNodeData.Attack * 4;
            BaseValueSliders[2].value = m_currentNode.Data.OrigLineSpeed / om.StandardNodeData.LineSpeed * 4;
            BaseValueSliders[3].value = (float)m_currentNode.Data.OrigSpace / (float)om.StandardNodeData.Space * 4;
            BaseValueSliders[4].value = m_currentNode.Data.OrigDefense / om.StandardNodeData.OrigDefense * 4;
        }

        /// <summary>
        /// Counts distinct owners that are neither neutral nor human, so two cities of the same
        /// computer owner count once.
        /// </summary>
        void UpdateNumberOfEnemies()
        {
            List<City> cities = Game.Instance.Playfield.CityList;
            HashSet<int> enemyIds = new HashSet<int>();
            foreach (City city in cities)
            {
                if (city.Owner.IsNeutral() || city.Owner.IsHuman())
                { continue; }
                enemyIds.Add(city.Owner.Id);
            }
            Game.Instance.Playfield.NumEnemies = enemyIds.Count;
        }

        /// <summary>
        /// Casts the selection to City, so it applies only while a city is selected.
        /// </summary>
        void ChangeVirusSlider()
        {
            ValueSliderText.text = (int)ValueSlider.value + "/" + ValueSlider.maxValue;
            ((City)m_currentNode).Container.VirusCount = (int)ValueSlider.value;
        }

        /// <summary>
        /// Silently skips non-barriers. The times are stored as whole seconds, and the barrier's
        /// progress bar maximum follows the change time.
        /// </summary>
        void ChangeBarrierSliders()
        {
            if (m_currentNode.GetType() != typeof(Barrier))
            {
                return;
            }
            ChangeTimeSliderText.text = (int)ChangeTimeSlider.value + " Seconds";
            StartTimeSliderText.text = (int)StartTimeSlider.value + " Seconds";
            m_currentNode.Data.StartTime = (int)StartTimeSlider.value;
            m_currentNode.Data.ChangeTime = (int)ChangeTimeSlider.value;
            m_currentNode.NodeUI.BarrierProgress.MaxValue = m_currentNode.Data.ChangeTime;
        }

        /// <summary>
        /// Turns off the terrain mesh and bounds box so the sphere test only sees other colliders,
        /// such as other nodes. The caller has already disabled the node's own collider. Both
        /// colliders are turned back on before returning.
        /// </summary>
        bool CheckNodeCollision(GameObject _node, Vector3 _pos)
        {
            Playfield playfield = Game.Instance.Playfield;
            MeshCollider terrainCollider = playfield.GetComponentInChildren<MeshCollider>();
            BoxCollider boundingsCollider = playfield.GetComponentInChildren<BoxCollider>();
            terrainCollider.enabled = false;

            boundingsCollider.enabled = false;
            bool hasCollided = Physics.CheckSphere(_pos, _node.GetComponentInChildren<SphereCollider>().radius);
            terrainCollider.enabled = true;
            boundingsCollider.enabled = true;
            return hasCollided;
        }
        #endregion

        /// <summary>
        /// Colors start at player index 1: i = 1 colors ContainerRenderers[0].
        /// </summary>
        public void Start()
        {
            m_camera = Camera.main;
            for (int i = 1; i < Playfield.MAX_PLAYERS; i++)
            {
                ContainerRenderers[i - 1].material.SetColor("_ColorA", GraphicManager.Instance.PlayerColors[i]);
            }
            for (int i = 0; i < NodeRenderers.Length; i++)
            {
                NodeRenderers[i].material.SetColor("_AddColor", GraphicManager.Instance.PlayerColors[i / 4 + 1]);
            }
        }

        /// <summary>
        /// Destroys and rebuilds the playfield before loading, so nodes from the previous level do
        /// not remain. Then it syncs the name, tutorial and neutrals controls from the loaded
        /// level.
        /// </summary>
        void FileRequesterLoadAction(string[] _output)
        {
            Playfield pf = Game.Instance.Playfield;
            pf.Destroy();
            pf.Init(0, 0, Screen.width, Screen.height, 1);
            pf.InitForLevelEditor("unnamed", false, false);
            // Keeps only the part after the last '/', so a path ending in "/Levels/map1.bytes" is
            // loaded as "Levels/map1.bytes".
            string filename = _output[0].Substring(_output[0].LastIndexOf("/") + 1);
            pf.LoadLevel("Levels/" + filename);
            UpdateNumberOfEnemies();
            InputField.text = pf.LevelName;
            LevelNameLabel.text = pf.LevelName;
            TutorialButton.isOn = pf.Tutorial;
            ConquerNeutralsButton.isOn = pf.ConquerNeutrals;
            // Copies InputField.text, just set from the level, into the playfield name and the
            // button label.
            OnNameChanged();
        }

        /// <summary>
        /// Appends the extension to the chosen path, then hides the palette and the UI so the
        /// screenshot shows only the level.
        /// </summary>
        void FileRequesterSaveAction(string[] _output)
        {
            string path = _output[0] + ".bytes";
            Game.Instance.Playfield.SaveLevel(path);
            Nodes.SetActive(false);
            GameUI.Instance.HideUI(true);
            StartCoroutine(SaveScreen(LevelNameLabel.text));
        }

        /// <summary>
        /// Waits for the end of the frame so ReadPixels copies a finished frame without the hidden
        /// UI.
        /// </summary>
        IEnumerator SaveScreen(string _name)
        {
            yield return new WaitForEndOfFrame();

            int width = Screen.width;
            int height = Screen.height;
            var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();
            float aspectRatio = (float)height / (float)width;
            // Scales to 256 pixels wide while keeping the aspect ratio: 1920x1080 becomes 256x144.
            TextureScale.Bilinear(tex, 256, (int)(256 * aspectRatio));

            byte[] jpgbytes = tex.EncodeToJPG(100);
            // Spaces are removed from the level name to form the file name.
            File.WriteAllBytes("Assets/Prefabs/Resources/Screenshots/PI_" + _name.Replace(" ", string.Empty) + ".jpg", jpgbytes);
            Destroy(tex);

            // Restores what FileRequesterSaveAction hid.
            GameUI.Instance.HideUI(false);
            Nodes.SetActive(true);
        }

        void SetNewNodePosition(Vector3 _pos)
        {
            m_dragNode.localPosition = _pos;
            m_dragNode = null;
        }

        /// <summary>
        /// Takes the first collider the ray hits. On a miss it returns false with the position set
        /// to zero.
        /// </summary>
        bool GetTerrainPosition(Vector2 _touchPos, out Vector3 _pos)
        {
            Ray ray = m_camera.ScreenPointToRay(_touchPos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                _pos = hit.point;
                return true;
            }

            _pos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Ignores touches over UI and touches during a drag. Touching empty space clears the
        /// selection through SetCurrentNode(null) and returns.
        /// </summary>
        void OnTouchBegin(Gesture _gesture)
        {
            if (EasyTouch.IsFingerOverUIElement(_gesture.fingerIndex))
            {
                return;
            }

            if (m_dragNode != null)
            {
                return;
            }

            Node node = PickNode(_gesture.GetCurrentPickedObject(false));
            if (!SetCurrentNode(node))
            {
                return;
            }

            // Only cities show the node info status bar; it hides the name input until
            // OnTouchEnded.
            if (node.GetType() == typeof(City))
            {
                GetComponent<StatusBar>().SetStatusBarType(StatusBar.StatusBarType.NODE_INFO, node);
                GetComponent<StatusBar>().ToggleStatusBar(true);
                NameInput.SetActive(false);
            }

            // Starts a drag of the selected node and records where it and the finger started.
            m_dragNode = m_currentNode.transform;
            m_oldNodePosition = m_dragNode.localPosition;
            m_startTouchPos = _gesture.position;
        }

        /// <summary>
        /// Clears both the selection and the drag state.
        /// </summary>
        void OnTouchCancelled(Gesture _gesture)
        {
            SetCurrentNode(null);
            m_dragNode = null;
        }

        /// sets the current node, returns false if _node == null
        bool SetCurrentNode(Node _node)
        {
            // Deselects the previous node before switching.
            m_oldNode = m_currentNode;
            if (m_oldNode != null)
            {
                m_oldNode.Select(false);
            }

            // Hides both type-specific controls first; the branches below turn on only the ones
            // that fit the new node.
            ValueSlider.gameObject.SetActive(false);
            DynamicBarrierButton.gameObject.SetActive(false);
            m_currentNode = _node;

            if (m_currentNode == null)
            {
                BaseDataEdit.SetActive(false);
                return false;
            }

            if (_node.GetType() == typeof(Barrier))
            {

                DynamicBarrierButton.gameObject.SetActive(true);
                // Read before the toggle is set: its change event writes the sliders' old times
                // to the barrier.
                float changeTime = _node.Data.ChangeTime;
                float startTime = _node.Data.StartTime;
                DynamicBarrierButton.isOn = _node.Data.DynamicBarrier;
                StartTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
                ChangeTimeSlider.gameObject.SetActive(DynamicBarrierButton.isOn);
                // Start time may be 0, but change time must be at least MinBarrierTime.
                StartTimeSlider.maxValue = ChangeTimeSlider.maxValue = MaxBarrierTime;
                ChangeTimeSlider.minValue = MinBarrierTime;
                StartTimeSlider.minValue = 0;
                ChangeTimeSlider.value = changeTime;
                StartTimeSlider.value = startTime;
                // Routes through the slider handler so the barrier data and labels match the
                // sliders.
                OnSliderValueChange("SliderChangeTime");
            }
            else
            {
                // Every non-barrier node is treated as a City. Neutral cities get no virus count
                // slider.
                City city = (City)_node;
                bool isNeutral = city.Owner.IsNeutral();
                ValueSlider.gameObject.SetActive(!isNeutral);
                if (!isNeutral)
                {
                    int virusCount = (int)city.Container.VirusCount;
                    ValueSlider.minValue = 0;
                    ValueSlider.maxValue = city.Data.Space;
                    // Set with false does not fire the change event; the explicit call below
                    // applies the value and the label once.
                    ValueSlider.Set(virusCount, false);
                    OnSliderValueChange("SliderVirusCount");
                }
                UpdateBaseData();
            }
            // Highlights the newly selected node.
            m_currentNode.Select(true, Game.PickSelectionColor);
            return true;
        }

        void OnTouchMoved(Gesture _gesture)
        {
            if (m_dragNode == null)
            {
                return;
            }

            if (EasyTouch.IsFingerOverUIElement(_gesture.fingerIndex))
            {
                return;
            }

            // Moves only after the finger is more than 10 pixels from the touch start, so a tap
            // selects without moving the node.
            if (GarneRa.utility.Math.Distance(_gesture.position.x, _gesture.position.y, m_startTouchPos.x, m_startTouchPos.y) > 10)
            {
                Vector3 pos;
                SphereCollider nodeCollider = m_dragNode.GetComponentInChildren<SphereCollider>();
                nodeCollider.enabled = false;
                // Off the terrain, the node follows the finger through ScreenToWorldPoint3D
                // instead.
                m_dragNode.localPosition = GetTerrainPosition(_gesture.position, out pos) ? pos : m_camera.ScreenToWorldPoint3D(_gesture.position);
                nodeCollider.enabled = true;
            }
        }

        void OnTouchEnded(Gesture _gesture)
        {
            if (m_dragNode == null)
            {
                return;
            }

            if (EasyTouch.IsFingerOverUIElement(_gesture.fingerIndex))
            {
                return;
            }

            // A rejected drop puts the node back where the drag started.
            if (!DropNode(_gesture.position, m_dragNode.gameObject))
            {
                SetNewNodePosition(m_oldNodePosition);
            }
            GetComponent<StatusBar>().ToggleStatusBar(false);
            NameInput.SetActive(true);
        }

        /// <summary>
        /// Returns the Node component only from the picked object itself, or null when nothing was
        /// picked.
        /// </summary>
        Node PickNode(GameObject _pickedGameObject)
        {
            if (_pickedGameObject == null)
            {
                return null;
            }
            return _pickedGameObject.GetComponent<Node>();
        }
    }
}
