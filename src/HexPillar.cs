/*
 * Drives how one hex pillar looks, based on its Tile model. Each Refresh call picks the top and
 * side materials, ramps a wetness value, and shows or hides the water and waterfall objects. It
 * also spawns the flower and grass, feeds the puddle animator, sets the highlight and makes rain
 * splashes. updateMeshesAndAO rebuilds the side walls and the vertex-colour occlusion from the
 * heights of the neighbouring tiles. updateWater and updateWaterfalls rewrite their meshes vertex
 * by vertex through getVertexInfo, using static scratch arrays that every pillar shares. Within
 * Refresh, hasWaterEdge is cleared first, then filled during updateWater, and only then read by
 * updateWaterfalls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HexPillar : MonoBehaviour
{
	void Awake ()
	{	
	}
	
	/// <summary>
	/// Stays true until the end of the first Refresh, and Reset sets it back. While it is true,
	/// wetness snaps to 1, the wet puddle animations jump to their end, and grass is created with
	/// this flag.
	/// </summary>
	private bool firstRefresh = true;
	
	void Start ()
	{
		// Gives each pillar's puddle animator its own speed, from 1.33^-1 (about 0.75) up to 1.33.
		puddle.speed = Mathf.Pow(1.33f, Random.Range(-1f, 1f));
	}
	
	public Material rockMaterial, rockSideMaterial, dirtMaterial, dirtSideMaterial, sunnyRockMaterial, mossyRockMaterial, sunnyMossyRockMaterial, mossyDirtMaterial, mossyDirtMaterialNoShadows, sunlitPuddleMaterial, hardRockMaterial;

	public Material waterfallMaterial;
	public Material simplifiedWaterfallMaterial;
	public Material ultraSimpleWaterfallMaterial;
	public Material ultraSimpleWaterMaterial;
	/// <summary>
	/// Wetness moves across 0..1 in this many seconds, a rate of 2 per second, or 8 per second
	/// right after an undo.
	/// </summary>
	const float wetnessChangeTime = .5f;

	public Material waterMaterial;
	public Material waterPoolMaterial;
	/// <summary>
	/// World units per tile height step. It is used for the pillar position, the side wall heights
	/// and the conversion of water heights.
	/// </summary>
	public static float pillarHeight = .375f;
	/// <summary>
	/// Once a tile has water, the water surface vertices never sit lower than this.
	/// </summary>
	const float minWaterHeight = .0075f;
	const float waterfallDisplacement = 3;
	const float baseWaterRipple = .08f;
	const float rainExtraRipple = .2f;
	const float maxWaterRipple = 1f;
	const float waterfallRipple = .75f;
	/// <summary>
	/// Scales tile.flowRippleAmount before the ripple channel is clamped to 1.
	/// </summary>
	const float rippleFlowMultiplier = 6;
	const float edgeWaterRipple = 6;
	const float rippleFadeHeight = .05f;

    public Level level;
    public Tile tile;
	
	public Renderer top;
	public MeshFilter topMesh;
	public Renderer[] sides;
	public MeshFilter[] sidesMeshes;
	public Renderer[] bigMossSides;
	public GameObject bigMossSideObject;
	public MeshFilter[] bigMossSideMeshes;
	public Animator bigMoss;
	public Renderer lines;
	public Renderer highlight;
	public Renderer highlightCenter;
	public Transform water;
	public MeshFilter waterTop;
	public MeshFilter[] waterFalls;
	public MeshRenderer[] waterFallRenderers;
	public Transform waterFallsParent;
	public GameObject sunbeam;
	
	public Flower flower;
	public Grass grass;
	
	public Animator puddle;
	public Renderer puddleRenderer;
	public Renderer wetSpotRenderer;
	public Renderer wetSpot2Renderer;
	
	public WetSpot wetSpot;
	
	/// <summary>
	/// The last materials assigned, cached so that Refresh only reassigns them when they change.
	/// The top cache also tells when the top material has just switched.
	/// </summary>
	Material topSharedMaterial;
	Material sideSharedMaterial;

	public IntVector2 coordinate;
	
	/// <summary>
	/// Kept between 0 and 1 and changed by a small step on each Refresh.
	/// </summary>
	float wetness;
	/// <summary>
	/// Once set, _Wetness keeps being written even after wetness reaches 0, so the top material
	/// ends at the dry value.
	/// </summary>
	bool hasBeenWet;
	/// <summary>
	/// If a waterfall's peak ripple stays below this value, it uses the simplified material.
	/// </summary>
	const float waterfallSimplifiedThreshold = .0404f;

	public float Wetness
	{
		get
		{
			return wetness;
		}
	}

	/// <summary>
	/// When true, the next Refresh hides the water without the Absorb trigger. Refresh clears the
	/// flag after the water step.
	/// </summary>
	public bool undo
	{
		get;
		set;
	}
	
	/// <summary>
	/// Puts the pillar back to its pre-first-refresh state: grass and flower destroyed, wetness
	/// zero, both puddle layers waiting, water hidden, moss cleared. hasBeenWet and the cached
	/// materials are kept.
	/// </summary>
	public void Reset()
	{
		firstRefresh = true;
		if(grass != null)
		{
			Destroy(grass.gameObject);
			grass = null;
		}
		if(flower != null)
		{
			Destroy(flower.gameObject);
			flower = null;
		}
		wetness = 0;
		puddle.Play("wetSpotWaitRock", 0, 0f);
		puddle.Play("puddleWait", 1, 0f);
		water.gameObject.SetActive(false);
		hasMoss = false;
		cancelBigMossAnimation();
	}
	public void Undo()
	{
		cancelBigMossAnimation();
	}
	/// <summary>
	/// Acts only while the animator is enabled. Update(0f) applies the Idle pose at once, so the
	/// animator is left in that pose when it is disabled.
	/// </summary>
	public void cancelBigMossAnimation()
	{
		if(bigMoss.enabled)
		{
			bigMossAnimationPlaying = false;
			bigMoss.Play("Idle", 0, 0f);
			bigMoss.Update(0f);
			bigMoss.enabled = false;
		}
	}
	/// <summary>
	/// Wetness moves by Time.deltaTime on each call, and rain rolls once per call, so both rates
	/// assume one call per frame.
	/// </summary>
	public void Refresh()
	{		
		// The tile at x-1 decides the height of the lines object.
		IntVector2 previousTileCoordinate = tile.coordinate;
		previousTileCoordinate.x--;
		
		// For 0.25 s after an undo, wetness changes four times faster and puddles play eight times
		// faster.
		bool undoing = Time.time-LevelManager.Instance.lastUndoTime < .25f;
		float wetnessChangeRate = 1/wetnessChangeTime * (undoing?4:1);
		
		Tile previousTile = null;
		
		if(level.IsValidCoordinate(previousTileCoordinate))
			previousTile = level.getTile(previousTileCoordinate);
		
		// With no neighbour, or an empty one, the lines are stretched 100 units tall. If the
		// neighbour is higher they are hidden. Otherwise they span the height gap; for example,
		// deltaH 2 gives 0.75.
		if(previousTile == null || previousTile.type == Tile.Type.None)
		{
			lines.transform.localScale = new Vector3(1, 100, 1);
			lines.gameObject.SetActive(true);
		}
		else 
		{
			int deltaH = tile.height - previousTile.height;
			if(deltaH < 0)
			{
				lines.gameObject.SetActive(false);
			}
			else
			{
				lines.transform.localScale = new Vector3(1, deltaH * pillarHeight, 1);
				lines.gameObject.SetActive(true);
			}
		}
		var pos = transform.localPosition;
		// The position is written only when the height has changed.
		if(pos.y != tile.height * pillarHeight)
		{
			pos.y = tile.height * pillarHeight;
			transform.localPosition = pos;
		}
		
		// A tile that stops being mossy keeps its moss while it is still drying and not wet. The
		// moss goes only once wetness reaches 0 or the tile turns wet again.
		if(tile.mossy)
		{
			hasMoss = true;
		}
		else if(wetness == 0 || tile.wet)
		{
			hasMoss = false;
		}
		
		Material topMaterial;
		Material sideMaterial;

		switch(tile.type)
		{
		// Any type not listed, including Dirt and Seismic, uses the rock materials.
		default:
		case Tile.Type.Rock:
			if(tile.sunny)
			{
				if(hasMoss)
				{
					topMaterial = sunnyMossyRockMaterial;
				}
				else
				{
					topMaterial = sunnyRockMaterial;
				}
				sideMaterial = rockSideMaterial;
			}
			else
			{
				if(hasMoss)
				{
					topMaterial = mossyRockMaterial;
				}
				else
				{
					topMaterial = rockMaterial;
				}
				sideMaterial = rockSideMaterial;
			}
			break;
		case Tile.Type.Fertile:
			if(hasMoss) 
			{
				// The NoShadows variant is used only while the big moss grow animation runs.
				topMaterial = bigMossAnimationPlaying?mossyDirtMaterialNoShadows : mossyDirtMaterial;
			}
			else 
			{
				topMaterial = dirtMaterial;
			}
			sideMaterial = dirtSideMaterial;
			break;
		case Tile.Type.HardRock:
			topMaterial = hardRockMaterial;
			sideMaterial = hardRockMaterial;
			break;
		}

		// This is compared against the cache before the cache is updated, so it is true only in
		// the Refresh where the top material switches.
		bool shouldUpdateMaterial = topMaterial != topSharedMaterial;

		// Because && binds tighter than ||, bare Rock and Seismic tiles never ramp wetness unless
		// they are mossy. After the step, a first refresh snaps wetness to 1. A material switch
		// instead restarts it at 0.66 on Fertile tiles without big moss, or at 0.5 on others.
		if(tile.wet && (tile.type != Tile.Type.Rock && tile.type != Tile.Type.Seismic || tile.mossy))
		{
				wetness = Mathf.Min(1, wetness + Time.deltaTime*wetnessChangeRate);
				if(firstRefresh)
					wetness = 1f;
				else if(shouldUpdateMaterial)
				{
					if(tile.type == Tile.Type.Fertile)
					{
						if(!tile.hasBigMoss)
							wetness = 0.66f;
					}
					else
						wetness = .5f;
				}
		}
		else
		{
			// When the tile is not wet, wetness decays toward 0 at the same rate.
			wetness = Mathf.Max(0, wetness - Time.deltaTime*wetnessChangeRate);
		}

		// In play mode, shared materials are swapped only on change. Outside play mode they are
		// assigned every call and wetness is not written.
		if(Application.isPlaying)
		{
			if(topMaterial != topSharedMaterial)
			{
				top.sharedMaterial = topMaterial;
				topSharedMaterial = topMaterial;
			}
			if(sideMaterial != sideSharedMaterial)
			{
				for(int i = 0; i < sides.Length; i++)
				{
					sides[i].sharedMaterial = sideMaterial;
				}
				sideSharedMaterial = sideMaterial;
			}
			// Renderer.material creates a per-renderer instance, so each pillar's _Wetness is its
			// own. The plain rock and NoShadows tops are skipped, and side wetness is written only
			// for Dirt.
			if((wetness > 0 || hasBeenWet)  && topMaterial != mossyDirtMaterialNoShadows && topMaterial != rockMaterial)
			{
				{
					top.material.SetFloat("_Wetness", wetness);
					if(tile.type == Tile.Type.Dirt)
					{
						foreach(var renderer in sides)
						{
							renderer.material.SetFloat("_Wetness", wetness);
						}
					}
					hasBeenWet = true;
				}
			}
		}
		else
		{
			top.sharedMaterial = topMaterial;
			for(int i = 0; i < sides.Length; i++)
			{
				sides[i].sharedMaterial = sideMaterial;
			}
		}

		// hasWaterEdge is static and shared by all pillars, so it must be cleared here.
		// getVertexInfo then sets entries during updateWater, and updateWaterfalls reads them.
		for(int i = 0; i < 6; i++)
		{
			hasWaterEdge[i] = false;
		}

		// Water stays shown while the tile has water or a positive post-inflow level. Hiding it
		// fires Absorb unless this refresh follows an undo.
		if(tile.postInflowLevel <= 0 && !tile.hasWater)
		{
			if(water.gameObject.activeSelf)
			{
				if(!undo)
					puddle.SetTrigger("Absorb");
				water.gameObject.SetActive(false);
			}
		}
		else
		{
			if(!water.gameObject.activeSelf)
				water.gameObject.SetActive(true);
			if(Application.isPlaying)
				updateWater();
		}	
		undo = false;
		if(Application.isPlaying)
		{
			// Waterfalls are only shown or updated in play mode.
			if(tile.hasWaterfallFlow)
			{
				if(!waterFallsParent.gameObject.activeSelf)
					waterFallsParent.gameObject.SetActive(true);
				updateWaterfalls();
			}
			else
			{
				if(waterFallsParent.gameObject.activeSelf)
					waterFallsParent.gameObject.SetActive(false);
			}
		}

		//handle flowers and grass
		if(tile.sunny && (tile.flowerData != null && tile.flowerData.Length > 0) && flower == null)
		{
			// A flower is created once the tile is sunny, has flower data and has no flower yet,
			// using the first data entry. It is alive if the tile has a flower, and mossy if it is
			// dead on a mossy tile.
			flower = LevelManager.Instance.flowerPrefab.Create(tile.flowerData[0], transform, tile.hasFlower, !tile.hasFlower && tile.mossy, true);
		}
		else if(!tile.sunny && flower != null)
		{
			// Leaving the sun destroys the flower; while sunny, its alive and mossy states follow
			// the tile on each Refresh.
			Destroy(flower.gameObject);
			flower = null;
		}
		else if(tile.sunny && flower != null)
		{
			flower.Alive = tile.hasFlower;
			flower.Mossy = tile.mossy;
		}
		if(tile.sunny)
		{
			// The sunlit puddle material is only ever set here; Refresh never switches it back.
			puddleRenderer.sharedMaterial = sunlitPuddleMaterial;
		}
		
		if(tile.mossy && grass == null)
		{
			// A sunny tile always takes the sunny rock grass, whatever its type. Grass is only
			// created here; Refresh never removes it, and Reset does.
			Grass grassPrefab = tile.type == Tile.Type.Rock ? LevelManager.Instance.rockGrassPrefab : LevelManager.Instance.dirtGrassPrefab;
			grassPrefab = tile.sunny ? LevelManager.Instance.rockGrassSunnyPrefab : grassPrefab;
			grass = grassPrefab.Create(this, firstRefresh);
		}

		//handle puddle animations
		puddle.SetBool("Wet", tile.wet);
		// The puddle animator reads these flags; "Rock" is true only for bare, non-mossy rock.
		puddle.SetBool("Sunny", tile.sunny);
		if(tile.type == Tile.Type.Rock && !tile.mossy)
		{
			puddle.SetBool("Rock", true);
		}
		else
		{
			puddle.SetBool("Rock", false);
		}
		
		// On the first refresh of a wet tile, the puddle layer (bare rock) or the wet-spot layer
		// (others) jumps to the end of its fill-in state, so the tile starts out already wet.
		if(firstRefresh && tile.wet && tile.type == Tile.Type.Rock && !tile.mossy)
		{
			if(tile.sunny)
				puddle.Play("puddleInSunlit", 1, 1f);
			else
				puddle.Play("puddleIn", 1, 1f);
		}
		else if(firstRefresh && tile.wet)
		{
			if(tile.type != Tile.Type.Rock || tile.mossy)
			{
				puddle.Play("wetSpotInBig", 0, 1f);
			}
		}
		
		// The big moss side wall and its animator follow tile.hasBigMoss.
		bigMossSideObject.SetActive(tile.hasBigMoss);
		bigMoss.enabled = tile.hasBigMoss;
		if(tile.hasBigMoss)
		{
			foreach(var sideRend in bigMossSides)
			{
				// The big moss sides share the top's material instance, so their wetness matches
				// the top.
				sideRend.material = top.material;
			}
		}
		// No sunbeam on the last level, and none while level select is showing unless it allows
		// sunbeams.
		sunbeam.SetActive(tile.sunny && LevelManager.Instance.currentLevelIndex < LevelManager.Instance.levels.Count-1 && (!LevelSelect.Instance.showing || LevelSelect.Instance.showSunbeams));
		
		bool highlighted = tile.interactable && Level.Interactable && !InputManager.instance.Held() && !LevelManager.Instance.paused && (LevelManager.Instance.currentLevel.selectedPillar == null || SelectionMarker.Instance.highlightOnly) && LevelManager.Instance.currentLevel.tutorialSelectedPillar == null;
		highlight.gameObject.SetActive(highlighted);
		highlightCenter.gameObject.SetActive(highlighted && tile.connectedToConstantFlow);
		// Parsed as (not selected and not tutorial-selected) or highlightOnly. The puddle and
		// wet-spot renderers are hidden under the selected pillar.
		bool notSelected = level.selectedPillar != this && level.tutorialSelectedPillar != this || SelectionMarker.Instance.highlightOnly;
		puddleRenderer.enabled = notSelected;
		wetSpotRenderer.enabled = notSelected;
		wetSpot2Renderer.enabled = notSelected;
		puddle.SetFloat("SpeedMultiplier", undoing?8:1);

		float rainLevel = Environment.Instance.currentRainLevel;
		// A dry, waterless, shaded tile makes two independent rolls per frame, each at
		// rainLevel*deltaTime. For example, rainLevel 0.5 at 60 fps gives about 0.83 % each. Other
		// tiles make one roll at twice that rate, with the splash lifted to the water level.
		if(rainLevel > 0 && !tile.wet && !tile.hasWater && !tile.sunny)
		{
			if(Random.value < rainLevel*1f*Time.deltaTime)
			{
				puddle.SetTrigger("RainDrop");
				Environment.Instance.MakeRainSplash(transform.position);
			}
			if(Random.value < rainLevel*1f*Time.deltaTime)
			{
				Environment.Instance.MakeRainSplash(transform.position + MathUtils.randomPointInHex());
			}
		}
		else if(rainLevel > 0 && Random.value < rainLevel*1f*2f*Time.deltaTime)
		{
			Vector3 position = transform.position + MathUtils.randomPointInHex();
			position.y += tile.waterLevel * pillarHeight;
			Environment.Instance.MakeRainSplash(position);
		}

		firstRefresh = false;
	}

	/// <summary>
	/// Starts Grow and tells the grass. It also sets the flag that gives Fertile tops the NoShadows
	/// material, and rebuilds the meshes so the big moss side walls appear.
	/// </summary>
	public void growBigMoss()
	{
		bigMoss.gameObject.SetActive(true);
		bigMoss.Play("Grow", 0);
		grass.OnBigMossGrow();
		bigMossAnimationPlaying = true;
		updateMeshesAndAO();
	}

	public void CreateBigMossGrassParticles()
	{
		// A grass burst in a fixed dirt-grass colour, at this pillar's position.
		Environment.Instance.MakeGrassBurst(transform.position, tile.sunny, dirtGrassColor, true);
	}

	public void CreateGrassParticles()
	{
	}

	/// <summary>
	/// Passes this pillar's coordinate back to the level and clears the flag, so the next Refresh
	/// returns to the shadowed mossy dirt top.
	/// </summary>
	public void onBigMossAnimationFinished()
	{
		level.onBigMossAnimationFinished(coordinate);
		bigMossAnimationPlaying = false;
		grass.OnBigMossFinishedGrowing();
	}
	
	/// <summary>
	/// For each neighbour direction, the top mesh vertices that get darker when that neighbour is
	/// higher.
	/// </summary>
	static int[][] topVertexIndicesForNeighbor = {
		new int[] {0,1,3,22,24,25,26,27,28,29},
		new int[] {2,4,5,6,7,8,9,10,11,13},
		new int[] {0,1,2,3,4,5,6,8,27,29},
		new int[] {7,9,10,11,12,13,14,15,16,18},
		new int[] {17,19,20,21,22,23,24,25,26,28},
		new int[] {12,14,15,16,17,18,19,20,21,23}
	};
	/// <summary>
	/// For each neighbour direction, the adjacent direction whose tile height is used for the side
	/// wall's left corner occlusion; rightNeighborIndex gives the right one.
	/// </summary>
	static int[] leftNeighborIndex = {
		4,
		2,
		0,
		1,
		5,
		3
	};
	static int[] rightNeighborIndex = {
		2,
		3,
		1,
		5,
		0,
		4
	};
	/// <summary>
	/// Scratch arrays shared by every pillar: 6 wedges of 5 vertices plus a centre vertex at index
	/// 30.
	/// </summary>
	private static Color[] topMeshColors = new Color[31];
	private static Vector3[] topMeshNormals = new Vector3[31];
	private static bool[] hasWaterEdge = new bool[6];
	const int maxSideSegments = 10;
	/// <summary>
	/// Copied on first use from the first side mesh that is built, then reused for every side of
	/// every pillar, so all side meshes need the same vertex layout.
	/// </summary>
	private static Vector3[] sideMeshVertices;
	private static Vector3[] bigMossSideMeshVertices;
	private static Color[] sidesMeshColors;
	private static Color[] bigMossSideMeshColors;
	private bool hasMoss = false;
	private static readonly Color dirtGrassColor = new Color(.47f, .61f, .29f);
	private bool bigMossAnimationPlaying = false;
	
	/// <summary>
	/// Occlusion is written into the red vertex colour. Each higher neighbour adds 1/3 to its
	/// listed top vertices and 1/9 to the centre. The top normals tilt per wedge, and each visible
	/// side wall is rebuilt as segments that step down from this tile toward the neighbour.
	/// </summary>
	public void updateMeshesAndAO()
	{
		for(int i = 0; i < topMeshColors.Length; i++)
		{
			topMeshColors[i] = Color.black;
		}
		//extra indices for center
		topMeshNormals[5 * 6] = Vector3.up;
		
		for(int i = 0; i < 6; i++)
		{
			IntVector2 neighborCoordinate = tile.coordinate + Level.neighborOffsets[i];
			int neighboringHeight = level.getTileHeight(neighborCoordinate);
			// Neighbour direction i and mesh wedge index are numbered differently;
			// convertToMeshAxis maps one to the other.
			int meshIndex = convertToMeshAxis(i);
			int colorIndex = meshIndex;
			if(neighboringHeight > tile.height)
			{
				var vertexIndices = topVertexIndicesForNeighbor[i];
				for(int j = 0; j < vertexIndices.Length; j++)
				{
					topMeshColors[vertexIndices[j]].r += 1f/9f * 3;
				}
				topMeshColors[5 * 6].r += 1f/9f;
				
				//color bottom triangle if we're higher
				colorIndex = (meshIndex + 3) % 6;

			}
			// Wedge c spans 30°+60°·c to 30°+60°·(c+1). Its normal is the midpoint direction
			// pulled toward up by elevation/90, so 30 gives 1/3 of the way before normalising.
			// When the neighbour is higher, the opposite wedge's angle is used.
			float startAngle = 30 * Mathf.Deg2Rad + colorIndex * (Mathf.PI/3);
			float endAngle = 30 * Mathf.Deg2Rad + (colorIndex+1) * (Mathf.PI/3);
			float elevation = colorIndex == 2 ? 35f : 30f;
			Vector3 centerNormal = Vector3.Lerp(MeshGeneration.getDirection((startAngle + endAngle)/2), Vector3.up, elevation/90).normalized;
			topMeshNormals[meshIndex * 5] = Vector3.up; //only the center vert uses an up normal
			topMeshNormals[meshIndex * 5 + 1] = centerNormal;
			topMeshNormals[meshIndex * 5 + 2] = centerNormal;
			topMeshNormals[meshIndex * 5 + 3] = centerNormal;
			topMeshNormals[meshIndex * 5 + 4] = centerNormal;

			// No wall shows when the neighbour is as high or higher. With big moss, an
			// equal-height neighbour still keeps the big moss side, and the loop below runs; a
			// higher neighbour hides it.
			int sideHeight = tile.height - neighboringHeight;
			if(sideHeight <= 0)
			{
				sidesMeshes[i].gameObject.SetActive(false);
				if(tile.hasBigMoss && sideHeight < 0)
				{
					bigMossSideMeshes[i].gameObject.SetActive(false);
					continue;
				}
				else if(!tile.hasBigMoss)
				{
					continue;
				}
			}
			else
			{
				sidesMeshes[i].gameObject.SetActive(true);
			}
			if(tile.hasBigMoss)
			{
				bigMossSideMeshes[i].gameObject.SetActive(true);
			}

			if(sideMeshVertices == null)
			{
				sideMeshVertices = sidesMeshes[i].mesh.vertices;
				bigMossSideMeshVertices = sidesMeshes[i].mesh.vertices;
				sidesMeshColors = sidesMeshes[i].mesh.colors;
				bigMossSideMeshColors = sidesMeshes[i].mesh.colors;
			}
			IntVector2 leftCoordinate = tile.coordinate + Level.neighborOffsets[leftNeighborIndex[i]];
			int leftHeight = level.getTileHeight(leftCoordinate);
			IntVector2 rightCoordinate = tile.coordinate + Level.neighborOffsets[rightNeighborIndex[i]];
			int rightHeight = level.getTileHeight(rightCoordinate);

			// Each segment writes a vertex pair at the current height, then steps to the highest
			// height just below it among the neighbour+0..2 and the left/right heights ±1. For
			// example, tile 5, neighbour 2, left 4, right 0 steps 5→4→3→2 and then stays at 2 for
			// the rest.
			int prevHeight = tile.height;
			for(int j = 0; j < maxSideSegments; j++)
			{
				//figure out color from current height
				float leftOcclusion = 0;
				float rightOcclusion = 0;
				//left vertex neighbors
				if(prevHeight == neighboringHeight)
				{
					leftOcclusion += 1f/9f * 3;
					rightOcclusion += 1f/9f * 3;
				}
				else if(prevHeight == neighboringHeight + 1)
				{
					leftOcclusion += .111f;
					rightOcclusion += .111f;
				}
				//left vertex
				if(prevHeight == leftHeight)
				{
					leftOcclusion += 1f/9f * 1.5f;
				}
				else if(prevHeight < leftHeight)
				{
					leftOcclusion += 1f/9f * 3;
				}
				//right vertex
				if(prevHeight == rightHeight)
				{
					rightOcclusion += 1f/9f * 1.5f;
				}
				else if(prevHeight < rightHeight)
				{
					rightOcclusion += 1f/9f * 3;
				}
				
				float height = (prevHeight - tile.height) * pillarHeight;
				
				sideMeshVertices[j * 2].y = height;
				sideMeshVertices[j * 2 + 1].y = height;
				sidesMeshColors[j * 2].r = leftOcclusion;
				sidesMeshColors[j * 2 + 1].r = rightOcclusion;
				if(prevHeight != neighboringHeight)
				{
					//go through all relevant heights and look for the next height below where we're at
					int newHeight = int.MinValue;
					checkHeight(neighboringHeight, prevHeight, ref newHeight);
					checkHeight(neighboringHeight + 1, prevHeight, ref newHeight);
					checkHeight(neighboringHeight + 2, prevHeight, ref newHeight);
					checkHeight(leftHeight - 1, prevHeight, ref newHeight);
					checkHeight(leftHeight, prevHeight, ref newHeight);
					checkHeight(leftHeight + 1, prevHeight, ref newHeight);
					checkHeight(rightHeight - 1, prevHeight, ref newHeight);
					checkHeight(rightHeight, prevHeight, ref newHeight);
					checkHeight(rightHeight + 1, prevHeight, ref newHeight);
					if(prevHeight == newHeight)
					{
						Debug.Log("THIS SHOULDN'T HAPPEN");
					}
					prevHeight = newHeight;
				}
			}
			// With big moss, the big moss wall spans 0 to -pillarHeight in three rows, with a
			// middle row of colours averaged from the top two. The normal wall's top pair is
			// pushed down one step underneath it.
			if(tile.hasBigMoss)
			{
				bigMossSideMeshVertices[0].y = 0;
				bigMossSideMeshVertices[1].y = 0;
				bigMossSideMeshVertices[2].y = -(pillarHeight/2);
				bigMossSideMeshVertices[3].y = -(pillarHeight/2);
				bigMossSideMeshVertices[4].y = -pillarHeight;
				bigMossSideMeshVertices[5].y = -pillarHeight;
				sideMeshVertices[0].y = -pillarHeight;
				sideMeshVertices[1].y = -pillarHeight;
				bigMossSideMeshColors[0] = sidesMeshColors[0];
				bigMossSideMeshColors[1] = sidesMeshColors[1];
				bigMossSideMeshColors[2] = Color.Lerp(sidesMeshColors[0], sidesMeshColors[2], .5f);
				bigMossSideMeshColors[3] = Color.Lerp(sidesMeshColors[1], sidesMeshColors[3], .5f);
				bigMossSideMeshColors[4] = sidesMeshColors[2];
				bigMossSideMeshColors[5] = sidesMeshColors[3];
				bigMossSideMeshes[i].mesh.vertices = bigMossSideMeshVertices;
				bigMossSideMeshes[i].mesh.colors = bigMossSideMeshColors;
				bigMossSideMeshes[i].mesh.RecalculateBounds();
			}
			sidesMeshes[i].mesh.vertices = sideMeshVertices;
			sidesMeshes[i].mesh.colors = sidesMeshColors;
			sidesMeshes[i].mesh.RecalculateBounds();
		}
		// The top normals and colours are written once, after all six directions.
		topMesh.mesh.normals = topMeshNormals;
		topMesh.mesh.colors = topMeshColors;
	}

	/// <summary>
	/// Keeps the largest candidate strictly below currentHeight. nextHeight starts at int.MinValue,
	/// so any lower candidate replaces it.
	/// </summary>
	private void checkHeight(int height, int currentHeight, ref int nextHeight)
	{
		if(height >= currentHeight)
			return;
		nextHeight = Mathf.Max(height, nextHeight);
	}
	
	/// <summary>
	/// One shared copy per direction, taken from the first pillar that shows a fall in that
	/// direction.
	/// </summary>
	static WaterData[] waterfallData = new WaterData[6];

	/// <summary>
	/// A CPU-side copy of a mesh's positions and three UV sets, edited in place and pushed back
	/// with Apply. The constructor marks the source mesh dynamic.
	/// </summary>
	public class WaterData
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public Vector2[] uv2;
		public Vector2[] uv3;
		
		public WaterData(Mesh mesh)
		{
			vertices = mesh.vertices;
			uv = mesh.uv;
			uv2 = mesh.uv2;
			uv3 = mesh.uv3;
			mesh.MarkDynamic();
		}
		
		public void Apply(Mesh mesh)
		{
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.uv2 = uv2;
			mesh.uv3 = uv3;
		}
		
		/// <summary>
		/// Axes 0..5 address uv.x, uv.y, uv2.x, uv2.y, uv3.x and uv3.y: one ripple channel per
		/// direction. Other axes are ignored.
		/// </summary>
		public void SetUV(int i, int axis, float value)
		{
			switch(axis)
			{
				case 0:
					uv[i].x = value;
					break;
				case 1:
					uv[i].y = value;
					break;
				case 2:
					uv2[i].x = value;
					break;
				case 3:
					uv2[i].y = value;
					break;
				case 4:
					uv3[i].x = value;
					break;
				case 5:
					uv3[i].y = value;
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Writes only the y of the position; x and z keep the mesh's layout.
		/// </summary>
		public WaterVertexInfo this[int i]
		{
			set
			{
				vertices[i].y = value.y;
				uv[i] = value.uv;
				uv2[i] = value.uv2;
				uv3[i] = value.uv3;
			}
		}
	}
	
	public struct WaterVertexInfo
	{
		public float y;
		public Vector2 uv;
		public Vector2 uv2;
		public Vector2 uv3;
		
		public void SetUV(int axis, float value)
		{
			switch(axis)
			{
				case 0:
					uv.x = value;
					break;
				case 1:
					uv.y = value;
					break;
				case 2:
					uv2.x = value;
					break;
				case 3:
					uv2.y = value;
					break;
				case 4:
					uv3.x = value;
					break;
				case 5:
					uv3.y = value;
					break;
				default:
					break;
			}
		}
	}
	
	static WaterData waterData;
	/// <summary>
	/// Each waterfall segment stands for this many ring-buffer frames.
	/// </summary>
	public const int waterfallDownscale = 2;
	
	/// <summary>
	/// Recomputes every surface vertex with neighbour blending, which also fills hasWaterEdge, then
	/// picks the water material and uploads the mesh.
	/// </summary>
	private void updateWater()
	{
		if(waterData == null)
		{
			waterData = new WaterData(waterTop.mesh);
		}
		for(int i = 0; i < waterData.vertices.Length; i++)
		{
			waterData[i] = getVertexInfo(waterData.vertices[i], tile, level, true);
		}
		
		if(LevelManager.Instance.onLastLevel)
		{
			waterTop.GetComponent<MeshRenderer>().sharedMaterial = ultraSimpleWaterMaterial;
		}
		else if(tile.hasWaterfallFlow)
		{
			waterTop.GetComponent<MeshRenderer>().sharedMaterial = waterMaterial;
		}
		else
		{
			waterTop.GetComponent<MeshRenderer>().sharedMaterial = waterPoolMaterial;
		}
		waterData.Apply(waterTop.mesh);
	}
	
	/// <summary>
	/// The fall's own direction channel gets waterfallRipple; every other channel is zeroed.
	/// </summary>
	private void initWaterfallUVs(int axis)
	{
		for(int i = 0; i < waterfallData[axis].vertices.Length; i++)
		{
			for(int j = 0; j < 6; j++)
			{
				if(j == axis)
				{
					waterfallData[axis].SetUV(i, j, waterfallRipple);
				}
				else
				{
					waterfallData[axis].SetUV(i, j, 0);
				}
			}
		}
	}
	
	/// <summary>
	/// Directions whose neighbour coordinate is off the grid are skipped, so their fall object is
	/// left as it was.
	/// </summary>
	private void updateWaterfalls()
	{
		//activate and de-activate falls what be needed
		for(int i = 0; i < 6; i++)
		{
			IntVector2 axial = tile.coordinate + Level.neighborOffsets[i];
			if(!level.IsValidCoordinate(axial))
				continue;
			// Tiles are stored row-major: x + y * gridSize.
			Tile neighborTile = level.data.tiles[axial.x + axial.y * level.data.gridSize];
			if(tile.hasWaterfall[i] || hasWaterEdge[i])
			{
				MeshFilter fall = waterFalls[i];
				if(!fall.gameObject.activeSelf)
				{
					fall.gameObject.SetActive(true);
				}
				
				if(waterfallData[i] == null)
				{
					waterfallData[i] = new WaterData(waterFalls[i].mesh);
					initWaterfallUVs(i);
				}
				var vertices = waterfallData[i].vertices;
				// The two top-edge vertices follow the water surface at their rotated position.
				waterfallData[i][0] = getVertexInfo(fall.transform.rotation*vertices[0], tile, level, true);
				waterfallData[i][1] = getVertexInfo(fall.transform.rotation*vertices[1], tile, level, true);
				
				// Segment j sums two buffer frames, counted back from the end. With 8 frames there
				// are 4 segments: j=1 reads 6 and 7, and j=4 reads 0 and 1. A sum of 0.2 widens
				// the segment to 1.3, and no ripple narrows it to 0.95.
				int initialFlowFrames = level.getWaterfallFlowFrames(tile, neighborTile, 0);
				int flowFrames = initialFlowFrames / waterfallDownscale;
				RingBuffer buffer = tile.waterfallBuffers[i];
				float maxRipple = 0f;
				for(int j = 1; j <= flowFrames; j++)
				{
					float ripple = 0f;
					if(tile.hasWaterfall[i])
					{
						for(int frame = 0; frame < waterfallDownscale; frame++)
						{
							ripple += buffer[(flowFrames - j)*waterfallDownscale+frame];
						}
					}
					float scale = 1f;
					if(ripple > 0)
					{
						scale = 1 + ripple * 3 / waterfallDownscale;
						maxRipple = Mathf.Max(maxRipple, ripple);
					}
					else
					{
						scale = .95f;
					}
					vertices[j*2].x = scale * vertices[0].x;
					vertices[j*2].z = scale * vertices[0].z;
					vertices[j*2+1].x = scale * vertices[1].x;
					vertices[j*2+1].z = scale * vertices[1].z;
				}
				if(LevelManager.Instance.onLastLevel)
				{
					waterFallRenderers[i].sharedMaterial = ultraSimpleWaterfallMaterial;
				}
				else if(maxRipple < waterfallSimplifiedThreshold)
				{
					waterFallRenderers[i].sharedMaterial = simplifiedWaterfallMaterial;
				}
				else
				{
					waterFallRenderers[i].sharedMaterial = waterfallMaterial;
				}
				waterfallData[i].Apply(waterFalls[i].mesh);
			}
			else
			{
				waterFalls[i].gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// y starts as the water level in height steps, then adds flow samples along three axes in both
	/// directions. axisWeight = 0.5 + dot(axis, xz), so a centre vertex gets 0.5, and weights under
	/// .01 or over .99 count as edges. Each ripple channel takes the largest of flow, edge and base
	/// ripple, capped at 1 and faded.
	/// </summary>
	private static WaterVertexInfo getVertexInfo(Vector3 vertex, Tile tile, Level level, bool recurse)
	{
		WaterVertexInfo result = new WaterVertexInfo();
		
		result.y = tile.waterLevel;
		float waterfallPreventionHeight = float.MaxValue;
		//iterate over the three source axes adding their weighted values
		for(int k = 0; k < 3; k++)
		{
			float axisWeight = .5f + Vector3.Dot(Level.worldHexAxes[k], new Vector3(vertex.x, 0, vertex.z));
			float normalAxisHeight = 1 - axisWeight;
			
			result.y += tile.SampleCumulativeFlow(k, normalAxisHeight);
			result.y += tile.SampleCumulativeFlow(k + 3, axisWeight);
			
			float ripple = tile.flowRippleAmount[k] * rippleFlowMultiplier;
			float otherRipple = tile.flowRippleAmount[k+3] * rippleFlowMultiplier;
			float neighborRipple = 0;
			float reverseNeighborRipple = 0;
			
			// Ripples fade in with the post-inflow level: 0.01 gives 0, 0.035 gives 0.5, and 0.06
			// or more gives 1.
			float fade = Mathf.Clamp01((tile.postInflowLevel - .01f)/rippleFadeHeight);
			if(axisWeight < .01f || axisWeight > .99f)
			{
				IntVector2 hexAxis = Level.hexAxes[k];
				if(axisWeight < .01f)
				{
					hexAxis *= -1;
				}
				IntVector2 axial = tile.coordinate + hexAxis;
				
				if(level.IsValidCoordinate(axial))
				{
					Tile neighborTile = level.data.tiles[axial.x + axial.y * level.data.gridSize];
					// An edge against a neighbour whose floor is higher than this water surface
					// uses the edge ripple on that side's channel.
					if(neighborTile.height > tile.height + tile.waterLevel)
					{
						if(axisWeight < .01f)
						{
							neighborRipple = tile.edgeRippleAmount * edgeWaterRipple;
						}
						else
						{
							reverseNeighborRipple = tile.edgeRippleAmount * edgeWaterRipple;
						}
					}
						// On edges where hexAxis.y is positive and the level has a waterfall, the
						// height is capped by the last buffered frame times 4.
						if(hexAxis.y > 0 && level.hasWaterfall(tile, neighborTile))
						{
							int flowFrames = level.getWaterfallFlowFrames(tile, neighborTile, 0) - 1;
							float waterfallRipple = tile.waterfallBuffers[k][flowFrames] * waterfallDownscale * 2;
							waterfallPreventionHeight = Mathf.Min(waterfallPreventionHeight, waterfallRipple);
						}
				}
			}

			float baseRipple = baseWaterRipple + rainExtraRipple * Environment.Instance.currentRainLevel;
			result.SetUV(k, fade * Mathf.Min(1, Mathf.Max(ripple, Mathf.Max(neighborRipple, baseRipple))));
			result.SetUV(k + 3, fade * Mathf.Min(1, Mathf.Max(otherRipple, Mathf.Max(reverseNeighborRipple, baseRipple))));
		}

		result.y = Mathf.Min(result.y, waterfallPreventionHeight);
		
		// A dry vertex returns at 0 with no floor or blending.
		if(result.y == 0 && !tile.hasWater)
		{
			return result;
		}
		// The water top in height steps, used below to decide which neighbours to blend with.
		float maxHeight = tile.height + result.y;
		
		result.y = Mathf.Max(result.y * pillarHeight, minWaterHeight);
		
		// Samples the neighbour at the same point shifted by one axis into its frame, without
		// recursing. Empty, off-grid, or waterfall neighbours this tile has no fall toward mark
		// hasWaterEdge.
		if(recurse)
		{
			int edgesCheckedForMax = 1;
			
			//second time, check the waterfall axes
			for(int k = 0; k < 3; k++)
			{
				float axisWeight = .5f + Vector3.Dot(Level.worldHexAxes[k], new Vector3(vertex.x, 0, vertex.z));
				if(axisWeight < .01f || axisWeight > .99f)
				{
					IntVector2 hexAxis = Level.hexAxes[k];
					Vector3 worldAxis = Level.worldHexAxes[k];
					int worldAxisIndex = k;
					if(axisWeight < .01f)
					{
						//check low side if it's higher, then set to at least 0
						hexAxis *= -1;
						worldAxis *= -1;
						worldAxisIndex += 3;
					}
					
					IntVector2 axial = tile.coordinate + hexAxis;
					
					if(level.IsValidCoordinate(axial))
					{
						Tile neighborTile = level.data.tiles[axial.x + axial.y * level.data.gridSize];
						if(neighborTile.type == Tile.Type.None || (level.hasWaterfall(tile, neighborTile) && !tile.hasWaterfall[worldAxisIndex]))
						{
							hasWaterEdge[worldAxisIndex] = true;
							if(neighborTile.type == Tile.Type.None)
								continue;
						}
						
						WaterVertexInfo neighborResult = getVertexInfo(vertex - worldAxis, neighborTile, level, false);
						float neighborHeight = neighborTile.height + neighborResult.y/pillarHeight;
						
						// A neighbour is blended only if its floor is no higher than this water
						// top and its surface is no lower than this floor. A dry, equal-height
						// neighbour pins the vertex to minWaterHeight.
						if(neighborTile.height <= maxHeight && neighborHeight >= tile.height)
						{
							if(neighborResult.y == 0 && neighborTile.height == tile.height)
							{
								result.y = minWaterHeight;
								continue;
							}
							edgesCheckedForMax++;

							// A running average: the first blended neighbour gets 1/2 and the
							// second 1/3, so all samples weigh equally. Height is only blended
							// when it is above the floor.
							float lerp = 1f/edgesCheckedForMax;
							float weightedHeight = neighborResult.y + pillarHeight * (neighborTile.height - tile.height);
							if(result.y > minWaterHeight)
							{
								result.y = Mathf.Lerp(result.y, weightedHeight, lerp);
								result.y = Mathf.Max(result.y, minWaterHeight);
							}
							result.uv = Vector2.Lerp(result.uv, neighborResult.uv, lerp);
							result.uv2 = Vector2.Lerp(result.uv2, neighborResult.uv2, lerp);
							result.uv3 = Vector2.Lerp(result.uv3, neighborResult.uv3, lerp);
						}
					}
					else
					{
						hasWaterEdge[worldAxisIndex] = true;
					}
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Maps neighbour direction to top-mesh wedge; values outside 0..5 give 0.
	/// </summary>
	private int convertToMeshAxis(int axis)
	{
		switch(axis)
		{
		case 0:
			return 5;
		case 1:
			return 1;
		case 2:
			return 0;
		case 3:
			return 2;
		case 4:
			return 4;
		case 5:
			return 3;
		}
		return 0;
	}
}
