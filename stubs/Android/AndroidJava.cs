// Stands in for UnityEngine.AndroidJavaObject and AndroidJavaClass: a device stand-in with no Java
// runtime; each call is written to the log and answers the default value; it never throws.
using System;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (!(this is AndroidJavaClass)) Record("<init>", args);
        }

        private void Record(string member, object[] args)
        {
            string list = args == null ? string.Empty : string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
            Debug.Log(string.Format("AndroidJava: {0}.{1}({2})", className, member, list));
        }

        public void CallStatic(string methodName, params object[] args) { Record(methodName, args); }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Record(fieldName, null);
            return default(FieldType);
        }

        public override string ToString() { return className; }

        public void Dispose() { Record("Dispose", null); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
