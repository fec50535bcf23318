// The prefabs the game instantiates: level, pillar, flower, grasses, click effects and the ending
// cutscene, wired as their code reads them, with placeholder meshes, materials and animators.
using UnityEngine;

public partial class SceneBuilder
{
    /// <summary>
    /// Yaw that turns a part facing +x towards each hex direction of Level.neighborOffsets.
    /// </summary>
    static readonly float[] directionYaw = { 0f, 120f, 60f, 180f, -60f, -120f };

    /// <summary>
    /// Builds every prefab in an order the later steps depend on. The flower data comes first,
    /// since both the flower prefab and the cutscene take it. The dirt grass and the flower prefab
    /// come before CutscenePrefab, which reads dirtGrassPrefab and flowerPrefab from their fields.
    /// The pillar comes before the level, which is handed it as hexPillarPrefab. Moving
    /// CutscenePrefab above either assignment would give its flowers or grass an unassigned prefab.
    /// </summary>
    partial void BuildPrefabs()
    {
        // Built once and given both to the flower prefab and, through its template, to the
        // cutscene flowers, so both start from the same stem, petal and leaf settings.
        var flowerData = PlainFlowerData();

        // A single controller object is passed to all three grass prefabs; only the name and
        // material differ between them.
        var grassController = GrassController();
        rockGrassPrefab = GrassPrefab("RockGrass", Mat("RockGrass"), grassController);
        rockGrassSunnyPrefab = GrassPrefab("RockGrassSunny", Mat("RockGrassSunny"), grassController);
        dirtGrassPrefab = GrassPrefab("DirtGrass", Mat("DirtGrass"), grassController);

        var flowerGo = Prefab("Flower");
        flowerPrefab = Add<Flower>(flowerGo);
        flowerPrefab.templateName = "Plain";
        flowerPrefab.meshFilter = Add<MeshFilter>(flowerGo);
        flowerPrefab.meshRenderer = Add<MeshRenderer>(flowerGo);
        flowerPrefab.meshRenderer.sharedMaterial = Mat("Flower");
        flowerPrefab.animator = Add<Animator>(flowerGo);
        flowerPrefab.animator.runtimeAnimatorController = FlowerController();
        // The global data is created in memory with CreateInstance and given a name; its stem
        // colour and bulb pattern are the only fields set here.
        flowerPrefab.globalData = ScriptableObject.CreateInstance<FlowerGlobalData>();
        flowerPrefab.globalData.name = "FlowerGlobalData";
        flowerPrefab.globalData.stemColor = new Color(0.3f, 0.5f, 0.2f);
        // Three bulb parts in one alternating layer with 0.03 spacing; every other growth field
        // comes from PlainGrowthPattern's fixed values.
        flowerPrefab.globalData.bulbGrowthData = PlainGrowthPattern(3, 0.03f);
        flowerPrefab.data = flowerData;

        // The three effects share one builder and each takes the material of its own name; only
        // the undo effect is made with reverse set.
        clickEffectPrefab = ClickEffectPrefab("ClickEffect", false);
        smashEffectPrefab = ClickEffectPrefab("SmashEffect", false);
        undoEffectPrefab = ClickEffectPrefab("UndoEffect", true);

        pillarPrefab = PillarPrefab();

        // The level keeps the transform of its Doodads child and the pillar prefab built just
        // above.
        var levelGo = Prefab("Level");
        levelPrefab = Add<Level>(levelGo);
        levelPrefab.doodads = Child(levelGo, "Doodads").transform;
        levelPrefab.hexPillarPrefab = pillarPrefab;

        // The cutscene is stored among the doodad prefabs under its object's name rather than in a
        // field of its own.
        var cutscene = CutscenePrefab(flowerData);
        doodadPrefabs[cutscene.name] = cutscene;
    }

    /// <summary>
    /// Builds the pillar template: its materials, the big moss animator on the root, the top, six
    /// sides and six big moss sides, the lines and highlights, water, six waterfalls, sunbeam,
    /// puddle and the two raycast colliders. The big moss sides, highlights, water, falls and
    /// sunbeam start inactive.
    /// </summary>
    HexPillar PillarPrefab()
    {
        var go = Prefab("HexPillar");
        var pillar = Add<HexPillar>(go);

        // The materials are stored first because the renderers below take their starting material
        // from these fields: the top starts as rock, the sides as rock side, the big moss sides as
        // mossy dirt and each fall as waterfall.
        pillar.rockMaterial = Mat("Rock");
        pillar.rockSideMaterial = Mat("RockSide");
        pillar.dirtMaterial = Mat("Dirt");
        pillar.dirtSideMaterial = Mat("DirtSide");
        pillar.sunnyRockMaterial = Mat("SunnyRock");
        pillar.mossyRockMaterial = Mat("MossyRock");
        pillar.sunnyMossyRockMaterial = Mat("SunnyMossyRock");
        pillar.mossyDirtMaterial = Mat("MossyDirt");
        pillar.mossyDirtMaterialNoShadows = Mat("MossyDirtNoShadows");
        pillar.sunlitPuddleMaterial = Mat("SunlitPuddle");
        pillar.hardRockMaterial = Mat("HardRock");
        pillar.waterfallMaterial = Mat("Waterfall");
        pillar.simplifiedWaterfallMaterial = Mat("SimplifiedWaterfall");
        pillar.ultraSimpleWaterfallMaterial = Mat("UltraSimpleWaterfall");
        pillar.ultraSimpleWaterMaterial = Mat("UltraSimpleWater");
        pillar.waterMaterial = Mat("Water");
        pillar.waterPoolMaterial = Mat("WaterPool");

        // Big moss animates the pillar itself, so its events reach HexPillar.
        pillar.bigMoss = Add<Animator>(go);
        pillar.bigMoss.runtimeAnimatorController = BigMossController();
        // The animator is switched off on the prefab, so its Grow state and events do not run
        // until it is enabled again.
        pillar.bigMoss.enabled = false;

        var top = Child(go, "Top");
        pillar.topMesh = Add<MeshFilter>(top);
        // Built without uv channels, unlike the water top below.
        pillar.topMesh.sharedMesh = HexMesh("Top", false);
        pillar.top = Add<MeshRenderer>(top);
        pillar.top.sharedMaterial = pillar.rockMaterial;

        // One side mesh object is assigned to all twelve side filters, plain and big moss alike.
        var sideMesh = SideMesh();
        var sides = Child(go, "Sides");
        var bigMossSides = Child(go, "BigMossSides");
        bigMossSides.SetActive(false);
        pillar.bigMossSideObject = bigMossSides;
        // Each array has six slots indexed like directionYaw, so slot i holds the side facing hex
        // direction i.
        pillar.sides = new Renderer[6];
        pillar.sidesMeshes = new MeshFilter[6];
        pillar.bigMossSides = new Renderer[6];
        pillar.bigMossSideMeshes = new MeshFilter[6];
        // Each side child is turned about y by the yaw for its index. The side mesh is laid out
        // facing +x, so at i = 1 the 120 degree turn makes it face the second neighbour direction,
        // and at i = 3 the 180 degree turn makes it face -x. The big moss side at the same index
        // gets the same turn and mesh, but with the mossy dirt material and under the inactive
        // BigMossSides parent.
        for (int i = 0; i < 6; i++)
        {
            var side = Child(sides, "Side" + i);
            side.transform.localRotation = Quaternion.Euler(0f, directionYaw[i], 0f);
            pillar.sidesMeshes[i] = Add<MeshFilter>(side);
            pillar.sidesMeshes[i].sharedMesh = sideMesh;
            pillar.sides[i] = Add<MeshRenderer>(side);
            pillar.sides[i].sharedMaterial = pillar.rockSideMaterial;

            var mossSide = Child(bigMossSides, "BigMossSide" + i);
            mossSide.transform.localRotation = Quaternion.Euler(0f, directionYaw[i], 0f);
            pillar.bigMossSideMeshes[i] = Add<MeshFilter>(mossSide);
            pillar.bigMossSideMeshes[i].sharedMesh = sideMesh;
            pillar.bigMossSides[i] = Add<MeshRenderer>(mossSide);
            pillar.bigMossSides[i].sharedMaterial = pillar.mossyDirtMaterial;
        }

        // Lines stays visible; the highlight and its centre are created hidden.
        pillar.lines = Child<MeshRenderer>(go, "Lines");
        pillar.lines.sharedMaterial = Mat("Lines");
        pillar.highlight = Child<MeshRenderer>(go, "Highlight");
        pillar.highlight.sharedMaterial = Mat("Highlight");
        pillar.highlight.gameObject.SetActive(false);
        pillar.highlightCenter = Child<MeshRenderer>(go, "HighlightCenter");
        pillar.highlightCenter.sharedMaterial = Mat("HighlightCenter");
        pillar.highlightCenter.gameObject.SetActive(false);

        // The water group starts inactive. Only the top's mesh filter is stored on the pillar; its
        // renderer is not.
        var water = Child(go, "Water");
        water.SetActive(false);
        pillar.water = water.transform;
        var waterTop = Child(water, "WaterTop");
        pillar.waterTop = Add<MeshFilter>(waterTop);
        // Built with water set, so this mesh carries uv, uv2 and uv3.
        pillar.waterTop.sharedMesh = HexMesh("WaterTop", true);
        Add<MeshRenderer>(waterTop).sharedMaterial = pillar.waterPoolMaterial;

        // Both the falls parent and each fall start inactive, so a fall shows only once the parent
        // and that fall are both turned on.
        var falls = Child(go, "WaterFalls");
        falls.SetActive(false);
        pillar.waterFallsParent = falls.transform;
        pillar.waterFalls = new MeshFilter[6];
        pillar.waterFallRenderers = new MeshRenderer[6];
        // One fall mesh is shared by all six fall filters.
        var fallMesh = WaterfallMesh();
        for (int i = 0; i < 6; i++)
        {
            var fall = Child(falls, "WaterFall" + i);
            // Uses the same per-index yaw as the sides, so fall i hangs over side i.
            fall.transform.localRotation = Quaternion.Euler(0f, directionYaw[i], 0f);
            fall.SetActive(false);
            pillar.waterFalls[i] = Add<MeshFilter>(fall);
            pillar.waterFalls[i].sharedMesh = fallMesh;
            pillar.waterFallRenderers[i] = Add<MeshRenderer>(fall);
            pillar.waterFallRenderers[i].sharedMaterial = pillar.waterfallMaterial;
        }

        // The sunbeam object carries its own renderer. Only the object is kept on the pillar, and
        // it starts inactive.
        pillar.sunbeam = Child(go, "Sunbeam");
        Add<MeshRenderer>(pillar.sunbeam).sharedMaterial = Mat("Sunbeam");
        pillar.sunbeam.SetActive(false);

        // Layer 0 animates the wet spots, layer 1 the puddle.
        var puddle = Child(go, "Puddle");
        pillar.puddle = Add<Animator>(puddle);
        pillar.puddle.runtimeAnimatorController = PuddleController();
        pillar.puddleRenderer = Add<MeshRenderer>(puddle);
        pillar.puddleRenderer.sharedMaterial = Mat("Puddle");
        // The puddle renderer is held twice: on the pillar and in the Puddle component on the same
        // object.
        Add<Puddle>(puddle).r = pillar.puddleRenderer;
        // WetSpotChild makes a child under the puddle with the material of the same name. The
        // pillar keeps the first wet spot and its renderer, but only the renderer of the second.
        pillar.wetSpot = WetSpotChild(puddle, "WetSpot");
        pillar.wetSpotRenderer = pillar.wetSpot.r;
        pillar.wetSpot2Renderer = WetSpotChild(puddle, "WetSpot2").r;

        // Colliders in the pillar's space: the top face at y 0, the side reaching down the column.
        var topCollider = Child<BoxCollider>(go, "TopCollider");
        // Centre -0.05 with height 0.1 puts the top box from y -0.1 to 0. The side box below,
        // centred at -5.1 and 10 tall, spans -10.1 to -0.1, so the two meet at -0.1 without
        // overlapping. Both are 0.85 across on x and z.
        topCollider.center = new Vector3(0f, -0.05f, 0f);
        topCollider.size = new Vector3(0.85f, 0.1f, 0.85f);
        var topTarget = Add<HexPillarRaycastTarget>(topCollider.gameObject);
        // Only this target is marked as the top; the side collider's target leaves top unset.
        topTarget.top = true;
        topTarget.hexpillar = pillar;
        var sideCollider = Child<BoxCollider>(go, "SideCollider");
        sideCollider.center = new Vector3(0f, -5.1f, 0f);
        sideCollider.size = new Vector3(0.85f, 10f, 0.85f);
        Add<HexPillarRaycastTarget>(sideCollider.gameObject).hexpillar = pillar;

        return pillar;
    }

    /// <summary>
    /// Takes the material named like the child, so WetSpot and WetSpot2 each get their own. Both
    /// the WetSpot component and the caller hold the renderer.
    /// </summary>
    WetSpot WetSpotChild(GameObject parent, string name)
    {
        var renderer = Child<MeshRenderer>(parent, name);
        renderer.sharedMaterial = Mat(name);
        var wetSpot = Add<WetSpot>(renderer.gameObject);
        wetSpot.r = renderer;
        return wetSpot;
    }

    /// <summary>
    /// Every grass prefab gets the same bounds for its random blade layout; only the name, material
    /// and controller come from the caller. The blade angle bound spans a full turn, 0 to 360.
    /// </summary>
    Grass GrassPrefab(string name, Material material, RuntimeAnimatorController controller)
    {
        var go = Prefab(name);
        var grass = Add<Grass>(go);
        grass.meshFilter = Add<MeshFilter>(go);
        grass.meshRenderer = Add<MeshRenderer>(go);
        grass.meshRenderer.sharedMaterial = material;
        grass.animator = Add<Animator>(go);
        grass.animator.runtimeAnimatorController = controller;
        grass.clumpBladeCount = new IntRange(2, 4);
        grass.clumps = new IntRange(1, 3);
        grass.loneBlades = new IntRange(1, 3);
        grass.bladeWidth = new FloatRange(0.01f, 0.02f);
        grass.bladeLength = new FloatRange(0.1f, 0.2f);
        grass.bladeAngle = new FloatRange(0f, 360f);
        grass.bladeCurlX = new FloatRange(-0.2f, 0.2f);
        grass.bladeCurlY = new FloatRange(-0.2f, 0.2f);
        return grass;
    }

    /// <summary>
    /// Adds a renderer with the material named after the effect and stores the reverse flag on the
    /// ClickEffect.
    /// </summary>
    ClickEffect ClickEffectPrefab(string name, bool reverse)
    {
        var go = Prefab(name);
        var effect = Add<ClickEffect>(go);
        effect.r = Add<MeshRenderer>(go);
        effect.r.sharedMaterial = Mat(name);
        effect.reverse = reverse;
        return effect;
    }

    /// <summary>
    /// The ending: the controller with its water plane, and cutscene flowers and grass, the
    /// furthest of them waiting for the thank-you screen.
    /// </summary>
    GameObject CutscenePrefab(FlowerData flowerData)
    {
        var go = Prefab("Cutscene");
        var controller = Add<CutsceneController>(go);
        var plane = Child<MeshRenderer>(go, "WaterPlane");
        plane.sharedMaterial = Mat("CutsceneWater");
        controller.waterPlane = plane.transform;

        // A template made in memory for the cutscene. Every cutscene flower gets this one instance
        // and the flower prefab, so they all share the plain flower data.
        var template = ScriptableObject.CreateInstance<FlowerTemplate>();
        template.name = "PlainTemplate";
        template.data = flowerData;
        // Spread back along the camera's path; the last ones come into view once the thank-you
        // screen is up. They stand two units above the water plane: the wetness front falls with
        // height, and there it reaches them while they are on screen.
        Vector3[] flowers = { new Vector3(-1f, 2f, 1f), new Vector3(1f, 2f, 0.5f), new Vector3(0f, 2f, -1f), new Vector3(-0.5f, 2f, -5f), new Vector3(0.5f, 2f, -9f), new Vector3(-0.5f, 2f, -12f) };
        for (int i = 0; i < flowers.Length; i++)
        {
            var flower = Child<CutsceneFlower>(go, "CutsceneFlower" + i);
            flower.transform.localPosition = flowers[i];
            flower.template = template;
            flower.flowerPrefab = flowerPrefab;
            // Indexes 4 and 5, the flowers at z -9 and -12, wait for the thank-you screen; the
            // first four do not.
            flower.waitForThankyou = i >= 4;
        }
        Vector3[] grasses = { new Vector3(-0.5f, 2f, 0.5f), new Vector3(1.5f, 2f, -0.5f), new Vector3(1f, 2f, -6f), new Vector3(-1f, 2f, -11f) };
        for (int i = 0; i < grasses.Length; i++)
        {
            var grass = Child<CutsceneGrass>(go, "CutsceneGrass" + i);
            grass.transform.localPosition = grasses[i];
            grass.grassPrefab = dirtGrassPrefab;
            // Only the last grass, index 3 at z -11, waits for the thank-you screen. Every
            // cutscene grass uses the dirt grass prefab.
            grass.waitForThankyou = i == grasses.Length - 1;
        }
        return go;
    }

    /// <summary>
    /// The single flower look used here: a two-curve stem 0.01 in radius, a five-sided pistil, five
    /// petals and two leaves, each a single alternating layer from PlainGrowthPattern.
    /// </summary>
    static FlowerData PlainFlowerData()
    {
        return new FlowerData
        {
            stemRadius = 0.01f,
            stemCurve1 = new CircleCurve { leftRightCurve = 10f, length = 0.25f },
            stemCurve2 = new CircleCurve { leftRightCurve = 5f, length = 0.2f },
            pistilColor = new Color(1f, 0.8f, 0.2f),
            petalColor = new Color(0.9f, 0.3f, 0.4f),
            petalColor2 = Color.white,
            pistilLength = 0.02f,
            pistilRadius = 0.02f,
            pistilNumSides = 5,
            petalGrowthPattern = PlainGrowthPattern(5, 0.02f),
            leafGrowthPattern = PlainGrowthPattern(2, 0.05f)
        };
    }

    /// <summary>
    /// Every pattern made here is alternating with one layer, and only the count per layer and the
    /// spacing vary between callers: 5 and 0.02 for petals, 2 and 0.05 for leaves, 3 and 0.03 for
    /// the bulb.
    /// </summary>
    static GrowthPatternData PlainGrowthPattern(int count, float spacing)
    {
        return new GrowthPatternData
        {
            pattern = GrowthPatternData.GrowthPattern.Alternating,
            petalsPerLayer = count,
            numLayers = 1,
            layerSpacing = 0.01f,
            spacing = spacing,
            length1 = 0.05f,
            length2 = 0.05f,
            length3 = 0.03f,
            width1 = 20f,
            width2 = 30f,
            width3 = 20f,
            curl1 = 0.1f,
            curl2 = 0.1f,
            curl3 = 0.1f,
            curlMidpoint = 0.5f
        };
    }

    // ---------------------------------------------------------------------
    // Animator controllers: the states the code plays and the events that call it back.
    // ---------------------------------------------------------------------

    static RuntimeAnimatorController BigMossController()
    {
        // Grow fires CreateBigMossGrassParticles halfway and onBigMossAnimationFinished at its
        // end. No transition here leads into Grow, so it runs only when played directly.
        var controller = new RuntimeAnimatorController { name = "BigMoss" };
        controller.AddState("Idle", 1f, true);
        var grow = controller.AddState("Grow", 1f);
        grow.AddEvent(0.5f, "CreateBigMossGrassParticles");
        grow.AddEvent(1f, "onBigMossAnimationFinished");
        return controller;
    }

    /// <summary>Grow ends in Bloomed, so a flower started grown stays there until it dies.</summary>
    static RuntimeAnimatorController FlowerController()
    {
        // Hidden goes to Grow once Alive is set. Grow fires Bloom at 1, then moves to Bloomed by
        // exit time. Clearing Alive sends Bloomed to Die, and setting it again sends Die back to
        // Grow. Die has no way back to Hidden.
        var controller = new RuntimeAnimatorController { name = "Flower" };
        controller.AddParameter("Alive", AnimatorControllerParameterType.Bool);
        controller.AddParameter("Mossy", AnimatorControllerParameterType.Bool);
        var hidden = controller.AddState("Hidden", 1f, true);
        var grow = controller.AddState("Grow", 1.5f);
        grow.AddEvent(1f, "Bloom");
        var bloomed = controller.AddState("Bloomed", 1f, true);
        var die = controller.AddState("Die", 1f);
        hidden.AddTransition(grow).AddCondition(AnimatorConditionMode.If, 0f, "Alive");
        grow.AddTransition(bloomed).hasExitTime = true;
        bloomed.AddTransition(die).AddCondition(AnimatorConditionMode.IfNot, 0f, "Alive");
        die.AddTransition(grow).AddCondition(AnimatorConditionMode.If, 0f, "Alive");
        return controller;
    }

    static RuntimeAnimatorController GrassController()
    {
        // The same Alive cycle as the flower, plus BigMossGrow. No transition enters BigMossGrow,
        // so it runs only when played directly, and it then settles in Grown by exit time.
        var controller = new RuntimeAnimatorController { name = "Grass" };
        controller.AddParameter("Alive", AnimatorControllerParameterType.Bool);
        controller.AddParameter("Struggle", AnimatorControllerParameterType.Bool);
        controller.AddParameter("Mossy", AnimatorControllerParameterType.Bool);
        var hidden = controller.AddState("Hidden", 1f, true);
        var grow = controller.AddState("Grow", 1f);
        var grown = controller.AddState("Grown", 1f, true);
        var die = controller.AddState("Die", 1f);
        var bigMossGrow = controller.AddState("BigMossGrow", 1f);
        hidden.AddTransition(grow).AddCondition(AnimatorConditionMode.If, 0f, "Alive");
        grow.AddTransition(grown).hasExitTime = true;
        bigMossGrow.AddTransition(grown).hasExitTime = true;
        grown.AddTransition(die).AddCondition(AnimatorConditionMode.IfNot, 0f, "Alive");
        die.AddTransition(grow).AddCondition(AnimatorConditionMode.If, 0f, "Alive");
        return controller;
    }

    static RuntimeAnimatorController PuddleController()
    {
        // Both layers read the same Wet and Rock flags. With Wet set, layer 0 leaves its wait
        // state only when Rock is clear, and layer 1 only when Rock is set. Clearing Wet sends
        // either in-state back to its wait state.
        var controller = new RuntimeAnimatorController { name = "Puddle" };
        controller.AddParameter("Wet", AnimatorControllerParameterType.Bool);
        controller.AddParameter("Sunny", AnimatorControllerParameterType.Bool);
        controller.AddParameter("Rock", AnimatorControllerParameterType.Bool);
        controller.AddParameter("Absorb", AnimatorControllerParameterType.Trigger);
        controller.AddParameter("RainDrop", AnimatorControllerParameterType.Trigger);
        controller.AddParameter("SpeedMultiplier", AnimatorControllerParameterType.Float).defaultFloat = 1f;

        controller.AddLayer("WetSpot");
        var spotWait = controller.AddState("wetSpotWaitRock", 1f, true, 0);
        var spotIn = controller.AddState("wetSpotInBig", 0.5f, false, 0);
        var toSpot = spotWait.AddTransition(spotIn);
        toSpot.AddCondition(AnimatorConditionMode.If, 0f, "Wet");
        toSpot.AddCondition(AnimatorConditionMode.IfNot, 0f, "Rock");
        spotIn.AddTransition(spotWait).AddCondition(AnimatorConditionMode.IfNot, 0f, "Wet");

        controller.AddLayer("Puddle");
        var wait = controller.AddState("puddleWait", 1f, true, 1);
        var puddleIn = controller.AddState("puddleIn", 0.5f, false, 1);
        var puddleInSunlit = controller.AddState("puddleInSunlit", 0.5f, false, 1);
        var absorb = controller.AddState("puddleAbsorb", 0.5f, false, 1);
        var rainDrop = controller.AddState("puddleRainDrop", 0.3f, false, 1);
        // On a wet rock pillar the Sunny flag picks the entry: with Sunny clear it goes to
        // puddleIn, with Sunny set to puddleInSunlit. So only one of the two transitions can fire
        // at a time.
        foreach (var target in new[] { puddleIn, puddleInSunlit })
        {
            var toPuddle = wait.AddTransition(target);
            toPuddle.AddCondition(AnimatorConditionMode.If, 0f, "Wet");
            toPuddle.AddCondition(AnimatorConditionMode.If, 0f, "Rock");
            toPuddle.AddCondition(target == puddleIn ? AnimatorConditionMode.IfNot : AnimatorConditionMode.If, 0f, "Sunny");
            target.AddTransition(wait).AddCondition(AnimatorConditionMode.IfNot, 0f, "Wet");
        }
        // Absorb and RainDrop can interrupt any state of layer 1. With canTransitionToSelf
        // cleared, a trigger set while that same state plays does not restart it. Both states
        // return to puddleWait by exit time, where Wet, Rock and Sunny pick the next state again.
        var toAbsorb = controller.AddAnyStateTransition(absorb, 1);
        toAbsorb.AddCondition(AnimatorConditionMode.If, 0f, "Absorb");
        toAbsorb.canTransitionToSelf = false;
        var toRainDrop = controller.AddAnyStateTransition(rainDrop, 1);
        toRainDrop.AddCondition(AnimatorConditionMode.If, 0f, "RainDrop");
        toRainDrop.canTransitionToSelf = false;
        absorb.AddTransition(wait).hasExitTime = true;
        rainDrop.AddTransition(wait).hasExitTime = true;
        return controller;
    }

    // ---------------------------------------------------------------------
    // Placeholder meshes, laid out as HexPillar indexes them.
    // ---------------------------------------------------------------------

    /// <summary>
    /// 31 vertices: five for each of the six wedges (the first at the centre), then the centre.
    /// The water top also carries the three uv channels its ripples are written to.
    /// </summary>
    static Mesh HexMesh(string name, bool water)
    {
        // For wedge w, start lies at 30 + 60w degrees and end at 90 + 60w, both hexRadius from the
        // centre. Wedge 0 spans 30 to 90, and wedge 2 takes indices 10 to 14 between 150 and 210.
        // Each wedge stores centre, half start, start, end and half end, and index 30 holds one
        // more centre.
        var vertices = new Vector3[31];
        for (int wedge = 0; wedge < 6; wedge++)
        {
            Vector3 start = MeshGeneration.getDirection((30f + wedge * 60f) * Mathf.Deg2Rad) * MathUtils.hexRadius;
            Vector3 end = MeshGeneration.getDirection((90f + wedge * 60f) * Mathf.Deg2Rad) * MathUtils.hexRadius;
            vertices[wedge * 5] = Vector3.zero;
            vertices[wedge * 5 + 1] = start * 0.5f;
            vertices[wedge * 5 + 2] = start;
            vertices[wedge * 5 + 3] = end;
            vertices[wedge * 5 + 4] = end * 0.5f;
        }
        vertices[30] = Vector3.zero;
        var mesh = new Mesh { name = name };
        mesh.vertices = vertices;
        // Normals and colours get arrays sized to the 31 vertices and left at their default
        // values; the water top adds three uv arrays of the same size.
        mesh.normals = new Vector3[31];
        mesh.colors = new Color[31];
        if (water)
        {
            mesh.uv = new Vector2[31];
            mesh.uv2 = new Vector2[31];
            mesh.uv3 = new Vector2[31];
        }
        return mesh;
    }

    /// <summary>20 vertices: ten left and right pairs down the side facing +x.</summary>
    static Mesh SideMesh()
    {
        // Row j sits 0.375j below the top, so the ten rows run from 0 down to -3.375. Even indexes
        // lie at +z and odd ones at -z, half an edge out, all on the plane x = 0.5.
        var vertices = new Vector3[20];
        float halfEdge = MathUtils.hexRadius * 0.5f;
        for (int j = 0; j < 10; j++)
        {
            vertices[j * 2] = new Vector3(0.5f, -j * 0.375f, halfEdge);
            vertices[j * 2 + 1] = new Vector3(0.5f, -j * 0.375f, -halfEdge);
        }
        var mesh = new Mesh { name = "Side" };
        mesh.vertices = vertices;
        mesh.colors = new Color[20];
        return mesh;
    }

    /// <summary>58 vertices: the top edge of the side facing +x, then 28 segments down the fall.</summary>
    static Mesh WaterfallMesh()
    {
        // The same pair layout as the side, but with 29 rows 0.1 apart, running from 0 down to
        // -2.8. That makes 28 segments and 58 vertices, and the mesh also gets three uv arrays.
        var vertices = new Vector3[58];
        float halfEdge = MathUtils.hexRadius * 0.5f;
        for (int j = 0; j < 29; j++)
        {
            vertices[j * 2] = new Vector3(0.5f, -j * 0.1f, halfEdge);
            vertices[j * 2 + 1] = new Vector3(0.5f, -j * 0.1f, -halfEdge);
        }
        var mesh = new Mesh { name = "WaterFall" };
        mesh.vertices = vertices;
        mesh.uv = new Vector2[58];
        mesh.uv2 = new Vector2[58];
        mesh.uv3 = new Vector2[58];
        return mesh;
    }
}
