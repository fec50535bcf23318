/*
 * Builds a flower mesh once and animates it every frame. generate fills parallel vertex lists for
 * the stem, pistil, bulb, leaves and petals; each vertex keeps its stem ring, curl, length and
 * animation group in UV0 instead of a final position. LateUpdate then chains per-segment matrices
 * from the stem curves, wind and modifier sliders and sends them to the material together with
 * per-group scale and curl values. Bloom reuses those matrices to place a petal burst at the petal
 * base. Create must set data, startGrown, startDead and hasBulb before Start runs, because Start
 * generates the mesh and can jump the animator to its end pose.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Flower : MonoBehaviour {
    /// <summary>
    /// The stem has 10 segments and therefore 11 rings; stemTransforms keeps one matrix per ring.
    /// </summary>
    const int numStemSegments = 10;
    /// <summary>
    /// Each segment moves one fifth of a curve's length and bends one fifth of its angles, in both
    /// getSegment and getMatrix.
    /// </summary>
    const int numCurveSegments = 5;

    public string templateName;

    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;
    public FlowerData data;
    public Animator animator;

    public FlowerGlobalData globalData;

    [Range(-1f, 1f)]
    public float PetalCurlModifier = 0f;
    [Range(-1f, 1f)]
    public float petalScaleModifier = 0f;
    [Range(-1f, 1f)]
    public float leafCurlModifier = 0f;
    [Range(-1f, 1f)]
    public float leafScaleModifier = 0f;
    [Range(0f, -2f)]
    public float bulbCurlModifier = 0f;
    [Range(-1f, 1f)]
    public float bulbScaleModifier = 0f;
    [Range(-1f, 1f)]
    public float pistilScaleModifier = 0f;
    [Range(-1f, 1f)]
    public float stemLengthModifier = 0f;
    [Range(-180f, 180f)]
    public float stemCurveModifier = 0f;
    [Range(-180f, 180f)]
    public float stemTopCurveModifier = 0f;
    [Range(-1f, 1f)]
    public float stemTopDroopModifier = 0f;
    [Range(-1f, 1f)]
    public float stemCurveScaleModifier = 0f;

    [Range(0f, 1f)]
    public float dryness = 0f;

    /// <summary>
    /// Rebuilt in each unpaused LateUpdate; entry i is the product of the first i segment matrices,
    /// so entry 0 is the stem base.
    /// </summary>
    private Matrix4x4[] stemTransforms = new Matrix4x4[numStemSegments + 1];
    /// <summary>
    /// Slots 1 to 4 match the group in each vertex's info.w (1 petals, 2 leaves, 3 bulb, 4 pistil).
    /// Slot 0 is never written and stays zero for stem vertices and petal base vertices.
    /// </summary>
    private Vector4[] animationInfo = new Vector4[5];

    private bool needsGenerate;
    private bool startGrown;
    private bool startDead;

    private bool hasBulb = true;

    /// <summary>
    /// hasDied becomes true only on a change from alive to not alive while mossy is set.
    /// </summary>
    public bool Alive {
        set {
            animator.SetBool("Alive", value);
            if (alive && !value && mossy)
                hasDied = true;
            alive = value;
        }
    }

    public bool Mossy {
        set {
            // Clearing moss also clears hasDied, so a later bloom does not count as a revival.
            if (!value)
                hasDied = false;
            animator.SetBool("Mossy", value);
            mossy = value;
        }
    }



    void Awake() {
        animator.enabled = !LevelManager.Instance.editorMode;
    }

    void Start() {
        generate();
        // startDead takes priority over startGrown. Playing at normalized time 1 followed by
        // Update(0) applies the final pose in this same frame.
        if (startDead) {
            animator.Play("Die", 0, 1f);
            animator.Update(0);
            hasDied = true;
            return;
        }
        if (startGrown) {
            animator.Play("Grow", 0, 1f);
            animator.Update(0);
            Alive = true;
        }
    }

    void Bloom() {
        // Does nothing within 0.25 s of the last undo, the same window in which LateUpdate speeds
        // the animator up eightfold.
        if (Time.time - LevelManager.Instance.lastUndoTime < 0.25f)
            return;

        if (!LevelManager.Instance.onLastLevel) {
            GameEvents.flowerBloom.Trigger(null, transform.position);
            AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementID.GrowFlower);
            if (hasDied)
                AchievementManager.Instance.UnlockAchievement(AchievementManager.AchievementID.ReviveFlower);
        }

        Vector3 pos = transform.position;

        float stemLength = data.stemCurve1.length + data.stemCurve2.length;
        // Petals start at stemLength - petalLength and climb layerSpacing per layer, so the top
        // layer sits `spacing` below the stem top.
        float petalLength = data.petalGrowthPattern.spacing + (data.petalGrowthPattern.numLayers - 1) * data.petalGrowthPattern.layerSpacing;
        //find the stem segment where the petals begin
        float heightWithinSegment;
        // The offset returned is measured from the ring above and is usually negative. It is
        // applied as a local y before the ring's matrix.
        int segment = getSegment(stemLength - petalLength, out heightWithinSegment);

        //use the matrix that corresponds to that segment, to apply to the petal base. 
        Matrix4x4 matrix = stemTransforms[segment];

        // Only the uniform scale and the position of this object are applied, not its rotation.
        Vector3 burstPos = matrix.MultiplyPoint(new Vector3(0, heightWithinSegment, 0)) * transform.localScale.x + pos;
        
        // The -90° turn about X maps forward onto the segment's up axis, so the burst faces along
        // the stem.
        Vector3 burstRotation = (matrix.rotation * Quaternion.Euler(-90f, 0, 0)).eulerAngles;


        Color c = data.petalColor;
        Color c2 = data.petalColoring == FlowerData.Coloring.Gradient ? data.petalColor2 : data.petalColor;
        c.a = 1;
        c2 = Color.white;
        Environment.Instance.MakePetalBurst(burstPos, burstRotation, c, c2);
    }

    public void generate() {
        Mesh mesh = new Mesh();

        List<Vector3> vertices = new List<Vector3>();
        List<int> indices = new List<int>();
        List<Color> colors = new List<Color>();
        List<Vector4> info = new List<Vector4>();
        List<Vector3> normals = new List<Vector3>();

        // Index of the first vertex of the next piece. It must equal vertices.Count whenever a
        // piece starts.
        int currentIndex = 0;

        float stemRadius = data.stemRadius;
        Color stemColor = globalData.stemColor.linear;
        

        //generate the stem
        //these vertices don't reference the flower origin, they will be transformed later by animation code. 
        for (int i = 0; i < numStemSegments + 1; i++) {
            // Rings are unit crosses at y = 0. They are positioned later from the matrices sent to
            // the material, using the ring index in info.x and the radius in info.z.
            vertices.Add(new Vector3(-1f, 0, 0));
            vertices.Add(new Vector3(0, 0, 1f));
            vertices.Add(new Vector3(1f, 0, 0));
            vertices.Add(new Vector3(0, 0, -1f));

            normals.Add(new Vector3(-1f, 0, 0));
            normals.Add(new Vector3(0, 0, 1f));
            normals.Add(new Vector3(1f, 0, 0));
            normals.Add(new Vector3(0, 0, -1f));

            colors.Add(stemColor);
            colors.Add(stemColor);
            colors.Add(stemColor);
            colors.Add(stemColor);

            // UV0 layout for every vertex: x = stem ring, y = curl, z = length or radius, w =
            // animation group.
            info.Add(new Vector4(i, 0, stemRadius, 0f));
            info.Add(new Vector4(i, 0, stemRadius, 0f));
            info.Add(new Vector4(i, 0, stemRadius, 0f));
            info.Add(new Vector4(i, 0, stemRadius, 0f));
        }

        for (int i = 0; i < numStemSegments; i++) {
            // Four quads join ring i (indices +0 to +3) to ring i+1 (+4 to +7), and the last quad
            // wraps back from vertex 3 to vertex 0.
            quad(indices, currentIndex, currentIndex + 1, currentIndex + 4, currentIndex + 5);
            quad(indices, currentIndex + 1, currentIndex + 2, currentIndex + 5, currentIndex + 6);
            quad(indices, currentIndex + 2, currentIndex + 3, currentIndex + 6, currentIndex + 7);
            quad(indices, currentIndex + 3, currentIndex, currentIndex + 7, currentIndex + 4);
            currentIndex += 4;
        }

        //advance variables by one so they are set up for drawing the petals
        currentIndex += 4;

        //generate the pistil
        Color pistilColor = data.pistilColor.linear;
        // currentIndex is 44 here, the 11 rings × 4 stem vertices. The pistil tip sits
        // pistilLength above the top ring, and its base vertices follow it.
        vertices.Add(new Vector3(0f, data.pistilLength, 0));
        normals.Add(Vector3.up);
        colors.Add(pistilColor);
        info.Add(new Vector4(numStemSegments, 0, 0, 0));

        // For example, 8 sides gives 45° between base vertices.
        float angleIncrement = 360f / data.pistilNumSides;

        for (int i = 0; i < data.pistilNumSides; i++) {
            Vector3 dir = direction(i * angleIncrement + data.pistilRotation);

            vertices.Add(dir);
            // (dir·length, radius) is perpendicular to the cone's slope from a base point of that
            // radius up to the tip, so the normal faces out from the cone's side.
            normals.Add(new Vector3(dir.x * data.pistilLength, data.pistilRadius, dir.z * data.pistilLength).normalized);
            colors.Add(pistilColor);
            info.Add(new Vector4(numStemSegments, 0, data.pistilRadius, 4)); //level 4 is the only one that animates the pistil (based on the stem height)

            // A fan from the tip. The modulo closes the cone: with 4 sides, side 3 uses tip, tip+1
            // and tip+4.
            triangle(indices, currentIndex, currentIndex + (i + 1) % data.pistilNumSides + 1, currentIndex + i + 1);
        }

        currentIndex += data.pistilNumSides + 1;

        float stemLength = data.stemCurve1.length + data.stemCurve2.length;
        float petalLength = data.petalGrowthPattern.spacing + (data.petalGrowthPattern.numLayers - 1) * data.petalGrowthPattern.layerSpacing;

        //Generate bulb
        if (hasBulb) {
            // The bulb shares the petals' starting height and the stem colour, and it is animated
            // as group 3. hasBulb false leaves it out.
            generateGrowthPattern(
                globalData.bulbGrowthData,
                FlowerData.Coloring.Solid,
                stemColor,
                stemLength - (petalLength),
                3,
                vertices, indices, colors, info, normals, ref currentIndex);
        }

        //Generate leaf
        generateGrowthPattern(
            data.leafGrowthPattern,
            FlowerData.Coloring.Solid,
            stemColor,
            data.leafGrowthPattern.spacing,
            2,  
            vertices, indices, colors, info, normals, ref currentIndex);

        //Generate petals
        generateGrowthPattern(
            data.petalGrowthPattern,
            data.petalColoring,
            data.petalColor.linear, 
            stemLength - (petalLength), 
            1,
            vertices, indices, colors, info, normals, ref currentIndex);

        mesh.SetVertices(vertices);

        mesh.SetTriangles(indices, 0);
        mesh.SetColors(colors);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, info);

        // Raw vertices sit near y = 0 until the material moves them, so the bounds are raised to
        // the stem's full length.
        Bounds bounds = mesh.bounds;
        Vector3 max = bounds.max;
        max.y = data.stemCurve1.length + data.stemCurve2.length;
        bounds.max = max;
        mesh.bounds = bounds;

        meshFilter.mesh = mesh;

        // Overrides any scale set earlier. Bloom relies on localScale.x to scale its burst
        // position.
        transform.localScale = new Vector3(0.5f * 2.5f, 0.5f * 2.5f, 0.5f * 2.5f);
    }

    private void generateGrowthPattern(GrowthPatternData pattern, FlowerData.Coloring coloring, Color color, float startingHeight, int animationIndex, List<Vector3> vertices, List<int> indices, List<Color> colors, List<Vector4> info, List<Vector3> normals, ref int currentIndex) {
        
        float angle = pattern.startingAngle;
        // Spreads the petals of a layer over (1 - compression) of a full turn. For example, 5
        // petals with compression 0.2 are 57.6° apart.
        float angleIncrement = ((1 - pattern.layerAngleCompression) * 360) / pattern.petalsPerLayer;
        float angleChange = 0;

        // Petal template of nine vertices: 0 and 1 at the base, 2 to 4 as the middle row, 5 to 7
        // as the upper row and 8 at the tip. Widths are angles, and one side is made by mirroring
        // the other across z.
        PetalVertexData[] data = new PetalVertexData[9];
        data[0].setData(this.data.stemRadius, -pattern.width1, 0, 0);
        data[1].setDataMirrored(data[0]);
        data[2].setData(this.data.stemRadius + pattern.length1, -pattern.width2, pattern.curl1 + pattern.curl5, 0.5f);
        data[3].setData(this.data.stemRadius + pattern.length1, 0, pattern.curl1, 0.25f);
        data[4].setDataMirrored(data[2]);
        data[5].setData(this.data.stemRadius + pattern.length1 + pattern.length2, -pattern.width3, pattern.curl1 + pattern.curl2 + pattern.curl4, 1);
        data[6].setData(this.data.stemRadius + pattern.length1 + (pattern.length2 + pattern.length3) * pattern.curlMidpoint, 0, pattern.curl1 + pattern.curl2, 0.75f);
        data[7].setDataMirrored(data[5]);
        data[8].setData(this.data.stemRadius + pattern.length1 + pattern.length2 + pattern.length3, 0, pattern.curl1 + pattern.curl2 + pattern.curl3, 1);

        // Order matters here: every vertex must already be set, and each mirrored normal must come
        // after its source normal.
        data[0].setNormal(data[1].vertex, data[2].vertex);
        data[1].setNormalMirrored(data[0]);
        data[2].setNormal(data[0].vertex, data[3].vertex, data[3].vertex, data[5].vertex);
        data[3].setNormal(Vector3.zero, data[4].vertex, data[6].vertex, data[2].vertex);
        data[4].setNormalMirrored(data[2]);
        data[5].setNormal(data[2].vertex, data[6].vertex, data[6].vertex, data[8].vertex);
        data[6].setNormal(data[3].vertex, data[7].vertex, data[8].vertex, data[5].vertex);
        data[7].setNormalMirrored(data[5]);
        data[8].setNormal(data[5].vertex, data[7].vertex);

        switch (pattern.pattern) {
            case GrowthPatternData.GrowthPattern.Alternating:
            angleChange = angleIncrement / 2;
            break;

            case GrowthPatternData.GrowthPattern.Repeating:
            angleChange = 0;
            break;

            // 137.5° is the golden angle, so successive layers do not line up.
            case GrowthPatternData.GrowthPattern.Phi:
            angleChange = 137.5f;
            break;

            case GrowthPatternData.GrowthPattern.ReversePhi:
            angleChange = -137.5f;
            break;
        }

        float height = startingHeight;
        float curl = 0;
        float layerScale = 1;

       
        
        // Per layer, height rises by layerSpacing, the start angle turns by angleChange, curl adds
        // layerCurlChange and scale compounds. With layerScaleChange 0.1 the scales are 1, 1.1 and
        // 1.21.
        for (int layer = 0; layer < pattern.numLayers; layer++) {
            float petalAngle = angle;
            for (int petal = 0; petal < pattern.petalsPerLayer; petal++) {
                Quaternion petalRotation = Quaternion.Euler(0, petalAngle, 0);
                

                float petalSegment;
                int petalStemSegment = getSegment(height, out petalSegment);

                // Each petal gets one random alpha, which all nine of its vertices share.
                color.a = UnityEngine.Random.value;

                Color gradientDestination = this.data.petalColor2.linear;
                gradientDestination.a = color.a;

                for (int i = 0; i < data.Length; i++) {
                    Vector3 dir = petalRotation * data[i].direction;
                    Vector3 normal = petalRotation * data[i].normal;
                    dir.y = petalSegment;

                    vertices.Add(dir);
                    if (coloring == FlowerData.Coloring.Solid) {
                        colors.Add(color);
                    } else {
                        // The bias reshapes the base-to-tip gradient. With bias -0.5, 0.25 becomes
                        // 0.25^0.5 = 0.5, closer to petalColor. With bias 0.5, 0.25 becomes 1 -
                        // 0.75^0.5 ≈ 0.13, closer to petalColor2.
                        float lerpAmount = data[i].gradient;
                        //ugly section to tweak gradient
                        if (this.data.petalGradientBias < 0) {
                            lerpAmount = Mathf.Pow(lerpAmount, this.data.petalGradientBias + 1);
                        } else {
                            lerpAmount = 1 - Mathf.Pow(1 - lerpAmount, 1 - this.data.petalGradientBias);
                        }
                        colors.Add(Color.Lerp(gradientDestination, color, lerpAmount));
                    }
                    normals.Add(normal);
                    // The two base vertices get zero curl and group 0, so the modifiers leave them
                    // fixed at the stem while the rest of the petal curls and scales.
                    info.Add(new Vector4(petalStemSegment, getCurl(curl, i < 2 ? 0 : data[i].curl), data[i].length * layerScale, i < 2 ? 0 : animationIndex));
                }

                // Nine triangles cover the template: two at the base, four across the middle and
                // upper rows, and three ending at the tip.
                triangle(indices, currentIndex, currentIndex + 1, currentIndex + 3);
                triangle(indices, currentIndex, currentIndex + 3, currentIndex + 2);
                triangle(indices, currentIndex + 1, currentIndex + 4, currentIndex + 3);
                triangle(indices, currentIndex + 2, currentIndex + 3, currentIndex + 6);
                triangle(indices, currentIndex + 2, currentIndex + 6, currentIndex + 5);
                triangle(indices, currentIndex + 3, currentIndex + 4, currentIndex + 6);
                triangle(indices, currentIndex + 4, currentIndex + 7, currentIndex + 6);
                triangle(indices, currentIndex + 5, currentIndex + 6, currentIndex + 8);
                triangle(indices, currentIndex + 6, currentIndex + 7, currentIndex + 8);

                currentIndex += data.Length;


                petalAngle += angleIncrement;
            }

            height += pattern.layerSpacing;
            angle += angleChange;
            curl += pattern.layerCurlChange;
            layerScale *= 1 + pattern.layerScaleChange;
        }
    }

    private float getCurl(float extraCurl, float baseCurl) {
        return baseCurl + extraCurl;
    }

    /// <summary>
    /// Uses the same per-segment heights as LateUpdate: four fifths of curve 1, two blended fifths
    /// and four fifths of curve 2, about the full stem length in total. With both lengths at 0.5, a
    /// height of 0.25 returns ring 3 and an offset of -0.05.
    /// </summary>
    private int getSegment(float height, out float heightWithinSegment) {
        float currentHeight = 0;
        for (int segment = 0; segment < numStemSegments; segment++) {
            float segmentHeight;

            if (segment < 4) {
                segmentHeight = data.stemCurve1.length / numCurveSegments;
            } else if (segment == 4) {
                segmentHeight = Mathf.Lerp(data.stemCurve1.length, data.stemCurve2.length, 0.33f) / numCurveSegments;
            } else if (segment == 5) {
                segmentHeight = Mathf.Lerp(data.stemCurve1.length, data.stemCurve2.length, 0.66f) / numCurveSegments;
            } else {
                segmentHeight = data.stemCurve2.length / numCurveSegments;
            }

            currentHeight += segmentHeight;

            if (currentHeight >= height) {
                heightWithinSegment = height - currentHeight;
                return segment + 1;
            }
        }

        // A height above the stem returns the top ring with a positive overshoot.
        heightWithinSegment = height - currentHeight;
        return numStemSegments;
    }

    private void triangle(List<int> indices, int a, int b, int c) {
        indices.Add(a);
        indices.Add(b);
        indices.Add(c);
    }

    /// <summary>
    /// a and b lie on the lower ring and c and d on the upper ring; the quad is split along the
    /// diagonal from b to c.
    /// </summary>
    private void quad(List<int> indices, int a, int b, int c, int d) {
        indices.Add(a);
        indices.Add(b);
        indices.Add(c);
        indices.Add(c);
        indices.Add(b);
        indices.Add(d);
    }

    Vector3 direction(float angle) {
        // cos(-x) equals cos(x), so this is the unit XZ vector at the given angle measured from +X
        // toward +Z, the same as PetalVertexData.setData.
        return new Vector3(Mathf.Cos(-angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad));
    }

    void OnValidate() {
        // Rebuilding waits for the next LateUpdate.
        needsGenerate = true;
    }

    void LateUpdate() {
        // Regeneration runs before the pause check, so edits apply even while paused.
        if (needsGenerate) {
            generate();
            needsGenerate = false;
        }

        if (LevelManager.Instance.paused)
            return;

        animator.enabled = !LevelManager.Instance.editorMode;

        Vector2 gust = Environment.Instance.gustWind.sample(transform.position);
        Vector2 detail = Environment.Instance.detailWind.sample(transform.position);


        float stemLength = data.stemCurve1.length + data.stemCurve2.length;
        float stemRatio1 = data.stemCurve1.length / stemLength;
        float stemRatio2 = data.stemCurve2.length / stemLength;
        // Pulls the total left-right bend toward a target of 100° to 180° that grows with curve
        // 1's length. With length 0.25 the target is 140°, and with a summed bend of 30° and droop
        // 0.5 curve 2 gains 55°.
        float topDroopBonus = 
            (Mathf.Lerp(100, 180, Mathf.Clamp01(data.stemCurve1.length / 0.5f)) 
            - (data.stemCurve1.leftRightCurve + data.stemCurve2.leftRightCurve + stemCurveModifier + stemTopCurveModifier))
            * stemTopDroopModifier;
        float stemCurveScale = stemCurveScaleModifier + 1;
        float topExtraCurl = stemTopCurveModifier * Mathf.Clamp01(data.stemCurve1.length / 0.4f);
        // Gusts bend each curve in proportion to that curve's share of the stem length.
        float forwardBackCurve1 = (data.stemCurve1.forwardBackCurve + (gust.y * stemRatio1)) * stemCurveScale;
        float forwardBackCurve2 = (data.stemCurve2.forwardBackCurve + (gust.y * stemRatio2)) * stemCurveScale;
        // stemCurveModifier is added after scaling and only to curve 1. The extra curl at the top
        // fades in as curve 1 grows to 0.4.
        float leftRightCurve1 = (data.stemCurve1.leftRightCurve + (gust.x * stemRatio1)) * stemCurveScale + stemCurveModifier;
        float leftRightCurve2 = (data.stemCurve2.leftRightCurve + (gust.x * stemRatio2)) * stemCurveScale + topExtraCurl + topDroopBonus;
        float length1 = data.stemCurve1.length * (1 + stemLengthModifier);
        float length2 = data.stemCurve2.length * (1 + stemLengthModifier);

        Matrix4x4 curve1Matrix = getMatrix(length1, forwardBackCurve1, leftRightCurve1);
        Matrix4x4 lowerBlendMatrix = getMatrix(Mathf.Lerp(length1, length2, 0.33f), Mathf.Lerp(forwardBackCurve1, forwardBackCurve2, 0.33f), Mathf.Lerp(leftRightCurve1, leftRightCurve2, 0.33f) );
        Matrix4x4 upperBlendMatrix = getMatrix(Mathf.Lerp(length1, length2, 0.66f), Mathf.Lerp(forwardBackCurve1, forwardBackCurve2, 0.66f), Mathf.Lerp(leftRightCurve1, leftRightCurve2, 0.66f) );
        Matrix4x4 curve2Matrix = getMatrix(length2, forwardBackCurve2, leftRightCurve2);


        Matrix4x4 m = Matrix4x4.identity;
        
        // Each ring is stored before its own segment's matrix is applied, so ring 0 stays at the
        // identity.
        for (int i = 0; i < numStemSegments + 1; i++) {
            stemTransforms[i] = m;

            if (i < 4) {
                m *= curve1Matrix;
            } else if (i == 4) {
                m *= lowerBlendMatrix;
            } else if (i == 5) {
                m *= upperBlendMatrix;
            } else {
                m *= curve2Matrix;
            }
        }
        
        // A weighted mean: curl1 counts three times, curl2 twice and curl3 once. With curls of
        // 0.2, 0.4 and 0.6 the mean is 0.333 and the scale is 0.667.
        float averagePetalCurl = (
            data.petalGrowthPattern.curl1 +
            data.petalGrowthPattern.curl1 +
            data.petalGrowthPattern.curl1 +
            data.petalGrowthPattern.curl2 +
            data.petalGrowthPattern.curl2 +
            data.petalGrowthPattern.curl3
                ) / 6;
        float petalCurlScale = 1 - averagePetalCurl;


        meshRenderer.material.SetMatrixArray("_StemTransforms", stemTransforms);

        // A modifier of -1 shrinks the pistil to the stem's radius, 0 keeps it and 1 mirrors the
        // change. With radii 0.02 and 0.04 the scale at -1 is 0.5, stored below as -0.5.
        float pistilRatio = data.stemRadius / data.pistilRadius;
        float pistilScale = pistilScaleModifier + 1;
        pistilScale = Mathf.LerpUnclamped(pistilRatio, 1, pistilScale);

        animationInfo[1].x = petalScaleModifier;
        animationInfo[1].y = PetalCurlModifier * petalCurlScale;
        animationInfo[1].z = petalCurlScale;

        animationInfo[2].x = leafScaleModifier;
        animationInfo[2].y = leafCurlModifier;
        animationInfo[2].z = 1;

        animationInfo[3].x = bulbScaleModifier;
        animationInfo[3].y = bulbCurlModifier;
        

        animationInfo[4].x = pistilScale - 1;

        meshRenderer.material.SetVectorArray("_AnimationInfo", animationInfo);

        meshRenderer.material.SetFloat("_StemLengthScale", stemLengthModifier + 1);
        meshRenderer.material.SetFloat("_Dryness", dryness);
        // Full dryness shortens the stem to 0.67.
        meshRenderer.material.SetFloat("_DrynessLengthScale", 1 - dryness * 0.33f);
        meshRenderer.material.SetVector("_DetailWind", detail);

        bool undoing = Time.time - LevelManager.Instance.lastUndoTime < 0.25f;
        animator.speed = undoing ? 8 : 1;
    }

    private Matrix4x4 getMatrix(float length, float forwardBackCurve, float leftRightCurve) {
        // Translating before the rotation moves each segment along its own bent axis. Five chained
        // steps of angle/5 add up to the curve's full bend.
        return Matrix4x4.Rotate(Quaternion.Euler(forwardBackCurve / numCurveSegments, 0, -leftRightCurve / numCurveSegments)) * Matrix4x4.Translate(new Vector3(0, length / numCurveSegments, 0));
    }

    bool mossy;
    bool alive;
    /// <summary>
    /// Read by Bloom to unlock the revive achievement.
    /// </summary>
    bool hasDied;

    /// <summary>
    /// Called on a template instance. The fields are set right after Instantiate and before the
    /// copy's Start, which reads them.
    /// </summary>
    public Flower Create(FlowerData data, Transform parent, bool startGrown, bool startDead, bool hasBulb = true) {
        Flower flower = Instantiate(this, parent);
        flower.data = data;
        flower.startGrown = startGrown;
        flower.startDead = startDead;
        flower.hasBulb = hasBulb;
        return flower;
    }
}

/// <summary>
/// One petal template vertex. direction lies flat in XZ, vertex is that direction bent up or down
/// by curl and scaled to length, and gradient goes from 0 at the base to 1 at the tip.
/// </summary>
public struct PetalVertexData {
    public Vector3 direction;
    public Vector3 vertex;
    public Vector3 normal;

    public float length;
    public float curl;

    public float gradient;

    public void setData(float length, float angle, float curl, float gradient) {
        this.length = length;
        this.curl = curl;
        this.gradient = gradient;

        direction = new Vector3(Mathf.Cos(-angle * Mathf.Deg2Rad), 0, Mathf.Sin(angle * Mathf.Deg2Rad));
        float t = Mathf.Abs(curl);
        // |curl| lerps direction toward straight up or down before renormalizing. A curl of 0.5 on
        // (1,0,0) gives about (0.707,0.707,0), 45° up.
        vertex = Vector3.LerpUnclamped(direction, new Vector3(0, Mathf.Sign(curl), 0), t).normalized * length;
    }

    /// <summary>
    /// Must be called after the source's setData. Flipping z mirrors the vertex across the petal's
    /// center line.
    /// </summary>
    public void setDataMirrored(PetalVertexData other) {
        length = other.length;
        curl = other.curl;
        gradient = other.gradient;

        direction = mirror(other.direction);
        vertex = mirror(other.vertex);
    }

    private Vector3 getNormal(Vector3 a, Vector3 b) {
        return Vector3.Cross(a - vertex, b - vertex).normalized;
    }

    private void setNormal(Vector3 normal) {
        // Curl 0 gives a ratio of 0 and keeps the face normal. Curl 0.5 gives -1, so the result is
        // 2·normal + direction·sign(curl), which is not renormalized.
        float ratio = 1 - (1 / (1 - Mathf.Abs(curl)));
        this.normal = Vector3.LerpUnclamped(normal, -direction * Mathf.Sign(curl), ratio);
    }

    private Vector3 combineNormals(Vector3 a, Vector3 b) {
        return (a + b).normalized;
    }

    public void setNormal(Vector3 a, Vector3 b) {
        setNormal(getNormal(a, b));
    }

    /// <summary>
    /// Averages the normals of two neighbouring triangle corners.
    /// </summary>
    public void setNormal(Vector3 a, Vector3 b, Vector3 c, Vector3 d) {
        setNormal(combineNormals(getNormal(a, b), getNormal(c, d)));
    }

    private Vector3 mirror(Vector3 v) {
        v.z *= -1;
        return v;
    }

    /// <summary>
    /// The source's normal must already be set.
    /// </summary>
    public void setNormalMirrored(PetalVertexData other) {
        normal = mirror(other.normal);
    }
}

[Serializable]
public class FlowerData {
    //stem, new trunky thing
    [Range(0f, 0.05f)]
    public float stemRadius;
    /// <summary>
    /// Curve 1 covers the lower stem and curve 2 the upper stem.
    /// </summary>
    public CircleCurve stemCurve1, stemCurve2;

    //pistil, stamen/anthers etc all in one!
    public Color pistilColor;

    //petals
    public Coloring petalColoring;
    public Color petalColor;
    public Color petalColor2;

    [Range(-0.99f, 0.99f)]
    public float petalGradientBias;

    [Range(0f, 0.25f)]
    public float pistilLength, pistilRadius;
    [Range(4, 16)]
    public int pistilNumSides;
    [Range(0, 360)]
    public float pistilRotation;

    //shapes
    public GrowthPatternData petalGrowthPattern;
    public GrowthPatternData leafGrowthPattern;


    public enum Coloring {
        Solid,
        Gradient,
    }

    /// <summary>
    /// Changes this data in place. Each call multiplies the lengths by a factor of at least 0.25,
    /// and the starting angles become whole degrees from 0 to 359.
    /// </summary>
    public void Randomize() {
        stemCurve1.leftRightCurve = MathUtils.RandomNormal(10, 20);
        stemCurve1.forwardBackCurve = MathUtils.RandomNormal(0, 10);
        stemCurve2.leftRightCurve = MathUtils.RandomNormal(15 - stemCurve1.leftRightCurve, 25);
        stemCurve2.forwardBackCurve = MathUtils.RandomNormal(0, 15);
        stemCurve1.length *= Mathf.Max(0.25f, MathUtils.RandomNormal(1, 0.2f));
        stemCurve2.length *= Mathf.Max(0.25f, MathUtils.RandomNormal(1, 0.2f));

        petalGrowthPattern.startingAngle = UnityEngine.Random.Range(0, 360);
        leafGrowthPattern.startingAngle = UnityEngine.Random.Range(0, 360);
    }
}

[System.Serializable]
public class GrowthPatternData {
    public GrowthPattern pattern;

    [Range(0, 8)]
    public int petalsPerLayer;
    [Range(0, 16)]
    public int numLayers;
    [Range(0, 360)]
    public float startingAngle;
    [Range(0, 1)]
    public float layerAngleCompression;

    [Range(0, 0.25f)]
    public float layerSpacing;
    [Range(-1f, 1f)]
    public float layerCurlChange;
    [Range(-1f, 1f)]
    public float layerScaleChange;
    [Range(0, 0.25f)]
    public float spacing;

    [Header("Petal shape")]
    [Range(0, 0.25f)]
    public float length1, length2, length3;

    /// <summary>
    /// Widths are half-angles in degrees, mirrored to the other side.
    /// </summary>
    [Range(0, 90)]
    public float width1;
    [Range(0, 90)]
    public float width2;
    [Range(0, 90)]
    public float width3;

    [Range(-1, 1)]
    public float curl1, curl2, curl3;
    [Range(-0.25f, 0.25f)]
    public float curl4, curl5;
    [Range(0, 1)]
    public float curlMidpoint;

    public enum GrowthPattern {
        Phi,
        ReversePhi,
        Alternating,
        Repeating,
    }
}

[Serializable]
public class CircleCurve {
    [Range(-180, 180)]
    public float leftRightCurve;
    [Range(-180, 180)]
    public float forwardBackCurve;
    [Range(0, 1)]
    public float length;
}

[CreateAssetMenu(menuName = "Flower Global Data", fileName = "Flower")]
public class FlowerGlobalData : ScriptableObject {
    public Color stemColor;

    public GrowthPatternData bulbGrowthData;

    /// <summary>
    /// Editing this asset rebuilds every Flower in the scene at once, with no wait for LateUpdate.
    /// </summary>
    void OnValidate() {
        foreach (Flower flower in FindObjectsOfType<Flower>()) {
            flower.generate();
        }
    }
}

[CreateAssetMenu(menuName = "Flower Template", fileName = "Flower")]
public class FlowerTemplate : ScriptableObject {
    /// <summary>
    /// A FlowerData saved as an asset.
    /// </summary>
    public FlowerData data;
}
