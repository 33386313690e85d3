namespace SelraVik.Class
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The element at the index, or false and the default value when the index is outside
        /// the array.
        /// </summary>
        public static bool TryGetValue<T>(this T[] array, int index, out T value)
        {
            if (array != null && index >= 0 && index < array.Length)
            {
                value = array[index];
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
