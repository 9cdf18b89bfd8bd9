namespace DojoPolling.Models.Questions
{
    /// <summary>
    /// A point on a question image, each coordinate a fraction (0..1) of the image size.
    /// </summary>
    public class PointModel
    {
        public float x;
        public float y;

        public PointModel()
        {
        }

        public PointModel(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public PointModel(System.Drawing.PointF point) : this(point.X, point.Y)
        {
        }
    }
}
