// Stand-in for the Animation Rigging package (UnityEngine.Animations.Rigging): rigs and constraints hold
// their weight and data; nothing is posed.
namespace UnityEngine.Animations.Rigging {
    public partial class Rig : MonoBehaviour {
        [SerializeField] float m_Weight = 1f;
        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }

    public partial class TwoBoneIKConstraint : MonoBehaviour {
        [SerializeField] float m_Weight = 1f;
        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
    }

    [System.Serializable]
    public partial struct MultiAimConstraintData {
        [SerializeField] Transform m_ConstrainedObject;
        public Transform constrainedObject { get => m_ConstrainedObject; set => m_ConstrainedObject = value; }
    }

    public partial class MultiAimConstraint : MonoBehaviour {
        [SerializeField] float m_Weight = 1f;
        [SerializeField] MultiAimConstraintData m_Data;
        public float weight { get => m_Weight; set => m_Weight = Mathf.Clamp01(value); }
        public MultiAimConstraintData data { get => m_Data; set => m_Data = value; }
    }
}
