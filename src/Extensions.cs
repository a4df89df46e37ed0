namespace Extensions
{
    public static class FloatExtensions
    {
        /// <summary>
        /// Maps value linearly from fromMin..fromMax onto toMin..toMax.
        /// </summary>
        public static float ScaleInRange(this float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            return toMin + (value - fromMin) * (toMax - toMin) / (fromMax - fromMin);
        }
    }
}
