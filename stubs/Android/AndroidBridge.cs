/*
 * Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJNI,
 * AndroidJNIHelper, jvalue): a device without the game's Java classes. Every Java call is
 * logged through Debug.Log and recorded in AndroidBridge.Calls as "class.method(args)", and
 * answers its type's default (false, 0, null), except that a call returning an AndroidJavaObject
 * through AndroidJavaObject/AndroidJavaClass answers a live object named "class.member", whose
 * own calls are recorded the same way. AndroidBridge is the stand-in's own host side: a host or
 * test sets AndroidBridge.Replies["class.method"] to have the device answer a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class AndroidBridge
    {
        /// <summary>Every Java call made, as "class.method(arg, ...)" (fields without parentheses).</summary>
        public static readonly List<string> Calls = new List<string>();

        /// <summary>Device answers by "class.method": given the call's arguments, returns the result.</summary>
        public static readonly Dictionary<string, Func<object[], object>> Replies = new Dictionary<string, Func<object[], object>>();

        internal sealed record JClass(string Name);
        internal sealed record JMethod(string Class, string Name, string Sig);

        private static readonly Dictionary<IntPtr, object> refs_ = new Dictionary<IntPtr, object>();
        private static long next_ = 0x1000;

        /// <summary>How many Java strings are held by live references.</summary>
        public static int LiveStrings { get { lock (refs_) return refs_.Values.Count(v => v is string); } }

        internal static IntPtr Ref(object o)
        {
            if (o == null) return IntPtr.Zero;
            lock (refs_) { IntPtr p = (IntPtr)(++next_); refs_[p] = o; return p; }
        }

        internal static object Deref(IntPtr p)
        {
            lock (refs_) return refs_.TryGetValue(p, out object o) ? o : null;
        }

        internal static void Delete(IntPtr p)
        {
            lock (refs_) refs_.Remove(p);
        }

        /// <summary>Records the call and returns the reply, if any (found says whether there was one).</summary>
        internal static object Invoke(string target, string member, object[] args, out bool found)
        {
            string key = member == null ? target : target + "." + member;
            string call = key + (args == null ? "" : "(" + string.Join(", ", args.Select(Show)) + ")");
            Calls.Add(call);
            Debug.Log("Android: " + call);
            found = Replies.TryGetValue(key, out Func<object[], object> reply);
            return found ? reply(args ?? new object[0]) : null;
        }

        internal static T Invoke<T>(string target, string member, object[] args)
        {
            object answer = Invoke(target, member, args, out bool found);
            if (found) return (T)answer;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject { className_ = target + "." + member };
            return default(T);
        }

        private static string Show(object o)
        {
            return o == null ? "null" : o is AndroidJavaObject j ? j.shown_ ?? j.className_ : o is bool b ? (b ? "true" : "false") : o.ToString();
        }

        /// <summary>Reads the JNI arguments by the method signature, e.g. "(Ljava/lang/String;Z)V".</summary>
        internal static object[] Decode(string sig, jvalue[] args)
        {
            var list = new List<object>();
            for (int p = 1; p < sig.Length && sig[p] != ')'; p++)
            {
                char c = sig[p];
                while (sig[p] == '[') p++;
                if (sig[p] == 'L') p = sig.IndexOf(';', p);
                jvalue v = list.Count < args.Length ? args[list.Count] : default(jvalue);
                list.Add(c == 'Z' ? v.z : c == 'I' ? v.i : c == 'B' ? v.b : Deref(v.l));
            }
            return list.ToArray();
        }

        internal static object InvokeJni(IntPtr target, IntPtr methodID, jvalue[] args)
        {
            var m = (JMethod)Deref(methodID);
            object t = Deref(target);
            string name = t is AndroidJavaObject j ? j.className_ : t is JClass c ? c.Name : m.Class;
            return Invoke(name, m.Name, Decode(m.Sig, args), out bool found);
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct jvalue
    {
        [System.Runtime.InteropServices.FieldOffset(0)] public bool z;
        [System.Runtime.InteropServices.FieldOffset(0)] public byte b;
        [System.Runtime.InteropServices.FieldOffset(0)] public int i;
        [System.Runtime.InteropServices.FieldOffset(0)] public IntPtr l;
    }

    public class AndroidJavaObject : IDisposable
    {
        internal string className_;
        internal string shown_;  // how the object shows as an argument, when not by its class name
        private IntPtr raw_;

        internal AndroidJavaObject() { }

        public AndroidJavaObject(string className, params object[] args)
        {
            className_ = className;
            AndroidBridge.Invoke("new " + className, null, args, out bool found);
            shown_ = AndroidBridge.Calls[AndroidBridge.Calls.Count - 1];
        }

        public void Call(string methodName, params object[] args) { AndroidBridge.Invoke(className_, methodName, args, out bool found); }
        public T Call<T>(string methodName, params object[] args) { return AndroidBridge.Invoke<T>(className_, methodName, args); }
        public void CallStatic(string methodName, params object[] args) { AndroidBridge.Invoke(className_, methodName, args, out bool found); }
        public T CallStatic<T>(string methodName, params object[] args) { return AndroidBridge.Invoke<T>(className_, methodName, args); }
        public T GetStatic<T>(string fieldName) { return AndroidBridge.Invoke<T>(className_, fieldName, null); }

        public IntPtr GetRawObject()
        {
            if (raw_ == IntPtr.Zero) raw_ = AndroidBridge.Ref(this);
            return raw_;
        }

        public IntPtr GetRawClass() { return AndroidBridge.Ref(new AndroidBridge.JClass(className_)); }

        public void Dispose() { AndroidBridge.Delete(raw_); raw_ = IntPtr.Zero; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        /// <summary>
        /// This constructor makes no call and records nothing, unlike Unity, which looks the Java
        /// class up and throws when it is missing.
        /// </summary>
        public AndroidJavaClass(string className) { className_ = className; }
    }

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) { return AndroidBridge.Ref(new AndroidBridge.JClass(name.Replace('/', '.'))); }
        public static IntPtr NewLocalRef(IntPtr obj) { return AndroidBridge.Ref(AndroidBridge.Deref(obj)); }
        public static void DeleteLocalRef(IntPtr obj) { AndroidBridge.Delete(obj); }
        public static IntPtr NewStringUTF(string s) { return AndroidBridge.Ref(s); }
        /// <summary>
        /// This stub always returns zero, so no Java exception is ever reported, unlike Unity,
        /// which returns the pending exception.
        /// </summary>
        public static IntPtr ExceptionOccurred() { return IntPtr.Zero; }
        public static void ExceptionDescribe() { }

        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig)
        {
            return AndroidBridge.Ref(new AndroidBridge.JMethod(((AndroidBridge.JClass)AndroidBridge.Deref(clazz)).Name, name, sig));
        }

        /// <summary>
        /// Static and instance method IDs are made alike here, while JNI keeps the two kinds apart.
        /// </summary>
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { return GetMethodID(clazz, name, sig); }

        public static IntPtr NewObject(IntPtr clazz, IntPtr methodID, jvalue[] args)
        {
            string name = ((AndroidBridge.JClass)AndroidBridge.Deref(clazz)).Name;
            var m = (AndroidBridge.JMethod)AndroidBridge.Deref(methodID);
            AndroidBridge.Invoke("new " + name, null, AndroidBridge.Decode(m.Sig, args), out bool found);
            return AndroidBridge.Ref(new AndroidJavaObject { className_ = name });
        }

        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { AndroidBridge.InvokeJni(clazz, methodID, args); }
        public static bool CallStaticBooleanMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return AndroidBridge.InvokeJni(clazz, methodID, args) is bool b && b; }
        public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return (string)AndroidBridge.InvokeJni(clazz, methodID, args); }
        public static IntPtr CallStaticObjectMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return AndroidBridge.Ref(AndroidBridge.InvokeJni(clazz, methodID, args)); }
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return AndroidBridge.Ref(AndroidBridge.InvokeJni(obj, methodID, args)); }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return AndroidJNI.GetMethodID(javaClass, methodName, signature); }

        public static jvalue[] CreateJNIArgArray(object[] args)
        {
            // Every argument, primitives included, is stored as a reference in the l field here,
            // unlike Unity, which puts bools, ints and other primitives into their own jvalue
            // fields.
            return args.Select(o => new jvalue { l = o is AndroidJavaObject j ? j.GetRawObject() : AndroidBridge.Ref(o) }).ToArray();
        }

        public static T ConvertFromJNIArray<T>(IntPtr array) { return (T)AndroidBridge.Deref(array); }
    }
}
