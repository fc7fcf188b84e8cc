namespace Alvotor.Utilities.Extensions
{
    public static class NumericExtensions
    {
        /// <summary>
        /// Function to return value of a division that avoid Divide be zero exception.
        /// </summary>
        /// <param name="source">Dividend</param>
        /// <param name="divisor">Divisor</param>
        /// <param name="defaultValue">Default value, the value to return if divisor is zero.</param>
        /// <returns></returns>
        public static int SafeDivide(this int source, int divisor, int defaultValue = 0)
        {
            // Only a zero divisor is guarded. int.MinValue divided by -1 still overflows.
            return divisor == 0 ? defaultValue : source / divisor;
        }

        /// <summary>
        /// Function to return value of a division that avoid Divide be zero exception.
        /// </summary>
        /// <param name="source">Dividend</param>
        /// <param name="divisor">Divisor</param>
        /// <param name="defaultValue">Default value, the value to return if divisor is zero.</param>
        /// <returns></returns>
        public static uint SafeDivide(this uint source, uint divisor, uint defaultValue = 0)
        {
            return divisor == 0 ? defaultValue : source / divisor;
        }

        /// <summary>
        /// Function to return value of a division that avoid Divide be zero exception.
        /// </summary>
        /// <param name="source">Dividend</param>
        /// <param name="divisor">Divisor</param>
        /// <param name="defaultValue">Default value, the value to return if divisor is zero.</param>
        /// <returns></returns>
        public static long SafeDivide(this long source, long divisor, long defaultValue = 0)
        {
            return divisor == 0 ? defaultValue : source / divisor;
        }

        /// <summary>
        /// Function to return value of a division that avoid Divide be zero exception.
        /// </summary>
        /// <param name="source">Dividend</param>
        /// <param name="divisor">Divisor</param>
        /// <param name="defaultValue">Default value, the value to return if divisor is zero.</param>
        /// <returns></returns>
        public static ulong SafeDivide(this ulong source, ulong divisor, ulong defaultValue = 0)
        {
            return divisor == 0 ? defaultValue : source / divisor;
        }

        /// <summary>
        /// Function to return value of a division that avoid Divide be zero exception.
        /// </summary>
        /// <param name="source">Dividend</param>
        /// <param name="divisor">Divisor</param>
        /// <param name="defaultValue">Default value, the value to return if divisor is zero.</param>
        /// <returns></returns>
        public static float SafeDivide(this float source, float divisor, float defaultValue = 0)
        {
            // Only an exact zero divisor returns the default. A tiny divisor still gives infinity
            // or a huge value.
            return divisor == 0 ? defaultValue : source / divisor;
        }
        
        /// <summary>
        /// Function to return value of a division that avoid Divide be zero exception.
        /// </summary>
        /// <param name="source">Dividend</param>
        /// <param name="divisor">Divisor</param>
        /// <param name="defaultValue">Default value, the value to return if divisor is zero.</param>
        /// <returns></returns>
        public static double SafeDivide(this double source, double divisor, double defaultValue = 0)
        {
            return divisor == 0 ? defaultValue : source / divisor;
        }

        /// <summary>
        /// Function to return value of a division that avoid Divide be zero exception.
        /// </summary>
        /// <param name="source">Dividend</param>
        /// <param name="divisor">Divisor</param>
        /// <param name="defaultValue">Default value, the value to return if divisor is zero.</param>
        /// <returns></returns>
        public static decimal SafeDivide(this decimal source, decimal divisor, decimal defaultValue = 0)
        {
            return divisor == 0 ? defaultValue : source / divisor;
        }
    }
}
