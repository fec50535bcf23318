/*
 * Builds a grass mesh of random blades for each instance and seeds the generator from the level
 * name and tile coordinate, or from the position, so the same spot always grows the same grass.
 * Create instantiates the prefab and sets parent, startGrown and onHexPillar before Start runs
 * generate and can snap the animator to a finished state. Each LateUpdate copies the tile's wet,
 * mossy and big-moss state into animator bools, and its wetness and wet-spot look into material
 * properties. It also passes wind sampled from Environment's shared fields to the material.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grass : MonoBehaviour {

    public HexPillar parent;
    public Animator animator;

    /// <summary>
    /// maxDistance and clumpDistance scale randomPointInHex results; minDistance is multiplied by
    /// hexRadius to push lone blades outward.
    /// </summary>
    public float minDistance, maxDistance = 0.75f, clumpDistance = 0.25f;
    public bool isGenerated;
    public IntRange clumpBladeCount, clumps, loneBlades;
    public FloatRange bladeWidth, bladeLength, bladeAngle, bladeCurlX, bladeCurlY;

    public MeshFilter meshFilter;
    public MeshRenderer meshRenderer;

    public float lengthModifier, curlModifier;

    /// <summary>
    /// Set by Create. When true, Start jumps the animator to the end of Grow or Die instead of
    /// playing it.
    /// </summary>
    bool startGrown;
    void Start() {
        generate();
        if (startGrown) {
            // Only a tile on a pillar that is wet gets the grown pose; everything else, including
            // grass off a pillar, gets Die.
            if (onHexPillar && parent.tile.wet) {
                animator.Play("Grow", 0, 1f);
                animator.Update(0f);
            } else {
                animator.Play("Die", 0, 1f);
                animator.Update(0f);
            }
        }
    }

    /// <summary>
    /// When false, LateUpdate reads no tile, and the alive and wetness values come only from the
    /// Alive and Wetness setters.
    /// </summary>
    bool onHexPillar = true;

    bool alive;
    public bool Alive { set { alive = value; } }

    bool mossy = true;

    bool struggle;

    float wetness;
    public float Wetness { set { wetness = value; } }

    Color wetSpotColor = Color.white;
    float wetSpotRadius;

    void LateUpdate() {
        // While paused, the animator and material keep their last values.
        if (LevelManager.Instance.paused)
            return;

        if (onHexPillar) {
            // Alive needs wet and mossy, plus either a non-Fertile tile or big moss. Struggle is
            // the remaining wet and mossy case: a Fertile tile without big moss.
            alive = parent.tile.wet && parent.tile.mossy && (parent.tile.type != Tile.Type.Fertile || parent.tile.hasBigMoss);
            struggle = parent.tile.wet && parent.tile.mossy && !alive;
            mossy = parent.tile.mossy;
            wetness = parent.Wetness;
            WetSpot wetSpot = parent.wetSpotRenderer.GetComponent<WetSpot>();
            // The alpha is scaled by the spot's own alpha, and the colour is then moved that far
            // from white. With 0.5 × 0.5, the colour is 25% of the way from white.
            wetSpotColor = WetSpot.wetSpotColor;
            wetSpotColor.a *= wetSpot.wetSpotAlpha;
            wetSpotColor = Color.Lerp(Color.white, wetSpotColor, wetSpotColor.a);
            wetSpotRadius = wetSpot.transform.localScale.x * MathUtils.hexRadius;
            // An inactive spot or a sunny tile shows no wet spot: neutral white and zero radius.
            if (!wetSpot.gameObject.activeSelf || parent.tile.sunny) {
                wetSpotColor = Color.white;
                wetSpotRadius = 0f;
            }
        }

        // For 0.25 s after an undo, animations play 4× faster so they catch up with the restored
        // state.
        bool undo = Time.time - LevelManager.Instance.lastUndoTime < 0.25f;
        animator.speed = undo ? 4 : 1;
        animator.SetBool("Alive", alive);
        animator.SetBool("Struggle", struggle);
        animator.SetBool("Mossy", mossy);
        // Reading MeshRenderer.material gives this renderer its own material copy, so these values
        // affect only this grass.
        meshRenderer.material.SetFloat("_Wetness", wetness);
        meshRenderer.material.SetFloat("_LengthModifier", lengthModifier);
        meshRenderer.material.SetFloat("_CurlModifier", curlModifier);
        meshRenderer.material.SetFloat("_WetSpotRadius", wetSpotRadius);
        meshRenderer.material.SetColor("_WetSpotColor", wetSpotColor);
        // One gust sample at 0.25 is shared by both detail layers at 1.33, so both wind inputs
        // sway together.
        Vector2 gust = Environment.Instance.gustWind.sample(transform.position, 0.25f);
        meshRenderer.material.SetVector("_Wind1", gust + Environment.Instance.detailWind.sample(transform.position, 1.33f));
        meshRenderer.material.SetVector("_Wind2", gust + Environment.Instance.detailWind2.sample(transform.position, 1.33f));
    }

    void generate() {
        // The global Random state is saved here and restored at the end, so seeding does not
        // disturb anyone else's random sequence.
        Random.State state = Random.state;
        int hashCode = LevelManager.Instance.currentLevel.name.GetHashCode();
        if (onHexPillar)
            hashCode += parent.tile.coordinate.x + parent.tile.coordinate.y * 100;
        else
            hashCode += (int)(transform.position.x * 10f + transform.position.z * 1000f);

        List<Vector3> vertices = new List<Vector3>();
        List<Vector3> normals = new List<Vector3>();
        List<Vector4> info = new List<Vector4>();
        List<int> indices = new List<int>();

        int currentIndex = 0;

        Random.InitState(hashCode);

        Mesh mesh = new Mesh();
        {
            int numClumps = clumps.Random();
            for (int i = 0; i < numClumps; i++) {
                // Shrinking the area by clumpDistance leaves room for each clump's own spread.
                Vector3 pos = MathUtils.randomPointInHex() * (maxDistance - clumpDistance);
                generateClump(pos, vertices, normals, info, indices, ref currentIndex);
            }
        }
        {
            int numLoneBlades = loneBlades.Random();
            for (int i = 0; i < numLoneBlades; i++) {
                Vector3 pos = MathUtils.randomPointInHex() * (maxDistance - minDistance);
                // Each blade is pushed outward along its own direction by minDistance × hexRadius,
                // keeping the centre clear; a point exactly at the centre has no direction and
                // stays put.
                if (minDistance > 0f)
                    pos += (minDistance * MathUtils.hexRadius) * pos.normalized;
                generateBlade(pos, vertices, normals, info, indices, ref currentIndex);
            }
        }

        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        // The per-vertex info Vector4s go in as UV channel 0.
        mesh.SetUVs(0, info);
        mesh.SetTriangles(indices, 0);

        meshFilter.mesh = mesh;

        Random.state = state;
    }
    void generateClump(Vector3 pos, List<Vector3> vertices, List<Vector3> normals, List<Vector4> info, List<int> indices, ref int currentIndex) {
        // Each blade is placed at a random point within clumpDistance of the clump centre in the
        // XZ plane.
        int bladeCount = clumpBladeCount.Random();
        for (int i = 0; i < bladeCount; i++) {
            Vector2 offset = Random.insideUnitCircle * clumpDistance;
            generateBlade(new Vector3(pos.x + offset.x, pos.y, pos.z + offset.y), vertices, normals, info, indices, ref currentIndex);
        }
    }
    void generateBlade(Vector3 pos, List<Vector3> vertices, List<Vector3> normals, List<Vector4> info, List<int> indices, ref int currentIndex) {
        // A blade has five vertices: a base pair, a pair at half length narrowed to 0.75 width,
        // and a tip. The width runs across the facing direction in XZ. Info x is the height
        // fraction (0, 0.5, 1), y and z are the curl scaled 0, 0.66 and 1 up the blade, and w is a
        // random animation phase shared by the blade.
        Vector3 normal = MathUtils.angleToDirection(bladeAngle.Random() * Mathf.Deg2Rad);
        Vector3 widthOffset = new Vector3(normal.z, 0f, -normal.x) * bladeWidth.Random();
        Vector2 curl = new Vector2(
            bladeCurlX.Random(),
            bladeCurlY.Random()
        );
        float length = bladeLength.Random();
        float animation = Random.value;

        vertices.Add(pos - widthOffset);
        vertices.Add(pos + widthOffset);
        vertices.Add(pos - widthOffset * 0.75f + new Vector3(0f, length / 2f, 0f));
        vertices.Add(pos + widthOffset * 0.75f + new Vector3(0f, length / 2f, 0f));
        vertices.Add(pos + new Vector3(0f, length, 0f));
        normals.Add(normal);
        normals.Add(normal);
        normals.Add(normal);
        normals.Add(normal);
        normals.Add(normal);
        info.Add(new Vector4(0f, 0f, 0f, animation));
        info.Add(new Vector4(0f, 0f, 0f, animation));
        info.Add(new Vector4(0.5f, curl.x * .66f, curl.y * .66f, animation));
        info.Add(new Vector4(0.5f, curl.x * .66f, curl.y * .66f, animation));
        info.Add(new Vector4(1f, curl.x, curl.y, animation));

        // Two triangles make the lower quad and one makes the tip, all offset by currentIndex so
        // they point at this blade's vertices.
        triangle(indices, currentIndex + 0, currentIndex + 1, currentIndex + 2);
        triangle(indices, currentIndex + 1, currentIndex + 3, currentIndex + 2);
        triangle(indices, currentIndex + 2, currentIndex + 3, currentIndex + 4);

        // Advances past the five vertices just added, so the next blade's indices line up.
        currentIndex += 5;
    }
    void triangle(List<int> indices, int a, int b, int c) {
        indices.Add(a);
        indices.Add(b);
        indices.Add(c);
    }
    public Grass Create(HexPillar parent, bool startGrown) {
        // The fields are set after Instantiate but before Start, so generate and the startGrown
        // snap see them.
        Grass grass = Instantiate(this, parent.top.transform);
        grass.parent = parent;
        grass.startGrown = startGrown;
        grass.onHexPillar = true;
        return grass;
    }
    public Grass Create(Transform parent, bool startGrown) {
        Grass grass = Instantiate(this, parent);
        grass.startGrown = startGrown;
        grass.onHexPillar = false;
        return grass;
    }

    public void OnBigMossGrow() {
        animator.Play("BigMossGrow");
        // The next LateUpdate recomputes Alive from the tile when the grass sits on a pillar.
        animator.SetBool("Alive", true);
        // Shadows stay off until OnBigMossFinishedGrowing switches the keyword back on.
        meshRenderer.material.DisableKeyword("SHADOWS");
    }
    public void OnBigMossFinishedGrowing() {
        meshRenderer.material.EnableKeyword("SHADOWS");
    }
}
