using UnityEngine;
using System;
using System.Collections.Generic;

public class Level : MonoBehaviour
{
	public enum SimulationState { water, wetness, moss, bigmoss, flowers, stabilized }

	public static bool Interactable;
	public static bool CanRestart;
	public static bool NoInteractableTiles;

	// Constants.
	public const float tileDistance = 1f;
	/// <summary>
	/// Equals 1 / 2.666666666, about 0.375 world units for each height step. Input and editor code
	/// divide world heights by this to get steps.
	/// </summary>
	public const float heightIncrement = tileDistance / 2.666666666f;
	public const int waterFlowFrames = 10;
	public const int waterFastFlowFrames = 0;
	public const int maxWaterfallFrames = 56;
	public const float waterFlowRate = 0.4f;		// Rate at which water is allowed to flow from high to low tiles
	public const float waterThreshold = 0.01f;		// Amount of water below a tile's fill level to ensure stabilization
	public const int waterStabilizeFrames = 15;		// Number of frames an unchanging water state is allowed to persist
	public const float wetnessWaitTime = 0.25f;		// Amount of time after appearing/disappearing for wetness to take effect
	public const float heavyRainInflow = 1.0f/120f;	// Amount of water gained by tiles during heavy rain that is not already present

	// Water fountain constants.
	public const float constantFlowWaterHeight = 0.05f;		// Height of tiles connected to constant flows
	public const float constantFlowFillInflow = 0.011000001f;	// How quickly to add water to constant flow tiles
	public const float constantFlowDrainRate = 0.2f/3.0f;	// How quickly to remove water from constant flow tiles
	public const float constantWaterfallFlow = 0.020000001f;		// How much water to inject with waterfall constant flows per frame

	// Moss constants.
	public const float gravity = 30;
	public const int mossInitialFrameDelay = 29;
	public const int mossSpreadFrames = 9;

	// Big moss constants
	public const int plantGrowFrames = 25;

	// Flower constants.
	public const int plantRegrowFrames = 48;

	// Ripple constants
	public const float rippleFlowLerpOut = 0.1f;	// Lerp rate at which cumulative water flow near neighboring tiles increases when that flow goes to zero.
	public const float rippleEdgeLerpIn = 0.1f;		// Lerp rate at which our the amount of ripple near our edges increases towards the cumulative flow.
	public const float rippleEdgeLerpOut = 0.05f;	// Lerp rate at which our the amount of ripple near our edges decreases towards the cumulative flow.

	// User and game state.
	[NonSerialized] public bool complete;
	[NonSerialized] public int flowersBloomedThisTurn;	// So we can get the 3 flowers in 1 turn achievement
	public bool bigMossGrewThisTurn;	// Last move could have triggered big moss
	[NonSerialized] public bool putBigMossDownOneThisTurn;	// Set when a big moss tile was pushed down by one this turn
	[NonSerialized] public IntVector2 lastPressedCoord;	// So we can also verify user put down a tile on the same place as the last one
	public bool restarted;

	// Aesthetic stuff.
	[UnityEngine.HideInInspector] public int centerHexSize = 9;
	private int baseHeight = 15;

	// Pillars.
	public HexPillar[] hexPillars;
	
	// LevelData
	public LevelData data;
	public int gridSize { get { return data.gridSize; } }
	public Tile[] tiles { get { return data.tiles; } set { data.tiles = value; } }
	public Transform doodads;

	// Prefabs.
	public HexPillar hexPillarPrefab;

	// Movement vectors.
	public static IntVector2[] hexAxes = { new IntVector2(1, 0), new IntVector2(0, 1), new IntVector2(1, 1) };
	/// <summary>
	/// Index i and index i + 3 are opposite directions, which is why (a + 3) % 6 is used elsewhere
	/// for the reverse side.
	/// </summary>
	public static IntVector2[] neighborOffsets =
	{
		new IntVector2(1, 0),
		new IntVector2(0, 1),
		new IntVector2(1, 1),
		new IntVector2(-1, 0),
		new IntVector2(0, -1),
		new IntVector2(-1, -1)
	};
	/// <summary>
	/// Static initialisers run in text order, so hexAxes must stay declared above this line or this
	/// reads a null array.
	/// </summary>
	public static Vector3[] worldHexAxes = { offsetToWorldPos(hexAxes[0]), offsetToWorldPos(hexAxes[1]), offsetToWorldPos(hexAxes[2]) };
	/// <summary>
	/// Shared hit buffer for the NonAlloc casts. Any hits beyond 16 are dropped.
	/// </summary>
	public static RaycastHit[] hits = new RaycastHit[16];

	// Other references.
	private SelectionMarker selectionMarker;

	// State.
	private bool hasMadeMove;
	public bool HasMadeMove { get { return hasMadeMove; } set { hasMadeMove = value; } }

	// Simulation state.
	// Public state used for UI and other systems outside of the level simulation itself
	public SimulationState State { get { return simulationState; } }
	// Determine the initial state based on weather conditions.
	private void initState()
	{
		// Heavy rain with the rain level still under 1, and the last level, both start in the
		// water phase. Every other level starts in the wetness phase.
		if ((data.weather == LevelData.Weather.HeavyRain && Environment.Instance.currentRainLevel < 1.0f) || LevelManager.Instance.currentLevelIndex == LevelManager.Instance.levels.Count - 1) {
			simulationState = SimulationState.water;
		} else {
			simulationState = SimulationState.wetness;
		}
	}
	private int frameCounter;
	private Stack<Tile> toVisit = new Stack<Tile>();
	private List<Tile> visited = new List<Tile>();
	private List<Tile> validTiles = new List<Tile>();
	private float[] desiredFlows = new float[6];
	private SimulationState simulationState;
	private float stateT;
	private bool firstStateFrame;
	private bool justChangedState;
	private bool simulationInitialized;
	private int framesStabilized;
	public Vector3 audioAverageFlowPosition;
	public float audioTotalFlow;
	public Vector3 audioAverageConstantFlowPosition;
	public float audioTotalConstantFlow;
	private const float audioRegularFlowMultiplier = 0.75f;
	private const float audioWaterfallFlowMultiplier = 7.5f;
	private const float audioWaterfallLandingMultiplier = 40f;


	// Per-simulation state.
	private int minUsefulWaterHeight = int.MaxValue;
	private bool stabilized;

	// The state of the mouse hovering.
	public HexPillar interactablePillar;
	private int selectionHeight;
	public HexPillar selectedPillar;
	public HexPillar highlightedPillar;
	public HexPillar tutorialSelectedPillar;		// Pillar to show the tutorial hand animation above
	private Vector3 selectionPosition;
	private bool wasAtMinHeight;

	// The state of editor mode.
	private enum ManipulateState { None, RaiseLower, RaiseLowerGroup, Flatten, Move, MaxHeight, Erase }
	[HideInInspector] private Vector3 clickWorldPos;	
	private HexPillar clickedPillar;
	private Tile clickedTile;
	private int adjacentClickHeight;
	private float adjacentClickHeightFine;
	private Tile adjacentTileToClicked;
	private int clickedTileHeight;
	private Vector3 adjacentWorldPos;
	private Vector3 adjacentWorldPosFine;
	private List<Tile> clickedHeightGroup;
	private HashSet<HexPillar> toErase;
	private bool clickedTop;
	private bool editGroup;
	private bool editRaycastHit;
	private IntVector2 amountMoved;
	private int clickedAxis;
	private ManipulateState manipulateState = ManipulateState.None;

	private void Start()
	{
		initState();
		selectionMarker = SelectionMarker.Instance;
		CreateHexPillars();
		CreateDoodads();
		InitializeSimulation();
		UpdateVisuals();
		HexFallsCamera.Instance.ShouldRenderDepthShadows(false);
	}

	public void Undo(UndoData undoData, bool levelStart)
	{
		// The current data object is destroyed before it is replaced, so only the undo snapshot
		// stays alive.
		Destroy(data);
		data = undoData.data;
		initState();

		// false keeps pillars that already exist and plays their undo visuals instead of resetting
		// them.
		ReinitializeHexPillars(false);
		// This must come after the pillars are reinitialised, because presimulation reads the
		// tiles the pillars now point at.
		InitializeSimulation();

		hexPillars[arrayIndex(undoData.tile.coordinate)].undo = true;
		selectionMarker.CreateUndoEffect(undoData.position);

		UpdateVisuals();
		
		if (!bigMossGrewThisTurn)
		{
			HexFallsCamera.Instance.ShouldRenderDepthShadows(true);
			DepthShadowsMask.Instance.Refresh(undoData.position);
		}
		else
		{
			HexFallsCamera.Instance.ShouldRenderDepthShadows(false);
		}

		// Undoing back to the level start counts as having made no move, so restart stays
		// unavailable.
		hasMadeMove = !levelStart;
		CanRestart = !levelStart;
		bigMossGrewThisTurn = undoData.bigMossGrew;
		flowersBloomedThisTurn = 0;
		complete = false;

		if (levelStart && LevelManager.Instance.currentLevelIndex == 0)
		{
			LevelManager.Instance.tutorialState = LevelManager.TutorialState.Showing;
		}
	}

	public void SwitchLevel(LevelData data)
	{
		// Destroy level data if it's not a reference.
		Destroy(this.data);

		// Set fresh level data.
		this.data = data;
		initState();

		ReinitializeHexPillars(true);
		CreateDoodads();
		InitializeSimulation();
		UpdateVisuals();

		hasMadeMove = false;
		CanRestart = false;
		bigMossGrewThisTurn = false;
		flowersBloomedThisTurn = 0;
		complete = false;

		HexFallsCamera.Instance.ShouldRenderDepthShadows(false);
	}

	private void Update()
	{
		UpdateInput();
		TutorialHand.instance.UpdateAfterInput();
		UpdateVisuals();

		HexFallsCamera.Instance.lines.gameObject.SetActive(LevelManager.Instance.editorMode);

		// Shaders read the time spent in the current simulation state, which resets on every state
		// change.
		Shader.SetGlobalFloat("_StateTime", stateT);
	}

	public void UpdatePosition(float zoomOffset)
	{
		transform.position = data.offset + new Vector3(0f, zoomOffset, 0f);
	}

	private void FixedUpdate()
	{
		UpdateSimulation();
	}

	// ---------------------------------------------------------------------
	// Level generation.
	// ---------------------------------------------------------------------
	public void InitializeGrid()
	{
		// The grid is stored flat in row order: index = x + y * gridSize. For example, (2, 3) on a
		// 9-wide grid is index 29.
		tiles = new Tile[gridSize * gridSize];
		for (int x = 0; x < gridSize; x++)
		{
			for (int y = 0; y < gridSize; y++)
			{
				tiles[arrayIndex(x, y)] = new Tile();
				tiles[arrayIndex(x, y)].coordinate = new IntVector2(x, y);
			}
		}
	}

	public void InitializeEmptyHex()
	{
		InitializeGrid();
		for (int x = 0; x < gridSize; x++)
		{
			for (int y = 0; y < gridSize; y++)
			{
				if (IsInsideCenterHex(new IntVector2(x, y)))
				{
					Tile t = getTile(x, y);
					t.height = baseHeight;
					t.type = Tile.Type.Rock;
				}
			}
		}
		CreateHexPillars();
	}

	public void InitializeRandomHex()
	{
		InitializeGrid();
		
		for (int x = 0; x < this.gridSize; x++)
		{
			for (int y = 0; y < this.gridSize; y++)
			{
				Tile t = getTile(x, y);
				if (IsInsideCenterHex(t.coordinate))
				{
					// Heights fall off with y, get a random 0–7 jitter, are halved, and are then
					// offset by baseHeight (15).
					t.height = (centerHexSize - (y - ((gridSize / 2) - (centerHexSize / 2))) + UnityEngine.Random.Range(0, 8)) / 2 + baseHeight;
					t.type = UnityEngine.Random.Range(0f, 1f) > 0.75 ? Tile.Type.Dirt : Tile.Type.Rock;
					t.mossy = UnityEngine.Random.Range(0f, 1f) > 0.85f;
					t.waterLevel = UnityEngine.Random.Range(0f, 1f) > 0.95f ? 10 : 0;
				}
			}
		}

		// gridSize² random copies of a tile onto a random neighbor clump the random terrain into
		// patches.
		for (int i = 0; i < this.gridSize * this.gridSize; i++)
		{
			Tile t = tiles[UnityEngine.Random.Range(0, tiles.Length)];
			if (IsInsideCenterHex(t.coordinate))
			{
				List<Tile> neighbors = getNeighborList(t.coordinate);
				// getNeighborList skips missing tiles. A centre-hex tile always has at least one
				// neighbor inside the hex, so the list is not empty here.
				Tile n = neighbors[UnityEngine.Random.Range(0, neighbors.Count)];
				n.type = t.type;
				n.height = t.height;
				n.mossy = t.mossy;
			}
		}

		CreateHexPillars();
	}

	public void DestroyHexPillars()
	{
		foreach (HexPillar pillar in GetComponentsInChildren<HexPillar>(true))
		{
			DestroyHexPillar(pillar);
		}
	}

	public void CreateHexPillars()
	{
		// Every existing pillar child is destroyed first, so calling this again never leaves
		// orphaned pillars behind.
		DestroyHexPillars();

		hexPillars = new HexPillar[gridSize * gridSize];
		for (int x = 0; x < gridSize; x++)
		{
			for (int y = 0; y < gridSize; y++)
			{
				CreateHexPillar(new IntVector2(x, y));
			}
		}
	}

	public void CreateDoodads()
	{
		DestroyDoodads();

		if (data.doodads == null)
		{
			return;
		}

		foreach (LevelData.Doodad doodad in data.doodads)
		{
			GameObject doodadObject = Instantiate(doodad.prefab);
			doodadObject.transform.parent = doodads;
			doodadObject.transform.localPosition = doodad.position;
			doodadObject.transform.localRotation = doodad.rotation;
			doodadObject.transform.localScale = doodad.scale;
		}
	}

	public void ReinitializeInflowBuffers()
	{
		for (int x = 0; x < gridSize; x++)
		{
			for (int y = 0; y < gridSize; y++)
			{
				getTile(x, y).InitializeInflowBuffers();
			}
		}
	}

	public void DestroyHexPillar(HexPillar pillar)
	{
		Destroy(pillar.gameObject);
	}

	public void DestroyDoodads()
	{
		// Iterating backwards keeps the child indices valid while children are being destroyed.
		for (int i = doodads.childCount - 1; i >= 0; i--)
		{
			Destroy(doodads.GetChild(i).gameObject);
		}
	}

	public void CreateHexPillar(IntVector2 coordinate)
	{
		Tile t = getTile(coordinate);
		// Tiles of type None get no pillar, so their hexPillars slot stays null.
		if (t.type != Tile.Type.None)
		{
			HexPillar pillar = Instantiate(hexPillarPrefab, transform);
			pillar.transform.parent = transform;
			pillar.transform.localPosition = gridToWorldPos(t.coordinate);
			pillar.coordinate = t.coordinate;
			pillar.level = this;
			pillar.tile = t;

			hexPillars[arrayIndex(coordinate)] = pillar;

			pillar.updateMeshesAndAO();
		}
	}
	
	public void ReinitializeHexPillars(bool reset)
	{
		for (int x = 0; x < gridSize; x++)
		{
			for (int y = 0; y < gridSize; y++)
			{
				ReinitializeHexPillar(new IntVector2(x, y), reset);
			}
		}
	}
	
	public void ReinitializeHexPillar(IntVector2 coordinate, bool reset)
	{
		Tile t = getTile(coordinate);
		HexPillar pillar = hexPillars[arrayIndex(coordinate)];
		if (t.type == Tile.Type.None)
		{
			// A removed tile keeps its pillar object but deactivates it, so a later undo can reuse
			// it.
			if (pillar != null && pillar.gameObject.activeSelf)
			{
				pillar.tile = null;
				pillar.Reset();
				pillar.gameObject.SetActive(false);
			}
		}
		else
		{
			if (pillar == null)
			{
				CreateHexPillar(coordinate);
			}
			else
			{
				pillar.tile = t;
				// A reactivated pillar does not need a reset. It only needs its tile rebound and
				// its meshes rebuilt.
				if (!pillar.gameObject.activeSelf)
				{
					pillar.gameObject.SetActive(true);
				}
				else if (reset)
				{
					pillar.Reset();
				}
				if (!reset)
				{
					pillar.Undo();
				}
				pillar.updateMeshesAndAO();
			}
		}
	}

	// ---------------------------------------------------------------------
	// Grid utilities.
	// ---------------------------------------------------------------------

	public Tile getTile(int x, int y)
	{
		// Callers must pass a coordinate inside the grid. There is no bounds check here.
		return data.tiles[x + y * data.gridSize];
	}

	public Tile getTile(IntVector2 v)
	{
		return data.tiles[v.x + v.y * data.gridSize];
	}

	public int arrayIndex(int x, int y)
	{
		return x + y * data.gridSize;
	}

	public int arrayIndex(IntVector2 v)
	{
		return v.x + v.y * data.gridSize;
	}

	public bool IsInsideCenterHex(IntVector2 coordinate)
	{
		// First check bounds.
		if (!IsValidCoordinate(coordinate))
		{
			return false;
		}

		// Hex size test.
		if (Mathf.Abs(coordinate.x - gridSize / 2) > centerHexSize / 2)
		{
			return false;
		}
		if (Mathf.Abs(coordinate.y - gridSize / 2) > centerHexSize / 2)
		{
			return false;
		}

		// Top left to bottom right test.
		if (coordinate.x > coordinate.y + centerHexSize / 2)
		{
			return false;
		}
		if (coordinate.x < coordinate.y - centerHexSize / 2)
		{
			return false;
		}

		// Passed tests, it is inside the hex.
		return true;
	}

	public bool IsValidCoordinate(IntVector2 coordinate)
	{
		if (coordinate.x < 0 || coordinate.x >= data.gridSize || coordinate.y < 0 || coordinate.y >= data.gridSize)
		{
			return false;
		}
		return true;
	}

	public static int offsetToAxis(IntVector2 offset)
	{
		for (int i = 0; i < 6; i++)
		{
			if (neighborOffsets[i].x == offset.x && neighborOffsets[i].y == offset.y) return i;
		}
		// An offset that is not one of the six neighbors falls back to axis 0.
		return 0;
	}

	public Vector3 gridToWorldPos(IntVector2 coordinate)
	{
		// Converts a grid coordinate into a local world position, centered on the middle of the grid.
		int tileOffset = gridSize / 2;
		Vector3 upRightDir = tileDistance * new Vector3(1, 0, 0);
		// The second grid axis points 120 degrees from the first, which gives the hex layout.
		Vector3 upLeftDir = -1 * tileDistance * new Vector3(Mathf.Cos(Mathf.PI / 3f), 0, Mathf.Sin(Mathf.PI / 3f));

		return (coordinate.x - tileOffset) * upRightDir + (coordinate.y - tileOffset) * upLeftDir;
	}

	public static Vector3 offsetToWorldPos(IntVector2 offset)
	{
		// Converts a grid offset into a world space offset.
		Vector3 upRightDir = tileDistance * new Vector3(1, 0, 0);
		Vector3 upLeftDir = -1 * tileDistance * new Vector3(Mathf.Cos(Mathf.PI / 3f), 0, Mathf.Sin(Mathf.PI / 3f));

		return offset.x * upRightDir + offset.y * upLeftDir;
	}

	public IntVector2 worldToGridPos(Vector3 pos)
	{
		IntVector2 ret = new IntVector2(0, 0);
		float minDist = float.MaxValue;

		// Only horizontal distance counts. This is a brute-force nearest-centre search over the
		// whole grid.
		pos.y = 0;
		for (int x = 0; x < gridSize; x++)
		{
			for (int y = 0; y < gridSize; y++)
			{
				IntVector2 c = new IntVector2(x, y);
				float d = Vector3.Distance(pos, gridToWorldPos(c));
				if (d < minDist)
				{
					minDist = d;
					ret = c;
				}
			}
		}

		return ret;
	}

	// ---------------------------------------------------------------------
	// Simulation related functions.
	// ---------------------------------------------------------------------

	public System.Collections.Generic.IEnumerable<Tile> getNeighbors(IntVector2 coordinate)
	{
		// Enumerator to get the 6 neighbors of a tile.
		foreach (IntVector2 offset in neighborOffsets)
		{
			IntVector2 c = coordinate + offset;
			if (!IsValidCoordinate(c)) continue;
			Tile tile = data.tiles[c.x + c.y * data.gridSize];
			if (tile.type == Tile.Type.None) continue;
			yield return tile;
		}
	}

	public int getTileHeight(IntVector2 coord)
	{
		if (IsValidCoordinate(coord))
		{
			Tile t = data.tiles[coord.x + coord.y * data.gridSize];
			if (t.type != Tile.Type.None)
			{
				return t.height;
			}
		}

		// Missing or out-of-grid tiles report -200, which is far below any real tile.
		return -200;
	}

	public List<Tile> getSameHeightGroup(IntVector2 coordinates)
	{
		// Get all tiles of the same height that are horizontally connected to the tile at the given coordinates.
		List<Tile> output = new List<Tile>();
		HashSet<Tile> visited = new HashSet<Tile>();

		Tile tile = getTile(coordinates);
		int height = tile.height;
		output.Add(tile);

		// output grows while it is being iterated, so this works as a breadth-first flood over the
		// same-height tiles.
		for (int i = 0; i < output.Count; i++)
		{
			foreach (Tile t in getNeighbors(output[i].coordinate))
			{
				if (t.height == height && !visited.Contains(t))
				{
					output.Add(t);
				}
			}

			visited.Add(output[i]);
		}

		return output;
	}

	public List<Tile> getNeighborList(IntVector2 coordinate)
	{
		List<Tile> neighbors = new List<Tile>();
		foreach (Tile t in this.getNeighbors(coordinate))
		{
			neighbors.Add(t);
		}

		return neighbors;
	}

	public void populateValidTiles()
	{		
		validTiles.Clear();
		
		for (int x = 0; x < data.gridSize; x++)
		{
			for (int y = 0; y < data.gridSize; y++)
			{
				Tile tile = data.tiles[x + y * data.gridSize];
				if (tile.type != Tile.Type.None)
				{
					validTiles.Add(tile);
				}
			}
		}
	}

	private void InitializeSimulation()
	{
		// Flag the simulation not having completed a single operation yet so we prefill buffers.
		simulationInitialized = false;
		
		// Populate the list of valid tiles so we can skip iterating over ones not added to the world.
		populateValidTiles();
		
		// Simulate a couple of time. This way our state is in a "good place" and correctly detected for the player to move after Undo / Redo, etc.
		if (LevelManager.Instance.currentLevelIndex == LevelManager.Instance.levels.Count - 1)
		{
			// On the last level, skip presimulation and leave it for its own UpdateSimulation
			simulationInitialized = true;
		}
		else if (!LevelManager.Instance.editorMode)
		{
			// Update twice so we can pre-bake our transparency frames etc and not have something weird happen during transitions later
			UpdateSimulation();
			// Two steps are needed: the first fills buffers while simulationInitialized is false,
			// and the second runs with it true.
			UpdateSimulation();
		}
	}

	private void UpdateSimulation()
	{
		if (LevelManager.Instance.editorMode)
		{
			// Update our wetness while editing the level design.
			populateValidTiles();
			// In the editor the state is pinned to water every step, so the moss, flower and other
			// phases never run while editing.
			simulationState = SimulationState.water;
			SimulateWetness(false);
			
			// Update the water simulation.
			// Handle the mouse draining case in the editor.
			if (Input.GetMouseButton(1) == false && LevelManager.Instance.currentLevelIndex != LevelManager.Instance.levels.Count - 1)
			{
				SimulateWater();
			}
		}

		stateT += Time.fixedDeltaTime;

		if (!LevelManager.Instance.editorMode)
		{
			SimulateWater();
		}
		UpdateRipples();
		// This is cleared before the switch, so any state change made inside the switch keeps
		// firstStateFrame true for the next step.
		justChangedState = false;

		switch (simulationState)
		{
			case SimulationState.water:
				SimulateWetness(true);
				break;
			case SimulationState.wetness:
				// For animation timing, overlap with the end of the wetness cycle.
				if (stateT < 0.125f)
				{
					SimulateWetness(false);
				}
				else
				{
					changeSimulationState(SimulationState.moss);
				}
				break;
			case SimulationState.moss:
				// Simulate wetness here will only remove wetness, to handle mossification.
				SimulateWetness(false);
				SimulateMoss();
				break;
			case SimulationState.bigmoss:
				SimulateWetness(false);
				SimulateBigMoss();
				break;
			case SimulationState.flowers:
				SimulateWetness(false);
				SimulateFlowers();
				break;
			case SimulationState.stabilized:
				// Nothing to do in this state.
				break;
		}
		if (!justChangedState)
		{
			firstStateFrame = false;
		}
		
		simulationInitialized = true;
	}

	public void changeSimulationState(SimulationState state)
	{
		simulationState = state;
		stateT = 0;
		firstStateFrame = true;
		justChangedState = true;
		frameCounter = 0;
		framesStabilized = 0;
		// Entering wetness with nothing to change skips straight to moss. This recursive call
		// resets the counters again.
		if (state == SimulationState.wetness && !SimulateWetness(false))
		{
			changeSimulationState(SimulationState.moss);
		}
	}

	private void SimulateWater()
	{
		// The first frame of a state never counts as stable.
		stabilized = !firstStateFrame;
		if (data.weather == LevelData.Weather.HeavyRain && Environment.Instance.currentRainLevel < .5f) {
			stabilized = false; // important when trailer rain ends
		}

		// Reset constant and group flow constants.
		foreach (Tile t in validTiles)
		{
			t.visited = false;
			t.connectedToConstantFlow = false;
			t.draining = false;
		}

		// Reset.
		minUsefulWaterHeight = int.MaxValue;

		// 1. Advance flow.
		advanceFlow();
		
		// 2. Calculate constant flow groups.
		calculateConstantFlowGroups();

		// 3. Reset our audio params so we can recalculate.
		resetAudioFlowInfo();

		// 4. Fill fast flow / heavy rain puddles.
		handleWaterFill();

		// 5. Handle waterfall inflow.
		handleWaterfallInflow();

		// 6. Drain water backwards where required and decide if we are stable.
		drainWaterAndCheckStability();

		// 7. We smooth out constant flow water since our simulation isn't able to naturally do it.
		fudgeConstantFlowWaterLevel();

		// Frame management.
		if (stabilized && !LevelManager.Instance.editorMode && simulationState == SimulationState.water)
		{
			framesStabilized++;
			// Water must stay stable for 15 consecutive fixed steps before wetness begins.
			if (framesStabilized >= waterStabilizeFrames)
			{
				changeSimulationState(SimulationState.wetness);
				Debug.Log("Water simulation stabilized");
			}
		}
		else
		{
			framesStabilized = 0;
		}

		// 8. Flow water, complete stabilization frame / change detection.
		simulateWaterFlow();
	}

	private void advanceFlow()
	{
		foreach (Tile t in validTiles)
		{
			t.postInflowLevel = t.waterLevel;
			t.oldWaterLevel = t.waterLevel;

			if (t.hasWaterFlow)
			{
				// Advance flows.
				t.hasWaterFlow = false;

				// Swap buffers by advancing water level by the inflow coming from 0th frame position.
				for (int a = 0; a < 6; a++)
				{
					t.waterLevel += t.inflowBuffers[a][0];
				}

				// Clear buffer index 0 so we can re-use it.
				t.ClearFlow(0);

				// Advance our cumulative water flow histories.
				t.AdvanceFlow();

				// Accumulate inflow on our neighbor tiles.
				for (int a = 0; a < 6; a++)
				{
					if (t.hasInflow[a])
					{
						t.hasInflow[a] = false;

						float inflow = 0f;
						// Each accumulator entry n holds the running sum of slots 0..n. For
						// example, buffers 0.1, 0.2, 0 give 0.1, 0.3, 0.3.
						for (int n = 0; n < waterFlowFrames; n++)
						{
							// The accumulator will store a running sum of inflow input.
							inflow += t.inflowBuffers[a][n];
							t.flowAccumulators[a][n] = inflow;
						}

						// If no inflow is left pending in any direction, hasWaterFlow stays false
						// and the tile is skipped next step.
						if (inflow != 0.0f)
						{
							t.hasInflow[a] = true;
							t.hasWaterFlow = true;

							// Increment the flow state house keeping.
							t.postInflowLevel += inflow;
						}
					}
				}

				t.postWaterfallLevel = t.postInflowLevel;
			}

			if (t.waterLevel > 0)
			{
				t.hasWater = true;
			}
		}		
	}

	private void calculateConstantFlowGroups()
	{
		// This function walks from the tiles making up a constant flowing fountain 
		// (i.e. have constantFlows with a value greater than zero in any direction),
		// towards any neighboring water to fill the tiles to a given water height.
		// 
		// Any tiles that are visited are marked as having been connected to a constant 
		// flow, so that when we update our simulation state, we make sure to allow for
		// a decent amount of water to collect in those tiles so it ends up looking like
		// a water body, instead of being completely drained by physically accurate water
		// flow constraints.
		toVisit.Clear();
		foreach (Tile t in validTiles)
		{
			for (int a = 0; a < 6; a++)
			{
				if (t.constantFlows[a] > 0.0f)
				{
					// Enter the neighbor in the direction of the constant flow.
					t.connectedToConstantFlow = true;
					// minUsefulWaterHeight tracks the lowest height reached by constant flow.
					// Tiles below it are ignored by the stability and wetness checks.
					minUsefulWaterHeight = Mathf.Min(minUsefulWaterHeight, t.height);
					IntVector2 offset = t.coordinate + neighborOffsets[a];
					if (IsValidCoordinate(offset))
					{
						Tile neighbor = getTile(offset);
						if (neighbor.type != Tile.Type.None)
						{
							toVisit.Push(neighbor);	
						}
					}
				}
			}

			// The flood runs once for each source tile. Tiles already marked as connected are not
			// pushed again, so each is expanded at most once per step.
			while (toVisit.Count > 0)
			{
				Tile visiting = toVisit.Pop();
				visiting.connectedToConstantFlow = true;
				minUsefulWaterHeight = Mathf.Min(minUsefulWaterHeight, visiting.height);

				// Check all our neighbors.
				for (int a = 0; a < 6; a++)
				{
					// Enforce bounds on checking our neighbors.
					IntVector2 offset = visiting.coordinate + neighborOffsets[a];
					if (!IsValidCoordinate(offset))
					{
						continue;
					}

					// Don't visit tiles which don't exist.
					Tile neighbor = data.tiles[offset.x + offset.y * data.gridSize];
					if (neighbor.type == Tile.Type.None)
					{
						continue;
					}

					// Don't visit tiles which are already connected to constant flow.
					if (neighbor.connectedToConstantFlow)
					{
						continue;
					}

					// Check if it actually has water.
					if (!neighbor.hasWater)
					{
						continue;
					}

					// Check if our height is below or equal to our neighbor's, so that the water doesn't drain away.
					if (neighbor.height > (visiting.height + visiting.waterLevel))
					{
						continue;
					}

					toVisit.Push(neighbor);
				}
			}
		}
	}

	private void handleWaterfallInflow()
	{
		foreach (Tile t in validTiles)
		{
			if (t.hasWaterfallFlow)
			{
				// Advance flows.
				t.hasWaterfallFlow = false;
				float waterfallIntensity = 0f;

				// Accumulate water from waterfalls.
				for (int a = 0; a < 6; a++)
				{
					// Add constant water flows.
					if (t.hasWaterfall[a])
					{
						// Add constant water flows as soon as the waterfall "opens" from the current tile.
						if (t.constantFlows[a] > 0.0f)
						{
							// During presimulation the whole waterfall buffer is filled at once,
							// so a fountain looks steady from the first frame.
							if (!simulationInitialized)
							{
								t.FillWaterfallFlow(constantWaterfallFlow, a, maxWaterfallFrames);
							}
							else
							{
								t.AddWaterfallFlow(constantWaterfallFlow, a, maxWaterfallFrames);
							}
						}

						// Check the neighboring tile.
						IntVector2 offset = t.coordinate + neighborOffsets[a];
						if (IsValidCoordinate(offset))
						{
							Tile neighbor = getTile(offset);
							
							// Consume this frame's waterfall inflow.
							if (neighbor.type != Tile.Type.None)
							{
								float inflow = t.waterfallBuffers[a][0];
								if (inflow > 0.0f)
								{
									// The same applies on landing: constant-flow bodies are
									// prefilled before the simulation has initialised.
									if (neighbor.connectedToConstantFlow && !simulationInitialized)
									{
										neighbor.FillFlow(inflow, a, waterFlowFrames);
									}
									else
									{
										neighbor.AddFlow(inflow, a, waterFlowFrames);
									}
									addAudioFlow(inflow * audioWaterfallLandingMultiplier, neighbor);
								}
							}

							// Eliminate waterfalls which are no longer in range.
							t.hasWaterfall[a] = false;
							float waterfallInflow = 0.0f;
							// The fall length is recomputed each step, because the neighbor's
							// height may have changed since the water was buffered.
							int fallFrames = getWaterfallFlowFrames(t, neighbor);
	
							// Accumulate the inflow from any remaining waterfall input.
							for (int n = 0; n <= fallFrames; n++)
							{
								float input = t.waterfallBuffers[a][n];
								waterfallInflow += input;
								waterfallIntensity = Mathf.Max(waterfallIntensity, input);
							}

							if (waterfallInflow > 0.0f)
							{
								t.hasWaterfall[a] = true;
								t.hasWaterfallFlow = true;

								// Increment the flow state house keeping.
								neighbor.postWaterfallLevel += waterfallInflow;
							}

							// A non-fountain waterfall still falling from a dry tile onto useful
							// ground keeps the level unstable.
							if (t.hasWaterfall[a] && (t.hasWater == false) && (neighbor.type != Tile.Type.None) && (neighbor.height >= minUsefulWaterHeight) && (t.constantFlows[a] == 0.0f))
							{
								stabilized = false;
							}

							// Flag the update if we aren't already representing this tile with a stable puddle.
							if (neighbor.type != Tile.Type.None && neighbor.postWaterfallLevel > 0.0f && neighbor.height >= minUsefulWaterHeight && !neighbor.hasWater)
							{
								stabilized = false;
							}
						}
					}
				}

				// We didn't kill all inflows.
				if (t.hasWaterfallFlow)
				{
					// Clear buffer index 0 so we can re-use it.
					t.ClearWaterfallFlow(0);

					// Advance our cumulative waterfall flow histories.
					t.AdvanceWaterfallFlow();
					addAudioFlow(waterfallIntensity * audioWaterfallFlowMultiplier, t);
				}
			}
		}
	}

	private void drainWaterAndCheckStability()
	{
		// Level to do draining from.
		foreach (Tile tile in validTiles) {
			tile.visited = false;
		}

		// Go through and check for improper state.
		toVisit.Clear();
		foreach (Tile startTile in validTiles)
		{
			// Discover water bodies.
			if (startTile.hasWater && !startTile.visited)
			{
				// Check stability of each water simulation body.
				toVisit.Push(startTile);
				visited.Clear();
				int lowestHeight = startTile.height;
				float highestWaterHeight = startTile.height + startTile.postInflowLevel;
				// This counts open edges (grid edge, missing tile or lower surface), not distinct
				// waterfalls. Zero means the body is sealed.
				int uniqueWaterfalls = 0;
				int minHeightLessThanWaterHeight = int.MaxValue;
				bool hasMoreWaterfallOutput = false;
				bool hasWaterfallInput = false;
				bool hasInflowValue = false;

				float actualVolume;

				while (toVisit.Count > 0)
				{
					// Get current tile.
					Tile t = toVisit.Pop();
					t.visited = true;
					visited.Add(t);
					if (t.height > lowestHeight) lowestHeight = t.height;
					if (t.height + t.waterLevel > highestWaterHeight) highestWaterHeight = t.height + t.waterLevel;
					if (t.hasWaterFlow) hasMoreWaterfallOutput = true;

					for (int a = 0; a < 6; a++)
					{
						IntVector2 offset = t.coordinate + neighborOffsets[a];
						if (!IsValidCoordinate(offset))
						{
							uniqueWaterfalls += 1;
							continue;
						}
						Tile neighbor = data.tiles[offset.x + offset.y * data.gridSize];
						if (neighbor.type == Tile.Type.None)
						{
							uniqueWaterfalls += 1;
							continue;
						}
						// Neighbors join the body only when each surface reaches the other's floor
						// and both are on the same side of the constant-flow split.
						if (!neighbor.visited && neighbor.hasWater && neighbor.height + neighbor.waterLevel >= t.height && t.height + t.waterLevel >= neighbor.height && t.connectedToConstantFlow == neighbor.connectedToConstantFlow)
						{
							toVisit.Push(neighbor);
						}
						if (neighbor.height == t.height && neighbor.hasWaterFlow) {
							hasInflowValue = true;
						}

						// The "|| neighbor.constantFlows[(a + 3) % 6] > 0" keeps interior constant flow tiles
						// from splitting the stability groups.
						if (neighbor.height + neighbor.waterLevel < t.height)
						{
							uniqueWaterfalls += 1;
						}
						else if (neighbor.hasWater || neighbor.constantFlows[(a + 3) % 6] > 0)
						{
							if (t.height + t.waterLevel < neighbor.height)
							{
								hasWaterfallInput = true;
							}
						}

						if (!neighbor.hasWater && neighbor.height < minHeightLessThanWaterHeight)
						{
							minHeightLessThanWaterHeight = neighbor.height;
						}
					}
				}

				// Handles cases where a tile had constantFlow and other tiles are draining away / have no inflow into them.
				if (minHeightLessThanWaterHeight < highestWaterHeight && lowestHeight >= minUsefulWaterHeight)
				{
					stabilized = false;
				}

				// If we receive inflow but have nowhere to drain, we are not stable.
				if (hasWaterfallInput && uniqueWaterfalls == 0 && lowestHeight >= minUsefulWaterHeight)
				{
					stabilized = false;
				}

				// Drain.
				if (!hasWaterfallInput && uniqueWaterfalls != 0)
				{
					// The total volume of water in the group.
					actualVolume = 0f;

					// Check how much actual volume exists.
					foreach (Tile node in visited)
					{
						actualVolume += (node.height + node.waterLevel) - lowestHeight;
					}

					// Check that we are draining at all.
					if (actualVolume >= 0f) {

						// Check if we should update our stability flag.
						if (lowestHeight >= minUsefulWaterHeight) // If lower than min height, we should just leave it as it is and not stabilized
						{
							stabilized = false;
						}

						// Unless we are releasing water via constant release flow, we can cease draining now.
						if (!hasMoreWaterfallOutput)
						{
							// Calculate the total outflow of height based on the heavy rain drain rate.
							float heavyRainOutflow = heavyRainInflow * visited.Count;

							// Compute the volume we have stored in our puddles, in terms of group height.
							bool heavyRainDrainCompletesBasin = false;
							// Clamping to the whole volume means a small puddle empties
							// completely, and the factor below becomes zero instead of negative.
							if (heavyRainOutflow >= actualVolume)
							{
								// fix small heavy rain puddle issues
								heavyRainOutflow = actualVolume;
								heavyRainDrainCompletesBasin = true;
							}

							// Calculate the factor of inverse leak so that our "physical" water inflow can still
							// fill our high tiles with HEAVY_RAIN_INFLOW whenever it is currently being applied.
							float HeavyRainPreservedRestorationFactor = 1f - (heavyRainOutflow / actualVolume);

							// Divide the heavy rain losses between the waterfalls.
							float waterfallPerTile = heavyRainOutflow / uniqueWaterfalls;
							
							foreach (Tile vis in visited)
							{
								vis.draining = true;

								// Store the real physical losses.
								float originalVolume = vis.waterLevel + (vis.height - lowestHeight);

								// Compute this node's volume.
								float nodeVolume = lowestHeight - vis.height;
								float nodeVolumeOld = vis.waterLevel;

								// Set the water level to the old volume minus any drained volume.
								if (heavyRainDrainCompletesBasin)
								{
									// If we drain everything, just pour out what we have left and don't restore it based on our inflow.
									if (vis.height == lowestHeight)
									{
										vis.waterLevel = 0f;
										vis.postInflowLevel = 0f;
										// Tiles next to a same-height inflow keep hasWater set, so
										// the puddle can refill.
										if (!hasInflowValue)
										{
											vis.hasWater = false;
										}
									}
									else
									{
										vis.waterLevel = nodeVolume;
									}
								}
								else
								{
									// Apply our factor of inverse leak so that our "physical" water inflow can still
									// fill our high tiles with HEAVY_RAIN_INFLOW whenever it is currently being applied.
									vis.waterLevel = nodeVolume + (originalVolume * HeavyRainPreservedRestorationFactor);
								}

								// Account for the levels lost by heavy rain in our overall water levels for the group.
								vis.postInflowLevel += vis.waterLevel - nodeVolumeOld;
								// Draining can push postInflowLevel below zero, so it is clamped
								// at zero.
								vis.postInflowLevel = Mathf.Max(0f, vis.postInflowLevel);

								for (int a = 0; a < 6; a++)
								{
									IntVector2 offset = vis.coordinate + neighborOffsets[a];
									if (IsValidCoordinate(offset))
									{
										Tile neighbor = getTile(offset);
										// The drained water leaves as waterfall flow over every
										// open or lower edge, so it stays visible.
										if (neighbor.type == Tile.Type.None || neighbor.height + neighbor.waterLevel < vis.height) {
											vis.AddWaterfallFlow(waterfallPerTile, a, getWaterfallFlowFrames(vis, neighbor));
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	private void handleWaterFill()
	{
		// Reset.
		toVisit.Clear();

		// Add non-constant height tiles recessed deeper in a container below their neighbors without constant flows.
		foreach (Tile t in validTiles)
		{
			t.visited = false;
			t.fillHeight = 0;
			t.flagged = false;
			// Tiles that are already wet lower the useful height to one step below themselves.
			if (t.wet) minUsefulWaterHeight = Mathf.Min(minUsefulWaterHeight, t.height - 1);
		}

		// Each pass raises every sealed basin by one step. The fill depth is capped at
		// waterFlowFrames (10) passes.
		for (int iteration = 0; iteration < waterFlowFrames; iteration++)
		{
			bool foundSomething = false;

			// Pass 1: Discover puddles and see if they are complete.
			foreach (Tile t in validTiles)
			{
				if (!t.visited && t.fillHeight == iteration)
				{
					// Reset.
					toVisit.Push(t);
					visited.Clear();
					bool surrounded = true;

					while (toVisit.Count > 0)
					{
						Tile tile = toVisit.Pop();
						tile.visited = true;
						visited.Add(tile);

						for (int a = 0; a < 6; a++)
						{
							IntVector2 offset = tile.coordinate + neighborOffsets[a];
							if (!IsValidCoordinate(offset))
							{
								surrounded = false;
								continue;
							}
							Tile neighbor = getTile(offset);
							// A neighbor lower than this filled surface, or a missing neighbor,
							// means the basin leaks and will not be filled.
							if (neighbor.type == Tile.Type.None || (neighbor.height + neighbor.fillHeight < tile.height + tile.fillHeight))
							{
								surrounded = false;
								continue;
							}
							if (neighbor.height + neighbor.fillHeight == tile.height + tile.fillHeight && !neighbor.visited)
							{
								toVisit.Push(neighbor);
							}
						}
					}

					if (surrounded)
					{
						// We made the discovery, flood the lake.
						if (data.weather != LevelData.Weather.HeavyRain || (!LevelManager.Instance.editorMode && !LevelManager.Instance.batchSaving))
						{
							foreach (Tile tile in visited)
							{
								tile.flagged = true;
							}

							foundSomething = true;
						}
					}
				}
			}

			// Pass 2: Flood discovered puddles.
			if (!foundSomething) break;

			foreach (Tile t in validTiles)
			{
				if (t.flagged)
				{
					minUsefulWaterHeight = Mathf.Min(minUsefulWaterHeight, t.height);
					t.fillHeight += 1;
				}

				t.visited = false;
				t.flagged = false;
			}
		}

		// Handle heavy rain.
		if (data.weather == LevelData.Weather.HeavyRain && Environment.Instance.currentRainLevel > .5f) {
			foreach (Tile t in validTiles) {
				// Rain fills basins to just under their fill height, stopping 0.01 below it. For
				// example, fillHeight 2 fills to 1.99.
				if (t.fillHeight > 0 && t.waterLevel < t.fillHeight - waterThreshold) {
					t.waterLevel = Mathf.Min(t.fillHeight - waterThreshold, t.waterLevel + heavyRainInflow * Environment.Instance.currentRainLevel);
					t.hasWater = true;

					// Verify that this our condition is actually met.
					if (t.waterLevel < t.fillHeight - 0.825f)
					{
						stabilized = false;
					}
				}
			}
		}
	}

	private void fudgeConstantFlowWaterLevel()
	{
		foreach (Tile t in validTiles)
		{
			if (t.connectedToConstantFlow == false || t.hasWater == false)
			{
				continue;
			}

			// The level from before this step is restored, so this step's physical flow does not
			// raise constant-flow water.
			t.waterLevel = t.oldWaterLevel;
			int offset = t.fillHeight;
			bool hasWaterfall = false;
			for (int a = 0; a < 6; a++)
			{
				if (t.hasWaterfall[a])
				{
					hasWaterfall = true;	
				}
			}
			if (hasWaterfall)
			{
				// Suppress the undesired height rise of the constant flow bug.
				offset = 0;
			}
			// The target is 0.05 above the basin's fill depth. Draining lerps 1/15 of the gap per
			// step, and filling rises by at most 0.011 per step.
			float target = constantFlowWaterHeight + offset;
			
			if (target < t.waterLevel)
			{
				t.waterLevel = Mathf.Lerp(t.waterLevel, target, constantFlowDrainRate);
			}
			else
			{
				t.waterLevel = Mathf.Min(target, t.waterLevel + constantFlowFillInflow);
			}

			t.postInflowLevel = t.waterLevel;
		}
	}

	private void simulateWaterFlow()
	{
		foreach (Tile t in validTiles)
		{
			float baseWater = t.waterLevel;

			// Water transfer if it exists.
			if (t.hasWater)
			{
				// A tiny floor of water keeps a wet tile in the flow loop. Tiles marked as
				// draining are allowed to reach zero.
				if (t.waterLevel < 0.00001f && !t.draining)
				{
					t.waterLevel = 0.00001f;
				}
				float waterHeight = t.height + baseWater;
				float desiredFlowSum = 0f;

				// Fill inflow buffers.
				float waterfall = 1000f;
				int lowestNeighborIndex = 0;
				for (int a = 0; a < 6; a++)
				{
					IntVector2 offset = t.coordinate + neighborOffsets[a];
					// Missing or out-of-grid neighbors count as a surface at -1000, so water
					// always flows off the edge.
					float adjacentWaterHeight = -1000.0f;

					// Check the neighboring tile's post inflow level, as we have already flowed into it this iteration.
					if (IsValidCoordinate(offset))
					{
						Tile neighbor = getTile(offset.x, offset.y);
						if (neighbor.type != Tile.Type.None)
						{
							// postInflowLevel includes water already sent this step, so later
							// tiles see earlier transfers and do not overfill.
							adjacentWaterHeight = neighbor.height + neighbor.postInflowLevel;
						}
					}

					// Compute our desired outflow.
					if (adjacentWaterHeight < waterHeight)
					{
						desiredFlows[a] = calculateDesiredWaterFlow(baseWater, waterHeight, adjacentWaterHeight);
						desiredFlowSum += desiredFlows[a];
					}
					else
					{
						desiredFlows[a] = 0.0f;
					}

					// Track lowest neighbor in the event our output exceeds our relative headspace between levels.
					if (adjacentWaterHeight < waterfall)
					{
						waterfall = adjacentWaterHeight;
						lowestNeighborIndex = a;
					}
				}

				if (desiredFlowSum != 0.0f)
				{
					// Check how much headspace we actually have from the lowest neighbor (waterfall).
					// The multiplier for the flow rate avoids tiles with multiple outflows repeatedly
					// altering their neighbor's height, which causes differential convergence rates.
					float desiredFlowScaled = desiredFlows[lowestNeighborIndex];
					// Total flow is capped by the water present and by the drop to the lowest
					// neighbor, then scaled by 0.4. For example, with water 1, surface 5, one
					// neighbor at 4 and desired flow 0.5: min(0.5, min(1, 1 × 0.5)) × 0.4 = 0.2.
					float actualFlowSum = Mathf.Min(desiredFlowSum, Mathf.Min(baseWater,  (waterHeight - waterfall) * (1 - 0.5f * desiredFlowScaled / desiredFlowSum)));
						  actualFlowSum *= waterFlowRate;

					IntVector2 offset;
					Tile neighbor;
					int frames = waterFlowFrames;
					for (int a = 0; a < 6; a++)
					{
						if (desiredFlows[a] != 0.0f)
						{
							// Each direction gets a share in proportion to its desired flow.
							float individualFlow = actualFlowSum * (desiredFlows[a] / desiredFlowSum);
							offset = t.coordinate + neighborOffsets[a];

							if (IsValidCoordinate(offset))
							{
								neighbor = getTile(offset.x, offset.y);

								// Check if the target inflow exceeds our target tile's landing space, in which case we simulate waterfall.
								if (hasWaterfall(t, neighbor))
								{
									frames = getWaterfallFlowFrames(t, neighbor);
									if (t.connectedToConstantFlow && !simulationInitialized)
									{
										t.FillWaterfallFlow(individualFlow, a, frames);
										neighbor.FillFlow(individualFlow, a, waterFlowFrames);
									}
									else
									{
										t.AddWaterfallFlow(individualFlow, a, frames);
									}
								}
								else
								{
									frames = getFlowFrames(t, neighbor);
									if (neighbor.connectedToConstantFlow && !simulationInitialized)
									{
										neighbor.FillFlow(individualFlow, a, frames);
									}
									else
									{
										neighbor.AddFlow(individualFlow, a, frames);
									}
									// A zero-frame flow into a constant-flow body moves the water
									// immediately instead of through the buffers.
									if (neighbor.connectedToConstantFlow && frames == 0) {
										neighbor.waterLevel += individualFlow;
										t.waterLevel -= individualFlow;
										t.postInflowLevel -= individualFlow;
									}

									// Because flow between same-level neighbors happens instantaneously (freely eases around
									// the same level of high ground), we have to account for it in the tile's post inflow level.
									neighbor.postInflowLevel += individualFlow;
								}
							}
							else
							{
								// Add a waterfall at the edge of the grid, without affecting the height of a "neighbor" (notexist) tile.
								if (t.connectedToConstantFlow && !simulationInitialized)
								{
									t.FillWaterfallFlow(individualFlow, a, maxWaterfallFrames);
								}
								else
								{
									t.AddWaterfallFlow(individualFlow, a, maxWaterfallFrames);
								}
							}

							// Deduct flow actually outflowed by our height for this neighbor.
							t.AddFlow(-individualFlow, a, 0);
						}
					}
				}
			}
		}
	}

	private float calculateDesiredWaterFlow(float waterLevel, float waterHeight, float neighborWaterHeight)
	{
		// The desired flow is half the surface difference, because moving that much levels two
		// equal tiles. It is capped by the water actually present.
		return Mathf.Min(waterLevel, (waterHeight - neighborWaterHeight) * 0.5f);
	}

	public bool hasWaterfall(Tile sourceTile, Tile destinationTile)
	{
		if (destinationTile.type == Tile.Type.None)
		{
			return true;
		}
		return (destinationTile.height + destinationTile.postInflowLevel) < sourceTile.height;
	}

	public int getWaterfallFlowFrames(Tile sourceTile, Tile destinationTile, int extraHeight = 0)
	{
		if (destinationTile.type == Tile.Type.None)
		{
			return maxWaterfallFrames;
		}
		// The fall time is sqrt(drop / gravity) seconds at 60 steps per second. For example, a
		// drop of 3 gives sqrt(0.1) × 60 ≈ 18.97, rounded up to 19, and it is clamped to between 0
		// and 56.
		return Mathf.Clamp(Mathf.CeilToInt(Mathf.Sqrt(((sourceTile.height + extraHeight) - destinationTile.height) / gravity) * 60.0f), 0, maxWaterfallFrames);
	}

	public int getFlowFrames(Tile sourceTile, Tile destinationTile)
	{
		if (destinationTile.hasWater && sourceTile.hasWater)
		{
			// Flow between two tiles that both hold water is immediate. Flow into a dry tile takes
			// 10 steps.
			return 0;
		}
		return waterFlowFrames;
	}

	public void UpdateRipples() {
		foreach (Tile t in validTiles)
		{
			if (t.type != Tile.Type.None)
			{
				float totalMaxFlow = 0f;
				for (int a = 0; a < 6; a++)
				{
					float maxCumulativeFlow = t.SampleCumulativeFlow(a, 1f);
					if (t.connectedToConstantFlow) {
						maxCumulativeFlow *= 1.5f;
					}
					// Ripples jump up to a rising flow at once, but fade out gradually at 0.1 per
					// step.
					if (maxCumulativeFlow > t.flowRippleAmount[a])
					{
						t.flowRippleAmount[a] = maxCumulativeFlow;
					}
					else
					{
						t.flowRippleAmount[a] = Mathf.Lerp(t.flowRippleAmount[a], maxCumulativeFlow, rippleFlowLerpOut);
					}

					totalMaxFlow = Mathf.Max(totalMaxFlow, t.flowRippleAmount[a]);
				}

				// Handle the cast edge ripple amount to be proportional to an external water flow.
				if (totalMaxFlow > t.edgeRippleAmount) {
					t.edgeRippleAmount = Mathf.Lerp(t.edgeRippleAmount, totalMaxFlow, rippleEdgeLerpIn);
				} else {
					t.edgeRippleAmount = Mathf.Lerp(t.edgeRippleAmount, totalMaxFlow, rippleEdgeLerpOut);
				}

				float totalAudioFlow = totalMaxFlow + t.edgeRippleAmount * 0.5f;
				if (totalAudioFlow > 0f)
				{
					addAudioFlow(totalAudioFlow * audioRegularFlowMultiplier, t);
				}
			}
		}
	}

	private void resetAudioFlowInfo()
	{
		audioTotalFlow = 0f;
		audioTotalConstantFlow = 0f;
	}

	private void addAudioFlow(float flow, Tile tile)
	{
		if (flow <= 0f) return;

		if (tile.connectedToConstantFlow)
		{
			audioTotalConstantFlow += flow;
		}
		else
		{
			audioTotalFlow += flow;
		}
		// Blending by flow / running total keeps the position a flow-weighted average. For
		// example, flows of 1 then 1 give a midpoint.
		float t = flow / (tile.connectedToConstantFlow ? audioTotalConstantFlow : audioTotalFlow);

		Vector3 pos = hexPillars[arrayIndex(tile.coordinate)].transform.position;
		if (tile.connectedToConstantFlow)
		{
			audioAverageConstantFlowPosition = Vector3.Lerp(audioAverageConstantFlowPosition, pos, t);
		}
		else
		{
			audioAverageFlowPosition = Vector3.Lerp(audioAverageFlowPosition, pos, t);
		}
	}

	private bool SimulateWetness(bool removeOnly)
	{
		bool change = false;

		Tile playSoundTile = null;
		Tile bareRockSoundTile = null;

		// Loop through all tiles.
		foreach (Tile tile in validTiles)
		{
			bool isTileWet = false;

			// Tiles holding water, and HardRock, never count as wet.
			if (tile.hasWater || tile.type == Tile.Type.HardRock) {
				isTileWet = false;
			} else {
				// Check all six neighbors.
				for (int a = 0; a < 6; a++)
				{
					// Enforce bounds checking.
					IntVector2 offset = tile.coordinate + neighborOffsets[a];
					if (!IsValidCoordinate(offset))
					{
						continue;
					}

					// Don't visit tiles which don't exist.
					Tile neighbor = data.tiles[offset.x + offset.y * data.gridSize];
					if (neighbor.type == Tile.Type.None)
					{
						continue;
					}

					// A tile gets wet from water on a lower neighbor that reaches close enough to its top.
					if (neighbor.height >= minUsefulWaterHeight && tile.height - neighbor.height > 0 && neighbor.postInflowLevel > 0f)
					{
						// Relaxed check here to allow same layer 'recession'.
						if ((neighbor.height + neighbor.postInflowLevel > tile.height - 1.0f) || (((tile.hasBigMoss && neighbor.height + neighbor.postInflowLevel > tile.height - 2.0f) || tile.type == Tile.Type.Dirt)))
						{
							isTileWet = true;
						}
					}
				}
			}

			if (tile.wet != isTileWet)
			{
				// Play a sound for the first tile that becomes wet.
				if (!change && !removeOnly && isTileWet)
				{
					if (tile.mossy || tile.type != Tile.Type.Rock)
						GameEvents.puddleAbsorb.Trigger(tile, hexPillars[arrayIndex(tile.coordinate)].transform.position);
				}

				change = true;
			}

			if (!isTileWet)
			{
				// In remove-only mode, wetness is cleared only from bare rock. Mossy and other
				// tiles keep it.
				if (!removeOnly || (tile.type == Tile.Type.Rock && !tile.mossy))
				{
					tile.wet = false;
				}
			}
			else
			{
				if (!removeOnly)
				{
					if (!tile.wet)
					{
						if (tile.type == Tile.Type.Rock && !tile.mossy)
						{
							// Remember one bare rock tile and one other tile so we can play an absorb sound for each.
							bareRockSoundTile = tile;
						}
						else
						{
							playSoundTile = tile;
						}
					}
					tile.wet = true;
				}
			}

			tile.interactable = !tile.sunny && tile.wet;
			// Tiles in a constant-flow body stay pushable while their water is under 0.99, unless
			// they are sunny or HardRock.
			if (tile.connectedToConstantFlow && tile.postInflowLevel < 0.99f && !tile.sunny && tile.type != Tile.Type.HardRock)
			{
				tile.interactable = true;
			}
		}

		if (playSoundTile != null)
			GameEvents.puddleAbsorb.Trigger(playSoundTile, hexPillars[arrayIndex(playSoundTile.coordinate)].transform.position);

		if (bareRockSoundTile != null)
			GameEvents.puddleAbsorb.Trigger(bareRockSoundTile, hexPillars[arrayIndex(bareRockSoundTile.coordinate)].transform.position);


		return change;
	}

	private void SimulateMoss()
	{
		frameCounter--;
		// frameCounter counts down fixed steps between growth waves.
		if (frameCounter > 0)
		{
			return;
		}

		bool mossyTile = false;
		if (firstStateFrame)
		{
			AudioManager.instance.SyncAudioFixedTime();
			// The first wave only schedules the sound 29 steps ahead. The growth itself is applied
			// on the next pass, which lines up with it.
			mossyTile = CheckForMossGrowth(false, true, mossInitialFrameDelay);
			frameCounter = mossInitialFrameDelay;
		}
		else
		{
			mossyTile = CheckForMossGrowth(true, false, 0);
			// Growth is applied now, and the next wave's sound is scheduled 9 steps ahead.
			CheckForMossGrowth(false, true, mossSpreadFrames);
			frameCounter = mossSpreadFrames;
		}

		if (!mossyTile)
		{
			changeSimulationState(SimulationState.bigmoss);
			Debug.Log("Moss simulation stabilized");
		}
	}

	private bool CheckForMossGrowth(bool applyActions, bool scheduleEvent, int eventFrameDelay)
	{
		bool mossyTile = false;

		// Check for and act on mossification.
		foreach (Tile t in validTiles)
		{
			if (t.wet && !t.mossy)
			{
				for (int a = 0; a < 6; a++)
				{
					IntVector2 offset = t.coordinate + neighborOffsets[a];
					if (!IsValidCoordinate(offset))
					{
						continue;
					}

					// Don't visit tiles which don't exist.
					Tile neighbor = data.tiles[offset.x + offset.y * data.gridSize];

					if (neighbor.type == Tile.Type.None)
					{
						continue;
					}

					if (!neighbor.wet || !neighbor.mossy)
					{
						continue;
					}

					// Moss spreads from a wet mossy neighbor under these terrain rules. Equal
					// height always allows it.
					if (t.type == Tile.Type.Dirt && neighbor.type == Tile.Type.Dirt ||
						t.type == Tile.Type.Dirt && neighbor.height < t.height ||
						neighbor.type == Tile.Type.Dirt && neighbor.height > t.height ||
						neighbor.type == Tile.Type.Fertile && neighbor.hasBigMoss && neighbor.height == t.height + 1 ||
						t.height == neighbor.height)
					{
						// Notify of first mossy tile discovered.
						if (!mossyTile)
						{
							mossyTile = true;
							if (scheduleEvent)
							{
								float eventTime = Time.fixedTime + Time.fixedDeltaTime * eventFrameDelay;
								GameEvents.mossGrow.Trigger(t, hexPillars[arrayIndex(t.coordinate)].transform.position, eventTime);
							}
						}

						if (applyActions)
						{
							t.action = Tile.Action.GrowMoss;
						}
					}
				}
			}
		}

		// Apply actions and update model grass and particles.
		if (applyActions)
		{
			foreach (Tile t in validTiles)
			{
				if (t.action == Tile.Action.GrowMoss || t.action == Tile.Action.GrowBigMoss)
				{
					hexPillars[arrayIndex(t.coordinate)].CreateGrassParticles();
				}

				// Every tile's action is applied here, including tiles that have none.
				t.ApplyAction();
			}
		}

		return mossyTile;
	}

	private void SimulateBigMoss()
	{
		frameCounter--;
		if (frameCounter > 0)
		{
			return;
		}

		Tile toGrow = null;

		foreach (Tile t in validTiles)
		{
			if (t.type == Tile.Type.Fertile && t.mossy && t.wet && !t.hasBigMoss)
			{
				// Only the lowest growPriority candidate grows in each step.
				if (toGrow == null || t.growPriority < toGrow.growPriority)
				{
					toGrow = t;
				}
			}
		}

		frameCounter = plantGrowFrames;

		if (toGrow == null)
		{
			changeSimulationState(SimulationState.flowers);
			return;
		}

		// The first frame of this state only arms the 25-step delay.
		if (firstStateFrame) {
			return;
		}

		toGrow.action = Tile.Action.GrowBigMoss;
		toGrow.ApplyAction();
		HexPillar hexPillar = hexPillars[arrayIndex(toGrow.coordinate)];
		hexPillar.growBigMoss();
		bigMossGrewThisTurn = true;
		
		if (putBigMossDownOneThisTurn && toGrow.coordinate.x == lastPressedCoord.x && toGrow.coordinate.y == lastPressedCoord.y && data.weather != LevelData.Weather.Clear) {
			AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementID.UselessMove);
		}

		GameEvents.bigMossGrow.Trigger(toGrow, hexPillar.transform.position);

		// In heavy rain, the new big moss can change how water flows, so the simulation goes back
		// to water immediately.
		if (data.weather == LevelData.Weather.HeavyRain)
		{
			changeSimulationState(SimulationState.water);
			SimulateWater();
		}
		else
		{
			changeSimulationState(SimulationState.moss);
		}

	}

	public void onBigMossAnimationFinished(IntVector2 coord)
	{
		HexFallsCamera.Instance.ShouldRenderDepthShadows(true);

		foreach (Tile t in getNeighbors(coord))
		{
			hexPillars[arrayIndex(t.coordinate)].updateMeshesAndAO();
		}

		DepthShadowsMask.Instance.Refresh(hexPillars[arrayIndex(coord)].transform.position);
	}

	private void SimulateFlowers()
	{
		frameCounter--;
		if (frameCounter > 0)
		{
			return;
		}

		Tile toGrow = null;
		int unstableTiles = 0;
		Tile.Action action = Tile.Action.None;
		int flowerOpportunities = 0;

		// Find flowers to grow or kill.
		if (toGrow == null)
		{
			foreach (Tile t in validTiles)
			{
				if (t.wet && t.mossy && t.sunny && !t.hasFlower)
				{
					unstableTiles++;

					if (toGrow == null || t.growPriority < toGrow.growPriority)
					{
						toGrow = t;
						action = Tile.Action.GrowFlower;
					}
				}

				if (!t.wet && t.hasFlower)
				{
					flowerOpportunities++;
					unstableTiles++;
					if (toGrow == null || t.growPriority < toGrow.growPriority)
					{
						toGrow = t;
						action = Tile.Action.KillFlower;
					}
				}

				if (t.sunny && !t.hasFlower)
				{
					flowerOpportunities++;
				}
			}
		}


		frameCounter = plantGrowFrames;

		if (toGrow == null)
		{
			changeSimulationState(SimulationState.stabilized);
			return;
		}

		toGrow.action = action;
		toGrow.ApplyAction();

		if (action == Tile.Action.GrowFlower) {
			// flowerOpportunities counts sunny spots still without a flower. When it is 1, the
			// flower grown now completes the level.
			if (flowerOpportunities == 1) {
				complete = true;
				LevelManager.Instance.OnLevelComplete();
			}
			GameEvents.flowerGrow.Trigger(toGrow, hexPillars[arrayIndex(toGrow.coordinate)].transform.position);
			flowersBloomedThisTurn++;
			if (flowersBloomedThisTurn == 3) {
				AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementID.GrowThree);
			}
		} else if (action == Tile.Action.KillFlower) {
			// Killing a flower waits 48 steps before the next check.
			frameCounter = plantRegrowFrames;
			GameEvents.flowerDie.Trigger(toGrow, hexPillars[arrayIndex(toGrow.coordinate)].transform.position);
		}
		
		// If the tile just handled was the only unstable one, nothing is left to change.
		if (unstableTiles == 1)
		{
			changeSimulationState(SimulationState.stabilized);
			Debug.Log("Flower simulation stabilized");
		}
	}

	// ---------------------------------------------------------------------
	// Visualization.
	// ---------------------------------------------------------------------
	private void UpdateVisuals()
	{
		NoInteractableTiles = true;
		interactablePillar = null;
		for (int x = 0; x < data.gridSize; x++)
		{
			for (int y = 0; y < data.gridSize; y++)
			{
				Tile t = data.tiles[x + y * data.gridSize];
				if (t.type != Tile.Type.None)
				{
					// Update hex pillar visuals.
					HexPillar pillar = hexPillars[x + y * data.gridSize];
					// Every tile that is not None must have a pillar in hexPillars by this point.
					pillar.Refresh();

					if (t.interactable)
					{
						NoInteractableTiles = false;
						if (interactablePillar == null)
						{
							interactablePillar = pillar;
						}
					}
				}
			}
		}
	}

	// ---------------------------------------------------------------------
	// Input.
	// ---------------------------------------------------------------------
	private void UpdateInput()
	{
		// Ignore input if paused.
		if (LevelManager.Instance.paused)
		{
			// Buffering is off while paused, so clicks made during the pause are not replayed.
			InputManager.instance.SetBuffering(false);
			InputManager.instance.UpdateInput();
			return;
		}

		// Editor mode for building levels.
		if (LevelManager.Instance.editorMode)
		{
			UpdateInputEditorMode();
			Interactable = true;
			CanRestart = true;
			return;
		}

		if (LevelManager.Instance.testMode && Input.GetKeyDown(KeyCode.Escape))
		{
			LevelManager.Instance.EndTestLevel();
		}

		// Last level has no interaction, except level reset.
		if (LevelManager.Instance.onLastLevel == true)
		{
			InputManager.instance.SetBuffering(false);
			InputManager.instance.UpdateInput();
			return;
		}

		// Restart and undo.
		CanRestart = hasMadeMove;
		if (CanRestart)
		{
			if (Input.GetKeyDown(KeyCode.R)) LevelManager.Instance.UndoAll();
			else if (Input.GetKeyDown(KeyCode.Z) || Input.GetKeyDown(KeyCode.U) || Input.GetKeyDown(KeyCode.Backspace)) LevelManager.Instance.Undo();
		}

		// Disable innteraction unless the level state is stabilized.
		if (simulationState != SimulationState.stabilized || complete || HexFallsCamera.Instance.IsTransitioning || HexFallsCamera.Instance.waitingAboveLevel)
		{
			Interactable = false;
			// Input is buffered while unstable, so a press made during animation is applied once
			// the level settles.
			InputManager.instance.SetBuffering(true);
			InputManager.instance.UpdateInput();
			return;
		}

		// After getting stabilized level, checks if Tutorial should show next Screen
		InputManager.instance.UpdateInput();
		Interactable = true;
		
		if (LevelManager.Instance.tutorialState == LevelManager.TutorialState.CompleteWaiting) {
			LevelManager.Instance.tutorialState = LevelManager.TutorialState.Complete;
		}

		
		// Tile selection.
		if (InputManager.instance.Pressed() || InputManager.instance.bufferedPress || InputManager.instance.IsHovering())
		{
			updateSelection();
			wasAtMinHeight = false;

			if (selectedPillar != null)
			{
				selectionMarker.Refresh(selectedPillar.transform.position, selectionHeight, !InputManager.instance.Pressed());

				if (InputManager.instance.Pressed() || InputManager.instance.bufferedPress)
				{
					selectionMarker.gameObject.SetActive(true);
					selectionMarker.CreateClickEffect();
					
					if (InputManager.instance.Pressed()) {
						GameEvents.tilePressed.Trigger(selectedPillar.tile, selectedPillar.transform.position);
					}
				}
			}
		}

		// Push down.
		if ((InputManager.instance.Held() && !InputManager.instance.Pressed()) || InputManager.instance.Released() || InputManager.instance.bufferedPress || InputManager.instance.bufferedRelease)
		{
			if (selectedPillar != null)
			{
				Vector3 screenPos = InputManager.instance.bufferedRelease ? InputManager.instance.bufferedReleasePos : InputManager.instance.GetPointerPosition();
				Ray ray = Camera.main.ScreenPointToRay(screenPos);

				// Construct a plane at the hit point.
				Vector3 planeNormal = Camera.main.transform.TransformDirection(Vector3.forward);
				planeNormal.y = 0;
				planeNormal.Normalize();
				Plane plane = new Plane(planeNormal, selectionPosition);

				// Determine where the ray intersects the plane.
				float enter;
				plane.Raycast(ray, out enter);
				Vector3 hitPoint = ray.GetPoint(enter);

				// Compute hit height.
				float changeInHeight = Mathf.Max(0f, selectionPosition.y - hitPoint.y);
				// The drag is damped by h / (h + 0.25) for a mouse, or h / (h + 0.5) for touch.
				// For example, with h = 1 and a mouse, 80 % of the drag counts.
				changeInHeight *= selectionHeight / (selectionHeight + (InputManager.instance.usingTouch ? 0.5f : 0.25f));
				int hitHeight = Mathf.FloorToInt(changeInHeight / heightIncrement);
				changeInHeight = Mathf.Min(changeInHeight, selectionHeight * heightIncrement);
				hitHeight = Mathf.Min(hitHeight, selectionHeight);

				// Bind the preview of the pressed position to the actual hit height so player always
				// sees what they are going to end up doing.
				if (hitHeight == selectionHeight && (InputManager.instance.Released() || InputManager.instance.bufferedRelease))
				{
					LevelManager.Instance.PushUndoState(selectedPillar.tile, selectedPillar.transform.position, bigMossGrewThisTurn);
					bigMossGrewThisTurn = false;
					flowersBloomedThisTurn = 0;
					putBigMossDownOneThisTurn = false;

					// Set our preview to show we hit the bottom of the world to play the right animations.
					Vector3 pos = selectedPillar.transform.position;
					pos.y -= selectionHeight * heightIncrement;
					selectionMarker.Refresh(pos, 0, false);

					//Smash!
					selectionMarker.CreateSmashEffect();
					selectionMarker.gameObject.SetActive(false);
					GameEvents.tileMove.Trigger(selectedPillar.tile, selectedPillar.transform.position);

					// Remember this touch as last pressed.
					lastPressedCoord = selectedPillar.tile.coordinate;

					DepthShadowsMask.Instance.Refresh(selectedPillar.transform.position);

					// Update tile height.
					selectedPillar.tile.height -= selectionHeight;

					// Adjust waterfall buffers of neighbors to account for the change in height of this tile.
					for (int a = 0; a < 6; a++)
					{
						Tile t = selectedPillar.tile;
						IntVector2 offset = t.coordinate + neighborOffsets[a];
						if (IsValidCoordinate(offset))
						{
							Tile neighbor = getTile(offset);
							if (neighbor.hasWaterfallFlow)
							{
								// Waterfalls already falling onto this tile are shortened, so
								// their water does not arrive late.
								int oldFrames = getWaterfallFlowFrames(neighbor, t);
								int newFrames = getWaterfallFlowFrames(neighbor, t, -selectionHeight);
								// newFrames of 0 leaves the buffer as it is.
								if (oldFrames > newFrames && newFrames > 0)
								{
									neighbor.waterfallBuffers[(a + 3) % 6].BackUp(oldFrames - newFrames);
								}
							}
						}
					}

					if (LevelManager.Instance.tutorialState != LevelManager.TutorialState.Complete) {
						LevelManager.Instance.tutorialState = LevelManager.TutorialState.CompleteWaiting;
					}

					if (selectedPillar.tile.hasBigMoss)
					{
						selectedPillar.tile.hasBigMoss = false;
						selectedPillar.cancelBigMossAnimation();
						
						if (selectionHeight == 1) {
							putBigMossDownOneThisTurn = true;
						}
					}

					// Update visuals.
					selectedPillar.updateMeshesAndAO();
					HexFallsCamera.Instance.ShouldRenderDepthShadows(true);
					foreach (Tile t in getNeighbors(selectedPillar.coordinate))
					{
						hexPillars[arrayIndex(t.coordinate)].updateMeshesAndAO();
					}

					// Trigger simulation updates.
					changeSimulationState(SimulationState.water);

					// Clear the selection.
					selectedPillar = null;

					// Update move state.
					hasMadeMove = true;
				}
				else
				{
					// Animate down to position.
					Vector3 pos = selectedPillar.transform.position;
					pos.y -= changeInHeight;
					selectionMarker.Refresh(pos, selectionHeight * heightIncrement - changeInHeight, false, changeInHeight, true);
				}

				if (hitHeight == selectionHeight)
				{
					if (!wasAtMinHeight) {
						selectionMarker.CreateClickEffect();
						if (selectedPillar != null && !InputManager.instance.bufferedPress)
						{
							GameEvents.tileHitBottom.Trigger(selectedPillar.tile, selectedPillar.transform.position);
						}
					}
					
					wasAtMinHeight = true;
				}
				else
				{
					wasAtMinHeight = false;
				}
			}
		}

		// Cancel selection if not hovering, pressing or holding anything.
		if (!InputManager.instance.IsHovering() && !InputManager.instance.Pressed() && !InputManager.instance.Held() && !InputManager.instance.Released())
		{
			selectedPillar = null;
		}

		selectionMarker.gameObject.SetActive(selectedPillar != null);

		// Don't preserve buffers.
		InputManager.instance.SetBuffering(false);
	}

	private void updateSelection()
	{
		Vector3 screenPos = Vector3.zero; 
		if (InputManager.instance.bufferedPress)
		{
			screenPos = InputManager.instance.bufferedPressPos;
		}
		else if (InputManager.instance.bufferedRelease)
		{
			screenPos = InputManager.instance.bufferedReleasePos;
		}
		else
		{
			screenPos = InputManager.instance.GetPointerPosition();
		}

		Ray ray = Camera.main.ScreenPointToRay(screenPos);
		// A plain ray is tried first, then a 0.25 sphere, and on touch a 0.5 sphere.
		int count = Physics.RaycastNonAlloc(ray, hits, Camera.main.farClipPlane);
		if (UpdateSelection(ray, hits, count))
		{
			return;
		}

		count = Physics.SphereCastNonAlloc(ray, 0.25f, hits, Camera.main.farClipPlane);
		if (UpdateSelection(ray, hits, count))
		{
			return;
		}

		// Sphere cast was not able to locate the world using smaller regions around the center of the touch.
		// Check for a larger sphere radius in case the player touched near the center, but missed the narrower geometry due to depth, etc.
		if (InputManager.instance.usingTouch)
		{
			count = Physics.SphereCastNonAlloc(ray, 0.5f, hits, Camera.main.farClipPlane);
			UpdateSelection(ray, hits, count);
		}
	}

	private bool UpdateSelection(Ray ray, RaycastHit[] hits, int numHits)
	{
		selectedPillar = null;

		if (numHits == 0)
		{
			return false;
		}

		// First try the nearest hit on any surface.
		RaycastHit nearestHit = hits[0];
		float minDistance = float.MaxValue;
		for (int hitIndex = 0; hitIndex < numHits; hitIndex++)
		{
			if (hits[hitIndex].distance < minDistance)
			{
				minDistance = hits[hitIndex].distance;
				nearestHit = hits[hitIndex];
			}
		}
		if (UpdateSelection(ray, nearestHit, false))
		{
			return true;
		}

		// Otherwise settle for top surfaces.
		for (int hitIndex = 0; hitIndex < numHits; hitIndex++)
		{
			if (UpdateSelection(ray, hits[hitIndex], true))
			{
				return true;
			}
		}
		return false;
	}

	private bool UpdateSelection(Ray ray, RaycastHit hit, bool topOnly)
	{
		// Get the selected pillar.
		HexPillarRaycastTarget target = hit.collider.GetComponent<HexPillarRaycastTarget>();

		// Skip side surfaces if only top surfaces are accepted.
		if (target.top == false && topOnly == true)
		{
			return false;
		}
		HexPillar pillar = target.hexpillar;
		Tile tile = getTile(pillar.coordinate);
		if (!tile.interactable)
		{
			return false;
		}

		// This is a hack to avoid flowers below the level being highlighted.
		if (HexFallsCamera.Instance.camera.WorldToViewportPoint(pillar.transform.position).y > 1.0f)
		{
			return false;
		}

		// Compute neighbor heights to see if higher tiles exist.
		int minValidHeightDifference = 1;
		bool higherThanOwnLayerAvailable = false;
		int minHigherLayerAvailable = int.MaxValue;
		int maxAvailable = 1;
		for (int a = 0; a < 6; a++)
		{
			IntVector2 offset = tile.coordinate + neighborOffsets[a];
			if (IsValidCoordinate(offset))
			{
				Tile neighbor = data.tiles[offset.x + offset.y * data.gridSize];
				if (neighbor.type != Tile.Type.None)
				{
					int layerDifference = tile.height - neighbor.height;
					if (layerDifference > 0 && neighbor.postInflowLevel > 0f)
					{
						// Relaxed a little bit so tiles can still be pushed when water level is slightly below.
						if ((neighbor.height + neighbor.postInflowLevel > tile.height - 1.0f) || (((tile.hasBigMoss && neighbor.height + neighbor.postInflowLevel > tile.height - 2.0f) || tile.type == Tile.Type.Dirt)))
						{
							// The nearest higher neighbor whose water reaches this tile sets the
							// depth. Otherwise the deepest such neighbor does.
							if (layerDifference >= minValidHeightDifference && layerDifference < minHigherLayerAvailable)
							{
								minHigherLayerAvailable = layerDifference;
								higherThanOwnLayerAvailable = true;
							}
							if (layerDifference > maxAvailable)
							{
								maxAvailable = layerDifference;
							}
						}
					}
				}
			}
		}

		// If we have a neighbor above, select as much as that goes up, if not select all the way to the bottom.
		selectionHeight = higherThanOwnLayerAvailable ? minHigherLayerAvailable : maxAvailable;

		// Rock tiles and tiles without big moss can only be pushed down by one.
		if (tile.type == Tile.Type.Rock || !tile.hasBigMoss) {
			selectionHeight = 1;
		}
		
		selectedPillar = pillar;
		// The drag plane for this selection is anchored at the surface point that was hit.
		selectionPosition = ray.origin + ray.direction * hit.distance;
		return true;
	}

	private void UpdateInputEditorMode()
	{
		NextLevelButton.Instance.Disable();
		// The editor works on the level itself, not on the title view from above it.
		if (HexFallsCamera.Instance.waitingAboveLevel)
		{
			Title.Instance.Hide();
			HexFallsCamera.Instance.CancelTransition();
		}

		// Screen navigation.
		if (ScreenManager.instance.currentScreen.id == UiScreen.Id.EditorLevelSelect)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				ScreenManager.instance.SetScreen(UiScreen.Id.EditorTools);
			}
			return;
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			ScreenManager.instance.SetScreen(UiScreen.Id.EditorLevelSelect);
		}

		// Create non-selected flat or random levels.
		if (Input.GetKeyDown(KeyCode.Alpha9)) InitializeEmptyHex();
		if (Input.GetKeyDown(KeyCode.Alpha8)) InitializeRandomHex();
		
		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			LevelManager.Instance.editMode = LevelManager.EditMode.Manipulate;
		}
		if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			LevelManager.Instance.editMode = LevelManager.EditMode.Paint;
		}
		if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			LevelManager.Instance.editMode = LevelManager.EditMode.Water;
		}
		if (Input.GetKeyDown(KeyCode.W)) {
			// The weather cycles through its three values.
			data.weather = (LevelData.Weather) (((int) data.weather + 1) % 3);
			Debug.Log(data.weather);
		}

		// Camera controls.
		if (Input.GetKey(KeyCode.Equals)) {
			// Zoom is kept within 1.0 to 1.5, changing at 0.25 per second.
			data.zoom = Mathf.Min(1.5f, data.zoom + Time.deltaTime * 0.25f);
		}
		if (Input.GetKey(KeyCode.Minus)) {
			data.zoom = Mathf.Max(1.0f, data.zoom - Time.deltaTime * 0.25f);
		}
		if (Input.GetKey(KeyCode.UpArrow)) {
			data.offset.y -= Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.DownArrow)) {
			data.offset.y += Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.LeftArrow)) {
			data.offset.x += Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.RightArrow)) {
			data.offset.x -= Time.deltaTime;
		}

		// Handle pointer events overriding the UI.
		if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
		{
			return;
		}

		// Handle editating mode.
		switch (LevelManager.Instance.editMode)
		{
			case LevelManager.EditMode.Manipulate:
				UpdateManipulate();
				break;
			case LevelManager.EditMode.Paint:
				UpdatePaint();
				break;
			case LevelManager.EditMode.Water:
				UpdateEditWater();
				break;
			case LevelManager.EditMode.Flowers:
				UpdateEditFlowers();
				break;
		}

		// Update visuals.
		foreach (HexPillar hexpillar in hexPillars)
		{
			if (hexpillar != null) hexpillar.updateMeshesAndAO();
		}

		HexFallsCamera.Instance.ShouldRenderDepthShadows(false);
	}

	private void UpdateEditorRaycastInfo()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;

		editRaycastHit = Physics.Raycast(ray, out hit);
		if (editRaycastHit)
		{
			// Get the selected pillar.
			HexPillarRaycastTarget target = hit.collider.GetComponent<HexPillarRaycastTarget>();
			clickedPillar = target.hexpillar;
			clickWorldPos = hit.point;
			clickedTile = tiles[arrayIndex(clickedPillar.coordinate)];
			clickedTileHeight = clickedTile.height;
			clickedTop = target.top;

			// Compute the next tile over in the correct axis.
			Vector3 clickOffset = clickWorldPos - clickedPillar.transform.position;
			// Stepping 1.1 times the hit offset away from the pillar centre lands in the
			// neighboring hex on the side that was clicked.
			IntVector2 cardinalGridPos = worldToGridPos(clickedPillar.transform.position + clickOffset * 1.1f - transform.position);
			IntVector2 adjacentClickOffset = cardinalGridPos - clickedPillar.coordinate;
			clickedAxis = offsetToAxis(adjacentClickOffset);
			adjacentTileToClicked = tiles[arrayIndex(cardinalGridPos)];
			adjacentClickHeightFine = (clickWorldPos.y - transform.position.y) / heightIncrement;
			// Rounding up places new tiles and water at the step just above the click.
			adjacentClickHeight = Mathf.CeilToInt((clickWorldPos.y - transform.position.y) / heightIncrement);
			adjacentWorldPos = gridToWorldPos(cardinalGridPos) + transform.position;
			adjacentWorldPos.y = transform.position.y + adjacentClickHeight * heightIncrement;
			adjacentWorldPosFine = gridToWorldPos(cardinalGridPos) + transform.position;
			adjacentWorldPosFine.y = transform.position.y + adjacentClickHeightFine * heightIncrement;
		}
	}

	private void UpdateManipulate()
	{
		if (manipulateState != ManipulateState.None)
		{
			selectionMarker.gameObject.SetActive(false);
		}
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		switch (manipulateState)
		{
			case ManipulateState.None:
				UpdateEditorRaycastInfo();
				if (!editRaycastHit)
				{
					selectionMarker.gameObject.SetActive(false);
					return;
				}

				// Selection preview.
				selectionMarker.gameObject.SetActive(true);
				selectionMarker.Refresh(clickedPillar.transform.position, 100, false);

				if (Input.GetKey(KeyCode.LeftControl))
				{
					// Flatten.
					if (clickedTop)
					{
						if (Input.GetMouseButtonDown(0))
						{
							manipulateState = ManipulateState.Flatten;
						}
					}
					else
					{
						selectionMarker.Refresh(adjacentWorldPos, 100, false);
						if (Input.GetMouseButtonDown(0))
						{
							manipulateState = ManipulateState.Flatten;
							clickedTile = adjacentTileToClicked;
							clickedTile.height = adjacentClickHeight;

							// Create the sidewall if needed.
							if (clickedTile.type == Tile.Type.None)
							{
								clickedTile.type = Tile.Type.Rock;
								CreateHexPillar(clickedTile.coordinate);
							}
							HexPillar newPillar = hexPillars[arrayIndex(clickedTile.coordinate)];
							clickedPillar = newPillar;
							newPillar.Refresh();
							clickWorldPos = newPillar.transform.position;
						}
					}
				}
				else if (Input.GetMouseButtonDown(0))
				{
					if (Input.GetKey(KeyCode.LeftAlt))
					{
						manipulateState = ManipulateState.Move;
						amountMoved = new IntVector2(0, 0);
					}
					else if (Input.GetKey(KeyCode.Tab))
					{
						manipulateState = ManipulateState.MaxHeight;
					}
					else
					{
						// Raise / lower.
						manipulateState = ManipulateState.RaiseLower;
						if (Input.GetKey(KeyCode.LeftShift))
						{
							editGroup = true;
							// The group is captured at mouse-down, so dragging moves the whole
							// original plateau together.
							clickedHeightGroup = getSameHeightGroup(clickedPillar.coordinate);
						}
						else
						{
							editGroup = false;
						}
					}
				}
				else if (Input.GetMouseButtonDown(1))
				{
					manipulateState = ManipulateState.Erase;
					toErase = new HashSet<HexPillar>();
				}

				break;
			case ManipulateState.RaiseLower:
				// Mouse-up turns off editing.
				if (!Input.GetMouseButton(0))
				{
					manipulateState = ManipulateState.None;
				}

				// Construct a plane at the hit point.
				Vector3 planeNormal = Camera.main.transform.TransformDirection(Vector3.forward);
				planeNormal.y = 0;
				planeNormal.Normalize();
				Plane plane = new Plane(planeNormal, clickWorldPos);

				// Determine where the ray intersects the plane.
				float enter;
				plane.Raycast(ray, out enter);
				Vector3 hitPoint = ray.GetPoint(enter);

				// Compute hit height.
				int hitHeight = Mathf.RoundToInt((hitPoint.y - clickWorldPos.y) / heightIncrement);

				// Set new height.
				int finalHitHeight = clickedTileHeight + hitHeight;

				// Only edit groups in raise / lower mode.
				if (editGroup)
				{
					foreach (Tile t in clickedHeightGroup)
					{
						t.height = finalHitHeight;
						hexPillars[arrayIndex(t.coordinate)].Refresh();
					}
				}
				else
				{
					tiles[arrayIndex(clickedPillar.coordinate)].height = finalHitHeight;
					clickedPillar.Refresh();
				}

				break;
			case ManipulateState.Flatten:
				// Mouse-up turns off editing.
				if (!Input.GetMouseButton(0))
				{
					manipulateState = ManipulateState.None;
				}

				// Construct a plane at the hit point.
				Plane flatPlane = new Plane(Vector3.up, clickWorldPos);
				float flatEnter;
				flatPlane.Raycast(ray, out flatEnter);
				Vector3 flatHitPoint = ray.GetPoint(flatEnter);
				flatHitPoint -= transform.position;

				// Find where our mouse is on the virtual, flat plane.
				IntVector2 flatGridPos = worldToGridPos(flatHitPoint);
				Tile tile = tiles[arrayIndex(flatGridPos)];

				// Apply the new height, creating it if needed.
				tile.height = clickedTile.height;
				if (tile.type == Tile.Type.None)
				{
					tile.type = Tile.Type.Rock;
					CreateHexPillar(flatGridPos);
				}

				break;
			case ManipulateState.Move:
				// Mouse-up turns off editing.
				if (!Input.GetMouseButton(0))
				{
					manipulateState = ManipulateState.None;
				}

				// Construct a plane at the hit point.
				Plane movePlane = new Plane(Vector3.up, clickWorldPos);
				float moveEnter;
				movePlane.Raycast(ray, out moveEnter);
				Vector3 moveHitPoint = ray.GetPoint(moveEnter);
				moveHitPoint -= transform.position;

				// Find grid coordinates.
				IntVector2 moveGridPos = worldToGridPos(moveHitPoint) - clickedTile.coordinate;
				
				// Make sure this is a different tile.
				IntVector2 delta = moveGridPos - amountMoved;
				if (delta.x != 0 || delta.y != 0)
				{
					// Execute move.
					Tile[] oldTiles = tiles.Clone() as Tile[];
					for (int x = 0; x < gridSize; x++)
					{
						for (int y = 0; y < gridSize; y++)
						{
							tiles[arrayIndex(x, y)] = new Tile();
							IntVector2 c = new IntVector2(x, y) - delta;
							// Cells whose source falls outside the grid become empty tiles.
							if (IsValidCoordinate(c))
							{
								tiles[arrayIndex(x, y)].copy(oldTiles[arrayIndex(c)]);
							}
							tiles[arrayIndex(x, y)].coordinate = new IntVector2(x, y);
						}
					}

					// Pillars are rebuilt from scratch, because every tile object was replaced.
					CreateHexPillars();
				}
				
				// Update.
				amountMoved = moveGridPos;

				break;
			case ManipulateState.Erase:
				UpdateEditorRaycastInfo();
				if (editRaycastHit)
				{
					// Each pillar is erased once per stroke. The objects are destroyed only when
					// the button is released.
					if (!toErase.Contains(clickedPillar))
					{
						clickedTile.type = Tile.Type.None;
						clickedTile.height = 0;
						toErase.Add(clickedPillar);

						// Change hovering visuals.
						clickedPillar.top.material = selectionMarker.top.material;
						foreach (Renderer r in clickedPillar.sides)
						{
							r.material = selectionMarker.sides.material;
						}
					}
				}

				// End deletion on right mouse button release.
				if (!Input.GetMouseButton(1))
				{
					manipulateState = ManipulateState.None;
					foreach(HexPillar pillar in toErase)
					{
						Destroy(pillar.gameObject);
					}
					toErase.Clear();
				}
				break;
			case ManipulateState.MaxHeight:
				UpdateEditorRaycastInfo();
				if (editRaycastHit)
				{
					// MaxHeight sets tiles to 200, which is far above any normal tile.
					clickedTile.height = 200;
					selectionMarker.gameObject.SetActive(true);
					selectionMarker.Refresh(clickedPillar.transform.position, 100, false);
				}
				if (!Input.GetMouseButton(0))
				{
					manipulateState = ManipulateState.None;
				}
				break;
		}
	}

	private void UpdatePaint()
	{
		UpdateEditorRaycastInfo();
		selectionMarker.gameObject.SetActive(false);
		if (!editRaycastHit)
		{
			return;
		}

		// Apply action.
		if (Input.GetMouseButton(0) && Input.GetKey(KeyCode.LeftControl))
		{
			clickedTile.type = Tile.Type.Fertile;
			clickedPillar.Refresh();
		}
		else if (Input.GetMouseButton(0) && Input.GetKey(KeyCode.LeftShift))
		{
			clickedTile.type = Tile.Type.HardRock;
			clickedPillar.Refresh();
		}
		else if (Input.GetMouseButton(0))
		{
			clickedTile.mossy = true;
			clickedPillar.Refresh();
		}
		else if (Input.GetMouseButton(1))
		{
			clickedTile.mossy = false;
			clickedTile.type = Tile.Type.Rock;
			clickedTile.hasBigMoss = false;
			clickedPillar.Refresh();
		}
		else
		{
			// Selection preview.
			selectionMarker.gameObject.SetActive(true);
			selectionMarker.Refresh(clickedPillar.transform.position, Input.GetKey(KeyCode.LeftControl) ? 0 : 100, false);
		}
	}

	private void UpdateEditWater()
	{
		UpdateEditorRaycastInfo();
		if (!editRaycastHit)
		{
			selectionMarker.gameObject.SetActive(false);
			return;
		}

		// Selection preview.
		selectionMarker.gameObject.SetActive(true);
		selectionMarker.Refresh(clickedPillar.transform.position, 100, false);
		
		if (clickedTop)
		{
			if (Input.GetMouseButton(1))
			{
				clickedTile.ResetFlow();
				clickedTile.waterLevel = 0;
				clickedTile.hasWater = false;
			}
		}
		else
		{
			selectionMarker.Refresh(adjacentWorldPosFine, 100, false);

			// Add water or flow sources.
			if (Input.GetMouseButton(0))
			{
				if (Input.GetKey(KeyCode.LeftControl))
				{
					// Place a constant flow.
					if (Input.GetKey(KeyCode.LeftShift))
					{
						// Fountain case: flow towards every lower or missing neighbor.
						for (int a = 0; a < 6; a++)
						{
							IntVector2 offset = clickedTile.coordinate + neighborOffsets[a];
							if (IsValidCoordinate(offset))
							{
								Tile neighbor = getTile(offset);
								if (neighbor.type == Tile.Type.None || neighbor.height < clickedTile.height) {
									// Fountain strength is a tenth of the click height above the
									// adjacent tile.
									clickedTile.AddConstantFlow((adjacentClickHeightFine - adjacentTileToClicked.height) / 10, a);
								}
							}
						}
					}
					else
					{
						clickedTile.AddConstantFlow((adjacentClickHeightFine - adjacentTileToClicked.height) / 10, clickedAxis);
					}
				}
				else
				{
					// Set the adjacent tile in this height range.
					adjacentTileToClicked.waterLevel = adjacentClickHeightFine - adjacentTileToClicked.height;
					adjacentTileToClicked.hasWater = true;
				}
			}
			else if (Input.GetMouseButton(1))
			{
				// Drain the next tile over and remove constant flows.
				adjacentTileToClicked.waterLevel = 0;
				for (int a = 0; a < 6; a++)
				{
					clickedTile.constantFlows[a] = 0;
				}
				adjacentTileToClicked.hasWater = false;
			}
		}
	}

	private void UpdateEditFlowers()
	{
		UpdateEditorRaycastInfo();
		selectionMarker.gameObject.SetActive(false);
		if (!editRaycastHit)
		{
			return;
		}

		// Apply action.
		if (Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftControl))
		{

		}
		else if (Input.GetMouseButtonDown(0) && Input.GetKey(KeyCode.LeftShift))
		{
			
		}
		else if (Input.GetMouseButtonDown(0))
		{
			
		}
		else if (Input.GetMouseButton(1))
		{
			clickedTile.sunny = false;
			clickedTile.flowerData = new FlowerData[0];
			clickedTile.hasFlower = false;
			clickedPillar.Refresh();
		}
		else
		{
			// Selection preview.
			selectionMarker.gameObject.SetActive(true);
			selectionMarker.Refresh(clickedPillar.transform.position, Input.GetKey(KeyCode.LeftControl) ? 0 : 100, false);
		}
	}
}
