/*
 * Turns touch and mouse input into line-drawing commands between cities, and deals a player's
 * cards from a deck into a three-slot hand. EasyTouch events are subscribed while the component is
 * enabled. A touch spawns a pooled LineData, stored in m_touchList under its finger index, and
 * picks a start city. Each move re-picks the end city and classifies the line for the status bar,
 * which also decides the line colour. Release runs ExecutePlayerCommand and despawns the line.
 * Init relies on Awake having created m_touchList, and pause, pinch and Init discard every line in
 * progress.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using HedgehogTeam.EasyTouch;
using TorvaTec.UI;
using GarneRa;
using GarneRa.utility;
using UnityEngine;
using CameraExtensions = GarneRa.CameraExtensions;
using Math = GarneRa.utility.Math;

namespace TorvaTec {
    public class Player : MonoBehaviour {
        /// <summary>
        /// Width handed to LineData.Init for every line a finger draws.
        /// </summary>
        private const int LINE_WIDTH = 35;
        /// <summary>
        /// Hand size cap: both InitActiveCards and AddActiveCard stop moving cards once ActiveCards
        /// holds this many.
        /// </summary>
        private const int ACTIVE_CARDS_LENGTH = 3;

        /// <summary>
        /// One in-progress line per finger index, added in OnTouchBegin and removed when the line
        /// is killed or all lines are cleared.
        /// </summary>
        private Dictionary<int, LineData> m_touchList;
        private Camera m_camera;
        /// <summary>
        /// Hover target and previously highlighted city, used by CheckMouseHover so highlight and
        /// sound change only when the hovered city changes.
        /// </summary>
        private City m_mouseHoverCity;
        private City m_lastSelectedCity;
        private PlayingPanel m_playingPanel;
        private StatusBar m_statusBar;
        private GameCamera m_gameCamera;
        /// <summary>
        /// Last classification from OnTouchMoved; GetLineColor reads it to choose the invalid
        /// colour, so it is set before the colour is computed and reset to NONE at the start of
        /// each move.
        /// </summary>
        private StatusBar.StatusBarType m_statusBarType;

        public bool GearRecovered { get; set; }

        public PlayerData Data { get; private set; }

        public PersistentPlayerData PersistentData { get; set; }

        public GearData CurrentGear { get; set; }

        /// <summary>
        /// The hand, holding at most ACTIVE_CARDS_LENGTH cards; CurrentCards is the remaining deck,
        /// always drawn from index 0.
        /// </summary>
        public List<CardData> ActiveCards { get; private set; }

        public List<CardData> CurrentCards { get; private set; }

        public void Awake() {
            m_touchList = new Dictionary<int, LineData>();
            // Desktop gets a single pointer, while other device types accept several fingers, each
            // drawing its own line.
            Input.multiTouchEnabled = SystemInfo.deviceType != DeviceType.Desktop;
            m_camera = Camera.main;
            m_gameCamera = m_camera.GetComponent<GameCamera>();

            m_playingPanel = GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>();
            m_statusBar = m_playingPanel.GetComponent<StatusBar>();
        }

        /// <summary>
        /// When no gear is passed, CurrentGear becomes null while ActiveCards and CurrentCards keep
        /// whatever they held before.
        /// </summary>
        public void Init(PlayerData _data, GearData _gearData = null) {
            Data = _data;
            Data.ResetCoolDown();
            if (_gearData != null) {
                CurrentGear = _gearData;
                // A new list is built so drawing cards from the deck does not shrink
                // _gearData.Gear, which ConsumeCard still reads as the total card count.
                CurrentCards = new List<CardData>(_gearData.Gear);
                ActiveCards = new List<CardData>();
                InitActiveCards();
            } else {
                CurrentGear = null;
            }

            m_gameCamera = Camera.main.GetComponent<GameCamera>();
            // Lines left over from an earlier round are despawned before play starts.
            KillAllLines();
        }

        public void Update() {
            // Lines are killed on every paused frame so none survive into the resumed game.
            if (Game.Instance.GameFsm.GetState() == Game.STATE_PAUSED) {
                KillAllLines();
                return;
            }
            if (Game.Instance.IsPlaying() == false) {
                return;
            }

            if (m_gameCamera) {
                m_gameCamera.Zoom();
            }
        }

        /// <summary>
        /// Highlights the cities a card may be played on and previews its effect on each.
        /// </summary>
        public void ShowSelectionForCards(CardData _cardData) {
            List<City> cities = Game.Instance.Playfield.CityList;
            foreach (City node in cities) {
                // PLAYER_NODE keeps own cities, ENEMY_NODE keeps cities neither owned nor neutral,
                // NEUTRAL_NODE keeps neutral ones; any other target value filters nothing.
                switch (_cardData.Target) {
                    case CardData.TargetEnum.PLAYER_NODE:
                        if (node.Owner.Id != Data.Id) {
                            continue;
                        }
                        break;
                    case CardData.TargetEnum.ENEMY_NODE:
                        if (node.Owner.Id == Data.Id || node.Owner.IsNeutral()) {
                            continue;
                        }
                        break;
                    case CardData.TargetEnum.NEUTRAL_NODE:
                        if (!node.Owner.IsNeutral()) {
                            continue;
                        }
                        break;
                }
                // Cities in the middle of an upgrade are never offered as targets.
                if (node.IsUpgrading()) {
                    continue;
                }
                node.Select(true);
                // Boosters aimed at enemies preview as a debuff, other boosters as a booster, and
                // every non-booster as an upgrade.
                if (_cardData.Type == CardData.TypeEnum.BOOSTER) {
                    if (_cardData.Target == CardData.TargetEnum.ENEMY_NODE) {
                        node.NodeUI.ShowCurrentDebuff(0f, 0f);
                    } else {
                        node.NodeUI.ShowCurrentBooster(0f, 0f);
                    }
                } else {
                    node.NodeUI.ShowCurrentUpgrade(0f, 0f);
                }
            }
        }

        /// <summary>
        /// Clears selection and preview on every city, not only those ShowSelectionForCards
        /// highlighted.
        /// </summary>
        public void HideSelectionForCards() {
            List<City> cities = Game.Instance.Playfield.CityList;
            foreach (City node in cities) {
                node.Select(false);
                node.NodeUI.HideCard();
            }
        }

        public void ConsumeCard(PlayCardHandler _cardHandler) {
            // In the level editor a played card just snaps back to its slot.
            if (Game.Instance.GameFsm.GetState() == Game.STATE_LEVEL_EDIT) {
                _cardHandler.GetComponent<DragHandler>().ResetPosition(true);
                return;
            }
            if (Game.Instance.GameFsm.GetState() == Game.STATE_TEST_LEVEL) {
                // During a level test the card also snaps back while the card list panel is open.
                if (GameUI.Instance.PlayingPanel.GetComponent<PlayingPanel>().CardsList.activeSelf) {
                    _cardHandler.GetComponent<DragHandler>().ResetPosition(true);
                    return;
                }
            }

            // Playing a card not in the hand throws ApplicationException before any list is
            // changed.
            if (ActiveCards.Contains(_cardHandler.CardData) == false) {
                throw new ApplicationException("card does not exists in active cards list!");
            }

            ActiveCards.Remove(_cardHandler.CardData);
            Data.UseCard();
            // Refills the freed slot; newCard is null once the deck is empty. With 10 gear cards:
            // after Init hand 3, deck 7; one play gives hand 2, draw gives hand 3 and deck 6, so
            // the panel gets 9 of 10.
            CardData newCard = AddActiveCard();
            m_playingPanel.UpdateCardList(_cardHandler, newCard, ActiveCards.Count + CurrentCards.Count, CurrentGear.Gear.Count);
        }

        /// <summary>
        /// Returns the City with the smallest hit distance among the hits, skipping objects without
        /// a City component, or null if none; the order of the hits array is not relied on.
        /// </summary>
        private City FindNearstCity(RaycastHit[] _hits) {
            float distance = float.MaxValue;
            City closestCity = null;
            for (int i = 0; i < _hits.Length; i++) {
                RaycastHit hit = _hits[i];
                City tmpCity = hit.transform.GetComponent<City>();
                if (tmpCity == null) {
                    continue;
                }
                if (hit.distance < distance) {
                    closestCity = tmpCity;
                    distance = hit.distance;
                }
            }
            return closestCity;
        }

        /// <summary>
        /// Uses the first collider the screen ray hits, whatever object it is, and reports false
        /// with a zero position when nothing is hit.
        /// </summary>
        private bool GetTerrainPosition(Vector2 _touchPos, out Vector3 _pos) {
            Ray ray = m_camera.ScreenPointToRay(_touchPos);

            RaycastHit terrainHit;
            if (Physics.Raycast(ray, out terrainHit)) {
                _pos = terrainHit.point;
                // the hit point is the end point of the line
                return true;
            }
            _pos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Finds the nearest city that a line from the start city toward the finger crosses, used
        /// when the finger is not directly on a city.
        /// </summary>
        private City FindCityOnLine(LineData _lineData, Vector3 _fingerPosition) {
            if (_lineData.StartCity == null) {
                return null;
            }
            Vector3 pos;
            // Without a raycast hit, the finger's screen point is converted straight to a world
            // point instead.
            Vector3 target = GetTerrainPosition(_fingerPosition, out pos) ? pos : m_camera.ScreenToWorldPoint3D(_fingerPosition);
            Vector3 start = _lineData.StartCity.Position;
            // Start is lifted one unit and the target flattened to that height, so the cast runs
            // horizontally above the ground.
            start.y++;
            target.y = start.y;

            // Terrain and start-city colliders are switched off for the cast so neither appears
            // among the hits (the start city would otherwise be nearest at almost zero distance),
            // then switched back on.
            Game.Instance.Playfield.SetTerrainCollider(false);
            _lineData.StartCity.GetComponent<Collider>().enabled = false;
            RaycastHit[] hits = Physics.RaycastAll(start, Vector3.Normalize(target - start), Vector3.Distance(target, start));
            Game.Instance.Playfield.SetTerrainCollider(true);
            _lineData.StartCity.GetComponent<Collider>().enabled = true;
            return FindNearstCity(hits);
        }

        /// <summary>
        /// A directly touched city is filtered by owner unless enemies are allowed; a city found
        /// along the line is returned whatever its owner. Unity's bool conversion treats a
        /// destroyed object like null here.
        /// </summary>
        private City PickCity(GameObject _pickedObject, LineData _lineData, Vector3 _fingerPosition, bool _enemyAllowed) {
            if (_pickedObject == false) {
                return FindCityOnLine(_lineData, _fingerPosition);
            }

            City endNode = _pickedObject.GetComponent<City>();
            if (endNode == null) {
                return FindCityOnLine(_lineData, _fingerPosition);
            }
            if (_enemyAllowed) {
                return endNode;
            }
            return endNode.Owner.Id != Data.Id ? null : endNode;
        }

        private void OnEnable() {
            // Handlers are attached only while the component is enabled and detached in OnDisable,
            // so EasyTouch's static events never call a disabled player.
            EasyTouch.On_TouchStart += OnTouchBegin;
            EasyTouch.On_TouchDown += OnTouchMoved;
            EasyTouch.On_TouchUp += OnTouchEnded;
            EasyTouch.On_Cancel += OnTouchCancelled;
            EasyTouch.On_Pinch += OnPinch;
        }

        private void OnDisable() {
            EasyTouch.On_TouchStart -= OnTouchBegin;
            EasyTouch.On_TouchDown -= OnTouchMoved;
            EasyTouch.On_TouchUp -= OnTouchEnded;
            EasyTouch.On_Cancel -= OnTouchCancelled;
            EasyTouch.On_Pinch -= OnPinch;
        }

        /// <summary>
        /// Moves cards from the front of the deck into the hand until it has three or the deck runs
        /// out; a deck of 2 gives a hand of 2 and an empty deck.
        /// </summary>
        private void InitActiveCards() {
            for (int i = 0; i < ACTIVE_CARDS_LENGTH; i++) {
                if (CurrentCards.Count == 0) {
                    break;
                }

                if (ActiveCards.Count == ACTIVE_CARDS_LENGTH) {
                    break;
                }

                CardData cardData = CurrentCards[0];
                ActiveCards.Add(cardData);
                CurrentCards.Remove(cardData);
            }
        }

        /// <summary>
        /// Draws one card into the hand; returns null when the deck is empty or the hand is already
        /// full.
        /// </summary>
        private CardData AddActiveCard() {
            if (CurrentCards.Count == 0) {
                return null;
            }

            if (ActiveCards.Count == ACTIVE_CARDS_LENGTH) {
                return null;
            }

            CardData cardData = CurrentCards[0];
            ActiveCards.Add(cardData);
            CurrentCards.Remove(cardData);
            return cardData;
        }

        /// <summary>
        /// Checks run in order and the first match decides: a missing city means a cut, a foreign
        /// start onto an own city withdraws a connection, and only a distinct, connectable
        /// own-to-other pair adds one.
        /// </summary>
        private void ExecutePlayerCommand(LineData _lineData) {
            // remove line if it's invalid
            if (_lineData.StartCity == null || _lineData.EndCity == null) {
                TryToCutConnection(_lineData);
                return;
            }
            // Dragging from a foreign city back onto one of the player's cities removes that
            // city's connection toward the start, if one exists.
            if (_lineData.StartCity.Owner.Id != Data.Id && _lineData.EndCity.Owner.Id == Data.Id) {
                if (_lineData.EndCity.ConnectionHandler.HasConnectionTo(_lineData.StartCity)) {
                    _lineData.EndCity.ConnectionHandler.CutConnectionToCity(_lineData.StartCity);
                }
                return;
            }
            // line does not start at a city of player
            if (_lineData.StartCity.Owner.Id != Data.Id) {
                return;
            }

            // Make Connection
            // selected city is same as current city
            if (_lineData.StartCity == _lineData.EndCity) {
                return;
            }
            List<City> cityList = Game.Instance.Playfield.CityList;
            List<Barrier> barrierList = Game.Instance.Playfield.BarrierList;

            // not connectable cities.
            if (NodeConnectionHandler.Connectable(cityList, barrierList, _lineData.StartCity, _lineData.EndCity) == false) {
                return;
            }

            _lineData.StartCity.ConnectionHandler.AddConnection(_lineData.EndCity);
        }

        /// <summary>
        /// Acts only for lines that began off any city, cutting each connection of the player's
        /// cities that the swipe crosses.
        /// </summary>
        private void TryToCutConnection(LineData _lineData) {
            if (_lineData.StartCity != null) {
                return;
            }
            List<City> cityList = Game.Instance.Playfield.CityList;
            if (cityList == null) {
                return;
            }
            foreach (City city in cityList) {
                if (city.Owner.Id != Data.Id) {
                    continue;
                }
                foreach (Connection connection in city.Container.ConnectionHandler.Connections) {
                    // Connection ends are projected to screen space so they can be tested against
                    // the swipe, whose Start and End are screen positions.
                    Vector3 sp = m_camera.WorldToScreenPoint(connection.StartPoint);
                    Vector3 ep = m_camera.WorldToScreenPoint(connection.EndPoint);
                    if (Math.LineIntersect(sp, ep, _lineData.Start, _lineData.End) == false) {
                        continue;
                    }
                    if (_lineData.StartCity == null) {
                        city.Container.ConnectionHandler.CutConnection(connection);
                    }
                }
            }
        }

        /// <summary>
        /// Lines with no start city or a foreign start city take the cut colour, invalid
        /// classifications take the invalid colour, and all others the player's colour indexed by
        /// Data.Id.
        /// </summary>
        private Color GetLineColor(City _startCity, City _endCity) {
            if (_startCity == null) {
                return Connection.LINE_COLOR_CUT;
            }
            if (_startCity.Owner.Id != Data.Id) {
                return Connection.LINE_COLOR_CUT;
            }
            if (m_statusBarType == StatusBar.StatusBarType.INVALID_CONNECTION1 || m_statusBarType == StatusBar.StatusBarType.INVALID_CONNECTION2) {
                return Connection.LINE_COLOR_INVALID;
            }
            return GraphicManager.Instance.PlayerColors[Data.Id];
        }

        private bool MouseMoved() {
            // True when either mouse axis reports any movement this frame.
            return System.Math.Abs(Input.GetAxis("Mouse X")) > 0.0f || System.Math.Abs(Input.GetAxis("Mouse Y")) > 0.0f;
        }

        #region Touch Behaviours

        private void OnTouchBegin(Gesture _gesture) {
            if (LineDrawAllowed(_gesture.fingerIndex) == false) {
                return;
            }
            // The line comes from the pool parented to this player and must go back through
            // KillLine.
            LineData lineData = Game.Instance.Playfield.ObjectManager.LineDataPool.Spawn("LineData", transform).gameObject.GetComponent<LineData>();
            // Any city may start a line; foreign starts later become withdraw gestures.
            City startCity = PickCity(_gesture.pickedObject, lineData, _gesture.position, true);
            lineData.Init(_gesture.position, startCity, LINE_WIDTH, GetLineColor(startCity, null));
            // Only an own start city gets its reachable-city list built and the pick highlight,
            // but any start city shows its info in the status bar.
            if (lineData.StartCity) {
                if (lineData.StartCity.Owner.Id == Data.Id) {
                    List<City> cities = Game.Instance.Playfield.CityList;
                    List<Barrier> barriers = Game.Instance.Playfield.BarrierList;
                    lineData.UpdateCityList(lineData.StartCity, lineData.EndCity, cities, barriers);
                    lineData.StartCity.Select(true, Game.PickSelectionColor);
                }
                m_statusBar.SetStatusBarType(StatusBar.StatusBarType.NODE_INFO, lineData.StartCity);
                m_statusBar.ToggleStatusBar(true);
            }
            // Only the first line per finger index is stored.
            if (m_touchList.ContainsKey(_gesture.fingerIndex) == false) {
                m_touchList.Add(_gesture.fingerIndex, lineData);
            }
        }

        /// <summary>
        /// Extends the line and classifies it for the status bar on every move event.
        /// </summary>
        private void OnTouchMoved(Gesture _gesture) {
            m_statusBarType = StatusBar.StatusBarType.NONE;
            if (LineDrawAllowed(_gesture.fingerIndex) == false) {
                return;
            }

            LineData lineData;
            m_touchList.TryGetValue(_gesture.fingerIndex, out lineData);
            if (lineData == null) {
                return;
            }
            lineData.Move(_gesture.position, GetLineColor(lineData.StartCity, lineData.EndCity));

            // A line with no start city is a cut swipe, so only the cut hint is shown.
            if (lineData.StartCity == false) {
                m_statusBarType = StatusBar.StatusBarType.CUT_CONNECTION1;
                m_statusBar.SetStatusBarType(m_statusBarType);
                m_statusBar.ToggleStatusBar(true);
                return;
            }

            // The reachable-city list is rebuilt each move so it reflects current ownership and
            // connections.
            if (lineData.StartCity.Owner.Id == Data.Id) {
                List<City> cities = Game.Instance.Playfield.CityList;
                List<Barrier> barriers = Game.Instance.Playfield.BarrierList;
                lineData.UpdateCityList(lineData.StartCity, lineData.EndCity, cities, barriers);
            }

            City oldEndCity = lineData.EndCity;
            // Enemy cities are allowed so the line can target them for attacks.
            lineData.EndCity = PickCity(EasyTouch.GetCurrentPickedObject(_gesture.fingerIndex), lineData, _gesture.position, true);
            // Moving back over the start city only shows its info again.
            if (lineData.EndCity == lineData.StartCity) {
                m_statusBarType = StatusBar.StatusBarType.NODE_INFO;
                m_statusBar.SetStatusBarType(m_statusBarType, lineData.StartCity);
                m_statusBar.ToggleStatusBar(true);
                return;
            }
            // A changed target unselects the previous city unless it is the start city; the new
            // one gets the pick colour and a sound if already selected, otherwise the invalid
            // mark.
            if (lineData.EndCity != oldEndCity) {
                if (oldEndCity != null && oldEndCity != lineData.StartCity) {
                    oldEndCity.Select(false);
                }
                if (lineData.EndCity) {
                    if (lineData.EndCity.IsSelected()) {
                        MasterAudio.PlaySoundAndForget("ui_select_node");
                        lineData.EndCity.Select(true, Game.PickSelectionColor);
                    } else {
                        lineData.EndCity.Mark(true, Game.InvalidPickSelectionColor);
                    }
                }
            } else if (lineData.EndCity) {
                if (lineData.EndCity.IsSelected()) {
                    lineData.EndCity.Select(true, Game.PickSelectionColor);
                } else {
                    lineData.EndCity.Mark(true, Game.InvalidPickSelectionColor);
                }
            }

            // From an own city over empty ground the hint is to make a connection.
            if (lineData.EndCity == null && lineData.StartCity.Owner.Id == Data.Id) {
                m_statusBarType = StatusBar.StatusBarType.MAKE_CONNECTION;
                m_statusBar.SetStatusBarType(m_statusBarType);
                m_statusBar.ToggleStatusBar(true);
                return;
            }
            if (lineData.EndCity == null) {
                return;
            }
            // From a foreign city the only hint is a cut, shown when the end city connects to the
            // start.
            if (lineData.StartCity.Owner.Id != Data.Id) {
                if (lineData.EndCity.ConnectionHandler.HasConnectionTo(lineData.StartCity)) {
                    m_statusBar.SetStatusBarType(StatusBar.StatusBarType.CUT_CONNECTION2);
                    m_statusBar.ToggleStatusBar(true);
                }
                return;
            }
            // First match wins: an existing connection, then unreachability, then same owner, then
            // a reverse connection, then neutral, else attack. An own city dragged onto an enemy
            // city that connects back becomes COUNTER_CONNECTION, not ATTACK_CONNECTION.
            if (lineData.StartCity.ConnectionHandler.HasConnectionTo(lineData.EndCity)) {
                m_statusBarType = StatusBar.StatusBarType.INVALID_CONNECTION2;
            } else if (lineData.IsInConnectionList(lineData.EndCity) == false) {
                m_statusBarType = StatusBar.StatusBarType.INVALID_CONNECTION1;
            } else if (lineData.EndCity.Owner.Id == lineData.StartCity.Owner.Id) {
                m_statusBarType = StatusBar.StatusBarType.SUPPORT_CONNECTION;
            } else if (lineData.EndCity.ConnectionHandler.HasConnectionTo(lineData.StartCity)) {
                m_statusBarType = StatusBar.StatusBarType.COUNTER_CONNECTION;
            } else if (lineData.EndCity.Owner.IsNeutral()) {
                m_statusBarType = StatusBar.StatusBarType.NEUTRAL_CONNECTION;
            } else {
                m_statusBarType = StatusBar.StatusBarType.ATTACK_CONNECTION;
            }
            // Recoloured after classification so an invalid result turns the line the invalid
            // colour.
            lineData.UpdateLineColor(GetLineColor(lineData.StartCity, lineData.EndCity));
            m_statusBar.SetStatusBarType(m_statusBarType);
            m_statusBar.ToggleStatusBar(true);
        }

        private void OnTouchEnded(Gesture _gesture) {
            LineData lineData;
            m_touchList.TryGetValue(_gesture.fingerIndex, out lineData);
            if (lineData == null) {
                return;
            }
            // The command runs before KillLine, which clears the line's cities.
            ExecutePlayerCommand(lineData);
            KillLine(lineData, _gesture.fingerIndex);
            m_statusBar.ToggleStatusBar(false);
        }

        private bool LineDrawAllowed(int _fingerIndex) {
            // Lines are drawn only while playing and never from a finger over a UI element.
            if (Game.Instance.IsPlaying() == false) {
                return false;
            }
            return EasyTouch.IsFingerOverUIElement(_fingerIndex) == false;
        }

        private void OnTouchCancelled(Gesture _gesture) {
            LineData lineData;
            m_touchList.TryGetValue(_gesture.fingerIndex, out lineData);
            if (lineData == null) {
                return;
            }
            // A cancelled touch is discarded without running its command.
            KillLine(lineData, _gesture.fingerIndex);
        }

        private void OnPinch(Gesture _gesture) {
            // A pinch only zooms: the status bar is hidden and every line in progress is dropped.
            m_statusBar.ToggleStatusBar(false);
            m_gameCamera.Pinch(_gesture.deltaPinch);
            KillAllLines();
        }

        /// <summary>
        /// Deselects both ends, kills the line and returns it to the pool. KillAllLines passes
        /// _remove false because removing from m_touchList inside its foreach would throw; it
        /// clears the dictionary afterwards.
        /// </summary>
        private void KillLine(LineData _lineData, int _fingerIndex, bool _remove = true) {
            if (_lineData.StartCity) {
                _lineData.StartCity.Select(false);
            }
            if (_lineData.EndCity) {
                _lineData.EndCity.Select(false);
            }

            _lineData.Kill();
            if (_remove) {
                m_touchList.Remove(_fingerIndex);
            }
            Game.Instance.Playfield.ObjectManager.LineDataPool.Despawn(_lineData.transform);
        }

        private void KillAllLines() {
            foreach (KeyValuePair<int, LineData> pair in m_touchList) {
                KillLine(pair.Value, pair.Key, false);
            }
            m_touchList.Clear();
        }
        #endregion

        /// <summary>
        /// Highlights the player's own city under the mouse, doing nothing unless the mouse moved
        /// this frame.
        /// </summary>
        private void CheckMouseHover() {
            if (MouseMoved() == false) {
                return;
            }

            Vector2 mousePos = Input.mousePosition;
            // Enemy cities are excluded, so only the player's own cities are ever highlighted.
            City upgradeableCity = PickCity(mousePos, false);
            // Leaving every city unselects the hovered one and forgets both tracked cities.
            if (upgradeableCity == null) {
                if (m_mouseHoverCity != null) {
                    m_mouseHoverCity.Select(false);
                }
                m_mouseHoverCity = null;
                m_lastSelectedCity = null;
                return;
            }
            if (upgradeableCity == m_mouseHoverCity) {
                return;
            }
            m_mouseHoverCity = upgradeableCity;
            m_mouseHoverCity.Select(true);
            // The previously highlighted city is unselected once a different city takes over.
            if (m_lastSelectedCity != m_mouseHoverCity && m_lastSelectedCity != null) {
                m_lastSelectedCity.Select(false);
            }
            MasterAudio.PlaySoundAndForget("ui_select_node");
            m_lastSelectedCity = m_mouseHoverCity;
        }

        /// <summary>
        /// Samples centre, max, min, then the two other corners, returning the first city hit. For
        /// a rect at (0,0) sized 10×10: (5,5), (10,10), (0,0), (10,0), then (0,10).
        /// </summary>
        private City PickCity(Rect _touchRect, bool _enemyAllowed = false) {
            City city = PickCity(_touchRect.center, _enemyAllowed);
            if (city) {
                return city;
            }
            city = PickCity(_touchRect.max, _enemyAllowed);
            if (city) {
                return city;
            }
            city = PickCity(_touchRect.min, _enemyAllowed);
            if (city) {
                return city;
            }
            Vector2 pos = _touchRect.min;
            // top right
            pos.x += _touchRect.width;
            city = PickCity(pos, _enemyAllowed);
            if (city) {
                return city;
            }
            // bottom left
            pos = _touchRect.max;
            pos.x -= _touchRect.width;
            city = PickCity(pos, _enemyAllowed);
            return city;
        }

        private City PickCity(Vector3 _pos, bool _enemyAllowed = false) {
            // Before Init sets Data no city can be picked.
            if (Data == null) {
                return null;
            }

            RaycastHit hit;
            City endNode = null;
            Ray ray = m_camera.ScreenPointToRay(_pos);
            // Only the first collider the ray hits counts; a city hidden behind another collider
            // is not found.
            if (Physics.Raycast(ray, out hit)) {
                endNode = hit.transform.GetComponent<City>();
            }

            if (endNode == null) {
                return null;
            }
            if (_enemyAllowed) {
                return endNode;
            }
            // Foreign cities give null unless _enemyAllowed is set.
            return endNode.Owner.Id != Data.Id ? null : endNode;
        }
    }
}
