// Stand-in for the Unity Android bridge: Java classes and objects dispatched by class name to AndroidDevice.
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;

        /// <summary>
        /// The constructor arguments are ignored and no Java object is created, unlike Unity, which
        /// calls the Java constructor with them.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            AndroidDevice.Dispatch(className, methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Cast<T>(AndroidDevice.Dispatch(className, methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            AndroidDevice.Dispatch(className, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Cast<T>(AndroidDevice.Dispatch(className, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            return Cast<T>(AndroidDevice.Dispatch(className, fieldName, new object[0]));
        }

        private static T Cast<T>(object value)
        {
            return value == null ? default(T) : (T)value;
        }

        /// <summary>
        /// Releases nothing, unlike Unity, which frees the Java reference.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
