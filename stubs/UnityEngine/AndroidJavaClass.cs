// Stand-in for UnityEngine.AndroidJavaClass (Unity 4 API): a Java class, with no Java VM behind it.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
