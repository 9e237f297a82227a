// Stand-in for UnityEngine.LineRenderer: keeps its points and widths.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2];
        public int positionCount { get { return points.Length; } set { System.Array.Resize(ref points, value); } }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool loop { get; set; }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        /// <summary>
        /// Unity keeps positionCount and copies that many points; here positionCount becomes
        /// positions.Length.
        /// </summary>
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
    }
}
