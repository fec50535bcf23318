/*
 * Two components that reposition themselves after each camera update. They subscribe in Start and
 * unsubscribe in OnDestroy. ScrollingBackground follows the camera root's x and y and moves along
 * z in proportion to how far the camera is from the current level's height. ScrollingSprite drifts
 * along x at a fixed speed, applies parallax against the camera, and wraps x and z within optional
 * ranges.
 */
using UnityEngine;

public class ScrollingBackground : MonoBehaviour {
    float startingZ;
    public float parallax;
    void Awake() {
        startingZ = transform.localPosition.z;
    }
    void Start() {
        HexFallsCamera.postCameraUpdate += postCameraUpdate;
    }
    void OnDestroy() {
        HexFallsCamera.postCameraUpdate -= postCameraUpdate;
    }
    void postCameraUpdate() {
        float levelY = LevelManager.Instance.currentLevelIndex * HexFallsCamera.transitionMoveDistance;
        Vector2 cameraPosition = HexFallsCamera.Instance.rootTransform.position;
        Vector3 pos = transform.localPosition;
        pos.x = cameraPosition.x;
        pos.y = cameraPosition.y;
        // With levelY 20, camera y 18 and parallax 0.5, z is startingZ + 1.
        pos.z = startingZ + (levelY - cameraPosition.y) * parallax;
        transform.localPosition = pos;
    }
}

public class ScrollingSprite : MonoBehaviour {
    public float minX, maxX, velocity;
    public float minZ, maxZ;

    float xPos;

    float startingZ;
    public float parallax;

    public void Awake() {
        startingZ = transform.position.z;
        xPos = transform.position.x;
    }

    public void Start() {
        HexFallsCamera.postCameraUpdate += postCameraUpdate;
    }

    public void OnDestroy() {
        HexFallsCamera.postCameraUpdate -= postCameraUpdate;
    }

    protected virtual void postCameraUpdate() {
        Vector3 pos = transform.localPosition;
        xPos += velocity * Time.unscaledDeltaTime;
        // Wrapping happens only when the range is valid; with minX 0 and maxX 10, an xPos of 12
        // becomes 2.
        if (maxX > minX) {
            while (xPos > maxX)
                xPos -= maxX - minX;
            while (xPos < minX)
                xPos += maxX - minX;
        }
        float levelY = LevelManager.Instance.currentLevelIndex * HexFallsCamera.transitionMoveDistance;
        Vector2 cameraPosition = HexFallsCamera.Instance.rootTransform.position;
        float cameraX = HexFallsCamera.Instance.transform.localPosition.x;
        pos.z = startingZ + (levelY - cameraPosition.y) * parallax;
        // Subtracts the root's x scaled by parallax plus the camera's own local x.
        pos.x = xPos - (cameraPosition.x * parallax + cameraX);
        if (maxZ > minZ) {
            while (pos.z > maxZ) {
                pos.z -= maxZ - minZ;
                // startingZ shifts along with z, so the next frame's computed z stays wrapped and
                // does not jump back.
                startingZ -= maxZ - minZ;
            }
            while (pos.z < minZ) {
                pos.z += maxZ - minZ;
                startingZ += maxZ - minZ;
            }
        }
        transform.localPosition = pos;
    }
}
