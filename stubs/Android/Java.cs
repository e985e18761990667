// Stand-in for the Java runtime types the app uses (Java.Lang.Object, System properties) and for
// Android.Runtime's cast helper; there is no Java VM here.
using System.Collections.Generic;

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }
}

namespace Java.Lang
{
    public class Object : global::Android.Runtime.IJavaObject
    {
    }

    public static class JavaSystem
    {
        static readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        // Null for a property that was never set (no proxy is configured on this device).
        public static string GetProperty(string name)
        {
            lock (properties)
                return properties.TryGetValue(name, out var value) ? value : null;
        }

        public static string SetProperty(string name, string value)
        {
            lock (properties)
            {
                var old = GetProperty(name);
                properties[name] = value;
                return old;
            }
        }
    }
}
