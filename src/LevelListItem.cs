/*
 * Makes a level entry draggable between level lists. Pressing the handle marks a drag; the next
 * LateUpdate leaves a placeholder in the entry's slot, parents the entry to the cursor tracker and
 * removes its level from the list. Each later frame moves the placeholder into the nearest list
 * and slot and scrolls that list near its edges; releasing drops the entry at the placeholder and
 * adds its level back at that index. Clicking loads the level and opens the editor tools.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelListItem : MonoBehaviour {

    /// <summary>
    /// Assumed entry size; half of the height gives each child's top and bottom edge.
    /// </summary>
    const float width = 300f;
    const float height = 200f;

    public LevelData level;
    public RawImage thumbnail;

    bool isDragging = false;
    bool pressedHandle = false;

    public Transform dummyPrefab;

    Transform dummy;

    /// <summary>
    /// Entries visible at once, used to scale edge scrolling.
    /// </summary>
    const int numItemsOnScreen = 5;

    LevelSelectorList parentList;

    public void Init(LevelData level, LevelSelectorList parent) {
        this.level = level;
        parentList = parent;
    }

    public void OnHandlePressed() {
        
        // A second press during a drag is ignored.
        if(isDragging) {
            return;
        }

        pressedHandle = true;
        isDragging = true;
    }

    public void LateUpdate() {

        if(pressedHandle) {
            // Sibling index before reparenting; the placeholder takes this slot and RemoveLevel
            // gets the same index.
            int handleIndex = transform.GetSiblingIndex();

            pressedHandle = false;
            
            dummy = Instantiate(dummyPrefab,transform.parent);
            dummy.transform.SetSiblingIndex(handleIndex);
            transform.SetParent(CursorTracker.instance.transform);

            parentList.RemoveLevel(handleIndex);

        }

        if(isDragging) {

            // Move to Closest List

            LevelSelectorList closestList = null;
            float closestListDistance = float.MaxValue;

            // The nearest list is chosen by horizontal distance only.
            LevelSelectorList[] lists = FindObjectsOfType<LevelSelectorList>();
            foreach(var list in lists) {
                float dist = Mathf.Abs(transform.position.x - list.transform.position.x);
                if(dist < closestListDistance) {
                    closestList = list;
                    closestListDistance = dist;
                }
            }
            
            // Move to Closest Spot 
            int siblingIndex = 0;

            float siblingDistance = float.MaxValue;
            int moveSiblingIndex = 0;

            // In Assigned lists index 0 is the "new level" entry, so slots start at 1.
            if(parentList.listType == LevelSelectorList.LevelListType.Assigned) {
                siblingIndex++; // Account for "new level"
            }

            LevelListItem[] children = closestList.GetComponentsInChildren<LevelListItem>();

            // Each child offers a slot before it (top edge) and after it (bottom edge); the
            // nearest edge wins. Example: child centre 500, cursor 420: top 600 is 180 away,
            // bottom 400 is 20 away, so the slot after it is picked.
            foreach(var child in children) {
                float topY = child.transform.position.y + height*.5f;
                float bottomY = child.transform.position.y - height*.5f;
                
                float distanceTop = Mathf.Abs(topY - transform.position.y);
                float distanceBottom = Mathf.Abs(bottomY - transform.position.y);

                if(distanceTop < siblingDistance) {
                    moveSiblingIndex = siblingIndex;
                    siblingDistance = distanceTop;
                }

                if(distanceBottom < siblingDistance) {
                    moveSiblingIndex = siblingIndex + 1;
                    siblingDistance = distanceBottom; 
                }

                siblingIndex++;
            }
            
            dummy.SetParent(closestList.listParent);
            dummy.SetSiblingIndex(moveSiblingIndex);
            // The target list becomes this entry's list, so release and the next frame use it.
            parentList = closestList;


            // Scroll if Close to Edge

            // Assuming the list stays the same size
            int numItems = closestList.Count + 1 - numItemsOnScreen; // Subtract one because of the normalized scroll
            // Example: 12 items give numItems 8 and scrollAmt 4/8 = 0.5 normalized units per
            // second; a list that fits on screen does not scroll.
            float scrollAmt = numItems > 0 ? (numItemsOnScreen - 1) / (float)numItems : 0f;

            Vector3[] corners = new Vector3[4];
            closestList.GetComponent<RectTransform>().GetWorldCorners(corners);
            // corners[0] is bottom-left and corners[2] top-right; below the bottom the normalized
            // position falls (scrolls down), above the top it rises.
            if(transform.position.y < corners[0].y) {
                closestList.scrollRect.verticalNormalizedPosition -= Time.deltaTime * scrollAmt;
            }
            if(transform.position.y > corners[2].y) {
                closestList.scrollRect.verticalNormalizedPosition += Time.deltaTime * scrollAmt;
            }
        }
    }

    


    public void OnHandleReleased() {
        // Released before LateUpdate took the item out of its list: nothing to put back.
        if(pressedHandle) {
            pressedHandle = false;
            isDragging = false;
            return;
        }
        isDragging = false;
        // The entry takes the placeholder's parent and index, and its level is added back at that
        // same sibling index.
        transform.SetParent(dummy.parent);
        int handleIndex = dummy.GetSiblingIndex(); 
        transform.SetSiblingIndex(handleIndex);

        parentList.AddLevel(level, handleIndex);
        
        
        Destroy(dummy.gameObject);
    }

    public void OnClicked() {
        
        // Assigned lists load by position, after the "new level" entry; other lists load by level data.
        if(parentList.listType == LevelSelectorList.LevelListType.Assigned) {
            LevelManager.Instance.LoadLevel(transform.GetSiblingIndex() - 1);
        } else {
            LevelManager.Instance.LoadLevel(level);    
        }
        // The editor tools screen opens after either kind of load.
        ScreenManager.instance.SetScreen(UiScreen.Id.EditorTools);
    }
}
