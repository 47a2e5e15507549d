namespace NaviModel.Event
{
    /// <summary>
    /// Class to convert types
    /// </summary>
    public class ConvertObject
    {
        /// <summary>
        /// Types
        /// </summary>
        public enum ConvertTo
        {
            PointEvent,
            CircleEvent,
            RectangleEvent,
            LineEvent,
            PolygonEvent
        }
        /// <summary>
        /// Target type
        /// </summary>
        public ConvertTo m_ConvertTo;

        /// <summary>
        /// Target circle
        /// </summary>
        public double m_Diameter;

        /// <summary>
        /// Target lenght
        /// </summary>
        public double m_Length;

        /// <summary>
        /// Rotation 0 -> 2 PI
        /// </summary>
        public double m_Rotation;

        /// <summary>
        /// Target width
        /// </summary>
        public double m_Width;

        /// <summary>
        /// Constructor of ConvertObject from point to others types
        /// </summary>
        /// <param name="mConvertTo">Final type</param>
        public ConvertObject(ConvertTo mConvertTo)
        {
            m_ConvertTo = mConvertTo;
        }

        /// <summary>
        /// Constructor for circleConvertion, from Point
        /// </summary>
        /// <param name="diameter">The diameter of the circle</param>
        public ConvertObject(double diameter)
        {
            m_ConvertTo = ConvertTo.CircleEvent;
            m_Diameter = diameter;
        }

        /// <summary>
        /// Constructor for the rectangleConvertion from Point
        /// </summary>
        /// <param name="width">The width of the Rectangle</param>
        /// <param name="length">The length of the Rectangle</param>
        /// <param name="rotation">The rotation of the rectangle in radians (0 -> 2*PI)</param>
        public ConvertObject(double width, double length, double rotation)
        {
            m_ConvertTo = ConvertTo.RectangleEvent;
            m_Width = width;
            m_Length = length;
            m_Rotation = rotation;
        }
    }
}
