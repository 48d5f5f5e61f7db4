namespace MotorTuning
{
    static class Utils
    {
        /// <summary>
        /// Index of the entry nearest to value; the first one wins a tie. The array need not be
        /// sorted, because callers keep their tables in register-code order.
        /// </summary>
        public static int FindClosestElementIndex(decimal[] array, decimal value)
        {
            int closest = 0;
            for (int i = 1; i < array.Length; i++)
            {
                if (Math.Abs(array[i] - value) < Math.Abs(array[closest] - value))
                {
                    closest = i;
                }
            }
            return closest;
        }
    }
}
