/*
 * Runs the game board. It loads and saves levels as a fixed sequence of fields, spawns and
 * registers city and barrier nodes, creates player records and AI controllers, and decides every
 * quarter second whether the match is won or lost. A level is set up by Init, then LoadLevel or
 * InitForLevelEditor, then ActivatePlayerAis. Destroy tears it all down and clears Initialized so
 * Init can run again. AddNode and RemoveNode keep NodeList, CityList and BarrierList in step, and
 * PlayerList maps player ids to PlayerData records created on demand. Update polls
 * UpdateGameStatus, which reads city ownership, while cards dropped on the board reach the cities
 * through OnDroppedTrigger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarneRa.fsm;
using GarneRa.graphics;
using GarneRa.utility;
using UnityEngine;
using HedgehogTeam.EasyTouch;
using TorvaTec.UI;
using PathologicalGames;

namespace TorvaTec
{
    public class Playfield : MonoBehaviour
    {
        /// <summary>
        /// Interval between win/loss checks in UpdateGameStatus. LoadLevel also uses it as the
        /// upper bound of the random fade-in step between cities.
        /// </summary>
        private const float            GAMESTATUS_UPDATE_TIME                      = 0.25f;                                                // update time for checking game status.
        public const  int              SLOT_DATA_ID                                = 0;                                                    // location of node data: node id in this location
        public const  int              SLOT_DATA_CITY_TYPE                         = 1;                                                    // location of node data: city type (0 = normal city, 1 = base city)
        public const  int              SLOT_DATA_CITY_LEVEL                        = 2;                                                    // location of node data: city level
        public const  int              SLOT_DATA_VIRUS_STRENGTH                    = 3;                                                    // location of node data: virus strength in city
        public const int               SLOT_DATA_PLAYER_ID                         = 4;                                                    // location of node data: player id
        /// <summary>
        /// Equals the length of AI_VARIATIONS.
        /// </summary>
        public const int               MAX_AI_VARIATIONS                           = 3;                                                    // number of ai difficulty variations
        /// <summary>
        /// InitForLevelEditor creates exactly this many players, with ids 0 to 4. That gives one
        /// neutral, one human and three AI players, one for each entry of AI_VARIATIONS.
        /// </summary>
        public const int               MAX_PLAYERS                                 = 5;                                                    // maximum number of players
        public const float             FADE_IN_TIME                                = 1f;                                                   // n seconds until fading of element is finished
        public const float             SCALE_IN_TIME                               = 1f;                                                   // n seconds until scaling of element is finished
        /// <summary>
        /// Lower bound of the random delay that LoadLevel adds between successive non-neutral
        /// cities.
        /// </summary>
        public const float             FADE_DELAY                                  = 0.1f;                                                 // delay before fading in starts
        public const int               PLAYER_INVALID                              = -1;                                                   // invalid player index
        public static readonly int     GAMESTATUS_PLAYING                          = GarneRa.utility.Enum.Init(0);                          // game status: playing
        public static readonly int     GAMESTATUS_WON                              = GarneRa.utility.Enum.Inc();                            // game status: won
        public static readonly int     GAMESTATUS_LOST                             = GarneRa.utility.Enum.Inc();                            // game status: lost
        /// <summary>
        /// Indexed by player id minus 2 in ActivatePlayerAis: id 2 loads the aggressive AI, id 3
        /// the balanced one and id 4 the defensive one.
        /// </summary>
        public static readonly string[]AI_VARIATIONS = {"Playfield/Data/PlayerAiAggressive",                                       // AI difficulties
                                                        "Playfield/Data/PlayerAiBalanced",
                                                        "Playfield/Data/PlayerAiDefensive"}; 
        public GameObject[]            Terrains;                                                                                   // terrain objects
        public int                     X                                           { get; private set; }                           // x position
        public int                     Y                                           { get; private set; }                           // y position
        public int                     Width                                       { get; private set; }                           // width
        public int                     Height                                      { get; private set; }                           // height
        public float                   Scale                                       { get; private set; }                           // scale
        public List<City>              CityList                                    { get; private set; }                           // list of all city nodes
        public List<Node>              NodeList                                    { get; private set; }                           // list of all nodes (subset of city and barrier nodes)
        public List<Barrier>           BarrierList                                 { get; private set; }                           // list of all barrier node
        public List<Connection>        ConnectionList                              { get; private set; }                           // list of all connection
        public Rect                    Boundaries                                  { get; set; }                                   // boundaries for background elements
        public ObjectManager           ObjectManager;                                                                              // level editor object manager
        /// <summary>
        /// Set on every status check. It stays null while nobody has won.
        /// </summary>
        public PlayerData              Winner                                      { get; private set; }                           // winning player
        /// <summary>
        /// Set by CreatePlayerData for id 0 and cleared by DestroyPlayerData. LoadLevel always
        /// creates it, even when no city is neutral.
        /// </summary>
        public PlayerData              NeutralPlayer                               { get; private set; }                           // game neutral player
        public NodeData                StandardNodeData                            { get; private set; }                           // standard node data
        public int                     ActiveTerrain                               { get; private set; }                           // terrain id
        public int                     CurrentLevel                                { get; private set; }                           // currently played level        
        public bool                    Initialized                                 { get; private set; }                           // whether the playfield is initialized or not.
        public int                     GameStatus                                  { get; private set; }                           // current game status
        /// <summary>
        /// Recomputed by SetNodeReady over the whole NodeList, so it is true only once every
        /// registered node has reported ready.
        /// </summary>
        public bool                    AllNodesReady                               { get; private set; }                           // true, if all nodes have been initialized and are ready for interaction
        public string                  LevelName                                   { get; set; }                                   // name of the level
        public bool                    Tutorial                                    { get; set; }                                   // is tutorial level
        /// <summary>
        /// When true, every city must belong to a single owner to win. When false, a player also
        /// wins once the only other cities are neutral (see AllCitiesConquered).
        /// </summary>
        public bool                    ConquerNeutrals                             { get; set; }                                   // whether mission require killing of enemies or not.
        public int                     NumEnemies                                  { get; set; }                                   // number of enemy players
        public float                   TerrainRotation                             { get; private set; }                           // current terrain rotation
        public int                     TerrainColorId                              { get; private set; }                           // current terrain color
        public List<PlayerAi>          AiPlayers;                                                                                  // list of ai data
        /// <summary>
        /// Keyed by player id. CreatePlayerData adds with Dictionary.Add, which throws on a
        /// duplicate id, so callers check ContainsKey first.
        /// </summary>
        public Dictionary<int, PlayerData> PlayerList                              { get; private set; }                           // all registered players
        /// <summary>
        /// Created lazily by CreatePlayerData, so it is null until the first player record exists.
        /// </summary>
        public List<PlayerData>        HumanPlayers;                                                                               // human players only
        /// <summary>
        /// Counts down in UpdateGameStatus. It starts at zero, so the first playing frame checks at
        /// once.
        /// </summary>
        private float                  m_gameStatusTimer;                                                                          // timer until next game status check
        /// <summary>
        /// Stays -1 from Awake until SetTerrain runs its branch for several terrains. With a single
        /// terrain it is never updated, so terrain lookups fall back to index 0.
        /// </summary>
        private int                    m_terrainId;                                                                                // active terrain id

        public int                     NumHumanPlayers
        {
            // Returns 0 before any player record has been created, when the list does not exist
            // yet.
            get { return HumanPlayers != null ? HumanPlayers.Count : 0; } 
        }

        /// <summary>
        /// Set at the end of LoadLevel from the colliders of all loaded nodes.
        /// </summary>
        public Bounds BoundingBox
        {
            get;
            set;
        }

        //-------------------------------------------------------------------------------------------
        // initialize component.
        //
        public void Awake()
        {
            // Creates every list and the player dictionary before any other method runs. Init,
            // LoadLevel and Destroy all assume they exist.
            ConnectionList          = new List<Connection>();
            NodeList                = new List<Node>();
            CityList                = new List<City>();
            BarrierList             = new List<Barrier>();
            PlayerList              = new Dictionary<int, PlayerData>();
            AiPlayers               = new List<PlayerAi>();
            Boundaries              = new Rect();
            Initialized             = false;
            m_terrainId                = -1;

            // The shared default node data is created once here, as a child of the playfield.
            StandardNodeData        = Utils.InstantiateFromResource<NodeData>("Playfield/Data/NodeData_Base",
                                                                                 transform,
                                                                                 string.Empty);
        }

        //-------------------------------------------------------------------------------------------
        // initializes playfield.
        //
        public void Init(int _x, int _y, int _width, int _height, float _scale)
        {
            // A second Init call does nothing until Destroy has reset Initialized.
            if (Initialized)
            {
                return;
            }

            X               = _x;
            Y               = _y;
            Width           = _width;
            Height          = _height;
            Scale           = _scale;

            // Scale is applied uniformly to the playfield object, so every node parented to it by
            // AddNode is scaled with it.
            gameObject.transform.localScale = new Vector3(_scale, _scale, _scale);

            m_gameStatusTimer       = 0f;
            GameStatus              = GAMESTATUS_PLAYING;
            Initialized             = true;
            ConquerNeutrals         = false;

            // Starts with terrain 0, colour 0 and no rotation. LoadLevel later replaces these with
            // the level's values.
            SetTerrain(0, 0, 0f);

            // The two-finger debug gestures are only hooked up in debug builds. Destroy removes
            // them again.
            if(Debug.isDebugBuild)
            {
                EasyTouch.On_LongTap2Fingers    += OnWinLevel;
                EasyTouch.On_DoubleTap2Fingers  += OnLoseLevel;
            }
        }

        //-------------------------------------------------------------------------------------------
        // hides all terrains.
        //
        public void HideAllTerrains()
        {
            foreach (var terrain in Terrains)
            {
                terrain.SetActive(false);
            }
        }

        //-------------------------------------------------------------------------------------------
        // set node ready and validate whether all nodes are ready.
        //
        public void SetNodeReady(Node _node)
        {
            // Starts true and ANDs in every node's flag. An empty NodeList therefore counts as all
            // ready, and a node that is not in the list is not marked but still triggers a
            // recount.
            AllNodesReady = true;
            foreach (Node n in NodeList)
            {
                if (n == _node)
                {
                    n.Ready = true;
                }

                AllNodesReady &= n.Ready;
            }
        }

        //-------------------------------------------------------------------------------------------
        // set current terrain.
        //
        public void SetTerrain(int _terrainId, int _colorId, float _rotation)
        {
            // With several terrains, only the chosen one is left active and m_terrainId records
            // it. An id at or past the end of the array returns without changing anything.
            if (Terrains.Length > 1)
            {
                if (_terrainId >= Terrains.Length)
                {
                    return;
                }

                foreach (var tar in Terrains)
                {
                    tar.SetActive(false);
                }
                m_terrainId = _terrainId;
                Terrains[m_terrainId].SetActive(true);
                SetTerrainRotation(_rotation, m_terrainId);
                SetTerrainColor(_colorId, m_terrainId);
            }
            else
            {
                // With a single terrain, _terrainId is ignored and terrain 0 is always used.
                // m_terrainId is left as it was.
                Terrains[0].SetActive(true);
                SetTerrainRotation(_rotation, 0);
                SetTerrainColor(_colorId, 0);
            }
        }

        //-------------------------------------------------------------------------------------------
        // sets terrain rotation
        //
        public void SetTerrainRotation(float _rotation, int _terrainId)
        {
            TerrainRotation = _rotation;
            // Only the yaw changes. The X and Z Euler angles of the terrain are kept as they are.
            Vector3 v = Terrains[_terrainId].transform.rotation.eulerAngles;
            v.y = _rotation;
            Terrains[_terrainId].transform.rotation = Quaternion.Euler(v);
        }

        //-------------------------------------------------------------------------------------------
        // sets terrain color
        // 
        public void SetTerrainColor(int _color, int _terrainId)
        {
            TerrainColorId = _color;
            // _color indexes both GraphicManager arrays: PlanetColors tints the terrain mesh, and
            // PlanetColorCorrections supplies the matching colour-grading lookup texture for the
            // main camera.
            Terrains[_terrainId].GetComponentInChildren<MeshRenderer>().material.color  = GraphicManager.Instance.PlanetColors[_color];
            Camera.main.GetComponent<AmplifyColorEffect>().LutTexture = GraphicManager.Instance.PlanetColorCorrections[_color];
        }

        //-------------------------------------------------------------------------------------------
        // switches terrain.
        //
        public int SetNextTerrain()
        {
            // Once any node exists, the level is in use, so the current terrain id is returned
            // unchanged.
            if (NodeList.Count > 0) // dont allow switching after level has started.
            {
                return m_terrainId;
            }

            // Wraps to the first terrain. With three terrains and m_terrainId 2, the next id is 3,
            // which becomes 0. Colour and rotation are reset to 0.
            int nextTerrainId = m_terrainId + 1;
            if (nextTerrainId >= Terrains.Length)
            {
                nextTerrainId = 0;
            }

            SetTerrain(nextTerrainId, 0, 0f);
            return nextTerrainId;
        }

        //-------------------------------------------------------------------------------------------
        // sets terrain collider.
        //
        public void SetTerrainCollider(bool _set)
        {
            // Uses the same single-terrain rule as SetTerrain, where m_terrainId may still be -1,
            // so index 0 is addressed directly.
            if (Terrains.Length > 1)
            {
                Terrains[m_terrainId].GetComponentInChildren<Collider>().enabled = _set;
            }
            else
            {
                Terrains[0].GetComponentInChildren<Collider>().enabled = _set;
            }
        }

        //-------------------------------------------------------------------------------------------
        // checks whether all cities are of the same owner.
        //
        public PlayerData AllCitiesConquered()
        {
            int cityAmount = CityList.Count;
            int neutralCities = 0;

            // Counts are rebuilt from scratch on every call, so NumCities always reflects the
            // current ownership.
            foreach(var player in PlayerList)
            {
                player.Value.NumCities = 0;
            }

            bool ready = true;

            // A city's pending NewOwner counts before its current Owner. Counting stops early once
            // one owner holds every city.
            for (int i = 0; i < cityAmount; i++)
            {
                City city = CityList[i];
                ready &= city.Ready;
                PlayerData cityOwner = city.NewOwner ?? city.Owner;
                cityOwner.NumCities++;

                if(cityOwner.IsNeutral())
                {
                    neutralCities++;
                }

                // A count can only reach cityAmount on the last city. At that point ready covers
                // every city, so a single owner wins only when all cities are ready. Example: 4
                // cities, all human and ready, returns the human on the fourth iteration.
                if(cityOwner.NumCities >= cityAmount && ready)
                {
                    return cityOwner;
                }
            }

            // When neutrals must be conquered, a shared board has no winner.
            if(ConquerNeutrals)
                return null;

            // special case, no neutral or human player allowed, also neutrals can fight each other
            foreach (var playerPair in PlayerList)
            {
                PlayerData p = playerPair.Value;
                if(p.IsNeutral())
                    continue;

                // Non-neutral players may count the neutral cities as their own. Example: 5
                // cities, 3 owned by the human and 2 neutral, gives 3 + 2 >= 5, so the human wins.
                // This pass does not check city readiness.
                if(p.NumCities + neutralCities >= cityAmount)
                {
                    return p;
                }
                
                // A player reached by this loop without any city is marked as eliminated. The loop
                // stops at the first winner, so players after it are not marked.
                if(p.NumCities == 0)
                {
                    p.Killed = true;
                }
            }

            return null;
        }

        //-------------------------------------------------------------------------------------------
        // checks whether all human players are out of the game.
        // 
        public bool AllHumanPlayersKilled()
        {
            // The match counts as lost for humans as soon as no city, counting pending new owners,
            // belongs to a human. An empty CityList also returns true.
            int cityAmount = CityList.Count;
            for (int i = 0; i < cityAmount; i++)
            {
                City city = CityList[i];
                PlayerData cityOwner = city.NewOwner ?? city.Owner;
                if(cityOwner.IsHuman())
                {
                    return false;
                }
            }

            return true;
        }

        //-------------------------------------------------------------------------------------------
        // registers a connection during its initialization.
        //
        public void RegisterConnection(Connection _connection)
        {
            // A connection may be registered only once. A second registration throws instead of
            // creating a duplicate entry.
            if (ConnectionList.Contains(_connection))
                throw new ApplicationException("connection already registered");

            ConnectionList.Add(_connection);
        }

        //-------------------------------------------------------------------------------------------
        // removes connection from playfield
        //
        public void RemoveConnection(Connection _connection)
        {
            // Removing an unknown connection throws, so callers must pair this with
            // RegisterConnection.
            if (!ConnectionList.Contains(_connection))
                throw new ApplicationException("connection is not registered!");

            ConnectionList.Remove(_connection);
        }

        //-------------------------------------------------------------------------------------------
        // Destroy all visible elements in playfield
        //
        public void Destroy()
        {
            // The gestures are removed before the Initialized check, so they are unhooked even if
            // Init never finished.
            if(Debug.isDebugBuild)
            {
                EasyTouch.On_LongTap2Fingers    -= OnWinLevel;
                EasyTouch.On_DoubleTap2Fingers  -= OnLoseLevel;
            }

            HideAllTerrains();
            if (!Initialized)
            {
                return;
            }

            // Each node and AI runs its own Destroy first. Afterwards the player and AI game
            // objects are destroyed and all lists are cleared.
            foreach (City c in CityList)
            {
                c.Destroy();
            }

            foreach (Barrier b in BarrierList)
            {
                b.Destroy();
            }

            foreach (PlayerAi a in AiPlayers)
            {
                a.Destroy();
            }

            DestroyPlayerData();
            DestroyAiPlayers();

            NodeList.Clear();
            CityList.Clear();
            BarrierList.Clear();
            ConnectionList.Clear();

            // Clearing this lets a following Init set up the playfield again.
            Initialized = false;
        }

        //-------------------------------------------------------------------------------------------
        // loads a level from file
        //
        public void LoadLevel(string _path)
        {
            // Fields are read strictly in the order SaveLevel writes them, and ES2 readers have no
            // field names, so any change to one method must be mirrored in the other. The header
            // order is name, ConquerNeutrals, Tutorial, NumEnemies, terrain id, rotation and
            // colour id.
            var settings = new ES2Settings {saveLocation = ES2Settings.SaveLocation.Resources, encrypt = false};
            var reader = ES2Reader.Create(_path, settings);

            LevelName       = reader.Read<string>();
            ConquerNeutrals = reader.Read<bool>();
            Tutorial        = reader.Read<bool>();
            NumEnemies      = reader.Read<int>();
            int terrainId   = reader.Read<int>();
            float startRot  = reader.Read<float>();
            int colorId     = reader.Read<int>();

            // The terrain is applied before the camera is read, because SetTerrainColor also sets
            // the camera's lookup texture.
            SetTerrain(terrainId, colorId, startRot);

            float camDist = reader.Read<float>();
            // The stored transform is read straight into the main camera. Its X and Y position
            // then becomes the camera offset, with Z set to 0, before the distance is applied.
            reader.Read<Transform>(Camera.main.transform);

            GameCamera cam      = Camera.main.GetComponent<GameCamera>();
            cam.Offset   = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, 0f);
            cam.InitCamDistance(camDist);

            float startDelay = 0f;
            int numCities = reader.Read<int>();
            for (int i = 0; i < numCities; i++) // read cities
            {
                int playerId    = reader.Read<int>();
                // Player records are created on demand for each owner id met in the file, so only
                // players that own a city at load time exist.
                PlayerData owner = PlayerList.ContainsKey(playerId) ? PlayerList[playerId] : CreatePlayerData(playerId);

                City city       = SpawnNode(typeof(City)) as City;
                if (city == null)
                {
                    throw new ApplicationException("city node could not be created!");
                }

                // The node is parented and registered before Init and the data load run.
                AddNode(city);
                Vector3 pos     = reader.Read<Vector3>();
                float virus     = reader.Read<float>();
                // startDelay is the value built up by the cities before this one, so their
                // fade-ins are staggered.
                city.Init(owner, virus, pos, startDelay, true);
                city.Data.Load(reader);

                // Three card names follow each city, in the order upgrade, booster and debuff as
                // SaveLevel writes them. The sentinel "none" leaves that slot unset.
                string card     = reader.Read<string>();
                if (card != "none")
                {
                    city.CardsAfterLanding[0] = GachaManager.Instance.GetCardFromPool(card);
                }

                card            = reader.Read<string>();
                if (card != "none")
                {
                    city.CardsAfterLanding[1] = GachaManager.Instance.GetCardFromPool(card);
                }

                card            = reader.Read<string>();
                if (card != "none")
                {
                    city.CardsAfterLanding[2] = GachaManager.Instance.GetCardFromPool(card);
                }

                city.Container.VirusCount = virus;

                // Only cities whose owner is not neutral push the next city's start back, each by
                // a random amount between FADE_DELAY and GAMESTATUS_UPDATE_TIME. For example,
                // three owned cities start at 0, then about 0.1 to 0.25 s, then about 0.2 to 0.5
                // s.
                if (!city.Owner.IsNeutral())
                {
                    startDelay  += UnityEngine.Random.Range(FADE_DELAY, GAMESTATUS_UPDATE_TIME);
                }
            }

            int numBarriers = reader.Read<int>();
            for (int i = 0; i < numBarriers; ++i)
            {
                Barrier barrier     = SpawnNode(typeof(Barrier)) as Barrier;
                if (barrier == null)
                {
                    throw new ApplicationException("barrier node could not be created!");
                }

                Vector3 pos         = reader.Read<Vector3>();
                // Barrier fields per entry: position, dynamic flag, change time and start time,
                // matching the loop in SaveLevel.
                bool dynamicBarrier = reader.Read<bool>();
                float time          = reader.Read<float>();
                float startTime     = reader.Read<float>();

                AddNode(barrier);
                barrier.Init(pos, dynamicBarrier, time, startTime);
            }

            // Makes sure a neutral player exists even when no city is neutral, so NeutralPlayer is
            // set after every load.
            if (!PlayerList.ContainsKey(PlayerData.NEUTRAL_PLAYER_ID))
            {
                CreatePlayerData(PlayerData.NEUTRAL_PLAYER_ID);
            }

            // Computed only after every node has been added, so it covers the whole loaded layout.
            BoundingBox = GetBoundingBox();
            reader.Dispose();
        }

        //-------------------------------------------------------------------------------------------
        // saves a level to file.
        //
        public void SaveLevel(string _path)
        {
            // The writer works in memory, and the finished bytes are written to _path with
            // File.Create at the end. LoadLevel instead reads from the Resources location.
            var settings = new ES2Settings {saveLocation = ES2Settings.SaveLocation.Memory, encrypt = false};
            var writer = ES2Writer.Create(_path, settings);

            writer.Write(LevelName);
            writer.Write(ConquerNeutrals);
            writer.Write(Tutorial);
            writer.Write(NumEnemies);
            writer.Write(m_terrainId);
            writer.Write(TerrainRotation);
            writer.Write(TerrainColorId);

            GameCamera cam   = Camera.main.GetComponent<GameCamera>();
            writer.Write(cam.CameraDistance);
            // The camera is moved to its offset for a moment, keeping the current Z, so the saved
            // transform stores the framing position rather than the current pan. The original
            // position is restored right after the write.
            Vector3 pos  = cam.Offset;
            Vector3 cpos = Camera.main.transform.position;
            pos.z        = cpos.z;
            Camera.main.transform.position = pos;
            writer.Write(Camera.main.transform);
            Camera.main.transform.position = cpos;

            // write cities
            writer.Write(CityList.Count);
            foreach (City c in CityList)
            {
                // Only the current Owner is saved. A pending NewOwner is not stored.
                writer.Write(c.Owner.Id);
                writer.Write(c.transform.position);
                writer.Write(c.Container.VirusCount);
                c.Data.Save(writer);
                // The card names are saved from the city's Data slots. LoadLevel puts them back
                // into CardsAfterLanding indices 0 to 2 in the same order.
                writer.Write(c.Data.CardUpgrade != null ? c.Data.CardUpgrade.Name : "none");
                writer.Write(c.Data.CardBooster != null ? c.Data.CardBooster.Name : "none");
                writer.Write(c.Data.CardDebuff  != null ? c.Data.CardDebuff.Name  : "none");
            }

            // write barriers
            writer.Write(BarrierList.Count);
            foreach (Barrier b in BarrierList)
            {
                writer.Write(b.transform.position);
                writer.Write(b.Data.DynamicBarrier);
                writer.Write(b.Data.ChangeTime);
                writer.Write(b.Data.StartTime);
            }

            writer.Save();
            // The whole memory stream is copied out after Save and written to disk in one block.
            byte[] res  = writer.stream.ReadAllBytes();

            var fs      = File.Create(_path);
            fs.Write(res, 0, res.Length);
            fs.Close();
            fs.Dispose();
            writer.Dispose();
        }

        //-------------------------------------------------------------------------------------------
        // reads number of enemy players for selected area
        //
        public static int NumLevelEnemies(string _planet)
        {
            // The planet name loses its spaces to form the resource path, so "Planet One" reads
            // "Levels/PlanetOne.bytes". The three header fields before NumEnemies are read and
            // discarded because the format has no random access.
            string    path       = "Levels/" + _planet.Replace(" ", string.Empty) + ".bytes";
            var settings = new ES2Settings {saveLocation = ES2Settings.SaveLocation.Resources, encrypt = false};
            using var reader = ES2Reader.Create(path, settings);

            reader.Read<string>();
            reader.Read<bool>();
            reader.Read<bool>();
            return reader.Read<int>();
        }

        //-------------------------------------------------------------------------------------------
        // reads terrain id of selected mission.
        //
        public static int TerrainId(string _planet)
        {
            // Skips name, ConquerNeutrals, Tutorial and NumEnemies to reach the fifth header
            // field, the terrain id.
            string    path       = "Levels/" + _planet.Replace(" ", string.Empty) + ".bytes";
            var settings = new ES2Settings {saveLocation = ES2Settings.SaveLocation.Resources, encrypt = false};
            using var reader = ES2Reader.Create(path, settings);

            reader.Read<string>();
            reader.Read<bool>();
            reader.Read<bool>();
            reader.Read<int>();

            return reader.Read<int>();
        }

        //-------------------------------------------------------------------------------------------
        // reads whether the selected mission is a tutorial.
        //
        public static bool IsSelectedPlanetTutorial(string _planet)
        {
            // The tutorial flag is the third header field, after the name and ConquerNeutrals.
            string    path       = "Levels/" + _planet.Replace(" ", string.Empty) + ".bytes";
            var settings = new ES2Settings {saveLocation = ES2Settings.SaveLocation.Resources, encrypt = false};
            using var reader = ES2Reader.Create(path, settings);

            reader.Read<string>();
            reader.Read<bool>();
            return reader.Read<bool>();
        }

        //-------------------------------------------------------------------------------------------
        // reads terrain color id.
        //
        public static int PlanetColor(string _planet)
        {
            // Skips the first six header fields, up to the rotation, to reach the colour id that
            // LoadLevel passes to SetTerrain.
            string    path       = "Levels/" + _planet.Replace(" ", string.Empty) + ".bytes";
            var settings = new ES2Settings {saveLocation = ES2Settings.SaveLocation.Resources, encrypt = false};
            using var reader = ES2Reader.Create(path, settings);

            reader.Read<string>();
            reader.Read<bool>();
            reader.Read<bool>();
            reader.Read<int>();
            reader.Read<int>();
            reader.Read<float>();

            return reader.Read<int>();
        }

        //-------------------------------------------------------------------------------------------
        // initializes data for level editor.
        //
        public void InitForLevelEditor(string _name, bool _conquerNeutral, bool _tutorial)
        {
            LevelName       = _name;
            ConquerNeutrals = _conquerNeutral;
            Tutorial        = _tutorial;

            // Replaces any existing player records with the full set of ids 0 to MAX_PLAYERS - 1,
            // so every owner can be chosen in the editor.
            DestroyPlayerData();
            for (int i = 0; i < MAX_PLAYERS; i++)
            {
                CreatePlayerData(i);
            }
        }

        //-------------------------------------------------------------------------------------------
        // execses card effect when card is dropped on the playfield
        //
        public void OnDroppedTrigger(GameObject _gameObject)
        {
            // During play, every dropped object is treated as a card.
            if (Game.Instance.IsPlaying())
            {
                ExecuteCardEffect(_gameObject);
            }
            else if (Game.Instance.GameFsm.GetState() == Game.STATE_LEVEL_EDIT)
            {
                // In the level editor, card objects still go through the card path. Any other
                // dragged object is placed as a node at the mouse position and marked as delivered
                // so its drag handler does not handle it again.
                if (_gameObject.GetComponent<PlayCardHandler>())
                {
                    ExecuteCardEffect(_gameObject);
                }
                else
                {
                    GameUI.Instance.LevelEditorPanel.GetComponent<LevelEditor>().PlaceNode(
                        Input.mousePosition, _gameObject);
                    _gameObject.GetComponent<DragHandler>().MessageDelivered = true;
                }
            }
        }

        //-------------------------------------------------------------------------------------------
        // evaluates whether we have line of sight between cities or not
        //
        public static bool LineOfSightCheck(City _startCity, City _endCity)
        {
            // The playfield's first child collider and both cities' colliders are switched off so
            // the ray cannot hit the terrain or its own end points. All three are switched back on
            // before returning.
            Playfield playfield = Game.Instance.Playfield;
            playfield.GetComponentInChildren<Collider>().enabled    = false;
            _startCity.GetComponent<Collider>().enabled             = false;
            _endCity.GetComponent<Collider>().enabled               = false;

            // Both ends are raised by 1 unit so the ray runs above ground level.
            Vector3 start      = _startCity.Position;
            start.y           += 1.0f;
            Vector3 end        = _endCity.Position;
            end.y             += 1.0f;

            // The ray length is exactly the distance between the cities, so only obstacles between
            // them count. The result is true when nothing was hit.
            bool result         = !Physics.Raycast(start, (end - start).normalized, Vector3.Distance(end, start));

            _startCity.GetComponent<Collider>().enabled             = true;
            _endCity.GetComponent<Collider>().enabled               = true;
            playfield.GetComponentInChildren<Collider>().enabled    = true;
            return result;
        }

        //-------------------------------------------------------------------------------------------
        // game loop.
        // 
        public void Update()
        {
            if (!Game.Instance.IsPlaying())
            {
                return;
            }

            // Once the match is won or lost, status checks stop and GameStatus keeps that result.
            if (GameStatus != GAMESTATUS_PLAYING)
            {
                return;
            }

            UpdateGameStatus();

            //-------------------------------------------------------------------------------------------
            // For debugging purposes, win or lose the current level
            //
            if (Debug.isDebugBuild)
            {
                if (Input.GetKeyUp(KeyCode.W))
                {
                    GameStatus = GAMESTATUS_WON;
                }
                else if (Input.GetKeyUp(KeyCode.L))
                {
                    GameStatus = GAMESTATUS_LOST;
                }
            }
        }

        //-------------------------------------------------------------------------------------------
        // adds an existing node to playfield
        //
        public void AddNode(Node _node)
        {
            _node.transform.SetParent(transform);
            NodeList.Add(_node);

            // The exact runtime type is compared, so every node whose type is not City goes into
            // BarrierList.
            if(_node.GetType() == typeof(City))
            {
                CityList.Add(_node as City);
            }
            else
            {
                BarrierList.Add(_node as Barrier);
            }
        }

        //-------------------------------------------------------------------------------------------
        // removes a node from playfield
        //
        public void RemoveNode(Node _node)
        {
            // Uses the same type rule as AddNode, so a node leaves the same typed list it was
            // added to.
            if (_node.GetType() == typeof (City))
            {
                CityList.Remove(_node as City);
            }
            else
            {
                BarrierList.Remove(_node as Barrier);
            }
            NodeList.Remove(_node);
        }

        //-------------------------------------------------------------------------------------------
        // all ais are represented by an own PlayerAi object, which instantiates itself at its root object.
        // here the ai variation "aggressive", "balanced" or "defensive" is being instantiated based on the player id.
        //
        public void ActivatePlayerAis()
        {
            // Existing AI objects are destroyed first, so calling this again does not stack
            // controllers.
            DestroyAiPlayers();
            foreach (KeyValuePair<int, PlayerData> kv in PlayerList)
            {
                if (!kv.Value.IsAi())
                {
                    continue;
                }

                // The AI flavour follows the player id through AI_VARIATIONS, and each instance is
                // named after its index, for example "Ai0" and "Ai1".
                PlayerAi instance = Utils.InstantiateFromResource<PlayerAi>(AI_VARIATIONS[kv.Value.Id - 2], transform, "Ai" + AiPlayers.Count);

                // A tutorial gear set keyed by difficulty and level name is preferred. When there
                // is none, the gear is drawn from the gacha at the current difficulty.
                GearData aiGear = GachaManager.Instance.GetTutorialGear("Ai" + Game.Instance.Difficulty + LevelName) ?? GachaManager.Instance.DrawGacha(0, Game.Instance.Difficulty);

                instance.Init(kv.Value, PlayerAi.AI_DIFF[Game.Instance.Planet], aiGear);
                AiPlayers.Add(instance);
            }
        }

        //-------------------------------------------------------------------------------------------
        // executes a card effect
        //
        private void ExecuteCardEffect(GameObject _playCardHandlerObject)
        {
            var dragHandler = _playCardHandlerObject.GetComponent<DragHandler>();
            // A drop that was already handled, for example by the level editor, is ignored.
            if (dragHandler.MessageDelivered)
            {
                return;
            }

            // Outside of play, the card snaps back to where it started.
            if (!Game.Instance.IsPlaying())
            {
                dragHandler.ResetPosition(true);
                return;
            }

            PlayCardHandler handler     = _playCardHandlerObject.GetComponent<PlayCardHandler>();
            CardData cardData           = handler.CardData;
            if (cardData == null)
            {
                throw new ApplicationException("card data not found in game object");
            }

            // do not allow stuff for cards that are not ready to be dropped on the playfield. Example: barrier cards have to be dropped at base
            bool droppableOnPlayfield = true;
            // Cards that target a barrier or a specific node must be dropped on that target.
            // Dropping them on the open board is refused.
            switch (cardData.Target)
            {
                case CardData.TargetEnum.BARRIER:
                case CardData.TargetEnum.PLAYER_NODE:
                case CardData.TargetEnum.ENEMY_NODE:
                    droppableOnPlayfield = false;
                    break;
            }

            // The human player's cooldown from PlayerData also blocks the drop. In either case the
            // card returns to its slot.
            if (!Game.Instance.Player.Data.IsAllowedToUseCard() || !droppableOnPlayfield)
            {
                dragHandler.ResetPosition(true);
                return;
            }

            // test target stuff.
            if (ApplyCardEffect(cardData, Game.Instance.Player.Data.Id))
            {
                dragHandler.MessageDelivered    = true;
                Game.Instance.Player.ConsumeCard(handler);
            }
            else
            {
                dragHandler.ResetPosition(true);
            }
        }

        //-------------------------------------------------------------------------------------------
        // applies card effect to a player
        //
        private bool ApplyCardEffect(CardData _cardData, int _playerId)
        {
            bool success    = false;
            // Barrier destruction hits every barrier regardless of owner, with explosions 0.5 s
            // apart: the first at 0, the second at 0.5 s, the third at 1.0 s. It succeeds only if
            // at least one barrier exists.
            if (_cardData.Effect == CardData.EffectEnum.BARRIER_DESTRUCTION)
            {
                // explode despite current owner
                int i = 0;
                
                foreach (Barrier b in BarrierList)
                {
                    b.Explode(2.5f, 0.5f * i);
                    success = true;
                    ++i;
                }
            }
            else
            {
                // Every city is offered the card and there is no early exit, so the effect can
                // apply to several cities. Success means at least one city accepted it.
                foreach (City c in CityList)
                {
                    // test node effect.
                    if (c.Boost(_cardData, _playerId))
                    {
                       success = true;
                    }
                }
            }
            return success;
        }

        //-------------------------------------------------------------------------------------------
        // creates a new player data object
        //
        private PlayerData CreatePlayerData(int _id)
        {
            if(HumanPlayers == null)
            {
                HumanPlayers = new List<PlayerData>();
            }

            // Each record is a child object named after its id, for example "PlayerData3".
            PlayerData pd         = Utils.InstantiateFromResource<PlayerData>("Playfield/Data/PlayerData",
                                                                              transform,
                                                                              "PlayerData" + _id);

            // SetId must run before the type checks below, because it is what decides human,
            // neutral or AI.
            pd.SetId(_id);

            if(pd.IsHuman())
            {
                HumanPlayers.Add(pd);
            }
            else if(pd.IsNeutral())
            {
                NeutralPlayer = pd;
            }
            pd.Killed = false;

            // Dictionary.Add throws on an id that is already present.
            PlayerList.Add(_id, pd);
            return pd;
        }

        //-------------------------------------------------------------------------------------------
        // destroyes all player data during tear down 
        //
        private void DestroyPlayerData()
        {
            foreach (var kv in PlayerList)
            {
                // The game objects are destroyed and the player collections are emptied, so later
                // lookups create fresh records.
                Destroy(kv.Value.gameObject);
            }

            PlayerList.Clear();
            HumanPlayers.Clear();
            NeutralPlayer   = null;
        }

        //-------------------------------------------------------------------------------------------
        // destroyes all ai players during tear down
        //
        private void DestroyAiPlayers()
        {
            foreach (PlayerAi pa in AiPlayers)
            {
                Destroy(pa.gameObject);
            }

            AiPlayers.Clear();
        }
        
        //-------------------------------------------------------------------------------------------
        // updates game status
        //
        private void UpdateGameStatus()
        {
            // Throttles the checks. After each check the timer is set to GAMESTATUS_UPDATE_TIME,
            // so they run roughly four times per second.
            m_gameStatusTimer -= Time.deltaTime;
            if (m_gameStatusTimer > 0f)
            {
                return;
            }

            m_gameStatusTimer = GAMESTATUS_UPDATE_TIME;

            // Loss is checked before any win, so a board with no human city is lost even if
            // another player has conquered it.
            if (AllHumanPlayersKilled())
            {
                GameStatus = GAMESTATUS_LOST;
                return;
            }

            Winner = AllCitiesConquered();
            if (Winner == null)
            {
                // With no winner yet, the status returns to playing.
                GameStatus = GAMESTATUS_PLAYING;
                return;
            }

            // An AI winner means the humans lost. A human winner, or any other winner such as the
            // neutral player, sets WON.
            if (Winner.IsAi())
            {
                GameStatus = GAMESTATUS_LOST;
            }
            else if (Winner.IsHuman())
            {
                GameStatus = GAMESTATUS_WON;
            }
            else
            {
                GameStatus = GAMESTATUS_WON;
            }
        }

        //-------------------------------------------------------------------------------------------
        // returns boundaries of the playfield
        //
        private Bounds GetBoundingBox()
        {
            // A default Bounds is centred on the origin with zero size, so the result always
            // includes the origin as well as every node's collider.
            Bounds result = new Bounds();
            foreach (Node node in NodeList)
            {
                result.Encapsulate(node.GetComponent<Collider>().bounds);
            }

            return result;
        }

        //-------------------------------------------------------------------------------------------
        // spawn a new node using pathology games spawn pool
        //
        private Node SpawnNode(Type _type)
        {
            // Nodes come from the object manager's pool by prefab name and are parented to the
            // playfield. Any type other than City spawns a barrier.
            SpawnPool spawnPool     = ObjectManager.NodePool;
            Node result;
            if(_type == typeof(City))
            {
                result = spawnPool.Spawn("City", transform).gameObject.GetComponent<City>();
            }
            else
            {
                result = spawnPool.Spawn("Barrier", transform).gameObject.GetComponent<Barrier>();
                
            }

            return result;
        }

        /// <summary>
        /// Debug-only gesture handlers, hooked up in Init and removed in Destroy. They force a win
        /// or loss, and the result then stays because Update stops checking.
        /// </summary>
        private void OnWinLevel         (Gesture _gesture)  { if (Debug.isDebugBuild) { GameStatus = GAMESTATUS_WON; } }
        private void OnLoseLevel        (Gesture _gesture)  { if (Debug.isDebugBuild) { GameStatus = GAMESTATUS_LOST; } }
    }
}
