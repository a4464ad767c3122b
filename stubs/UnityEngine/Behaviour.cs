// Stand-in for UnityEngine.Behaviour (Unity 4 API): a component that can be enabled and disabled;
// OnEnable / OnDisable run when that changes on an active object.
namespace UnityEngine
{
    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                PlayerLoop.EnabledChanged(this);
            }
        }
    }
}
