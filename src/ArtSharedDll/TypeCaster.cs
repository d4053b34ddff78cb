/*
 * Casts with as and logs an error only when a non-null object has the wrong type; null input
 * returns null without a log, and a wrong type also returns null.
 */
namespace ArtSharedDll
{
    public static class TypeCaster
    {
        // obj as T, 类型不符时报错
        public static T TypeCastWithCheck<T>(object obj) where T : class
        {
            T res = obj as T;
            if (res == null && obj != null)
                LogWrapper.LogError(string.Format("{0} is not a {1}", obj.GetType().Name, typeof(T).Name));
            return res;
        }
    }
}
