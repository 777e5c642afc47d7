// Stand-in for UnityEngine.AndroidJavaObject/AndroidJavaClass: binds to the C# class of that full name (stubs/AndroidSDK).
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        const BindingFlags AnyStatic = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        internal Type type;

        // A plain Java object (the SDK stand-in hands one out as UnityPlayer.currentActivity).
        public AndroidJavaObject() { }

        /// <summary>
        /// Releases nothing in this stub, unlike Unity, which frees the Java reference the object
        /// holds.
        /// </summary>
        public void Dispose() { }

        // Calls the static method of that name and argument count; its exceptions reach the caller.
        public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Convert<ReturnType>(Call(methodName, args)); }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (type == null) return default(FieldType);
            FieldInfo f = type.GetField(fieldName, AnyStatic);
            if (f != null) return Convert<FieldType>(f.GetValue(null));
            PropertyInfo p = type.GetProperty(fieldName, AnyStatic);
            if (p != null) return Convert<FieldType>(p.GetValue(null, null));
            Debug.LogError("AndroidJavaClass " + type.FullName + ": no static field " + fieldName);
            return default(FieldType);
        }

        object Call(string methodName, object[] args)
        {
            if (type == null) return null;
            if (args == null) args = new object[0];
            foreach (MethodInfo m in type.GetMethods(AnyStatic))
            {
                // Overloads are told apart only by argument count, and the first match wins; Unity
                // picks the Java method by a signature built from the argument types.
                if (m.Name != methodName || m.GetParameters().Length != args.Length) continue;
                try { return m.Invoke(null, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            // A missing method is only logged and gives null in this stub, unlike Unity, which
            // throws.
            Debug.LogError("AndroidJavaClass " + type.FullName + ": no static method " + methodName + " with " + args.Length + " arguments");
            return null;
        }

        static T Convert<T>(object value)
        {
            if (value == null) return default(T);
            if (value is T) return (T)value;
            return (T)System.Convert.ChangeType(value, typeof(T));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            type = FindType(className);
            if (type == null)
            {
                try { Assembly.Load("AndroidSDK"); } catch (Exception) { }
                type = FindType(className);
            }
            // A class that is not found is only logged in this stub, unlike Unity, which throws;
            // every later call on the object then returns default.
            if (type == null) Debug.LogError("AndroidJavaClass: class " + className + " not found");
        }

        static Type FindType(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false);
                if (t != null) return t;
            }
            return null;
        }
    }
}
