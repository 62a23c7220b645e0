// Stand-in for Mono.Android's Java.* bindings: the Java object base and java.io.File.
namespace Java.Lang
{
    /// <summary>Base of every Android object.</summary>
    public class Object : System.IDisposable
    {
        public Object() { }

        /// <summary>Java arrays pass as one Java object (e.g. ValueCallback.onReceiveValue(Uri[])).</summary>
        public static implicit operator Object(Object[] array) => new JavaArray(array);

        public void Dispose() { }
    }

    /// <summary>An array handed over as a single Java object.</summary>
    public class JavaArray : Object
    {
        public JavaArray(Object[] items) { Items = items; }
        public Object[] Items { get; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = path; }
        public File(File parent, string child) { AbsolutePath = System.IO.Path.Combine(parent.AbsolutePath, child); }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public override string ToString() => AbsolutePath;
    }
}
