/*
 * Hash helpers: Combine multiplies the first hash by 33 through a shift and an add, then XORs in
 * the second, e.g. Combine(1, 2) = 33 ^ 2 = 35; GetHashCode maps null to 0.
 */
namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Класс хэширования
    /// </summary>
    internal static class Hash
    {
        #region Methods

        internal static Int32 Combine(Int32 h1, Int32 h2)
        {
            return ((h1 << 5) + h1) ^ h2;
        }

        internal static Int32 Combine(Int32 h1, Int32 h2, Int32 h3)
        {
            return Combine(Combine(h1, h2), h3);
        }

        internal static Int32 GetHashCode(Object value)
        {
            if (value == null)
            {
                return 0;
            }
            return value.GetHashCode();
        }
        #endregion
    }
}
