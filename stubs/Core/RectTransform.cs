// Stand-in for the engine's RectTransform: anchors, pivot and size inside the parent's rectangle.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 anchoredPositionValue;

        public Vector2 anchorMin { get; set; } = new Vector2(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new Vector2(.5f, .5f);
        public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);
        public Vector2 sizeDelta { get; set; }

        static Vector2 Mul(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }

        Rect parentRect { get { return parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0); } }

        public Rect rect
        {
            get
            {
                Rect pr = parentRect;
                Vector2 size = Mul(pr.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Mul(pivot, size), size);
            }
        }

        Vector2 anchorReference
        {
            get
            {
                Rect pr = parentRect;
                Vector2 anchor = anchorMin + Mul(anchorMax - anchorMin, pivot);
                return pr.min + Mul(pr.size, anchor);
            }
        }

        public Vector2 anchoredPosition { get { return anchoredPositionValue; } set { anchoredPositionValue = value; } }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPositionValue.x, anchoredPositionValue.y, localPositionValue.z); }
            set
            {
                anchoredPositionValue = new Vector2(value.x, value.y);
                localPositionValue.z = value.z;
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 p = anchorReference + anchoredPositionValue;
                return new Vector3(p.x, p.y, localPositionValue.z);
            }
            set
            {
                anchoredPositionValue = new Vector2(value.x, value.y) - anchorReference;
                localPositionValue.z = value.z;
            }
        }

        /// <summary>
        /// This stub does not check the array's length, so a shorter array throws, whereas Unity
        /// logs an error and returns.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            Matrix4x4 m = localToWorldMatrix;
            fourCornersArray[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0));
            fourCornersArray[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0));
            fourCornersArray[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0));
            fourCornersArray[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0));
        }
    }
}
