// Stand-in for the Unity engine (UnityEngine.dll): Behaviour.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if ((object)go != null && go.inScene) Host.Sync(go);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && (object)go != null && go.activeInHierarchy; }
        }
    }
}
